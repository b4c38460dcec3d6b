using Nordalix.Addin;
using System;
using System.Reflection;
using System.Threading;

namespace Nordalix.TemplateManager.Addin {
    /// <summary>
    /// Reflection wrappers that add a debug log entry before each member call.
    /// </summary>
    public static class InvokeExtension {

        /// <summary>
        /// Invokes the LIME method specified in <paramref name="name"/>.
        /// Logs the method call otherwise identical to <see cref="InvokeMember(System.Type, string, BindingFlags, Binder, object, object[])"/>.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="invokeAttr"></param>
        /// <param name="binder"></param>
        /// <param name="target"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static object InvokeMember_AuditLog(this Type type, string name, BindingFlags invokeAttr, Binder binder, object target, object[] args) {
            // The log entry is written before the call, so it exists even when the invoked member
            // throws.
            LimeLog.AddDebugLog(type.ToString(), "Invoking: " + name);
            return type.InvokeMember(name, invokeAttr, binder, target, args);
        }

        /// <summary>
        /// Invokes the LIME method specified in <paramref name="name"/>.
        /// Logs the method call otherwise identical to <see cref="InvokeMember(System.Type, string, BindingFlags, Binder, object, object[])"/>.
        /// Sets the CurrentCulture to the <paramref name="culture"/> while performing the call.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="invokeAttr"></param>
        /// <param name="binder"></param>
        /// <param name="target"></param>
        /// <param name="args"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static object InvokeMember_AuditLog(this Type type, string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, System.Globalization.CultureInfo culture) {
            // The thread culture is swapped as well as passed to InvokeMember, so code inside the
            // invoked member that uses the current culture also sees the requested one. The
            // finally block restores it even on exceptions.
            System.Globalization.CultureInfo backup = Thread.CurrentThread.CurrentCulture;

            Thread.CurrentThread.CurrentCulture = culture;
            try {
                LimeLog.AddDebugLog(type.ToString(), "Invoking: " + name);
                return type.InvokeMember(name, invokeAttr, binder, target, args, culture);
            }
            finally {
                Thread.CurrentThread.CurrentCulture = backup;
            }
        }
    }
}
