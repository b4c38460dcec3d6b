/*
 * Builds a temporary Office command bar for inserting field codes and drives the host's
 * CommandBars object entirely through late-bound reflection calls. Construction first deletes any
 * bars that already carry the localized bar name, then adds a fresh bar. It then creates the head
 * "insert field code" popup and fills it from the source table through FillMenu and
 * AddStaticFieldCodes. GetControlCodePopup and GetControlCodePopupItem attach submenus and buttons
 * under a given popup, defaulting to the head popup, so AddControlCodePopup must have run first.
 * Terminate deletes the bar and releases the COM objects, and it runs from both Dispose and the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// A template implementation for the office command bar functionality.
    /// </summary>
    internal partial class OfficeCommandBar : IDisposable
    {
        // representative COM objects
        Object _oCommandBar;
        /// <summary>
        /// Head popup; menu entries go under it when no parent popup is passed.
        /// </summary>
        Object _oHeadCommandBarPopup;
        Object _buttonPreview;
        Object _buttonSaveInLime;
        /// <summary>
        /// COM controls that Terminate releases one by one.
        /// </summary>
        List<Object> _popupButtons;

        OfficeApplication officeApplication;

        private string _sSource;
        private string _sFileName;

        /// <summary>
        /// Passing Type.Missing makes a late-bound COM call use that parameter's default value.
        /// </summary>
        object _missing = Type.Missing;
        protected LimeData _limeData;

        /// <summary>
        /// Every instance uses this same localized name, which is why creation first deletes any
        /// existing bars with it.
        /// </summary>
        string _sCommandBarName = Language.Bundle.GetString("OfficeCommandBar.Ribbon_Name");

        private string _addinName;
        private string _logLocalizationText;

        /// <summary>
        /// Initialise office command bar.
        /// </summary>
        /// <param name="lData">Lime data.</param>
        /// <param name="oCommandBars">Command bars.</param>
        /// <param name="sSource">Command bar name.</param>
        /// <param name="sFileName">File name.</param>
        /// <param name="oAppParent">Parent office application.</param>
        public OfficeCommandBar(LimeData lData, Object oCommandBars, string sSource, string sFileName, OfficeApplication oAppParent)
        {
            _limeData = lData;
            _buttonPreview = null;
            _buttonSaveInLime = null;
            _popupButtons = new List<object>();

            _sSource = sSource;
            _sFileName = sFileName;
            officeApplication = oAppParent;

            _addinName = Language.Bundle.GetString("MainControl.AddinName");
            _logLocalizationText = _addinName + " - " + GetType().ToString();

            LimeLog.AddDebugLog(_logLocalizationText, "Initiating.");

            // The bar is created synchronously. Creation errors are logged inside AddCommandBar
            // rather than thrown, so the object can exist without a bar.
            AddCommandBar(oCommandBars, sSource);

            LimeLog.AddDebugLog(_logLocalizationText, "Added command bar.");
        }

        /// <summary>
        /// The finalizer and Dispose share Terminate; Dispose suppresses finalization, so the GC
        /// does not run Terminate a second time.
        /// </summary>
        ~OfficeCommandBar()
        {
            Terminate();
        }

        /// <summary>
        /// Dipose COM objects.
        /// </summary>
        public void Dispose()
        {
            Terminate();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Terminate COM objects.
        /// </summary>
        public void Terminate()
        {
            // Delete removes the bar from the host UI. Any failure is ignored, so the COM
            // reference is still released below.
            if (_oCommandBar != null)
            {
                try
                {
                    InvokeExtension.InvokeMember_AuditLog(_oCommandBar.GetType(), "Delete", BindingFlags.InvokeMethod, null, _oCommandBar, null);
                }
                catch (Exception) { }

                ObjectRelease.ReleaseComObject(ref _oCommandBar);
            }

            ObjectRelease.ReleaseComObject(ref _oHeadCommandBarPopup);
            ObjectRelease.ReleaseComObject(ref _buttonPreview);
            ObjectRelease.ReleaseComObject(ref _buttonSaveInLime);
            // The null check lets Terminate run again after an earlier call has set the list to
            // null.
            if (_popupButtons != null)
            {
                _popupButtons.RemoveAll(popupButton =>
                {
                    ObjectRelease.ReleaseComObject(popupButton);
                    return true;
                });
            }
            _popupButtons = null;

            _limeData = null;

            LimeLog.AddDebugLog(_logLocalizationText, "Terminated.");
        }

        /// <summary>
        /// Try to remove command bar.
        /// </summary>
        /// <param name="oCommandBars">Command bars.</param>
        /// <param name="name">Name.</param>
        /// <returns></returns>
        private static bool RemoveCommandBar(object oCommandBars, string name)
        {
            // CommandBars.Item throws for an unknown name, which the catch turns into false; true
            // means one bar was found and deleted.
            try
            {
                object cmd = InvokeExtension.InvokeMember_AuditLog(oCommandBars.GetType(), "Item",
                                    BindingFlags.InvokeMethod, null,
                                    oCommandBars, new object[] { name });

                if (cmd == null)
                    return false;

                InvokeExtension.InvokeMember_AuditLog(cmd.GetType(), "Delete",
                                    BindingFlags.InvokeMethod, null,
                                    cmd, null);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a command bar.
        /// </summary>
        /// <param name="oCommandBars">Command bar.</param>
        /// <param name="sSource">Name.</param>
        public void AddCommandBar(object oCommandBars, string sSource)
        {
            // The removal loop repeats until a lookup fails, so every bar with the name is
            // deleted. For example, two existing bars take two successful passes and then a third,
            // failing one.
            try
            {
                // Remove with the same name
                while (RemoveCommandBar(oCommandBars, _sCommandBarName)) ;

                // Arguments follow CommandBars.Add (Name, Position, MenuBar, Temporary). Temporary
                // true makes Office discard the bar when the host closes, and the bar is then made
                // visible.
                _oCommandBar = InvokeExtension.InvokeMember_AuditLog(oCommandBars.GetType(), "Add", BindingFlags.InvokeMethod, null, oCommandBars, new object[] { _sCommandBarName, 1, false, true });
                InvokeExtension.InvokeMember_AuditLog(_oCommandBar.GetType(), "Visible", BindingFlags.SetProperty, null, _oCommandBar, new object[] { true });

                CreatePopupMenu(sSource);

                LimeLog.AddDebugLog(_logLocalizationText, "Created popup menu: " + sSource);
            }
            catch (Exception e)
            {
                // The exception is checked for an inner COMException with one specific error code.
                // That case is logged with an extra explanation text before returning, and any
                // other exception is logged generically. Neither path rethrows.
                if (
                    e.InnerException != null
                    && e.InnerException.GetType() == typeof(System.Runtime.InteropServices.COMException)
                    && (((e.InnerException) as System.Runtime.InteropServices.COMException).ErrorCode == unchecked((int)0x800A01A8)
                    || ((e.InnerException) as System.Runtime.InteropServices.COMException).ErrorCode == unchecked((int)0x800A01A8))
                    )
                {
                    Oops.Log("OfficeCommandBar.FailedToAddCommandBar", "OfficeCommandBar.MemberInvokeExplanation", e);

                    return;
                }

                Oops.Log("OfficeCommandBar.FailedToAddCommandBar", e);
            }
        }
        
        /// <summary>
        /// Add control code popup.
        /// </summary>
        public void AddControlCodePopup()
        {
            // Requires _oCommandBar from AddCommandBar; if adding the bar failed, this call
            // throws.
            object oControls = _oCommandBar.GetType().InvokeMember("Controls", BindingFlags.GetProperty, null, _oCommandBar, null);
            // Controls.Add with the popup type, default Id, Parameter and Before, and Temporary
            // true; the result becomes the head popup.
            _oHeadCommandBarPopup = oControls.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, oControls, new object[] { Microsoft.Office.Core.MsoControlType.msoControlPopup, _missing, _missing, _missing, true });
            _oHeadCommandBarPopup.GetType().InvokeMember("Caption", BindingFlags.SetProperty, null, _oHeadCommandBarPopup, new object[] { Language.Bundle.GetString("OfficeCommandBar.Insert_FieldCode") });
            _oHeadCommandBarPopup.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, _oHeadCommandBarPopup, new object[] { true });

            LimeLog.AddDebugLog(_logLocalizationText, "Added control code popup.");
        }

        /// <summary>
        /// Adds a nested popup with the given caption under oPopup, or under the head popup when
        /// oPopup is null, and returns it so that further items can go beneath it.
        /// </summary>
        public object GetControlCodePopup(object oPopup, string sCaption)
        {
            if (oPopup == null)
                oPopup = _oHeadCommandBarPopup;

            object oControlCodePopup = null;

            // add control codepopup item
            object oControls = oPopup.GetType().InvokeMember("Controls", BindingFlags.GetProperty, null, oPopup, null);
            oControlCodePopup = oControls.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, oControls, new object[] { Microsoft.Office.Core.MsoControlType.msoControlPopup, _missing, _missing, _missing, true });
            oControlCodePopup.GetType().InvokeMember("Caption", BindingFlags.SetProperty, null, oControlCodePopup, new object[] { sCaption });
            oControlCodePopup.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, oControlCodePopup, new object[] { true });

            return oControlCodePopup;
        }

        /// <summary>
        /// Works like GetControlCodePopup, but adds a button control instead of a submenu and
        /// returns it to the caller.
        /// </summary>
        public object GetControlCodePopupItem(object oPopup, string sCaption)
        {
            if (oPopup == null)
                oPopup = _oHeadCommandBarPopup;

            object oControlCodePopupItem = null;

            // add control codepopup item
            object oControls = oPopup.GetType().InvokeMember("Controls", BindingFlags.GetProperty, null, oPopup, null);
            oControlCodePopupItem = oControls.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, oControls, new object[] { Microsoft.Office.Core.MsoControlType.msoControlButton, _missing, _missing, _missing, true });
            oControlCodePopupItem.GetType().InvokeMember("Caption", BindingFlags.SetProperty, null, oControlCodePopupItem, new object[] { sCaption });
            oControlCodePopupItem.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, oControlCodePopupItem, new object[] { true });

            return oControlCodePopupItem;
        }

        public void CreatePopupMenu(string sSource)
        {
            LimeLog.AddDebugLog(_logLocalizationText, "Creating popup menu.");

            AddControlCodePopup();

            // A null or empty source is only logged; menu building still continues with it.
            if (String.IsNullOrEmpty(sSource))
                Oops.Log("Empty source.", null);

            // 2013-06-11: set Source as made for type
            string sMadeFor = sSource;
            // Only the part before the first dot is used as the table name, so "company.name"
            // becomes "company"; a source without a dot is used whole.
            if (sSource != null && sSource.Contains('.'))
                sMadeFor = sSource.Split('.').First();

            // The head popup is filled from the table first, and the static field codes are added
            // after it.
            FillMenu(_oHeadCommandBarPopup, sMadeFor, null);
            AddStaticFieldCodes();
        }
    }
}
