// Stand-in for the maker's globalization library: words of text, word breaks and stemming. Only what the guide
// sections (011) use: words are runs of letters, digits, marks and inner apostrophes; stemming is for English only
// (words of other languages are only lower-cased).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sytato.Utility;

namespace Sytato.Globalization
{
	/// <summary>
	/// Finds the words of text.
	/// </summary>
	public static class WordBreaker
	{
		/// <summary>
		/// The words of the text, in order.
		/// </summary>
		public static IEnumerable<string> GetWords(string text, Culture culture)
		{
			return GetWordSpans(text).Select(span => text.Substring(span.Key, span.Value));
		}

		/// <summary>
		/// True if the text has a character of a word (a letter or digit).
		/// </summary>
		public static bool ContainsWordCharacter(string text, Culture culture)
		{
			return (text ?? "").Any(char.IsLetterOrDigit);
		}

		// The start and length of each word.
		internal static IEnumerable<KeyValuePair<int, int>> GetWordSpans(string text)
		{
			text = text ?? "";
			int nIndex = 0;
			while (nIndex < text.Length)
			{
				if (!IsWordCharacter(text[nIndex]) || CharUnicodeInfo.GetUnicodeCategory(text[nIndex]) == UnicodeCategory.NonSpacingMark)
				{
					nIndex++;
					continue;
				}

				int nStart = nIndex;
				while (nIndex < text.Length && (IsWordCharacter(text[nIndex]) ||
					((text[nIndex] == '\'' || text[nIndex] == '\u2019') && nIndex + 1 < text.Length && char.IsLetter(text[nIndex + 1]))))
					nIndex++;
				yield return new KeyValuePair<int, int>(nStart, nIndex - nStart);
			}
		}

		private static bool IsWordCharacter(char ch)
		{
			UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(ch);
			return char.IsLetterOrDigit(ch) || category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark;
		}
	}

	/// <summary>
	/// Finds where text may be broken between words.
	/// </summary>
	public static class TextBreaker
	{
		/// <summary>
		/// The positions where the text may be broken: its start, the start and end of each word, and its end.
		/// </summary>
		public static IEnumerable<int> GetWordBreaks(string text, Culture culture)
		{
			var setBreaks = new SortedSet<int> { 0, (text ?? "").Length };
			foreach (KeyValuePair<int, int> span in WordBreaker.GetWordSpans(text))
			{
				setBreaks.Add(span.Key);
				setBreaks.Add(span.Key + span.Value);
			}
			return setBreaks;
		}
	}

	/// <summary>
	/// Facts about a language: whether and how its words are stemmed.
	/// </summary>
	public class LanguageInfo
	{
		public LanguageInfo(LanguageName language)
		{
			Language = language;
		}

		public LanguageName Language { get; }

		/// <summary>
		/// True if words of the language can be stemmed (English).
		/// </summary>
		public bool CanStem => string.Equals(Language.Language, "en", StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// The stem of the word, lower case: English words lose common inflections ("houses" and "housing" give
		/// "hous"); words of other languages are only lower-cased.
		/// </summary>
		public string Stem(string word)
		{
			string str = (word ?? "").Trim().ToLowerInvariant();
			if (!CanStem)
				return str;
			foreach (string strSuffix in s_astrSuffixes)
			{
				if (str.Length - strSuffix.Length >= 3 && str.EndsWith(strSuffix, StringComparison.Ordinal))
				{
					str = str.Substring(0, str.Length - strSuffix.Length);
					break;
				}
			}
			if (str.Length > 3 && str.EndsWith("e", StringComparison.Ordinal))
				str = str.Substring(0, str.Length - 1);
			return str;
		}

		static readonly string[] s_astrSuffixes = { "ies", "ing", "ed", "es", "eth", "est", "ly", "s" };
	}
}
