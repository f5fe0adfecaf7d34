// Stand-in for the maker's preferences library: a group of preferences under a path of names in a preferences manager.
using System;
using System.Linq;

namespace Sytato.Utility.Preferences
{
	/// <summary>
	/// A group of preferences: the names given are joined with '/' under this source's path to make the manager's keys.
	/// </summary>
	public class PreferencesSource
	{
		/// <summary>
		/// The root source of the manager.
		/// </summary>
		public PreferencesSource(IPreferencesManager preferencesManager)
			: this(preferencesManager, null)
		{
		}

		private PreferencesSource(IPreferencesManager preferencesManager, string path)
		{
			m_preferencesManager = preferencesManager ?? throw new ArgumentNullException("preferencesManager");
			m_path = path;
		}

		/// <summary>
		/// The source for the group under the names.
		/// </summary>
		public PreferencesSource SelectPreferences(params string[] names)
		{
			return new PreferencesSource(m_preferencesManager, GetKey(names));
		}

		/// <summary>
		/// The preference under the names.
		/// </summary>
		public Preference<T> OpenPreference<T>(params string[] names)
		{
			return new Preference<T>(m_preferencesManager, GetKey(names));
		}

		private string GetKey(string[] names)
		{
			if (names == null || names.Length == 0 || names.Any(string.IsNullOrEmpty))
				throw new ArgumentException("Preference names must not be empty.", "names");
			string key = string.Join("/", names);
			return m_path == null ? key : m_path + "/" + key;
		}

		readonly IPreferencesManager m_preferencesManager;
		readonly string m_path;
	}
}
