namespace Nordalix.TemplateManager.Addin {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    using Nordalix.Addin;

    /// <summary>
    /// A Lime-aware replacement for the managed message box APIs. It composes
    /// its style IDs at run-time, so it'll pick up whatever other addins may
    /// have defined during their initialization.
    /// </summary>
    internal static class LimeMessageBox {
        // Expanded for maximum clarity.
        // ReSharper disable once InconsistentNaming
        private const int StyleOk = 0;
        // ReSharper disable once InconsistentNaming
        private const int StyleOkCancel = 1;
        // ReSharper disable once InconsistentNaming
        private const int StyleAbortRetryIgnore = 2;
        // ReSharper disable once InconsistentNaming
        private const int StyleYesNoCancel = 3;
        // ReSharper disable once InconsistentNaming
        private const int StyleYesNo = 4;
        // ReSharper disable once InconsistentNaming
        private const int StyleRetryCancel = 5;

        // Expanded for maximum clarity.
        // ReSharper disable once InconsistentNaming
        private const int StyleIconNone = 0;
        // ReSharper disable once InconsistentNaming
        private const int StyleIconError = 0x10;
        // ReSharper disable once InconsistentNaming
        private const int StyleIconQuestion = 0x20;
        // ReSharper disable once InconsistentNaming
        private const int StyleIconWarning = 0x30;
        // ReSharper disable once InconsistentNaming
        private const int StyleIconInformation = 0x40;

        // ReSharper disable once InconsistentNaming
        private const int StyleDefaultButton1 = 0;
        // ReSharper disable once InconsistentNaming
        private const int StyleDefaultButton2 = 0x100;
        // ReSharper disable once InconsistentNaming
        private const int StyleDefaultButton3 = 0x200;
        
        /// <summary>
        /// A style packs the button kind into bits 0-3, the icon into bits 4-7 and the default
        /// button into bits 8-9. YesNo with Warning and DefaultButton2 is 4 | 0x30 | 0x100 = 0x134.
        /// The button and icon values equal those of the Windows Forms MessageBoxButtons and
        /// MessageBoxIcon enums, which ShowLocally relies on.
        /// </summary>
        private const int StyleButtonMask = 0x00F;
        private const int StyleIconMask = 0x0F0;

        // Expanded for maximum clarity.
        // ReSharper disable once InconsistentNaming
        private const int ResultOk = 1;
        // ReSharper disable once InconsistentNaming
        private const int ResultCancel = 2;
        // ReSharper disable once InconsistentNaming
        private const int ResultAbort = 3;
        // ReSharper disable once InconsistentNaming
        private const int ResultRetry = 4;
        // ReSharper disable once InconsistentNaming
        private const int ResultIgnore = 5;
        // ReSharper disable once InconsistentNaming
        private const int ResultYes = 6;
        // ReSharper disable once InconsistentNaming
        private const int ResultNo = 7;

        /// <summary>
        /// Shows a Lime-aware message box with only a message and no title, buttons or icon.
        /// </summary>
        /// <param name="text">
        /// The message to show.
        /// </param>
        /// <returns>
        /// The user's response.
        /// </returns>
        public static MessageBoxResult Show(string text) {
            return Show(text, null, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// Shows a Lime-aware message box.
        /// </summary>
        /// <param name="text">
        /// The message to show.
        /// </param>
        /// <param name="caption">
        /// The box title.
        /// </param>
        /// <param name="button">
        /// The button configuration.
        /// </param>
        /// <param name="icon">
        /// The icon to show.
        /// </param>
        /// <returns>
        /// The used's response.
        /// </returns>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) {
            // No default-button bits are added, so the first button is the default.
            var resultId = ShowCore(text, caption, ToStyle(button) | ToStyle(icon));
            return ToWpfResult(resultId);
        }

        /// <summary>
        /// Shows a Lime-aware message box.
        /// </summary>
        /// <param name="text">
        /// The message to show.
        /// </param>
        /// <param name="caption">
        /// The box title.
        /// </param>
        /// <param name="button">
        /// The button configuration.
        /// </param>
        /// <param name="icon">
        /// The icon to show.
        /// </param>
        /// <param name="defaultResult">
        /// The default button.
        /// </param>
        /// <returns>
        /// The used's response.
        /// </returns>
        public static MessageBoxResult Show(
            string text,
            string caption,
            MessageBoxButton button,
            MessageBoxImage icon,
            MessageBoxResult defaultResult) {
            var buttonStyle = ToStyle(button);
            // ToDefaultButtonStyle needs the button style on its own to find the position of
            // defaultResult. YesNo with default No gives index 1, so 0x100 is added.
            var style = buttonStyle | ToStyle(icon) | ToDefaultButtonStyle(buttonStyle, ToResultId(defaultResult));
            var resultId = ShowCore(text, caption, style);
            return ToWpfResult(resultId);
        }

        /// <summary>
        /// Shows a Lime-aware message box with Windows Forms types.
        /// </summary>
        /// <param name="text">
        /// The message to show.
        /// </param>
        /// <param name="caption">
        /// The box title.
        /// </param>
        /// <param name="buttons">
        /// The button configuration.
        /// </param>
        /// <param name="icon">
        /// The icon to show.
        /// </param>
        /// <returns>
        /// The used's response.
        /// </returns>
        public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon) {
            var resultId = ShowCore(text, caption, ToStyle(buttons) | ToStyle(icon));
            return ToWinFormsResult(resultId);
        }

        /// <summary>
        /// Uses the host's MessageBox when an application is available, and falls back to a local
        /// Windows Forms box when there is none or the call raises a COMException. Other exceptions
        /// propagate.
        /// </summary>
        private static int ShowCore(string text, string caption, int style) {
            // The host call takes no caption, so the caption goes into the body text. The local
            // box shows the caption as its title and the text alone.
            var body = Compose(text, caption, style);

            var application = LimeInterop.Application;
            if (application != null) {
                try {
                    return application.MessageBox(body, style);
                } catch (COMException ex) {
                    // The application may not be available, especially if this
                    // addin wants to show UI during initialization/termination.
                    // Show a local dialog instead.
                    System.Diagnostics.Trace.WriteLine("LimeMessageBox: Application.MessageBox failed, showing a local dialog instead.\n" + ex);
                }
            }

            return ShowLocally(text, caption, style);
        }

        private static int ShowLocally(string text, string caption, int style) {
            // The masks drop the default-button bits, so the local box always defaults to its
            // first button. The casts work because the masked values equal the Windows Forms enum
            // values.
            var result = System.Windows.Forms.MessageBox.Show(
                text, 
                caption ?? string.Empty,
                (System.Windows.Forms.MessageBoxButtons)(style & StyleButtonMask),
                (System.Windows.Forms.MessageBoxIcon)(style & StyleIconMask));
            return ToResultId(result);
        }

        /// <summary>
        /// Prefixes the caption and a blank line, unless the caption is empty or the message is a
        /// question. Caption "Templates" with text "Saved." gives "Templates\r\n\r\nSaved." A null
        /// text becomes empty.
        /// </summary>
        private static string Compose(string text, string caption, int style) {
            var body = text ?? string.Empty;
            if (string.IsNullOrEmpty(caption) || IsQuestion(body, style)) {
                return body;
            }

            return caption + "\r\n\r\n" + body;
        }

        /// <summary>
        /// A message counts as a question if it has the question icon or ends with '?'.
        /// </summary>
        private static bool IsQuestion(string body, int style) {
            return (style & StyleIconMask) == StyleIconQuestion || body.EndsWith("?", StringComparison.Ordinal);
        }

        /// <summary>
        /// WPF's MessageBoxButton has no AbortRetryIgnore or RetryCancel, so only these four values
        /// are mapped; anything else throws.
        /// </summary>
        private static int ToStyle(MessageBoxButton button) {
            switch (button) {
                case MessageBoxButton.OK:
                    return StyleOk;
                case MessageBoxButton.OKCancel:
                    return StyleOkCancel;
                case MessageBoxButton.YesNoCancel:
                    return StyleYesNoCancel;
                case MessageBoxButton.YesNo:
                    return StyleYesNo;
                default:
                    throw new ArgumentOutOfRangeException("button");
            }
        }

        private static int ToStyle(System.Windows.Forms.MessageBoxButtons buttons) {
            switch (buttons) {
                case System.Windows.Forms.MessageBoxButtons.OK:
                    return StyleOk;
                case System.Windows.Forms.MessageBoxButtons.OKCancel:
                    return StyleOkCancel;
                case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
                    return StyleAbortRetryIgnore;
                case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
                    return StyleYesNoCancel;
                case System.Windows.Forms.MessageBoxButtons.YesNo:
                    return StyleYesNo;
                case System.Windows.Forms.MessageBoxButtons.RetryCancel:
                    return StyleRetryCancel;
                default:
                    throw new ArgumentOutOfRangeException("buttons");
            }
        }

        /// <summary>
        /// WPF MessageBoxImage and Windows Forms MessageBoxIcon share numeric values with the icon
        /// styles; aliases such as Stop, Hand, Exclamation and Asterisk map to the same numbers.
        /// Values outside the five styles throw.
        /// </summary>
        private static int ToStyle(MessageBoxImage icon) {
            return ToIconStyle((int)icon);
        }

        private static int ToStyle(System.Windows.Forms.MessageBoxIcon icon) {
            return ToIconStyle((int)icon);
        }

        private static int ToIconStyle(int icon) {
            switch (icon) {
                case StyleIconNone:
                    return StyleIconNone;
                case StyleIconError:
                    return StyleIconError;
                case StyleIconQuestion:
                    return StyleIconQuestion;
                case StyleIconWarning:
                    return StyleIconWarning;
                case StyleIconInformation:
                    return StyleIconInformation;
                default:
                    throw new ArgumentOutOfRangeException("icon");
            }
        }

        /// <summary>
        /// Returns the default-button bits for the position of resultId among the buttons of the
        /// given style. YesNoCancel with Cancel gives index 2, which maps to 0x200. A result that
        /// is not among the buttons gives index -1, which falls to the first button.
        /// </summary>
        private static int ToDefaultButtonStyle(int buttonStyle, int resultId) {
            int[] results;
            switch (buttonStyle) {
                case StyleOkCancel:
                    results = new[] { ResultOk, ResultCancel };
                    break;
                case StyleAbortRetryIgnore:
                    results = new[] { ResultAbort, ResultRetry, ResultIgnore };
                    break;
                case StyleYesNoCancel:
                    results = new[] { ResultYes, ResultNo, ResultCancel };
                    break;
                case StyleYesNo:
                    results = new[] { ResultYes, ResultNo };
                    break;
                case StyleRetryCancel:
                    results = new[] { ResultRetry, ResultCancel };
                    break;
                default:
                    results = new[] { ResultOk };
                    break;
            }

            var index = Array.IndexOf(results, resultId);
            switch (index) {
                case 1:
                    return StyleDefaultButton2;
                case 2:
                    return StyleDefaultButton3;
                default:
                    return StyleDefaultButton1;
            }
        }

        /// <summary>
        /// None and unmapped results give 0, which ToDefaultButtonStyle treats as the first button.
        /// </summary>
        private static int ToResultId(MessageBoxResult result) {
            switch (result) {
                case MessageBoxResult.OK:
                    return ResultOk;
                case MessageBoxResult.Cancel:
                    return ResultCancel;
                case MessageBoxResult.Yes:
                    return ResultYes;
                case MessageBoxResult.No:
                    return ResultNo;
                default:
                    return 0;
            }
        }

        private static int ToResultId(System.Windows.Forms.DialogResult result) {
            switch (result) {
                case System.Windows.Forms.DialogResult.OK:
                    return ResultOk;
                case System.Windows.Forms.DialogResult.Cancel:
                    return ResultCancel;
                case System.Windows.Forms.DialogResult.Abort:
                    return ResultAbort;
                case System.Windows.Forms.DialogResult.Retry:
                    return ResultRetry;
                case System.Windows.Forms.DialogResult.Ignore:
                    return ResultIgnore;
                case System.Windows.Forms.DialogResult.Yes:
                    return ResultYes;
                case System.Windows.Forms.DialogResult.No:
                    return ResultNo;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Abort, Retry, Ignore and unknown ids have no WPF counterpart here and map to None.
        /// </summary>
        private static MessageBoxResult ToWpfResult(int resultId) {
            switch (resultId) {
                case ResultOk:
                    return MessageBoxResult.OK;
                case ResultCancel:
                    return MessageBoxResult.Cancel;
                case ResultYes:
                    return MessageBoxResult.Yes;
                case ResultNo:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.None;
            }
        }

        private static System.Windows.Forms.DialogResult ToWinFormsResult(int resultId) {
            switch (resultId) {
                case ResultOk:
                    return System.Windows.Forms.DialogResult.OK;
                case ResultCancel:
                    return System.Windows.Forms.DialogResult.Cancel;
                case ResultAbort:
                    return System.Windows.Forms.DialogResult.Abort;
                case ResultRetry:
                    return System.Windows.Forms.DialogResult.Retry;
                case ResultIgnore:
                    return System.Windows.Forms.DialogResult.Ignore;
                case ResultYes:
                    return System.Windows.Forms.DialogResult.Yes;
                case ResultNo:
                    return System.Windows.Forms.DialogResult.No;
                default:
                    return System.Windows.Forms.DialogResult.None;
            }
        }
    }
}
