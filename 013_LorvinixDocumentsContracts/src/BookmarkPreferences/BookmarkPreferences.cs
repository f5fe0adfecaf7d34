/*
 * Opens bookmark preferences one index at a time from the "Bookmark" section of the user
 * preference source, using the index formatted with invariant culture as the key so keys do not
 * vary by locale.
 */
using System.Globalization;
using Sytato.Utility.Preferences;

namespace Lorvinix.Documents.Contracts.BookmarkPreferences
{
	public sealed class BookmarkPreferences
	{
		public BookmarkPreferences(PreferencesSource userPreferences)
		{
			m_userPreferences = userPreferences;
		}

		public Preference<BookmarkPreference> GetBookMarkPreference(int index)
		{
			var bookMarkSource = m_userPreferences.SelectPreferences("Bookmark");
			return bookMarkSource.OpenPreference<BookmarkPreference>(index.ToString(CultureInfo.InvariantCulture));
		}

		readonly PreferencesSource m_userPreferences;
	}
}
