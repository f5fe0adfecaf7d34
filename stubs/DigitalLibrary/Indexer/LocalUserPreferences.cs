// Stand-in for the desktop program (Sytato.DigitalLibrary): the user's local preferences, one XML file per
// preferences type (Preferences/<TypeName>.xml in the user's folder: one element whose attributes hold them).
using System.IO;
using System.Xml;
using Sytato.Utility;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The user's preferences on this machine.
	/// </summary>
	public sealed class LocalUserPreferences
	{
		internal LocalUserPreferences(string folder)
		{
			m_folder = folder;
		}

		/// <summary>
		/// Reads the preferences of the type (defaults if none are stored); their Commit stores them.
		/// </summary>
		public T OpenPreferences<T>()
			where T : PreferencesBase, new()
		{
			string path = Path.Combine(m_folder, typeof(T).Name + ".xml");
			T preferences = new T();
			if (File.Exists(path))
			{
				using (XmlReader reader = XmlReader.Create(path))
				{
					reader.MoveToContent();
					preferences.Load(reader);
				}
			}
			preferences.Committed += (s, e) =>
			{
				Directory.CreateDirectory(m_folder);
				using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
				{
					writer.WriteStartElement(typeof(T).Name);
					preferences.Save(writer);
					writer.WriteEndElement();
				}
			};
			return preferences;
		}

		readonly string m_folder;
	}
}
