namespace Nordalix.TemplateManager.Addin.Utils.Extensions
{
	using System.IO;

	/// <summary>
	/// Provides extensions to the C# lang's Path class
	/// Resolves the ambiguousness that is caused by the 'Path' class conflicting
	/// with the 'Path' class defined in the Geometry namespace
	/// </summary>
	static class PathExtensions
	{
		/// <summary>
		/// Gets the file name from the path.
		/// Alias to Path.GetFileNameWithoutExtension.
		/// </summary>
		/// <param name="fileName">File path to get the file name from.</param>
		/// <returns></returns>
		public static string StripExtension(this string fileName)
		{
			// For "C:\t\report.xlsx" this returns "report"; a null input gives null.
			return Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>
		/// Gets the extension with the period (.) from the path.
		/// Alias to Path.GetExtension.
		/// </summary>
		/// <param name="fileName">File path to get the file extension from.</param>
		/// <returns></returns>
		public static string GetExtensionWithPeriod(this string fileName)
		{
			// For "report.xlsx" this returns ".xlsx" with the period; no extension gives an empty
			// string.
			return Path.GetExtension(fileName);
		}
	}
}
