/*
 * Builds the section in two stages. OnStartWork runs DoWork, which on the thread pool finds the
 * passage's primary Bible, picks a language and asks for up to twenty lemmas, then stores the
 * Bible, language and words on the sync context. Those stored values are what a later selection
 * relies on: setting SelectedWord searches that Bible's text of the passage for the word and
 * publishes the verses where it occurs. Clear drops the results and the Bible, and export writes
 * the words as one comma-separated paragraph.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.PericopeSets;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A passage-guide section: the lemmas that matter most in the passage, weighed against the pericopes around it
	/// (see ImportantWordsSectionUtility), read from the Bible the passage opens in first. Selecting a word shows the
	/// verses of the passage with the word marked.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class ImportantWordsSection : GuideSection
	{
		/// <summary>
		/// The upper bound passed to the lemma lookup; the section may show fewer words.
		/// </summary>
		private const int c_nMaxWords = 20;

		public static readonly string WordsProperty = ExpressionUtility.GetPropertyName((ImportantWordsSection s) => s.Words);
		public static readonly string SelectedWordProperty = ExpressionUtility.GetPropertyName((ImportantWordsSection s) => s.SelectedWord);
		public static readonly string VerseResultsProperty = ExpressionUtility.GetPropertyName((ImportantWordsSection s) => s.VerseResults);

		private readonly ResourceManager m_resourceManager;
		private readonly ResourceLists m_resourceLists;
		private readonly LibraryCatalog m_libraryCatalog;
		private readonly LibraryIndex m_libraryIndex;
		private readonly KeyLinkManager m_keyLinkManager;
		private readonly ReverseInterlinearManager m_reverseInterlinearManager;
		private readonly RichTextContentExtractor m_extractor;

		/// <summary>
		/// These come from one DoWork run, so a selection searches the same Bible, in the same
		/// language, that the words were read from.
		/// </summary>
		private ReadOnlyCollection<WeightedLemma> m_collWords;
		private WeightedLemma m_selectedWord;
		private ReadOnlyCollection<ImportantWordsVerseResult> m_collVerseResults;
		private Resource m_resourceBible;
		private LanguageName m_language;

		public ImportantWordsSection(ResourceManager resourceManager, ResourceLists resourceLists, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex,
			KeyLinkManager keyLinkManager, ReverseInterlinearManager reverseInterlinearManager, RichTextContentExtractor extractor)
		{
			// Four services are required; the catalog, index and reverse-interlinear manager are
			// stored as given without a check.
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");
			if (resourceLists == null)
				throw new ArgumentNullException("resourceLists");
			if (keyLinkManager == null)
				throw new ArgumentNullException("keyLinkManager");
			if (extractor == null)
				throw new ArgumentNullException("extractor");

			m_resourceManager = resourceManager;
			m_resourceLists = resourceLists;
			m_libraryCatalog = libraryCatalog;
			m_libraryIndex = libraryIndex;
			m_keyLinkManager = keyLinkManager;
			m_reverseInterlinearManager = reverseInterlinearManager;
			m_extractor = extractor;
		}

		public override string Name { get { return "ImportantWords"; } }

		public override string Title { get { return OurResources.GuidePanelImportantWordsSectionTitle; } }

		public override string Description { get { return OurResources.GuidePanelImportantWordsSectionDescription; } }

		public override string SortTitle { get { return OurResources.GuidePanelImportantWordsSectionTitle; } }

		public override GuideKeyKind Kind { get { return GuideKeyKind.BibleReference; } }

		public override int Version { get { return 1; } }

		/// <summary>
		/// The important lemmas, heaviest first.
		/// </summary>
		public ReadOnlyCollection<WeightedLemma> Words
		{
			get { return m_collWords; }
			private set { SetPropertyField(WordsProperty, value, ref m_collWords); }
		}

		/// <summary>
		/// The word whose verses are shown; setting it finds them.
		/// </summary>
		public WeightedLemma SelectedWord
		{
			get { return m_selectedWord; }
			set
			{
				// Results are rebuilt only when the value actually changes; null clears them
				// instead of searching.
				if (SetPropertyField(SelectedWordProperty, value, ref m_selectedWord))
					VerseResults = value == null ? null : CreateVerseResults(value);
			}
		}

		/// <summary>
		/// The verses of the passage with the selected word marked.
		/// </summary>
		public ReadOnlyCollection<ImportantWordsVerseResult> VerseResults
		{
			get { return m_collVerseResults; }
			private set { SetPropertyField(VerseResultsProperty, value, ref m_collVerseResults); }
		}

		/// <summary>
		/// A copy gets the same services but none of this section's words, selection or results.
		/// </summary>
		protected override GuideSection OnCopy()
		{
			return new ImportantWordsSection(m_resourceManager, m_resourceLists, m_libraryCatalog, m_libraryIndex, m_keyLinkManager, m_reverseInterlinearManager, m_extractor);
		}

		/// <summary>
		/// The selection field is cleared directly, which bypasses the setter, so no SelectedWord
		/// notice fires; VerseResults and Words still notify. The language is left as it was.
		/// </summary>
		protected override void Clear()
		{
			m_selectedWord = null;
			VerseResults = null;
			Words = null;
			m_resourceBible = null;
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		/// <summary>
		/// Writes the heading, then the words in their Words order joined by commas (three lemmas
		/// give "a, b, c"), then the notes. The word paragraph is left out when there are no words.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			if (Words != null)
			{
				using (listElements.AddScopedElement(new RichTextParagraph()))
					listElements.Add(new RichTextRun { Text = string.Join(", ", Words.Select(w => w.Lemma.Text)) });
			}
			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
			return listElements;
		}

		private ReadOnlyCollection<ImportantWordsVerseResult> CreateVerseResults(WeightedLemma word)
		{
			var key = (BibleReferenceGuideKey)Key;
			// With no Bible from the last run, or a lemma with no surface word, the result is an
			// empty collection rather than null.
			if (m_resourceBible == null || string.IsNullOrEmpty(word.Word))
				return ListUtility.CreateReadOnlyCollection<ImportantWordsVerseResult>();

			// Each stretch of the passage's text in the Bible gives one verse result, with every
			// occurrence of the word in it as a hit.
			var listResults = new List<ImportantWordsVerseResult>();
			foreach (ResourceTextRange range in m_resourceBible.CreateTextRangesFromReference(key.Reference))
			{
				// Only runs are kept, so the offsets found below count run text alone.
				string strText = string.Concat(range.GetRichTextContent(WorkState.None).OfType<RichTextRun>().Select(run => run.Text));
				var listSegments = new List<PreviewSegment>();
				// Case-insensitive under the current culture, and each search starts just past the
				// last hit, so hits never overlap; for example, the word 'an' in 'An anvil' gives
				// hits at 0 and 3.
				for (int nIndex = strText.IndexOf(word.Word, StringComparison.CurrentCultureIgnoreCase); nIndex >= 0; nIndex = strText.IndexOf(word.Word, nIndex + word.Word.Length, StringComparison.CurrentCultureIgnoreCase))
					listSegments.Add(new PreviewSegment(range.IndexedOffset + nIndex, word.Word.Length));
				// A range with no hit adds no result.
				if (listSegments.Count != 0)
					listResults.Add(new ImportantWordsVerseResult(key.Reference, m_resourceBible, listSegments, m_keyLinkManager, m_language));
			}
			return listResults.AsReadOnly();
		}

		/// <summary>
		/// Everything runs inside StartWorking. The lookups happen on the pool, and only the
		/// section fields are written back on the sync context.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(ImportantWordsSection section)
		{
			using (section.StartWorking())
			{
				BibleReference reference = ((BibleReferenceGuideKey)section.Key).Reference;
				KeyLinkManager keyLinkManager = section.m_keyLinkManager;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				ResourceLists resourceLists = section.m_resourceLists;
				RichTextContentExtractor extractor = section.m_extractor;

				yield return AsyncActions.SwitchToThreadPool;

				// The Bible is the one the passage opens in first; the words are read in its language.
				ResourceMilestoneRange range = keyLinkManager.GetPrimaryKeyLinkDestination(AsyncWorkItem.Current, new KeyLinkQuery(reference));
				// With no primary destination, the Bible, the info and the words all stay null.
				Resource resourceBible = range == null ? null : range.Resource;
				ResourceInfo? info = resourceBible == null ? null : libraryCatalog.GetResourceInfo(resourceBible.ResourceId, ResourceFieldSet.Title);
				// Takes the Bible's first catalog language. When there is no catalog info or no
				// language list, it takes the current culture's language; an empty list gives the
				// default LanguageName.
				LanguageName language = info.HasValue && info.Value.Languages != null ? info.Value.Languages.FirstOrDefault() : Globalization.Culture.Current.LanguageName;

				ReadOnlyCollection<WeightedLemma> collWords = resourceBible == null ? null :
					ImportantWordsSectionUtility.GetImportantLemmas(reference, language, resourceBible, resourceLists, extractor, c_nMaxWords, AsyncWorkItem.Current);

				yield return AsyncActions.SwitchToSyncContext;

				// The Bible and language are stored with the words so that CreateVerseResults
				// searches the text the words came from.
				section.m_resourceBible = resourceBible;
				section.m_language = language;
				section.Words = collWords;
				section.Subtitle = info.HasValue ? info.Value.Title : null;
				// False when no Bible was found or when no lemma came back.
				section.HasContent = collWords != null && collWords.Count != 0;
			}
		}
	}
}
