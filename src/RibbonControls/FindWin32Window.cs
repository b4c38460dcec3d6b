/*
 * Wraps a top-level window found by its exact title as an IWin32Window, so it can be passed where
 * WinForms expects one; the handle is looked up once, when the object is built.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    internal class FindWin32Window : IWin32Window
    {
        IntPtr _windowsHandle = IntPtr.Zero;
        public IntPtr Handle { get { return _windowsHandle; } }

        public FindWin32Window(string caption)
        {
            // A null class name matches any window class; if no window has this caption, Handle
            // stays IntPtr.Zero.
            _windowsHandle = FindWindow(null, caption);
        }

        [DllImport("user32", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr hWnd);
    }
}
