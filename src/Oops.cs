using System;
using System.Reflection;
using System.Windows;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// A static class for convenient handling of LimeLogs, 
    ///  DebugLog(s) amd InfoBoxes etc
    /// </summary>
    public static class Oops
    {
        /// <summary>
        /// Resolved once, when the class is first used, and then used as the title of every box.
        /// </summary>
        private static string addinName = Language.Bundle.GetString("MainControl.AddinName");

        public static void InfoBox(string message)
        {
            LimeMessageBox.Show(
                message,
                addinName,
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        #region Log
        public static void Log(string message, Exception exception = null)
        {
            Log(message, String.Empty, exception);
        }

        public static void LogAndBox(string message, Exception exception = null)
        {
            LogAndBox(message, String.Empty, exception);
        }

        /// <summary>
        /// Logs message with details and exeption to the LimeLogg
        /// </summary>
        /// <param name="message"></param>
        /// <param name="details"></param>
        /// <param name="exception"></param>
        public static void Log(string message, string details, Exception exception = null)
        {
            // Translate keys to strings
            string messageString = Language.Bundle.GetString(message);
            // The details key is looked up even when empty, but is appended only when details is
            // non-empty, after one blank line.
            string detailString = Language.Bundle.GetString(details);

            if (!String.IsNullOrEmpty(details))
            {
                messageString += "\r\n\r\n" + detailString;
            }
            if (exception != null)
            {
                Nordalix.Addin.LimeLog.AddErrorLog(addinName, messageString, exception);
            }
            else
            {
                Nordalix.Addin.LimeLog.AddErrorLog(addinName, messageString);
            }
        }

        /// <summary>
        /// Presents an exception
        ///   1. MessageBox with cause
        ///   2. Text and exception details written to the LimeLog
        /// </summary>
        public static void LogAndBox(
            string message, string details, Exception exception = null)
        {
            Log(message, details, exception);

            // exceptionText is the full exception text. It is stripped from message so a caller
            // passing exception.ToString() as message does not see it twice; it is added once
            // below, through detailsText.
            string exceptionText = exception?.ToString() ?? "";
            string rootCause = ExtractRootCause(exception);

            // Remove exception from message to avoid repitition
            message = (exceptionText == "" ? message : message.Replace(exceptionText, "")).Trim();

            // Reflection wraps the real exception, so the fallback message is taken from the inner
            // one. rootCause needs no unwrapping, since it already recurses to the innermost.
            if (exception is TargetInvocationException)
            {
                exception = exception.InnerException ?? exception;
            }

            if (String.IsNullOrWhiteSpace(message) && exception != null)
            {
                message = exception.Message;
            }

            string box = Language.Bundle.GetString(message);

            // rootCause is skipped when message already equals it, for example when message was
            // taken from an exception with no inner exception.
            if (message != rootCause)
            {
                box += "\r\n\r\n";
                box += rootCause;
            }

            // Falls back to the raw details text when the bundle returns null.
            string detailsText = Language.Bundle.GetString(details) ?? details ?? "";
            detailsText += "\r\n\r\n" + exceptionText;

            box = box.Trim();
            detailsText = detailsText.Trim();

            if (!String.IsNullOrEmpty(detailsText))
            {
                box += "\r\n\r\n" + detailsText;
            }

            LimeMessageBox.Show(
                box,
                addinName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        /// Add text to the DebugLog.
        /// Does currently nothing.
        public static void DebugLog(string text) { }

        /// Add text and exception to the DebugLog.
        /// Does currently nothing.
        public static void DebugLog(string text, Exception exception) { }

        /// <summary>
        /// Return the exceptions root cause
        /// </summary>
        /// <returns></returns>
        private static string ExtractRootCause(Exception exception)
        {
            // Empty for null; otherwise the message of the deepest InnerException.
            if (exception == null)
            {
                return String.Empty;
            }
            if (exception.InnerException == null)
            {
                return exception.Message;
            }
            return ExtractRootCause(exception.InnerException);
        }
        #endregion
    }
}
