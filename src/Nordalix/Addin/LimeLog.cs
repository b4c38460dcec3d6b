using System;
using System.Diagnostics;

namespace Nordalix.Addin {
	
	internal static class LimeLog {
		
		private static string _application = "Unknown";
		

		internal static void Initialize(string application)
		{
			_application = application;
		}

		///<summary>
		/// Used internally to write information about
		/// messages to the dedicated AddIn's log file.
		///</summary>
		public static void AddDebugLog(string sLocation, string sMessage) {
			
		    // Debug messages go to the Trace listeners, not the host logger, so they work before
		    // Initialize.
		    Trace.WriteLine("Audit: success - " + sLocation + " " + sMessage);


		}
		
		///<summary>
		/// Overloaded version of AddDebugLog. The reason for this is to facilitate coding.
		/// Eg. When a lot of information is to be written to the log, and if
		/// the location is equal with all the information passed in, the location
		/// information does not need to be repeated over and over again.
		///</summary>
		public static void AddDebugLog(string sMessage) {
			
		    AddDebugLog(string.Empty, sMessage);
		}
		
		
		///<summary>
		/// Used internally to write warning messages to the AddIn's dedicated log file.
		///</summary>
		public static void AddWarningLog(string location, string message) {
			
			// Warnings and errors go through LimeInterop.Logger. Calling these before Initialize
			// throws.
			LimeInterop.Logger.LogWarning($"{message} ({location})");
		}
		
		///<summary>
		/// Used internally to write error messages to the AddIn's dedicated log file.
		///</summary>
		public static void AddErrorLog(string location, string message) {

			// Output has the form "message (location)".
			LimeInterop.Logger.LogError($"{message} ({location})");
		}
		
		///<summary>
		/// Overloaded method of AddErrorLog. Used internally to write error messages to the AddIn's log file.
		///</summary>
		public static void AddErrorLog(string location, string number, string message) {

			// This overload writes at error level, formatted as "message (number at location)".
			LimeInterop.Logger.LogError($"{message} ({number} at {location})");
		}
		
		///<summary>
		/// Overloaded method of AddErrorLog. Used internally to write error messages to the
		/// AddIn's log file.
		///</summary>
		public static void AddErrorLog(string location, string message, Exception ex) {
			// A null exception leaves the message unchanged. Otherwise the exception's ToString,
			// including the stack trace, is appended after a blank line.
			if (ex != null) {
				message += "\n\n" + ex;
			}
			AddErrorLog(location, message);
		}
	}
}
