// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Utility): the words of a
// resource's text with their lemmas and morphology (content units), pericope sets, Bible text, and the services the
// host hands the sections. Plain: the units and sets are what the test or example registers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Morph;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.Resources.PericopeSets;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// The services of the host that the sections use.
	/// </summary>
	public partial interface IDigitalLibraryServices
	{
		DocumentManager DocumentManager { get; }
		LicenseManager LicenseManager { get; }
		ResourceCollectionManager ResourceCollectionManager { get; }
		ResourceLists ResourceLists { get; }
		RichTextContentExtractor RichTextContentExtractor { get; }
		TransliterationManager TransliterationManager { get; }
		UserPreferencesManager UserPreferencesManager { get; }
		VersifiedResourceManager VersifiedResourceManager { get; }
	}

	/// <summary>
	/// The user's preferences.
	/// </summary>
	public sealed class UserPreferencesManager
	{
		public UserPreferencesManager(PreferencesSource userPreferences)
		{
			UserPreferences = userPreferences;
		}

		public PreferencesSource UserPreferences { get; }
	}

	/// <summary>
	/// The Bibles that share a versification, as collections.
	/// </summary>
	public sealed class VersifiedResourceManager
	{
		public List<ResourceCollectionInfo> Collections { get; } = new List<ResourceCollectionInfo>();

		public ReadOnlyCollection<ResourceCollectionInfo> GetCollections(DataType dataType, IWorkState workState)
		{
			return Collections.AsReadOnly();
		}
	}

	/// <summary>
	/// One word (or a few joined words) of a resource's text, with what is known of each word.
	/// </summary>
	public sealed class RichTextContentUnitOld
	{
		public RichTextContentUnitOld(RichTextRun run, ReadOnlyCollection<RichTextContentWordData> contentData, Culture culture)
		{
			RichTextRun = run;
			ContentData = contentData;
			Culture = culture;
		}

		public RichTextRun RichTextRun { get; }

		public ReadOnlyCollection<RichTextContentWordData> ContentData { get; }

		public Culture Culture { get; }

		public string Tag => RichTextRun.Tag;
	}

	/// <summary>
	/// What is known of one word: its lemma, morphology and word number, among the references given.
	/// </summary>
	public sealed class RichTextContentWordData
	{
		public RichTextContentWordData(string tag, List<DataTypeReference> references)
		{
			Tag = tag;
			References = references.Where(r => r != null).ToList().AsReadOnly();
		}

		public string Tag { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }

		public LemmaReference Lemma => References.OfType<LemmaReference>().FirstOrDefault();

		public MorphReference Morphology => References.OfType<MorphReference>().FirstOrDefault();

		public StringReference WordNumber => References.OfType<StringReference>().FirstOrDefault();
	}

	/// <summary>
	/// One word of a resource's text as the newer extractor gives it.
	/// </summary>
	public sealed class RichTextContentUnit
	{
		public RichTextContentUnit(IEnumerable<string> fields, LanguageName language, IEnumerable<string> words, IEnumerable<RichTextContentPart> parts)
		{
			Fields = fields.ToList().AsReadOnly();
			Language = language;
			Words = words.ToList().AsReadOnly();
			Parts = parts.ToList().AsReadOnly();
		}

		/// <summary>
		/// The fields of the text the word is in ("bible", for example).
		/// </summary>
		public ReadOnlyCollection<string> Fields { get; }

		public LanguageName Language { get; }

		public ReadOnlyCollection<string> Words { get; }

		public ReadOnlyCollection<RichTextContentPart> Parts { get; }
	}

	/// <summary>
	/// A part of a word, with its lemma.
	/// </summary>
	public sealed class RichTextContentPart
	{
		public RichTextContentPart(LemmaReference primaryLemma)
		{
			PrimaryLemma = primaryLemma;
		}

		public LemmaReference PrimaryLemma { get; }
	}

	/// <summary>
	/// The text a content extractor reads.
	/// </summary>
	public sealed class RichTextContentSource
	{
		RichTextContentSource(ResourceTextRange textRange)
		{
			TextRange = textRange;
		}

		public ResourceTextRange TextRange { get; }

		public static RichTextContentSource FromTextRange(ResourceTextRange textRange)
		{
			return new RichTextContentSource(textRange);
		}
	}

	/// <summary>
	/// What a content extractor leaves out.
	/// </summary>
	public sealed class RichTextContentExtractorSettings
	{
		public bool ExcludeAutomaticPeoplePlacesThings { get; set; }

		public bool ExcludeReverseInterlinears { get; set; }
	}

	/// <summary>
	/// The words of resources' text, as the test or example registers them for the references the text covers.
	/// </summary>
	public sealed class RichTextContentExtractor
	{
		/// <summary>
		/// Registers the words of a resource's text for a reference.
		/// </summary>
		public void AddUnits(string resourceId, DataTypeReference reference, IEnumerable<RichTextContentUnit> units)
		{
			m_units.Add(Tuple.Create(resourceId, reference, units.ToList().AsReadOnly()));
		}

		/// <summary>
		/// Registers the words of a resource's text for a reference, in the older form.
		/// </summary>
		public void AddUnitsOld(string resourceId, DataTypeReference reference, IEnumerable<RichTextContentUnitOld> units)
		{
			m_unitsOld.Add(Tuple.Create(resourceId, reference, units.ToList().AsReadOnly()));
		}

		/// <summary>
		/// The words of the source's text: those registered for the references of the articles it covers.
		/// </summary>
		public IEnumerable<RichTextContentUnit> ExtractUnits(RichTextContentSource source, IWorkState workState, RichTextContentExtractorSettings settings)
		{
			var range = source.TextRange;
			var references = range.Resource.Articles.Where(a => a.Offset < range.End.Offset && a.End > range.Start.Offset).SelectMany(a => a.References).ToList();
			return m_units.Where(x => x.Item1 == range.Resource.ResourceId && references.Any(r => Resource.ReferencesIntersect(r, x.Item2))).SelectMany(x => x.Item3).ToList();
		}

		/// <summary>
		/// The words of the resource's text for the reference.
		/// </summary>
		public IEnumerable<RichTextContentUnitOld> ExtractUnitsOld(IWorkState workState, string resourceId, DataTypeReference reference)
		{
			return m_unitsOld.Where(x => x.Item1 == resourceId && Resource.ReferencesIntersect(x.Item2, reference)).SelectMany(x => x.Item3).ToList();
		}

		readonly List<Tuple<string, DataTypeReference, ReadOnlyCollection<RichTextContentUnit>>> m_units = new List<Tuple<string, DataTypeReference, ReadOnlyCollection<RichTextContentUnit>>>();
		readonly List<Tuple<string, DataTypeReference, ReadOnlyCollection<RichTextContentUnitOld>>> m_unitsOld = new List<Tuple<string, DataTypeReference, ReadOnlyCollection<RichTextContentUnitOld>>>();
	}

	/// <summary>
	/// A lemma with the word it stands under.
	/// </summary>
	public sealed class WordLemma
	{
		public WordLemma(LemmaReference lemma, string word)
		{
			Lemma = lemma;
			Word = word;
		}

		public LemmaReference Lemma { get; }

		public string Word { get; }
	}

	/// <summary>
	/// Picks the important lemmas of a passage.
	/// </summary>
	public static class WeightedWordUtility
	{
		/// <summary>
		/// The lemmas of the first passage weighted by how often they stand in it against how many of the passages
		/// (the first and its context) hold them, heaviest first, at most the given number.
		/// </summary>
		public static IEnumerable<WeightedLemma> GetImportantLemmas(List<List<WordLemma>> passages, Culture culture, int maxWords)
		{
			if (passages.Count == 0)
				return Enumerable.Empty<WeightedLemma>();
			return passages[0].GroupBy(x => x.Lemma)
				.Select(group =>
				{
					int passagesHolding = passages.Count(p => p.Any(x => Equals(x.Lemma, group.Key)));
					double weight = group.Count() * Math.Log((passages.Count + 1.0) / passagesHolding);
					return new WeightedLemma(group.Key, group.First().Word, weight, group.Count());
				})
				.OrderByDescending(x => x.Weight)
				.Take(maxWords)
				.ToList();
		}
	}

	/// <summary>
	/// Reads Bible text.
	/// </summary>
	public static class BibleUtility
	{
		/// <summary>
		/// The plain text of the resource for the reference.
		/// </summary>
		public static string GetBibleTextForReference(Resource resource, DataTypeReference reference, IWorkState workState)
		{
			return string.Join(" ", resource.CreateTextRangesFromReference(reference)
				.Select(range => string.Concat(range.GetRichTextContent(workState).OfType<RichTextRun>().Select(run => run.Text))));
		}
	}

	/// <summary>
	/// Text ranges of a resource, and titles.
	/// </summary>
	public static partial class ResourceUtility
	{
		public static IEnumerable<ResourceTextRange> CreateTextRangesFromReference(Resource resource, DataTypeReference reference)
		{
			return resource.CreateTextRangesFromReference(reference);
		}

		/// <summary>
		/// The initials of the title's words when the title has no abbreviation ("Sample English Bible" gives "SEB").
		/// </summary>
		public static string SimulateAbbreviatedTitleIfNecessary(this string title)
		{
			if (string.IsNullOrEmpty(title))
				return title;
			var words = title.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return words.Length == 1 ? title : string.Concat(words.Where(w => char.IsLetterOrDigit(w[0])).Select(w => char.ToUpperInvariant(w[0])));
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.PericopeSets
{
	/// <summary>
	/// A lemma with its weight in a passage.
	/// </summary>
	public sealed class WeightedLemma
	{
		public WeightedLemma(LemmaReference lemma, string word, double weight, int count)
		{
			Lemma = lemma;
			Word = word;
			Weight = weight;
			Count = count;
		}

		public LemmaReference Lemma { get; }

		public string Word { get; }

		public double Weight { get; }

		public int Count { get; }
	}
}
