// Stand-in for the maker's utility library: stop lists (the words that searches and word lists leave out). Only what
// the guide sections (011) use: English alone has a stop list.
using System;
using System.Collections.ObjectModel;

namespace Sytato.Utility
{
	/// <summary>
	/// The words of a language that searches and word lists leave out.
	/// </summary>
	public static class StopListUtility
	{
		/// <summary>
		/// The stop words of the language (lower case); empty when it has none.
		/// </summary>
		public static ReadOnlyCollection<string> GetStopList(LanguageName language)
		{
			return string.Equals(language.Language, "en", StringComparison.OrdinalIgnoreCase) ? s_collEnglish : s_collEmpty;
		}

		static readonly ReadOnlyCollection<string> s_collEmpty = new ReadOnlyCollection<string>(new string[0]);

		static readonly ReadOnlyCollection<string> s_collEnglish = new ReadOnlyCollection<string>(new[]
		{
			"a", "about", "all", "also", "an", "and", "are", "as", "at", "be", "been", "but", "by", "for", "from", "had", "has",
			"have", "he", "her", "him", "his", "i", "if", "in", "into", "is", "it", "its", "me", "my", "not", "of", "on", "or",
			"our", "she", "so", "that", "the", "their", "them", "then", "there", "these", "they", "this", "those", "thou",
			"thee", "thy", "to", "unto", "up", "upon", "us", "was", "we", "were", "what", "when", "which", "who", "will", "with",
			"ye", "you", "your",
		});
	}

}
