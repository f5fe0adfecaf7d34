// Stand-in for the maker's data types library (Sytato.DataTypes.Specific): the data types of lemmas, dictionary
// headwords, Bible knowledgebase articles and days of the year. Only what the guide sections (011) use.
using System;
using System.Globalization;
using Sytato.Utility;

namespace Sytato.DataTypes.Specific
{
	/// <summary>
	/// The data type of lemmas (dictionary forms of words) of one analysis (e.g. "lbs" for a lexicon's numbering).
	/// </summary>
	public class LemmaDataType : DataType
	{
		public LemmaDataType(string name)
			: base(name)
		{
		}

		/// <summary>
		/// The lemma of the language, with its analysis (null for none).
		/// </summary>
		public LemmaReference CreateReference(LanguageName language, string text, string analysis)
		{
			return new LemmaReference(this, language, text, analysis);
		}
	}

	/// <summary>
	/// A lemma: a word in its dictionary form, in a language.
	/// </summary>
	public class LemmaReference : DataTypeReference
	{
		public LemmaReference(LemmaDataType dataType, LanguageName language, string text, string analysis)
			: base(dataType)
		{
			Language = language;
			Text = text ?? throw new ArgumentNullException(nameof(text));
			Analysis = analysis;
		}

		public LanguageName Language { get; }

		/// <summary>
		/// The lemma's text.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// The analysis (lexical numbering) the lemma belongs to; null for none.
		/// </summary>
		public string Analysis { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is LemmaReference lemma && lemma.DataType == DataType && lemma.Language == Language && lemma.Text == Text && lemma.Analysis == Analysis;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Text) ^ Language.GetHashCode();
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			var lemma = (LemmaReference) other;
			int nCompare = string.CompareOrdinal(Language.ToString(), lemma.Language.ToString());
			if (nCompare == 0)
				nCompare = string.CompareOrdinal(Text, lemma.Text);
			return nCompare != 0 ? nCompare : string.CompareOrdinal(Analysis, lemma.Analysis);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Text;
		}
	}

	/// <summary>
	/// The data type of the articles of the Bible knowledgebase (people, places, things), named by id.
	/// </summary>
	public class BibleKnowledgebaseDataType : DataType
	{
		public BibleKnowledgebaseDataType()
			: base("BibleKnowledgebase")
		{
		}

		/// <summary>
		/// The reference of the article id.
		/// </summary>
		public BibleKnowledgebaseReference CreateReference(string id)
		{
			return new BibleKnowledgebaseReference(this, id);
		}
	}

	/// <summary>
	/// An article of the Bible knowledgebase.
	/// </summary>
	public class BibleKnowledgebaseReference : DataTypeReference
	{
		internal BibleKnowledgebaseReference(BibleKnowledgebaseDataType dataType, string id)
			: base(dataType)
		{
			Id = id ?? throw new ArgumentNullException(nameof(id));
		}

		public string Id { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is BibleKnowledgebaseReference reference && reference.Id == Id;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Id);
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			return string.CompareOrdinal(Id, ((BibleKnowledgebaseReference) other).Id);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Id;
		}
	}

	/// <summary>
	/// The data type of days of the year.
	/// </summary>
	public class YearMonthDayDataType : DataType
	{
		public YearMonthDayDataType()
			: base("YearMonthDay")
		{
		}

		public YearMonthDayReference CreateReference(int year, int month, int day)
		{
			return new YearMonthDayReference(this, new DateTime(year, month, day));
		}
	}

	/// <summary>
	/// A day of the year.
	/// </summary>
	public class YearMonthDayReference : DataTypeReference
	{
		internal YearMonthDayReference(YearMonthDayDataType dataType, DateTime date)
			: base(dataType)
		{
			Date = date.Date;
		}

		public DateTime Date { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is YearMonthDayReference reference && reference.Date == Date;
		}

		public override int GetHashCode()
		{
			return Date.GetHashCode();
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			return Date.CompareTo(((YearMonthDayReference) other).Date);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Date.ToString(style == DataTypeRenderStyle.Full || style == DataTypeRenderStyle.Long ? "MMMM d, yyyy" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}
}
