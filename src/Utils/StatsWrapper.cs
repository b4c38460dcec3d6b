namespace Nordalix.TemplateManager.Addin.Utils
{
	/// <summary>
	/// Every member has an empty body, so callers may use it freely with no side effects.
	/// </summary>
	public static class StatsWrapper
	{
		private static void SendStatEvent(string eventDescription)
		{
		}

		/// <summary>
		/// Hook for logging open file of type statistics; currently does nothing
		/// </summary>
		/// <param name="fileExtension">The file extension of the opened file</param>
		public static void LogOpenFileType(string fileExtension)
		{
		}

		/// <summary>
		/// Hook for logging file usage statistics; currently does nothing
		/// </summary>
		/// <param name="fileExtension">The file extension of the created file</param>
		public static void LogCreateFileOfType(string fileExtension)
		{
		}
	}
}
