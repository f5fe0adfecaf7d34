// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.GuideTransactions): the keys a
// guide is opened for and the query pieces the sections hand to the host. Plain data holders.
using System.Collections.Generic;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.GuideTransactions
{
	/// <summary>
	/// Which kind of guide a key (and a section) belongs to. The sections name the passage kind and the word kind in
	/// several ways; each of those names is the same value here, so that the sections of one guide stay together.
	/// None is named only by the collection and commentary sections, which read a Bible reference key: it is the
	/// passage kind too.
	/// </summary>
	public enum GuideKeyKind
	{
		BibleReference,
		Word,
		None = BibleReference,
		Scripture = BibleReference,
		Bible = BibleReference,
		Default = BibleReference,
		Normal = BibleReference,
		Verse = BibleReference,
		BibleHandout = BibleReference,
		BibleReferenceGuideKey = BibleReference,
		BibleDensity = BibleReference,
		Lemma = Word,
	}

	/// <summary>
	/// The key a guide is opened for.
	/// </summary>
	public abstract class GuideKey
	{
		/// <summary>
		/// The kind of guide the key opens.
		/// </summary>
		public abstract GuideKeyKind Kind { get; }

		/// <summary>
		/// The language of the key (of the resource a passage was taken from, or of the word).
		/// </summary>
		public abstract LanguageName Language { get; }
	}

	/// <summary>
	/// The key of a passage guide: a Bible reference, with the resource and language it was taken from.
	/// </summary>
	public sealed class BibleReferenceGuideKey : GuideKey
	{
		public BibleReferenceGuideKey(BibleReference reference, string sourceResourceId = null, LanguageName language = default(LanguageName))
		{
			Reference = reference;
			SourceResourceId = sourceResourceId;
			Language = language;
		}

		/// <inheritdoc />
		public override GuideKeyKind Kind => GuideKeyKind.BibleReference;

		/// <summary>
		/// The passage.
		/// </summary>
		public BibleReference Reference { get; }

		/// <summary>
		/// The resource the passage was taken from, or null.
		/// </summary>
		public string SourceResourceId { get; }

		/// <summary>
		/// The language of that resource.
		/// </summary>
		public override LanguageName Language { get; }
	}

	/// <summary>
	/// The key of a word study: a word and/or a lemma, with the resource and word number it was taken from.
	/// </summary>
	public sealed class WordGuideKey : GuideKey
	{
		/// <summary>
		/// Creates a key for a word alone.
		/// </summary>
		public static WordGuideKey Create(string word, LanguageName language)
		{
			return new WordGuideKey { Word = word, WordLanguage = language };
		}

		/// <inheritdoc />
		public override GuideKeyKind Kind => GuideKeyKind.Word;

		/// <summary>
		/// The word as it stands in the text, or null.
		/// </summary>
		public string Word { get; set; }

		/// <summary>
		/// The lemma, or null.
		/// </summary>
		public LemmaReference Lemma { get; set; }

		/// <summary>
		/// The language of the word.
		/// </summary>
		public override LanguageName Language => m_language;

		/// <summary>
		/// Sets the language of the word.
		/// </summary>
		public LanguageName WordLanguage
		{
			set { m_language = value; }
		}

		LanguageName m_language;

		/// <summary>
		/// The resource the word was taken from, or null.
		/// </summary>
		public string SourceResourceId { get; set; }

		/// <summary>
		/// The word number of the word in its resource, or null.
		/// </summary>
		public DataTypeReference WordNumber { get; set; }
	}
}

namespace Sytato.DigitalLibrary
{
	using Sytato.DataTypes;

	/// <summary>
	/// Which resources a key-link priority query may return.
	/// </summary>
	public sealed class KeyLinkPriorityQuery
	{
		public KeyLinkPriorityQuery(DataType dataType)
		{
			DataType = dataType;
		}

		public KeyLinkPriorityQuery(Sytato.Utility.LanguageName language)
		{
			Language = language;
		}

		/// <summary>
		/// The data type the resources are asked for, or null.
		/// </summary>
		public DataType DataType { get; }

		/// <summary>
		/// The headword language the resources are asked for.
		/// </summary>
		public Sytato.Utility.LanguageName Language { get; }

		/// <summary>
		/// The resources the answer is limited to, or null.
		/// </summary>
		public ResourceFilter ResourceLimit { get; set; }
	}

	/// <summary>
	/// A filter of resources.
	/// </summary>
	public sealed class ResourceFilter
	{
		/// <summary>
		/// The resources the filter lets through.
		/// </summary>
		public ResourceFilterRules IncludeRules { get; set; }
	}

	/// <summary>
	/// The records and collections a filter lets through.
	/// </summary>
	public sealed class ResourceFilterRules
	{
		/// <summary>
		/// Record ids of the resources.
		/// </summary>
		public IEnumerable<long> RecordIds { get; set; }

		/// <summary>
		/// Names of the resource collections.
		/// </summary>
		public IEnumerable<string> ResourceCollections { get; set; }
	}
}
