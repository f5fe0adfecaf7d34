/*
 * Builds a verse guide section that lists illustration topics for a Bible reference. DoWork
 * gathers candidate headwords from topical Bible milestones near the verse and from sermon-file
 * illustration topics. It then searches the headings of sermon illustration resources for each
 * headword and scans sermon-file illustration resources' topic-list milestones. Results collect
 * per headword in IllustrationSearchResult, are ranked by combined hit count, capped at MaxWords
 * and turned into ResourceLinkData. The searching runs on the thread pool, and the section's
 * display properties are set only after switching back to the sync context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Globalization;
using Sytato.SearchEngine;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Displays resources related to a particular verse
	/// </summary>
	[ObjectiveCVisible]
	public sealed class IllustrationsSection : ResourceWordsSection
	{
		#region Fields

		/// <summary>
		/// Serves both as the section's Name and as the name passed to
		/// ResourceWordSectionPreferences.
		/// </summary>
		private const string c_sectionName = "Illustrations";
		private readonly ResourceWordSectionPreferences m_preferences;

		private readonly LibraryIndex m_libraryIndex;
		private readonly PersonalBookIndex m_personalBookIndex;
		private readonly LibraryCatalog m_libraryCatalog;
		private readonly ResourceLists m_resourceLists;
		private readonly ResourceManager m_resourceManager;

		#endregion

		/// <summary>
		/// Unlike the private copy constructor, this one does not restore SelectedViewMode from
		/// preferences.
		/// </summary>
		public IllustrationsSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, PersonalBookIndex personalBookIndex, ResourceLists resourceLists, PreferencesSource userPreferences)
		{
			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
			m_libraryIndex = libraryIndex;
			m_personalBookIndex = personalBookIndex;
			m_resourceLists = resourceLists;
			m_preferences = new ResourceWordSectionPreferences(userPreferences, c_sectionName);
		}

		#region Implementation of property overrides of BaseGuideSectionPropertyOverrides

		/// <summary>
		/// Gets the name of the section.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
			get
			{
				return c_sectionName;
			}
		}

		public override string Title
		{
			get
			{
				return OurResources.GuidePanelIllustrationsSectionTitle;
			}
		}

		public override string Description
		{
			get
			{
				return OurResources.GuidePanelIllustrationsSectionDescription;
			}
		}

		public override string SortTitle
		{
			get
			{
				return OurResources.GuidePanelIllustrationsSectionTitle;
			}
		}

		#endregion

		#region Implementation of property overrides of GuideSection

		/// <summary>
		/// Gets the kind of guide sections.
		/// </summary>
		/// <value>The kind of guide sections.</value>
		public override GuideKeyKind Kind
		{
			get
			{
				// DoWork casts Key to BibleReferenceGuideKey, so this section only works with
				// verse keys.
				return GuideKeyKind.Verse;
			}
		}

		/// <summary>
		/// Gets the version of the guide section's schema.
		/// </summary>
		/// <value>
		/// The version of the guide section's schema.
		/// </value>
		public override int Version
		{
			get
			{
				return 1;
			}
		}

		protected override ResourceWordSectionPreferences Preferences
		{
			get
			{
				return m_preferences;
			}
		}

		#endregion

		/// <summary>
		/// Clones the data for use in another cloned GuideSection
		/// </summary>
		protected override GuideSection OnCopy()
		{
			// The copy shares the same service instances and the same preferences object as this
			// section.
			return new IllustrationsSection(this);
		}

		/// <summary>
		/// Returns a lazy iterator, so no work happens until the caller enumerates it.
		/// </summary>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		private IllustrationsSection(IllustrationsSection section)
		{
			m_resourceManager = section.m_resourceManager;
			m_libraryCatalog = section.m_libraryCatalog;
			m_libraryIndex = section.m_libraryIndex;
			m_personalBookIndex = section.m_personalBookIndex;
			m_resourceLists = section.m_resourceLists;
			m_preferences = section.m_preferences;

			// When the stored value does not parse as a ResourceWordsSectionViewMode, TryParse
			// yields null and DefaultViewMode is used.
			SelectedViewMode = m_preferences.ViewMode.GetValue().TryParse<ResourceWordsSectionViewMode>() ?? DefaultViewMode;
		}

		private static IEnumerable<AsyncAction> DoWork(IllustrationsSection section)
		{
			// StartWorking is disposed when the iterator finishes or is disposed early.
			using (section.StartWorking())
			{
				// The view models are created on the first run only, and later runs reuse them.
				if (section.CloudGenericViewModelWithBitmap == null)
					section.CloudGenericViewModelWithBitmap = new GenericViewModelWithBitmap();
				if (section.TagGenericViewModelWithBitmap == null)
					section.TagGenericViewModelWithBitmap = new GenericViewModelWithBitmap();
				
				// Fields are copied into locals before the thread-pool switch, and the code after
				// it uses only these locals until it switches back.
				BibleReference reference = ((BibleReferenceGuideKey)section.Key).Reference;
				LibraryIndex libraryIndex = section.m_libraryIndex;
				PersonalBookIndex personalBookIndex = section.m_personalBookIndex;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				ResourceManager resourceManager = section.m_resourceManager;
				ResourceLists resourceLists = section.m_resourceLists;

				yield return AsyncActions.SwitchToThreadPool;

				// Topical-Bible headwords come first, and Distinct keeps the first spelling it
				// sees. For example, with "Faith" then "faith", only "Faith" stays.
				List<string> headwords = GetHeadwords(reference, libraryIndex, resourceManager, resourceLists, AsyncWorkItem.Current)
					.Concat(SermonFileUtility.GetIllustrationTopics(reference, personalBookIndex, resourceManager, resourceLists, AsyncWorkItem.Current))
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.ToList();

				// These ids limit the heading search below to sermon illustration resources.
				List<string> illustrationsIds = resourceLists.GetSermonIllustrations(ResourceFieldSet.ResourceId)
					.Select(info => info.ResourceId)
					.ToList();

				Dictionary<string, IllustrationSearchResult> libraryFileResults = new Dictionary<string, IllustrationSearchResult>();
				foreach (string headword in headwords.UntilCanceled())
				{
					// Each word of the headword becomes a term restricted to the "heading" field,
					// and the terms together form one phrase query.
					QueryNode queryNode = new TermQueryNode(new PhraseQueryTerm(PhraseOrigin.UserGenerated,
						from w in WordBreaker.GetWords(headword, Culture.Current)
						select (QueryTerm) new TextQueryTerm(w.ToString(), fields: EnumerableUtility.Enumerate(new QueryTermFields(EnumerableUtility.Enumerate("heading"), default(QueryTermFieldMatch)))))
						);

					Query query = new Query(String.Empty, queryNode,
						new QueryRange(new ResourceListResourceRange(illustrationsIds)));

					IHitsByResourceSearcher searcher = new HitsByResourceLibrarySearcher(libraryIndex,
						Comparer<string>.Default, query);

					SearchResultSummary resultSummary;
					// A page size of Int32.MaxValue fetches every hit in one page.
					HitsByResourceResults results = searcher.GetResults(AsyncWorkItem.Current,
						resultIndex: 0,
						pageSize: Int32.MaxValue,
						summaryResult: out resultSummary);

					// A headword with no heading hits is skipped here but can still gain an entry
					// from sermon files below.
					if (resultSummary.HitCount == 0) continue;

					// Keys stay unique because the headwords were already deduplicated ignoring
					// case.
					libraryFileResults.Add(headword, new IllustrationSearchResult(headword, resultSummary.HitCount, results));
				}

				foreach (ResourceInfo resourceInfo in resourceLists.GetSermonFileIllustrations(new ResourceFieldSet(new[] { ResourceField.Title })))
				{
					Resource resource = resourceManager.OpenResource(resourceInfo.ResourceId);
					if (resource == null) continue;

					foreach (string headword in headwords.UntilCanceled())
					{
						// Only TopicList milestone indexes are searched, and the matches are
						// listed so they can be counted and reused.
						var headwordAndTopicMilestoneIndexResults = resource.MilestoneIndexes.Where(x => x.Kind == ResourceMilestoneKind.TopicList)
							.SelectMany(x => x.FindMilestones(new ResourceMilestoneQuery() { Headword = headword }))
							.ToList();

						if (headwordAndTopicMilestoneIndexResults.Count > 0)
						{
							// A headword with no heading hits gets an entry with HitCount 0 and
							// null search results. AddSermonFileIllustrations then raises the
							// count. For example, 3 heading hits plus 2 milestones give 5.
							libraryFileResults.GetOrAddValue(headword, word => new IllustrationSearchResult(word))
								.AddSermonFileIllustrations(headwordAndTopicMilestoneIndexResults
								.Select(x =>
								{
									var titleAndPosition = new
									{
										Title = resourceInfo.Title,
										Position = x.Range.TextRange.Position
									};

									return new ResourceLinkData(resourceInfo.ResourceId, titleAndPosition.Title, titleAndPosition.Position);
								})
									.ToList());
						}
					}
				}

				Dictionary<string, List<ResourceLinkData>> bibleDescriptions = new Dictionary<string, List<ResourceLinkData>>();
				IDictionary<string, string> resourceTitles = new Dictionary<string, string>();

				// Headwords are ranked by combined HitCount and only the top MaxWords are kept.
				// For example, if MaxWords were 2, counts 5, 9 and 1 would keep the 9 and the 5.
				foreach (IllustrationSearchResult hits in libraryFileResults.Values.OrderByDescending(r => r.HitCount).Take(MaxWords).UntilCanceled())
				{
					string headword = hits.Word;

					List<ResourceLinkData> headwordResult = bibleDescriptions.GetOrAddValue(headword, () => new List<ResourceLinkData>());

					// Entries created only from sermon files have null HitsByResourceResults.
					if (hits.HitsByResourceResults != null)
					{
						foreach (var resourceHits in hits.HitsByResourceResults.Resources.UntilCanceled())
						{
							string resourceId = resourceHits.ResourceId;

							// Titles are cached per resource id, including null for ids the
							// catalog does not know, so each id is looked up once.
							if (!resourceTitles.ContainsKey(resourceId))
							{
								ResourceInfo? resourceInfo = libraryCatalog.GetResourceInfo(resourceId, new ResourceFieldSet(new[] { ResourceField.Title }));
								resourceTitles[resourceId] = resourceInfo.HasValue ? resourceInfo.Value.Title : null;
							}

							string resourceTitle = resourceTitles[resourceId];

							Resource resource = resourceManager.OpenResource(resourceId);
							// Hits from resources without a catalog title, or that fail to open,
							// are dropped.
							if (resourceTitle == null || resource == null) continue;

							// Each hit offset is turned into a position and widened to its
							// enclosing block, so each link points at the block holding the hit.
							headwordResult.AddRange(
								from hit in resourceHits.Hits
								let rangeExpanded = resource.CreatePositionFromIndexedOffset(hit.Offset).TextRange.Expand(ResourceTextUnit.Block)
								select new ResourceLinkData(resourceId, resourceTitle, rangeExpanded.Position));
						}
					}

					headwordResult.AddRange(hits.SermonFileIllustrations);

					// Headwords that end up with no links are removed, so they never appear among
					// the words.
					if (headwordResult.Count == 0)
						bibleDescriptions.Remove(headword);
				}

				// Counts distinct resources across all headwords. For example, {A,B} and {B,C}
				// give 3. Every WeightedWord receives this same total.
				int resourceCount = bibleDescriptions.Values
					.SelectMany(result => result.Select(x => x.ResourceId))
					.Distinct()
					.Count();

				// Each word has a single variant, and its weight is the number of links for that
				// headword.
				ReadOnlyCollection<WeightedWord> weightedWords = bibleDescriptions
					.UntilCanceled()
					.Select(kvp => new WeightedWord(EnumerableUtility.Enumerate(new WordVariant(kvp.Key, kvp.Value.Count)), kvp.Value.Count, resourceCount)).ToList().AsReadOnly();

				// The section's properties are set only after returning to the sync context.
				yield return AsyncActions.SwitchToSyncContext;

				section.ResourceWords = bibleDescriptions.ToDictionary(kvp => kvp.Key, kvp => new ResourceLinkCollection(kvp.Value.Select(x => ResourceLink.Create(x.ResourceTitle, x.ResourceId, x.ResourcePosition)))).AsReadOnly();
				section.Words = weightedWords;
				section.CloudViewWords = weightedWords;

				// The first word follows bibleDescriptions' enumeration order, not a sort by
				// weight.
				WeightedWord topWord = weightedWords.FirstOrDefault();
				if (topWord != null)
				{
					section.WordSelectedBehavior.Execute(topWord);
				}

				// HasContent is false when no headword produced any link.
				section.HasContent = section.ResourceWords.Count > 0;

				section.TreeViewWords = null;
				section.UpdateTreeViewWords();
			}
		}

		/// <summary>
		/// Searches topical Bibles for the rendered verse, maps each hit to the milestone at that
		/// position in every milestone index, and collects those milestones' headwords into a set,
		/// so duplicates collapse and order is not kept. The search itself runs with
		/// WorkState.None, so only the loops below observe cancellation through state.
		/// </summary>
		private static IEnumerable<string> GetHeadwords(BibleReference reference, LibraryIndex libraryIndex, ResourceManager resourceManager, ResourceLists resourceLists, IWorkState state)
		{
			// If the long rendering were "John 3:16", the query text would be "<John 3:16>".
			string verseQuery = "<{0}>".FormatInvariant(DataTypeUtility.RenderCurrentCulture(reference, DataTypeRenderStyle.Long));

			IEnumerable<string> topicalBibleIds = resourceLists.GetTopicalBibles(new ResourceFieldSet(new[] { ResourceField.ResourceId })).Select(i => i.ResourceId);

			BasicQueryBuilder builder = new BasicQueryBuilder();
			Query query = builder.BuildQuery(verseQuery, new QueryRange(new ResourceListResourceRange(topicalBibleIds)), new TextMatchSettings
			{
				CaseSensitivity = CaseSensitivity.CaseSensitive,
				LanguageInfo = new LanguageInfo(Culture.Current.LanguageName),
				TextMatch = TextMatch.None
			});

			IHitsByResourceSearcher searcher = new HitsByResourceLibrarySearcher(libraryIndex, Comparer<string>.Default, query);

			SearchResultSummary resultSummary;
			HitsByResourceResults results = searcher.GetResults(WorkState.None, 0, Int32.MaxValue, out resultSummary);

			HashSet<string> found = new HashSet<string>();
			foreach (ResourceHitsSearchResult result in results.Resources.UntilCanceled(state))
			{
				Resource resource;
				// The handle returned by OpenResource is disposed at the end of the block, and a
				// null resource is skipped.
				using (resourceManager.OpenResource(result.ResourceId, out resource))
				{
					if (resource == null) continue;

					foreach (ResourceHitSearchResult hit in result.Hits.UntilCanceled(state))
					{
						foreach (ResourceMilestoneIndex index in resource.MilestoneIndexes)
						{
							ResourcePosition position = resource.CreatePositionFromIndexedOffset(hit.Offset);

							ResourceMilestone milestone = index.GetMilestoneAtPosition(position);
							// EmptyIfNull covers milestones without headwords, and
							// single-character headwords are excluded.
							if (milestone != null) found.AddRange(milestone.Headwords.EmptyIfNull().Where(x => x.Length > 1));
						}
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Accumulates, for one headword, its heading-search hits and its sermon-file links.
		/// HitCount sums both kinds.
		/// </summary>
		private class IllustrationSearchResult
		{
			private readonly List<ResourceLinkData> m_sermonFileIllustrations;
			/// <summary>
			/// The wrapper is created once over the list, so it reflects illustrations added later.
			/// </summary>
			private readonly ReadOnlyCollection<ResourceLinkData> m_sermonFileIllustrationsReadOnly;

			public IllustrationSearchResult(string word, int hitCount, HitsByResourceResults hitsByResourceResults) : this(word)
			{
				HitCount = hitCount;
				HitsByResourceResults = hitsByResourceResults;
			}

			/// <summary>
			/// Leaves HitCount at 0 and HitsByResourceResults null, which DoWork checks before
			/// reading the hits.
			/// </summary>
			public IllustrationSearchResult(string word)
			{
				Word = word;
				m_sermonFileIllustrations = new List<ResourceLinkData>();
				m_sermonFileIllustrationsReadOnly = m_sermonFileIllustrations.AsReadOnly();
			}

			public string Word { get; private set; }
			public int HitCount { get; private set; }
			public HitsByResourceResults HitsByResourceResults { get; private set; }

			public ReadOnlyCollection<ResourceLinkData> SermonFileIllustrations
			{
				get
				{
					return m_sermonFileIllustrationsReadOnly;
				}
			}

			/// <summary>
			/// Count is read before the items are added, so HitCount rises by exactly the number
			/// added.
			/// </summary>
			public void AddSermonFileIllustrations(ICollection<ResourceLinkData> sermonFileIllustrations)
			{
				HitCount += sermonFileIllustrations.Count;
				m_sermonFileIllustrations.AddRange(sermonFileIllustrations);
			}
		}

		/// <summary>
		/// Holds link data built on the thread pool. DoWork turns it into ResourceLink objects
		/// after switching back to the sync context.
		/// </summary>
		private class ResourceLinkData
		{
			public ResourceLinkData(string resourceId, string resourceTitle, ResourcePosition position)
			{
				ResourceId = resourceId;
				ResourceTitle = resourceTitle;
				ResourcePosition = position;
			}

			public string ResourceId { get; private set; }
			public string ResourceTitle { get; private set; }
			public ResourcePosition ResourcePosition { get; private set; }
		}
	}
}
