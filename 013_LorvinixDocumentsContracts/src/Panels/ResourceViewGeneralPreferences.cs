using Sytato.Utility.Preferences;

namespace Lorvinix.Documents.Contracts.Panels
{
	/// <summary>
	/// General preferences that are shared by documents that have a resource view.
	/// </summary>
	public sealed class ResourceViewGeneralPreferences
	{
		/// <summary>
		/// Keys are opened directly on the given source with no child section, so callers choose
		/// the scope.
		/// </summary>
		internal ResourceViewGeneralPreferences(PreferencesSource preferencesSource)
		{
			m_preferencesSource = preferencesSource;
		}

		/// <summary>
		/// Gets the column mode to use when printing.
		/// </summary>
		public Preference<string> PrintColumnMode
		{
			get { return m_preferencesSource.OpenPreference<string>("PrintColumnMode"); }
		}

		/// <summary>
		/// Gets the last citation format name that the user selected.
		/// </summary>
		public Preference<string> LastCitationFormatName
		{
			// The stored key is "LastCitationFormat", which differs from the property name.
			get { return m_preferencesSource.OpenPreference<string>("LastCitationFormat"); }
		}

		private readonly PreferencesSource m_preferencesSource;
	}
}
