// Stand-in for the maker's data types library (Sytato.DataTypes.Bible): the 66 books of the Protestant canon, their
// English names and OSIS ids, and the English versification (chapter and verse counts) from the SIL.Scripture package.
// Only what the guide sections (011) need: one versification and English names, no other canons or languages.
using System;
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Sytato.DataTypes.Bible
{
	/// <summary>
	/// The books in canonical order, Genesis = 1 ... Revelation = 66.
	/// </summary>
	public enum CanonicalBibleBookNumber
	{
		Genesis = 1, Exodus, Leviticus, Numbers, Deuteronomy, Joshua, Judges, Ruth, La1Samuel, La2Samuel, La1Kings, La2Kings,
		La1Chronicles, La2Chronicles, Ezra, Nehemiah, Esther, Job, Psalm, Proverbs, Ecclesiastes, SongsOfSolomon, Isaiah,
		Jeremiah, Lamentations, Ezekiel, Daniel, Hosea, Joel, Amos, Obadiah, Jonah, Micah, Nahum, Habakkuk, Zephaniah,
		Haggai, Zechariah, Malachi, Matthew, Mark, Luke, John, Acts, Romans, La1Corinthians, La2Corinthians, Galatians,
		Ephesians, Philippians, Colossians, La1Thessalonians, La2Thessalonians, La1Timothy, La2Timothy, Titus, Philemon,
		Hebrews, James, La1Peter, La2Peter, La1John, La2John, La3John, Jude, Revelation,
	}

	// The book table and the versification.
	internal static class BibleBooks
	{
		public const int Count = 66;

		public static string GetOsisId(int nBook) => s_books[nBook - 1].Osis;

		public static string GetName(int nBook) => s_books[nBook - 1].Name;

		public static string GetAbbreviation(int nBook) => s_books[nBook - 1].Abbreviation;

		public static int GetLastChapter(int nBook) => s_versification.GetLastChapter(nBook);

		public static int GetLastVerse(int nBook, int nChapter) => s_versification.GetLastVerse(nBook, nChapter);

		/// <summary>
		/// The book named by an OSIS id, an English name or abbreviation (case, spaces and periods ignored; "I", "II",
		/// "III" for 1, 2, 3), or a prefix that names one book alone; 0 for none.
		/// </summary>
		public static int FindBook(string strName)
		{
			string strKey = Normalize(strName);
			if (strKey.Length < 2)
				return 0;
			if (s_dictNames.TryGetValue(strKey, out int nBook))
				return nBook;
			int[] anMatches = s_books.Select((book, index) => new { Key = Normalize(book.Name), Number = index + 1 })
				.Where(x => x.Key.StartsWith(strKey, StringComparison.Ordinal)).Select(x => x.Number).ToArray();
			return anMatches.Length == 1 ? anMatches[0] : 0;
		}

		private static string Normalize(string strName)
		{
			string str = new string((strName ?? "").Where(ch => !char.IsWhiteSpace(ch) && ch != '.').ToArray()).ToLowerInvariant();
			if (str.StartsWith("iii", StringComparison.Ordinal))
				return "3" + str.Substring(3);
			if (str.StartsWith("ii", StringComparison.Ordinal))
				return "2" + str.Substring(2);
			if (str.StartsWith("i", StringComparison.Ordinal) && str.Length > 1 && !str.StartsWith("is", StringComparison.Ordinal))
				return "1" + str.Substring(1);
			return str;
		}

		private struct Book
		{
			public Book(string strOsis, string strName, string strAbbreviation, params string[] astrAliases)
			{
				Osis = strOsis;
				Name = strName;
				Abbreviation = strAbbreviation;
				Aliases = astrAliases;
			}

			public string Osis { get; }
			public string Name { get; }
			public string Abbreviation { get; }
			public string[] Aliases { get; }
		}

		static readonly Book[] s_books =
		{
			new Book("Gen", "Genesis", "Gen", "Gn"), new Book("Exod", "Exodus", "Exod", "Ex"), new Book("Lev", "Leviticus", "Lev"),
			new Book("Num", "Numbers", "Num"), new Book("Deut", "Deuteronomy", "Deut", "Dt"), new Book("Josh", "Joshua", "Josh"),
			new Book("Judg", "Judges", "Judg", "Jdg"), new Book("Ruth", "Ruth", "Ruth"), new Book("1Sam", "1 Samuel", "1 Sam"),
			new Book("2Sam", "2 Samuel", "2 Sam"), new Book("1Kgs", "1 Kings", "1 Kgs"), new Book("2Kgs", "2 Kings", "2 Kgs"),
			new Book("1Chr", "1 Chronicles", "1 Chr"), new Book("2Chr", "2 Chronicles", "2 Chr"), new Book("Ezra", "Ezra", "Ezra"),
			new Book("Neh", "Nehemiah", "Neh"), new Book("Esth", "Esther", "Esth"), new Book("Job", "Job", "Job"),
			new Book("Ps", "Psalms", "Ps", "Psalm", "Pss"), new Book("Prov", "Proverbs", "Prov"), new Book("Eccl", "Ecclesiastes", "Eccl", "Qoh"),
			new Book("Song", "Song of Solomon", "Song", "Song of Songs", "Canticles"), new Book("Isa", "Isaiah", "Isa"),
			new Book("Jer", "Jeremiah", "Jer"), new Book("Lam", "Lamentations", "Lam"), new Book("Ezek", "Ezekiel", "Ezek"),
			new Book("Dan", "Daniel", "Dan"), new Book("Hos", "Hosea", "Hos"), new Book("Joel", "Joel", "Joel"),
			new Book("Amos", "Amos", "Amos"), new Book("Obad", "Obadiah", "Obad"), new Book("Jonah", "Jonah", "Jonah"),
			new Book("Mic", "Micah", "Mic"), new Book("Nah", "Nahum", "Nah"), new Book("Hab", "Habakkuk", "Hab"),
			new Book("Zeph", "Zephaniah", "Zeph"), new Book("Hag", "Haggai", "Hag"), new Book("Zech", "Zechariah", "Zech"),
			new Book("Mal", "Malachi", "Mal"), new Book("Matt", "Matthew", "Matt", "Mt"), new Book("Mark", "Mark", "Mark", "Mk"),
			new Book("Luke", "Luke", "Luke", "Lk"), new Book("John", "John", "John", "Jn"), new Book("Acts", "Acts", "Acts"),
			new Book("Rom", "Romans", "Rom"), new Book("1Cor", "1 Corinthians", "1 Cor"), new Book("2Cor", "2 Corinthians", "2 Cor"),
			new Book("Gal", "Galatians", "Gal"), new Book("Eph", "Ephesians", "Eph"), new Book("Phil", "Philippians", "Phil"),
			new Book("Col", "Colossians", "Col"), new Book("1Thess", "1 Thessalonians", "1 Thess"),
			new Book("2Thess", "2 Thessalonians", "2 Thess"), new Book("1Tim", "1 Timothy", "1 Tim"), new Book("2Tim", "2 Timothy", "2 Tim"),
			new Book("Titus", "Titus", "Titus"), new Book("Phlm", "Philemon", "Phlm"), new Book("Heb", "Hebrews", "Heb"),
			new Book("Jas", "James", "Jas"), new Book("1Pet", "1 Peter", "1 Pet"), new Book("2Pet", "2 Peter", "2 Pet"),
			new Book("1John", "1 John", "1 John"), new Book("2John", "2 John", "2 John"), new Book("3John", "3 John", "3 John"),
			new Book("Jude", "Jude", "Jude"), new Book("Rev", "Revelation", "Rev"),
		};

		static readonly Dictionary<string, int> s_dictNames = CreateNames();

		static readonly ScrVers s_versification = ScrVers.English;

		private static Dictionary<string, int> CreateNames()
		{
			var dict = new Dictionary<string, int>();
			for (int nIndex = 0; nIndex < s_books.Length; nIndex++)
			{
				Book book = s_books[nIndex];
				foreach (string strName in new[] { book.Osis, book.Name, book.Abbreviation }.Concat(book.Aliases))
				{
					string strKey = Normalize(strName);
					if (!dict.ContainsKey(strKey))
						dict.Add(strKey, nIndex + 1);
				}
			}
			return dict;
		}
	}
}
