using Sytato.Utility.Preferences;
using System.Collections.ObjectModel;

namespace Lorvinix.Documents.Contracts.ReferenceRangePreferences
{
	/// <summary>
	/// Provides access to the Bible Statistics reference range preferences.
	/// </summary>
	public class ReferenceRangePreferences
	{
		/// <summary>
		/// Creates a new reference range preferences object that stores in the provided preferences source.
		/// </summary>
		public ReferenceRangePreferences(PreferencesSource preferencesSource)
		{
			// All preferences here live under the "ReferenceRanges" child of the given source.
			m_preferencesSource = preferencesSource.SelectPreferences("ReferenceRanges");
		}
		/// <summary>
		/// Gets the user-defined reference ranges.
		/// </summary>
		public Preference<ReadOnlyCollection<UserDefinedReferenceRange>> UserDefinedReferenceRanges
		{
			// A new preference handle is opened on every access to the "UserDefined" key.
			get { return m_preferencesSource.OpenPreference<ReadOnlyCollection<UserDefinedReferenceRange>>("UserDefined"); }
		}
		private readonly PreferencesSource m_preferencesSource;
	}
}
