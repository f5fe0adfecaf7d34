// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Utility): the migration of
// preferences saved in the old (sync v1) form. The host registers a strategy per preference type and hands each saved
// preference of that type to it; the data comes from the saved XML.
using System;
using System.Collections.Generic;
using System.Xml;
using Sytato.Utility.Preferences;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// The registered migrations of old preferences.
	/// </summary>
	public sealed class PreferencesMigration
	{
		/// <summary>
		/// Registers a strategy for the preference type it names.
		/// </summary>
		public void Register<TData>(PreferencesMigrationStrategy<TData> strategy) where TData : IMigrationData, new()
		{
			m_migrations[strategy.PreferenceTypeName] = (name, reader) =>
			{
				var data = new TData();
				reader.MoveToContent();
				data.LoadFromXml(reader);
				strategy.Migrate(name, data);
			};
		}

		/// <summary>
		/// Migrates one old preference of the type: its data is read from the reader. False if no strategy is
		/// registered for the type.
		/// </summary>
		public bool Migrate(string preferenceTypeName, XmlReader reader)
		{
			Action<string, XmlReader> migrate;
			if (!m_migrations.TryGetValue(preferenceTypeName, out migrate))
				return false;
			migrate(preferenceTypeName, reader);
			return true;
		}

		readonly Dictionary<string, Action<string, XmlReader>> m_migrations = new Dictionary<string, Action<string, XmlReader>>();
	}
}
