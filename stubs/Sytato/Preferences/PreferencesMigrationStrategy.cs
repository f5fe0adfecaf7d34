// Stand-in for the maker's preferences library: a strategy that moves preferences saved in an older form (data read
// from it) into current preferences. Only what the guide sections (011) use; the host reads the old data and calls
// Migrate.
using System;

namespace Sytato.Utility.Preferences
{
	/// <summary>
	/// Migrates the old preferences of one type name, read into TData.
	/// </summary>
	public abstract class PreferencesMigrationStrategy<TData>
	{
		/// <param name="preferenceTypeName">The type name of the old preferences that this strategy migrates.</param>
		protected PreferencesMigrationStrategy(string preferenceTypeName)
		{
			PreferenceTypeName = preferenceTypeName ?? throw new ArgumentNullException(nameof(preferenceTypeName));
		}

		/// <summary>
		/// The type name of the old preferences that this strategy migrates.
		/// </summary>
		public string PreferenceTypeName { get; }

		/// <summary>
		/// Migrates the old preference of the name, read into the data.
		/// </summary>
		public void Migrate(string preferenceName, TData data)
		{
			MigrateCore(preferenceName, data);
		}

		/// <summary>
		/// Moves the old preference into current preferences.
		/// </summary>
		protected abstract void MigrateCore(string preferenceName, TData data);
	}
}
