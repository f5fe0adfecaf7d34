// Stand-in for the maker's data types library (Sytato.DataTypes.Bible): reads Bible references from English text
// ("John 3:16", "Gen 1:1-2:3", "1 Cor 13", "Rom 8:28, 30; 9:1", "Jude 3") and from OSIS ("John.3.16-John.3.18").
// Only what the guide sections (011) need: English book names, one versification.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Sytato.DataTypes.Bible
{
	internal static class BibleReferenceParser
	{
		public static ParsedReferenceCollection Parse(BibleDataType dataType, string strText)
		{
			var list = new List<ParsedReference>();
			int nCovered = 0;
			int nBook = 0;
			int nChapter = 0;
			bool bVerseContext = false;
			int nIndex = 0;
			char chSeparator = ';';
			while (nIndex < strText.Length)
			{
				Match match = s_reReference.Match(strText, nIndex);
				if (!match.Success || match.Index != nIndex)
					match = null;
				BibleVerse? start = null;
				BibleVerse? end = null;
				if (match != null && match.Groups["book"].Success)
				{
					int nFound = BibleBooks.FindBook(match.Groups["book"].Value);
					if (nFound != 0)
						ReadRange(match, nFound, 0, false, ';', out start, out end);
				}
				else if (match != null && nBook != 0)
				{
					ReadRange(match, nBook, nChapter, bVerseContext, chSeparator, out start, out end);
				}

				if (start.HasValue && end.HasValue && IsValid(start.Value) && IsValid(end.Value) && end.Value.Resolve(false).CompareTo(start.Value.Resolve(true)) >= 0)
				{
					BibleReference reference = start.Value.Equals(end.Value) && start.Value.Verse != 0
						? new BibleReferencePoint(dataType, start.Value)
						: new BibleReference(dataType, start.Value, end.Value);
					list.Add(new ParsedReference(reference));
					nCovered += CountNonSpace(match.Value);
					nBook = end.Value.Book;
					nChapter = end.Value.Chapter;
					bVerseContext = end.Value.Verse != 0;
					nIndex = match.Index + match.Length;
				}
				else
				{
					// Skips to the next separator; what is skipped is not covered.
					int nNext = strText.IndexOfAny(s_achSeparators, nIndex);
					nIndex = nNext < 0 ? strText.Length : nNext;
					nBook = 0;
				}

				// Separators between references count as covered.
				Match matchSeparator = s_reSeparator.Match(strText, nIndex);
				if (matchSeparator.Success && matchSeparator.Index == nIndex && matchSeparator.Length != 0)
				{
					if (list.Count != 0)
						nCovered += CountNonSpace(matchSeparator.Value);
					string strSeparator = matchSeparator.Value.Trim();
					chSeparator = strSeparator.Length == 0 ? ';' : strSeparator[0];
					nIndex += matchSeparator.Length;
				}
				else if (nIndex < strText.Length && match == null)
				{
					nIndex++;
				}
			}

			int nTotal = CountNonSpace(strText);
			int nScore = nTotal == 0 || list.Count == 0 ? 0 : Math.Min(100, nCovered * 100 / nTotal);
			return new ParsedReferenceCollection(list, nScore);
		}

		// A reference after a book name, or a bare number read in the context of the reference before it: after a
		// comma and a verse, a verse of the same chapter; otherwise a chapter of the same book.
		private static void ReadRange(Match match, int nBook, int nContextChapter, bool bVerseContext, char chSeparator, out BibleVerse? start, out BibleVerse? end)
		{
			int n1 = Number(match.Groups["n1"]);
			int n2 = Number(match.Groups["n2"]);
			int n3 = Number(match.Groups["n3"]);
			int n4 = Number(match.Groups["n4"]);
			int nEndBook = nBook;
			if (match.Groups["book2"].Success)
			{
				nEndBook = BibleBooks.FindBook(match.Groups["book2"].Value);
				if (nEndBook == 0)
				{
					start = end = null;
					return;
				}
			}

			bool bHasBook = match.Groups["book"].Success;
			if (n1 == 0)
			{
				start = end = bHasBook ? new BibleVerse(nBook, 0, 0) : (BibleVerse?) null;
				if (bHasBook && match.Groups["book2"].Success)
					end = new BibleVerse(nEndBook, 0, 0);
				return;
			}

			bool bSingleChapterBook = BibleBooks.GetLastChapter(nBook) == 1;
			if (n2 != 0)
			{
				start = new BibleVerse(nBook, n1, n2);
			}
			else if (!bHasBook && bVerseContext && chSeparator == ',')
			{
				start = new BibleVerse(nBook, nContextChapter, n1);
			}
			else if (bHasBook && bSingleChapterBook)
			{
				start = new BibleVerse(nBook, 1, n1);
			}
			else
			{
				start = new BibleVerse(nBook, n1, 0);
			}

			if (n3 == 0)
			{
				end = start;
			}
			else if (n4 != 0)
			{
				end = new BibleVerse(nEndBook, n3, n4);
			}
			else if (nEndBook != nBook)
			{
				end = BibleBooks.GetLastChapter(nEndBook) == 1 ? new BibleVerse(nEndBook, 1, n3) : new BibleVerse(nEndBook, n3, 0);
			}
			else
			{
				end = start.Value.Verse != 0 ? new BibleVerse(nBook, start.Value.Chapter, n3) : new BibleVerse(nBook, n3, 0);
			}
		}

		private static bool IsValid(BibleVerse verse)
		{
			if (verse.Book < 1 || verse.Book > BibleBooks.Count)
				return false;
			if (verse.Chapter == 0)
				return verse.Verse == 0;
			if (verse.Chapter > BibleBooks.GetLastChapter(verse.Book))
				return false;
			return verse.Verse <= BibleBooks.GetLastVerse(verse.Book, verse.Chapter);
		}

		private static int Number(Group group)
		{
			return group.Success ? int.Parse(group.Value, CultureInfo.InvariantCulture) : 0;
		}

		private static int CountNonSpace(string str)
		{
			return str.Count(ch => !char.IsWhiteSpace(ch));
		}

		const string c_strBook = @"(?:[1-3]|I{1,3})?\s*[A-Za-z]+(?:\s+of\s+[A-Za-z]+)?\.?";

		static readonly Regex s_reReference = new Regex(
			@"\s*(?:(?<book>" + c_strBook + @")\s*)?" +
			@"(?:(?<n1>\d{1,3})(?:\s*[:.]\s*(?<n2>\d{1,3}))?)?" +
			@"(?:\s*\p{Pd}\s*(?:(?<book2>" + c_strBook + @")\s*)?(?<n3>\d{1,3})(?:\s*[:.]\s*(?<n4>\d{1,3}))?)?" +
			@"(?=\s*(?:[;,]|$))",
			RegexOptions.CultureInvariant);

		static readonly Regex s_reSeparator = new Regex(@"\s*[;,]?\s*", RegexOptions.CultureInvariant);

		static readonly char[] s_achSeparators = { ';', ',' };
	}
}
