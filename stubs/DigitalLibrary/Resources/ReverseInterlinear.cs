// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Resources.ReverseInterlinear):
// a reverse interlinear, the alignment of a translation's words with the original words behind them, verse by verse,
// as tests fill it; the joined lemmas and translations are read off that alignment. Lemma lists with glosses and roots.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Morph;
using Sytato.DataTypes.Specific;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Resources.ReverseInterlinear
{
	/// <summary>
	/// A column of an alignment.
	/// </summary>
	public abstract class TextAlignmentColumnBase
	{
	}

	/// <summary>
	/// A cell that refers to words given in another column (where a translation moves words).
	/// </summary>
	public abstract class TextAlignmentCellReferenceBase
	{
	}

	/// <summary>
	/// An original word.
	/// </summary>
	public sealed class TextAlignmentOriginalWord
	{
		public TextAlignmentOriginalWord(string form, string suffix, int versePosition, IEnumerable<LemmaReference> lemmas, IEnumerable<MorphReference> morphCodes, StringReference wordNumber)
		{
			Form = form;
			Suffix = suffix;
			VersePosition = versePosition;
			Lemmas = (lemmas ?? Enumerable.Empty<LemmaReference>()).ToList().AsReadOnly();
			MorphCodes = (morphCodes ?? Enumerable.Empty<MorphReference>()).ToList().AsReadOnly();
			WordNumber = wordNumber;
		}

		public string Form { get; }

		/// <summary>
		/// What follows the word (a space, punctuation).
		/// </summary>
		public string Suffix { get; }

		/// <summary>
		/// The place of the word in its verse.
		/// </summary>
		public int VersePosition { get; }

		public ReadOnlyCollection<LemmaReference> Lemmas { get; }

		public ReadOnlyCollection<MorphReference> MorphCodes { get; }

		public StringReference WordNumber { get; }
	}

	/// <summary>
	/// A word of the translation.
	/// </summary>
	public sealed class TextAlignmentTranslationWord
	{
		public TextAlignmentTranslationWord(string value)
		{
			Value = value;
			ValueRichText = new List<RichTextElement> { new RichTextRun { Text = value } }.AsReadOnly();
		}

		public string Value { get; }

		public ReadOnlyCollection<RichTextElement> ValueRichText { get; }
	}

	/// <summary>
	/// A translation word with the original words behind it.
	/// </summary>
	public sealed class TextAlignmentContainer : TextAlignmentColumnBase
	{
		public TextAlignmentContainer(int firstDocumentPosition, IEnumerable<TextAlignmentOriginalWord> originalWords, TextAlignmentTranslationWord translationWord, bool isPrimary = true)
		{
			FirstDocumentPosition = firstDocumentPosition;
			IsPrimary = isPrimary;
			m_originalWords = originalWords.ToList().AsReadOnly();
			TranslationLine = translationWord;
		}

		/// <summary>
		/// False for a container that repeats words shown in another (where a translation word stands for several
		/// original words).
		/// </summary>
		public bool IsPrimary { get; }

		/// <summary>
		/// The position of the translation word in the translation's text.
		/// </summary>
		public int FirstDocumentPosition { get; }

		/// <summary>
		/// The original words, or a reference to them elsewhere.
		/// </summary>
		public object OriginalLine => m_originalWords;

		/// <summary>
		/// The translation word, or null.
		/// </summary>
		public object TranslationLine { get; }

		/// <summary>
		/// The original words (all of them, or only those whose form is given when the flag is false).
		/// </summary>
		public IEnumerable<TextAlignmentOriginalWord> GetOriginalWords(bool includeAll)
		{
			return includeAll ? m_originalWords : m_originalWords.Where(w => !string.IsNullOrEmpty(w.Form));
		}

		readonly ReadOnlyCollection<TextAlignmentOriginalWord> m_originalWords;
	}

	public static class TextAlignmentContainerUtility
	{
		public static IEnumerable<TextAlignmentOriginalWord> GetOriginalWords(TextAlignmentContainer container)
		{
			return container.GetOriginalWords(true);
		}

		public static IEnumerable<TextAlignmentOriginalWord> GetOriginalWords(TextAlignmentContainer container, bool includeAll)
		{
			return container.GetOriginalWords(includeAll);
		}
	}

	/// <summary>
	/// Lemmas that together translate to a word, with the verses where they do.
	/// </summary>
	public sealed class ReverseInterlinearJoinedLemmaResult
	{
		public ReverseInterlinearJoinedLemmaResult(ReadOnlyCollection<LemmaReference> lemmas, ReadOnlyCollection<DataTypeReference> references)
		{
			Lemmas = lemmas;
			References = references;
		}

		public ReadOnlyCollection<LemmaReference> Lemmas { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }
	}

	/// <summary>
	/// Translation words that together translate a lemma, with the verses where they do.
	/// </summary>
	public sealed class ReverseInterlinearJoinedTranslationResult
	{
		public ReverseInterlinearJoinedTranslationResult(ReadOnlyCollection<string> translationWords, ReadOnlyCollection<DataTypeReference> occurrences)
		{
			TranslationWords = translationWords;
			Occurrences = occurrences;
		}

		public ReadOnlyCollection<string> TranslationWords { get; }

		public ReadOnlyCollection<DataTypeReference> Occurrences { get; }
	}

	/// <summary>
	/// A reverse interlinear.
	/// </summary>
	public class ReverseInterlinearResource : Resource
	{
		public ReverseInterlinearResource(string resourceId, string associatedResourceId, LanguageName translationLanguage, IEnumerable<LanguageName> originalLanguages)
			: base(resourceId)
		{
			m_associatedResourceId = associatedResourceId;
			TranslationLanguage = translationLanguage;
			OriginalLanguages = originalLanguages.ToList().AsReadOnly();
		}

		public LanguageName TranslationLanguage { get; }

		public ReadOnlyCollection<LanguageName> OriginalLanguages { get; }

		/// <summary>
		/// The lemma analysis of each original language.
		/// </summary>
		public Dictionary<LanguageName, string> Analyses { get; } = new Dictionary<LanguageName, string>();

		/// <summary>
		/// Adds the alignment of a verse.
		/// </summary>
		public void AddVerse(BibleReference verse, IEnumerable<TextAlignmentColumnBase> columns)
		{
			m_verses.Add(Tuple.Create(verse, columns.ToList().AsReadOnly()));
		}

		/// <summary>
		/// The id of the translation the interlinear aligns.
		/// </summary>
		public string GetAssociatedResourceId()
		{
			return m_associatedResourceId;
		}

		public string GetAnalysisForLanguage(LanguageName language)
		{
			string analysis;
			return Analyses.TryGetValue(language, out analysis) ? analysis : null;
		}

		/// <summary>
		/// The columns of the verses the reference covers, in order.
		/// </summary>
		public ReadOnlyCollection<TextAlignmentColumnBase> GetTextAlignment(IWorkState workState, DataTypeReference reference)
		{
			return m_verses.Where(v => ReferencesIntersect(v.Item1, reference)).SelectMany(v => v.Item2).ToList().AsReadOnly();
		}

		/// <summary>
		/// The ranges the interlinear covers: one for each book, from its first verse to its last.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> GetReferenceSupersets()
		{
			return m_verses.Select(v => v.Item1).GroupBy(v => v.FirstBook)
				.Select(g => (DataTypeReference) g.Key.DataType.CreateReferenceRange(g.Min(), g.Select(v => (BibleReference) v.LastVerse).Max())).ToList().AsReadOnly();
		}

		/// <summary>
		/// The number of translation words in the verses the reference covers.
		/// </summary>
		public int GetTranslationWordCount(BibleReference reference)
		{
			return GetTextAlignment(WorkState.None, reference).OfType<TextAlignmentContainer>().Count(c => c.TranslationLine is TextAlignmentTranslationWord);
		}

		/// <summary>
		/// The lemmas behind each translation word equal to the word (ignoring case), grouped by the lemmas, with the
		/// verses.
		/// </summary>
		public IEnumerable<ReverseInterlinearJoinedLemmaResult> GetJoinedLemmasForTranslation(IWorkState workState, string word)
		{
			return (from verse in m_verses
				from container in verse.Item2.OfType<TextAlignmentContainer>()
				let translation = container.TranslationLine as TextAlignmentTranslationWord
				where translation != null && string.Equals(translation.Value, word, StringComparison.CurrentCultureIgnoreCase)
				let lemmas = container.GetOriginalWords(true).SelectMany(w => w.Lemmas).ToList()
				where lemmas.Count != 0
				group (DataTypeReference) verse.Item1 by string.Join("|", lemmas.Select(l => l.Language + ":" + l.Text)) into g
				select new ReverseInterlinearJoinedLemmaResult(FindLemmas(g.Key), g.ToList().AsReadOnly())).ToList();
		}

		/// <summary>
		/// The translation words that stand for the lemma, grouped by the words, with the verses.
		/// </summary>
		public IEnumerable<ReverseInterlinearJoinedTranslationResult> GetJoinedTranslationsForLemma(IWorkState workState, LemmaReference lemma)
		{
			return (from verse in m_verses
				from container in verse.Item2.OfType<TextAlignmentContainer>()
				let translation = container.TranslationLine as TextAlignmentTranslationWord
				where translation != null && container.GetOriginalWords(true).Any(w => w.Lemmas.Any(l => l.Text == lemma.Text && l.Language == lemma.Language))
				group (DataTypeReference) verse.Item1 by translation.Value into g
				select new ReverseInterlinearJoinedTranslationResult(new List<string> { g.Key }.AsReadOnly(), g.ToList().AsReadOnly())).ToList();
		}

		ReadOnlyCollection<LemmaReference> FindLemmas(string key)
		{
			return (from verse in m_verses
				from container in verse.Item2.OfType<TextAlignmentContainer>()
				let lemmas = container.GetOriginalWords(true).SelectMany(w => w.Lemmas).ToList()
				where string.Join("|", lemmas.Select(l => l.Language + ":" + l.Text)) == key
				select lemmas.AsReadOnly()).First();
		}

		readonly string m_associatedResourceId;
		readonly List<Tuple<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>>> m_verses = new List<Tuple<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>>>();
	}

	/// <summary>
	/// A lemma of a lemma list, with its glosses and roots.
	/// </summary>
	public sealed class Lemma
	{
		public Lemma(LemmaReference reference, IEnumerable<string> glosses, IEnumerable<string> roots)
		{
			Reference = reference;
			Glosses = (glosses ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
			Roots = (roots ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
		}

		public LemmaReference Reference { get; }

		public string LemmaText => Reference.Text;

		public ReadOnlyCollection<string> Glosses { get; }

		public ReadOnlyCollection<string> Roots { get; }
	}

	/// <summary>
	/// A list of lemmas.
	/// </summary>
	public sealed class LemmaListResource : Resource
	{
		public LemmaListResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<Lemma> Lemmas { get; } = new List<Lemma>();
	}

	public static class LemmaListResourceUtility
	{
		/// <summary>
		/// The entry of the lemma in the first list that has it, or null.
		/// </summary>
		public static Lemma GetLemmaData(this LemmaReference lemma, IEnumerable<LemmaListResource> lists, IWorkState workState)
		{
			return lists.SelectMany(list => list.Lemmas).FirstOrDefault(l => l.Reference.Text == lemma.Text && l.Reference.Language == lemma.Language);
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.GrammaticalRelationships
{
	/// <summary>
	/// A use of a word in a grammatical relationship: the words of the hit, the words marked, the verses.
	/// </summary>
	public sealed class GrammaticalHit
	{
		public GrammaticalHit(string grammaticalCase, IEnumerable<DataTypeReference> hits, IEnumerable<DataTypeReference> marks, IEnumerable<BibleReference> references)
		{
			Case = grammaticalCase;
			Hits = hits.ToList().AsReadOnly();
			Marks = marks.ToList().AsReadOnly();
			References = references.ToList().AsReadOnly();
		}

		public string Case { get; }

		public ReadOnlyCollection<DataTypeReference> Hits { get; }

		public ReadOnlyCollection<DataTypeReference> Marks { get; }

		public ReadOnlyCollection<BibleReference> References { get; }
	}

	/// <summary>
	/// The hits of a word in one context (as subject, as object...).
	/// </summary>
	public sealed class GrammaticalContext
	{
		public GrammaticalContext(string title, IEnumerable<GrammaticalHit> hits)
		{
			Title = title;
			Hits = hits.ToList().AsReadOnly();
		}

		public string Title { get; }

		public ReadOnlyCollection<GrammaticalHit> Hits { get; }
	}

	/// <summary>
	/// A word related to the looked-up word, with its hits.
	/// </summary>
	public sealed class GrammaticalRelatedWord
	{
		public GrammaticalRelatedWord(LemmaReference lemma, IEnumerable<GrammaticalHit> hits)
		{
			Lemma = lemma;
			Hits = hits.ToList().AsReadOnly();
		}

		public LemmaReference Lemma { get; }

		public ReadOnlyCollection<GrammaticalHit> Hits { get; }
	}

	/// <summary>
	/// The words related to the looked-up word as one constituent (subject, object...).
	/// </summary>
	public sealed class GrammaticalConstituent
	{
		public GrammaticalConstituent(string displayText, IEnumerable<GrammaticalRelatedWord> relatedWords)
		{
			DisplayText = displayText;
			RelatedWords = relatedWords.ToList().AsReadOnly();
		}

		public string DisplayText { get; }

		public ReadOnlyCollection<GrammaticalRelatedWord> RelatedWords { get; }
	}

	/// <summary>
	/// A preposition and its uses with the looked-up word.
	/// </summary>
	public sealed class GrammaticalPreposition
	{
		public GrammaticalPreposition(LemmaReference lemma, string grammaticalCase, IEnumerable<GrammaticalHit> usages)
		{
			Lemma = lemma;
			Case = grammaticalCase;
			Usages = usages.ToList().AsReadOnly();
		}

		public LemmaReference Lemma { get; }

		public string Case { get; }

		public ReadOnlyCollection<GrammaticalHit> Usages { get; }
	}

	/// <summary>
	/// A resource of grammatical relationships, keyed by lemma text.
	/// </summary>
	public sealed class GrammaticalRelationshipsResource : Resource
	{
		public GrammaticalRelationshipsResource(string resourceId, string associatedResourceId, string analysis)
			: base(resourceId)
		{
			m_associatedResourceId = associatedResourceId;
			Analysis = analysis;
		}

		/// <summary>
		/// The lemma analysis the resource is keyed by.
		/// </summary>
		public string Analysis { get; }

		public Dictionary<string, List<GrammaticalContext>> Contexts { get; } = new Dictionary<string, List<GrammaticalContext>>();

		public Dictionary<string, List<GrammaticalConstituent>> Constituents { get; } = new Dictionary<string, List<GrammaticalConstituent>>();

		public Dictionary<string, List<GrammaticalPreposition>> Prepositions { get; } = new Dictionary<string, List<GrammaticalPreposition>>();

		public string GetAssociatedResourceId()
		{
			return m_associatedResourceId;
		}

		public ReadOnlyCollection<GrammaticalContext> GetLemmaHitsByContext(LemmaReference lemma, IWorkState workState)
		{
			return Get(Contexts, lemma);
		}

		public ReadOnlyCollection<GrammaticalConstituent> GetLemmaHitsByConstituent(LemmaReference lemma, IWorkState workState)
		{
			return Get(Constituents, lemma);
		}

		public ReadOnlyCollection<GrammaticalPreposition> GetLemmaHitsByPreposition(LemmaReference lemma, IWorkState workState)
		{
			return Get(Prepositions, lemma);
		}

		static ReadOnlyCollection<T> Get<T>(Dictionary<string, List<T>> dictionary, LemmaReference lemma)
		{
			List<T> list;
			return (dictionary.TryGetValue(lemma.Text, out list) ? list : new List<T>()).AsReadOnly();
		}

		readonly string m_associatedResourceId;
	}

	public static class GrammaticalHitUtility
	{
		/// <summary>
		/// The resource a hit's verse is shown in: a reverse interlinear's translation, else the resource itself.
		/// </summary>
		public static string GetAssociatedResourceId(Resource resource, BibleReference reference)
		{
			var interlinear = resource as ReverseInterlinear.ReverseInterlinearResource;
			return interlinear != null ? interlinear.GetAssociatedResourceId() : resource.ResourceId;
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.LiteraryTyping
{
	/// <summary>
	/// A literary type (genre) of a passage, at a level of the genre hierarchy.
	/// </summary>
	public sealed class LiteraryType
	{
		/// <summary>
		/// Orders types by their passage, then by level (outer first).
		/// </summary>
		public static IComparer<LiteraryType> HierarchyComparer { get; } = Comparer<LiteraryType>.Create((a, b) =>
		{
			int compare = Comparer<DataTypeReference>.Default.Compare(a.Reference, b.Reference);
			return compare != 0 ? compare : a.Level.CompareTo(b.Level);
		});

		public LiteraryType(DataTypeReference reference, DataTypeReference genreReference, int level)
		{
			Reference = reference;
			GenreReference = genreReference;
			Level = level;
		}

		public DataTypeReference Reference { get; }

		public DataTypeReference GenreReference { get; }

		public int Level { get; }
	}

	/// <summary>
	/// A resource of literary types.
	/// </summary>
	public sealed class LiteraryTypingResource : Resource
	{
		public LiteraryTypingResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<LiteraryType> Types { get; } = new List<LiteraryType>();

		/// <summary>
		/// The names of the data types the resource's references are in.
		/// </summary>
		public List<string> DataTypeNames { get; } = new List<string>();

		public ReadOnlyCollection<LiteraryType> GetLiteraryTypes(DataTypeReference reference)
		{
			return Types.Where(t => ReferencesIntersect(t.Reference, reference)).OrderBy(t => t, LiteraryType.HierarchyComparer).ToList().AsReadOnly();
		}

		public IEnumerable<string> GetDataTypeNames(DataTypeReference reference)
		{
			return DataTypeNames.ToList();
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.PreachingThemes
{
	public sealed class PreachingTheme
	{
		public PreachingTheme(string name, IEnumerable<DataTypeReference> keyVerses)
		{
			Name = name;
			KeyVerses = keyVerses.ToList().AsReadOnly();
		}

		public string Name { get; }

		public ReadOnlyCollection<DataTypeReference> KeyVerses { get; }

		/// <summary>
		/// The articles on the theme.
		/// </summary>
		public List<PreachingThemeResourceReference> Resources { get; } = new List<PreachingThemeResourceReference>();
	}

	/// <summary>
	/// An article on a theme.
	/// </summary>
	public sealed class PreachingThemeResourceReference
	{
		public PreachingThemeResourceReference(string resourceId, string articleId, ResourceRelevance relevance)
		{
			ResourceId = resourceId;
			ArticleId = articleId;
			Relevance = relevance;
		}

		public string ResourceId { get; }

		public string ArticleId { get; }

		public ResourceRelevance Relevance { get; }
	}

	public sealed class PreachingThemesResource : Resource
	{
		public PreachingThemesResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<PreachingTheme> Themes { get; } = new List<PreachingTheme>();

		public ReadOnlyCollection<PreachingTheme> GetThemesByKeyVerses(BibleReference reference)
		{
			return Themes.Where(t => t.KeyVerses.Any(v => ReferencesIntersect(v, reference))).ToList().AsReadOnly();
		}

		public IEnumerable<PreachingThemeResourceReference> GetResourcesForTheme(PreachingTheme theme)
		{
			return theme.Resources.ToList();
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.Pronunciations
{
	/// <summary>
	/// How a word is said.
	/// </summary>
	public sealed class Pronunciation
	{
		public Pronunciation(LemmaReference lemma, string resourceId, string audioName)
		{
			Lemma = lemma;
			ResourceId = resourceId;
			AudioName = audioName;
		}

		public LemmaReference Lemma { get; }

		public LanguageName Language => Lemma.Language;

		public string ResourceId { get; }

		public string AudioName { get; }
	}

	/// <summary>
	/// A resource of pronunciations.
	/// </summary>
	public sealed class PronunciationsResource : Resource
	{
		public PronunciationsResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<Pronunciation> Pronunciations { get; } = new List<Pronunciation>();

		public IEnumerable<Pronunciation> GetPronunciations(LemmaReference lemma)
		{
			return Pronunciations.Where(p => p.Lemma.Text == lemma.Text && p.Lemma.Language == lemma.Language).ToList();
		}
	}

	public static class PronunciationUtility
	{
		/// <summary>
		/// The first pronunciation of the lemma in the pronunciation resources of the catalog, or null.
		/// </summary>
		public static Pronunciation GetPronunciation(Sytato.Utility.Preferences.PreferencesSource preferences, LibraryCatalog libraryCatalog, ResourceManager resourceManager, LemmaReference lemma)
		{
			return libraryCatalog.GetResourcesByResourceType("lbx.pronunciations", ResourceFieldSet.ResourceId)
				.Select(info => resourceManager.OpenResource<PronunciationsResource>(info.ResourceId)).Where(r => r != null)
				.SelectMany(r => r.GetPronunciations(lemma)).FirstOrDefault();
		}

		/// <summary>
		/// Plays the pronunciation. The stand-in has no audio device, so nothing can be played: false.
		/// </summary>
		public static bool PlayPronunciation(Pronunciation pronunciation, ResourceManager resourceManager)
		{
			return false;
		}
	}
}

namespace Sytato.DigitalLibrary.Resources.Excerpts
{
	/// <summary>
	/// An excerpt of a resource on a passage.
	/// </summary>
	public sealed class Excerpt
	{
		public Excerpt(string id, IEnumerable<RichTextElement> title, IEnumerable<RichTextElement> content, IEnumerable<RichTextElement> citation, DataTypeReference reference)
		{
			Id = id;
			Title = title.ToList().AsReadOnly();
			Content = content.ToList().AsReadOnly();
			Citation = citation.ToList().AsReadOnly();
			Reference = reference;
		}

		public string Id { get; }

		public ReadOnlyCollection<RichTextElement> Title { get; }

		public ReadOnlyCollection<RichTextElement> Content { get; }

		public ReadOnlyCollection<RichTextElement> Citation { get; }

		public DataTypeReference Reference { get; }
	}

	/// <summary>
	/// A resource of excerpts.
	/// </summary>
	public sealed class ExcerptsResource : Resource
	{
		public ExcerptsResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<Excerpt> Excerpts { get; } = new List<Excerpt>();

		public IEnumerable<Excerpt> GetExcerpts(LibraryCatalog libraryCatalog, ResourceManager resourceManager, BibleReference reference, int maxCount)
		{
			return Excerpts.Where(e => e.Reference != null && ReferencesIntersect(e.Reference, reference)).Take(maxCount).ToList();
		}

		public IEnumerable<Excerpt> GetExcerptsByFullText(LibraryCatalog libraryCatalog, ResourceManager resourceManager, string text, int maxCount, IWorkState workState)
		{
			return Excerpts.Where(e => string.Concat(e.Content.OfType<RichTextRun>().Select(r => r.Text)).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).Take(maxCount).ToList();
		}
	}
}
