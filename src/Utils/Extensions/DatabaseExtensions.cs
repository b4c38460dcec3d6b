namespace Nordalix.TemplateManager.Addin.Utils.Extensions
{
	using System.Collections.Generic;
	using System.Linq;
	using Nordalix.Database.Administration.Full;

	/// <summary>
	/// Provides extensions to the Lime api classes to simplify calling these from the
	/// view model code.
	/// </summary>
	static class DatabaseExtensions
	{
		/// <summary>
		/// Wraps the collection in a lazy iterator so LINQ can run over it; nothing is read until
		/// it is enumerated.
		/// </summary>
		public static IEnumerable<T> AsEnumerable<T>(
			this AttributedItemCollection<T> items) where T : AttributedItem
		{
			foreach (var item in items)
			{
				yield return item;
			}
		}
	}
}
