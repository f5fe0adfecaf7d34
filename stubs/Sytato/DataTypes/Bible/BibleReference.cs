// Stand-in for the maker's data types library (Sytato.DataTypes.Bible): Bible data types and references (a book, a
// chapter, a verse or a range of them) that parse, compare, intersect, step through books, chapters and verses, and
// render themselves. Only what the guide sections (011) need: every Bible data type uses the English versification,
// so converting between Bible data types keeps book, chapter and verse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sytato.RichText;

namespace Sytato.DataTypes.Bible
{
	/// <summary>
	/// The parts of a Bible reference.
	/// </summary>
	public enum BibleReferenceParts
	{
		Book,
		Chapter,
		Verse,
	}

	/// <summary>
	/// How verse numbers are shown when a reference is rendered.
	/// </summary>
	public enum BibleVerseNumberStyle
	{
		Plain,
		Parentheses,
	}

	/// <summary>
	/// A Bible data type (a versification of the Bible).
	/// </summary>
	public class BibleDataType : DataType
	{
		public BibleDataType(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Bible references convert to every Bible data type.
		/// </summary>
		public override bool CanConvertReferencesTo(DataType dataType)
		{
			return dataType is BibleDataType;
		}

		/// <summary>
		/// The range from the first verse of the start to the last verse of the end.
		/// </summary>
		public BibleReference CreateReferenceRange(BibleReference start, BibleReference end)
		{
			if (start == null)
				throw new ArgumentNullException(nameof(start));
			if (end == null)
				throw new ArgumentNullException(nameof(end));
			BibleVerse verseStart = start.FirstVerse.m_start;
			BibleVerse verseEnd = end.LastVerse.m_start;
			if (verseEnd.CompareTo(verseStart) < 0)
				throw new ArgumentException("The end comes before the start.", nameof(end));
			return verseStart.Equals(verseEnd) ? new BibleReferencePoint(this, verseStart) : new BibleReference(this, verseStart, verseEnd);
		}

		protected internal override ParsedReferenceCollection ParseReferences(string text)
		{
			return BibleReferenceParser.Parse(this, text);
		}
	}

	/// <summary>
	/// A reference to a book, a chapter, a verse or a range of them.
	/// </summary>
	public class BibleReference : DataTypeReference, IComparable<BibleReference>
	{
		internal BibleReference(BibleDataType dataType, BibleVerse start, BibleVerse end)
			: base(dataType)
		{
			m_start = start;
			m_end = end;
		}

		/// <summary>
		/// The Bible data type of the reference.
		/// </summary>
		public new BibleDataType DataType => (BibleDataType) base.DataType;

		/// <summary>
		/// The first verse of the reference.
		/// </summary>
		public BibleReferencePoint FirstVerse => Point(m_start.Resolve(true));

		/// <summary>
		/// The last verse of the reference.
		/// </summary>
		public BibleReferencePoint LastVerse => Point(m_end.Resolve(false));

		/// <summary>
		/// The first verse (as a point of the range).
		/// </summary>
		public BibleReferencePoint StartPoint => FirstVerse;

		/// <summary>
		/// The last verse (as a point of the range).
		/// </summary>
		public BibleReferencePoint EndPoint => LastVerse;

		/// <summary>
		/// The chapter of the first verse.
		/// </summary>
		public BibleReference FirstChapter => Chapter(m_start.Resolve(true));

		/// <summary>
		/// The chapter of the last verse.
		/// </summary>
		public BibleReference LastChapter => Chapter(m_end.Resolve(false));

		/// <summary>
		/// The book of the first verse.
		/// </summary>
		public BibleReference FirstBook => Book(m_start.Book);

		/// <summary>
		/// The book of the last verse.
		/// </summary>
		public BibleReference LastBook => Book(m_end.Book);

		/// <summary>
		/// The verse after the last verse; null after the end of the Bible.
		/// </summary>
		public BibleReferencePoint NextVerse
		{
			get
			{
				BibleVerse verse = m_end.Resolve(false);
				if (verse.Verse < BibleBooks.GetLastVerse(verse.Book, verse.Chapter))
					return Point(new BibleVerse(verse.Book, verse.Chapter, verse.Verse + 1));
				BibleReference chapterNext = Chapter(verse).NextChapter;
				return chapterNext?.FirstVerse;
			}
		}

		/// <summary>
		/// The chapter after the chapter of the last verse; null after the last chapter of the Bible.
		/// </summary>
		public BibleReference NextChapter
		{
			get
			{
				BibleVerse verse = m_end.Resolve(false);
				if (verse.Chapter < BibleBooks.GetLastChapter(verse.Book))
					return Chapter(new BibleVerse(verse.Book, verse.Chapter + 1, 1));
				if (verse.Book < BibleBooks.Count)
					return Chapter(new BibleVerse(verse.Book + 1, 1, 1));
				return null;
			}
		}

		/// <summary>
		/// The canonical number of the first book (Genesis = 1 ... Revelation = 66).
		/// </summary>
		public int GetCanonicalBookNumber()
		{
			return m_start.Book;
		}

		/// <summary>
		/// The number of verses from the first verse to the last.
		/// </summary>
		public int GetVerseCount()
		{
			int nCount = 0;
			for (BibleReferencePoint verse = FirstVerse, last = LastVerse; verse != null && verse <= last; verse = verse.NextVerse)
				nCount++;
			return nCount;
		}

		/// <summary>
		/// The books of the range, each as a reference of this reference's data type.
		/// </summary>
		public IEnumerable<BibleReference> EnumerateBooks(BibleReference range)
		{
			if (range == null)
				throw new ArgumentNullException(nameof(range));
			for (int nBook = range.m_start.Book; nBook <= range.m_end.Book; nBook++)
				yield return new BibleReference(DataType, new BibleVerse(nBook, 0, 0), new BibleVerse(nBook, 0, 0));
		}

		/// <summary>
		/// The references of the Bible data type; the same books, chapters and verses (one versification).
		/// </summary>
		public new IEnumerable<BibleReference> ConvertTo(DataType dataType)
		{
			return base.ConvertTo(dataType).Cast<BibleReference>();
		}

		/// <summary>
		/// True if the references share a verse.
		/// </summary>
		public bool Intersects(BibleReference other)
		{
			return other != null && FirstVerse.m_start.CompareTo(other.LastVerse.m_start) <= 0 && other.FirstVerse.m_start.CompareTo(LastVerse.m_start) <= 0;
		}

		/// <summary>
		/// The reference in OSIS form, e.g. "John.3.16", "Gen.1-Gen.2", "Rom.8.28-Rom.8.30".
		/// </summary>
		public string GetOsisString()
		{
			string strStart = m_start.ToOsis();
			return m_start.Equals(m_end) ? strStart : strStart + "-" + m_end.ToOsis();
		}

		/// <summary>
		/// The reference down to the part, e.g. "John 3" for <see cref="BibleReferenceParts.Chapter"/>.
		/// </summary>
		public string ToString(BibleReferenceParts parts)
		{
			BibleVerse start = m_start.Truncate(parts);
			BibleVerse end = m_end.Truncate(parts);
			return Render(start, end, DataTypeRenderStyle.Full, null);
		}

		/// <summary>
		/// The reference as rich text (a link to it) with the verse numbers in the style.
		/// </summary>
		public IEnumerable<RichTextElement> RenderRichTextCurrentCulture(BibleVerseNumberStyle style)
		{
			string strText = Render(DataTypeRenderStyle.Abbreviated, null);
			if (style == BibleVerseNumberStyle.Parentheses)
				strText = "(" + strText + ")";
			yield return new RichTextReference { Reference = this, IsLink = true };
			yield return new RichTextRun { Text = strText };
			yield return new RichTextEndElement();
		}

		public int CompareTo(BibleReference other)
		{
			return base.CompareTo(other);
		}

		public override bool Equals(DataTypeReference other)
		{
			return other is BibleReference reference && reference.DataType == DataType && reference.m_start.Equals(m_start) && reference.m_end.Equals(m_end);
		}

		public override int GetHashCode()
		{
			return (m_start.GetHashCode() * 31) ^ m_end.GetHashCode();
		}

		public static bool operator <(BibleReference left, BibleReference right) => Compare(left, right) < 0;
		public static bool operator <=(BibleReference left, BibleReference right) => Compare(left, right) <= 0;
		public static bool operator >(BibleReference left, BibleReference right) => Compare(left, right) > 0;
		public static bool operator >=(BibleReference left, BibleReference right) => Compare(left, right) >= 0;

		protected override IEnumerable<DataTypeReference> ConvertToCore(DataType dataType)
		{
			yield return m_start.Equals(m_end) && m_start.Verse != 0
				? new BibleReferencePoint((BibleDataType) dataType, m_start)
				: new BibleReference((BibleDataType) dataType, m_start, m_end);
		}

		protected internal override DataTypeReference MergeWith(DataTypeReference next)
		{
			var reference = next as BibleReference;
			if (reference == null || reference.DataType != DataType)
				return null;
			BibleReferencePoint verseAfter = NextVerse;
			if (!Intersects(reference) && (verseAfter == null || verseAfter != reference.FirstVerse))
				return null;
			return DataType.CreateReferenceRange(FirstVerse, LastVerse >= reference.LastVerse ? LastVerse : reference.LastVerse);
		}

		protected override DataTypeReferenceRangeComparison CompareToRangeCore(DataTypeReference other)
		{
			var reference = (BibleReference) other;
			return new DataTypeReferenceRangeComparison(Math.Sign(FirstVerse.m_start.CompareTo(reference.FirstVerse.m_start)), Intersects(reference));
		}

		protected override bool IntersectsCore(DataTypeReference other)
		{
			return Intersects((BibleReference) other);
		}

		/// <summary>
		/// By first verse, then (the wider reference first) by last verse.
		/// </summary>
		protected override int CompareToCore(DataTypeReference other)
		{
			var reference = (BibleReference) other;
			int nCompare = FirstVerse.m_start.CompareTo(reference.FirstVerse.m_start);
			return nCompare != 0 ? nCompare : reference.LastVerse.m_start.CompareTo(LastVerse.m_start);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Render(m_start, m_end, style, previous as BibleReference);
		}

		private static int Compare(BibleReference left, BibleReference right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null) ? 0 : -1;
			return left.CompareTo(right);
		}

		// E.g. "Genesis 1:1–3", "Gen 1:1–2:3", "John 3", "Psalm 23"; after a previous reference in the same book the
		// book is left out, and in the same chapter the chapter too.
		private static string Render(BibleVerse start, BibleVerse end, DataTypeRenderStyle style, BibleReference previous)
		{
			bool bAbbreviated = style != DataTypeRenderStyle.Full && style != DataTypeRenderStyle.Long && style != DataTypeRenderStyle.Detailed &&
				style != DataTypeRenderStyle.Label && style != DataTypeRenderStyle.Literary && style != DataTypeRenderStyle.NamesOnly &&
				style != DataTypeRenderStyle.ResourceNameOnly;
			var sb = new StringBuilder();
			BibleVerse? last = previous?.m_end;
			bool bSameBook = last.HasValue && last.Value.Book == start.Book && start.Chapter != 0;
			bool bSameChapter = bSameBook && last.Value.Chapter == start.Chapter && last.Value.Verse != 0 && start.Verse != 0;
			if (style == DataTypeRenderStyle.VerseNumberOnly && start.Verse != 0)
				bSameChapter = bSameBook = true;

			if (!bSameBook)
				sb.Append(BookName(start, bAbbreviated));
			if (!bSameChapter && start.Chapter != 0)
			{
				if (!bSameBook)
					sb.Append(' ');
				sb.Append(start.Chapter.ToString(CultureInfo.InvariantCulture));
				if (start.Verse != 0)
					sb.Append(':');
			}
			if (start.Verse != 0)
				sb.Append(start.Verse.ToString(CultureInfo.InvariantCulture));

			if (!end.Equals(start))
			{
				sb.Append('–');
				if (end.Book != start.Book)
				{
					sb.Append(BookName(end, bAbbreviated));
					if (end.Chapter != 0)
						sb.Append(' ');
				}
				if (end.Chapter != 0 && (end.Book != start.Book || end.Chapter != start.Chapter || start.Verse == 0))
				{
					sb.Append(end.Chapter.ToString(CultureInfo.InvariantCulture));
					if (end.Verse != 0)
						sb.Append(':');
				}
				if (end.Verse != 0)
					sb.Append(end.Verse.ToString(CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		private static string BookName(BibleVerse verse, bool bAbbreviated)
		{
			if (bAbbreviated)
				return BibleBooks.GetAbbreviation(verse.Book);
			return verse.Book == (int) CanonicalBibleBookNumber.Psalm && verse.Chapter != 0 ? "Psalm" : BibleBooks.GetName(verse.Book);
		}

		private BibleReferencePoint Point(BibleVerse verse)
		{
			return new BibleReferencePoint(DataType, verse);
		}

		private BibleReference Chapter(BibleVerse verse)
		{
			var chapter = new BibleVerse(verse.Book, verse.Chapter, 0);
			return new BibleReference(DataType, chapter, chapter);
		}

		private BibleReference Book(int nBook)
		{
			var book = new BibleVerse(nBook, 0, 0);
			return new BibleReference(DataType, book, book);
		}

		internal readonly BibleVerse m_start;
		internal readonly BibleVerse m_end;
	}

	/// <summary>
	/// A reference to one verse.
	/// </summary>
	public sealed class BibleReferencePoint : BibleReference
	{
		internal BibleReferencePoint(BibleDataType dataType, BibleVerse verse)
			: base(dataType, verse, verse)
		{
		}
	}

	/// <summary>
	/// Helpers for Bible references.
	/// </summary>
	public static class BibleReferenceUtility
	{
		/// <summary>
		/// Each verse from the first verse of the start to the last verse of the end.
		/// </summary>
		public static IEnumerable<BibleReference> EnumerateVerses(BibleReference start, BibleReference end)
		{
			BibleReferencePoint last = end.LastVerse;
			for (BibleReferencePoint verse = start.FirstVerse; verse != null && verse <= last; verse = verse.NextVerse)
				yield return verse;
		}
	}

	// A book, chapter and verse; a chapter or verse of 0 is not given (a whole book or chapter).
	internal struct BibleVerse : IEquatable<BibleVerse>, IComparable<BibleVerse>
	{
		public BibleVerse(int nBook, int nChapter, int nVerse)
		{
			Book = nBook;
			Chapter = nChapter;
			Verse = nVerse;
		}

		public int Book { get; }

		public int Chapter { get; }

		public int Verse { get; }

		// The first (or last) verse that this book or chapter covers.
		public BibleVerse Resolve(bool bFirst)
		{
			int nChapter = Chapter != 0 ? Chapter : bFirst ? 1 : BibleBooks.GetLastChapter(Book);
			int nVerse = Verse != 0 ? Verse : bFirst ? 1 : BibleBooks.GetLastVerse(Book, nChapter);
			return new BibleVerse(Book, nChapter, nVerse);
		}

		public BibleVerse Truncate(BibleReferenceParts parts)
		{
			return new BibleVerse(Book, parts == BibleReferenceParts.Book ? 0 : Chapter, parts == BibleReferenceParts.Verse ? Verse : 0);
		}

		public string ToOsis()
		{
			string str = BibleBooks.GetOsisId(Book);
			if (Chapter != 0)
				str += "." + Chapter.ToString(CultureInfo.InvariantCulture);
			if (Verse != 0)
				str += "." + Verse.ToString(CultureInfo.InvariantCulture);
			return str;
		}

		public bool Equals(BibleVerse other)
		{
			return Book == other.Book && Chapter == other.Chapter && Verse == other.Verse;
		}

		public override bool Equals(object obj)
		{
			return obj is BibleVerse other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (Book << 20) | (Chapter << 10) | Verse;
		}

		public int CompareTo(BibleVerse other)
		{
			int nCompare = Book.CompareTo(other.Book);
			if (nCompare == 0)
				nCompare = Chapter.CompareTo(other.Chapter);
			return nCompare != 0 ? nCompare : Verse.CompareTo(other.Verse);
		}
	}
}
