/*
 * Builds a guide section that lists upcoming dated readings from lectionary resources for the
 * current Bible reference key. OnStartWork clears the visible list and returns DoWork. DoWork
 * captures fields on the calling thread, then moves to the thread pool. There it orders the
 * lectionaries by key-link priority, searches them for the reference, maps each hit to a dated
 * milestone and keeps readings dated today or later, one per article title. It returns to the sync
 * context to publish the results. At first only up to ten readings are shown; FindMore and export
 * use the full list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.Searching;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.SearchEngine;
using Sytato.DataTypes;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Media;
using Sytato.Utility.Windows.Media.Imaging;
using Sytato.Utility.Windows.Media.TextFormatting;
using Sytato.DigitalLibrary.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	#region LectionariesSection

	[ObjectiveCVisible]
	public sealed class LectionariesSection : GuideSection
	{
		/// <summary>
		/// Cap on the readings shown before FindMore. The resource that would pass the cap is cut
		/// to fit, and CanContinue is set.
		/// </summary>
		private const int c_nMaxResults = 10;

		public LectionariesSection(ResourceManager resourceManager, ResourceLists resourceLists, LibraryIndex libraryIndex, LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager)
		{
			m_resourceManager = resourceManager;
			m_resourceLists = resourceLists;
			m_libraryIndex = libraryIndex;
			m_libraryCatalog = libraryCatalog;
			m_keyLinkManager = keyLinkManager;
		}

		public override string Name
		{
			get { return "Lectionaries"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelLectionariesSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelLectionariesSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelLectionariesSectionTitle; }
		}

		public override GuideKeyKind Kind
		{
			get { return GuideKeyKind.BibleReference; }
		}

		public override int Version
		{
			get { return 1; }
		}

		/// <summary>
		/// The setter must run on the owning thread (VerifyAccess) and raises change notification
		/// under LectionaryResourceResultsProperty.
		/// </summary>
		public ReadOnlyCollection<LectionaryResourceResult> LectionaryResourceResults
		{
			get { return m_collLectionaryResourceResults; }
			private set
			{
				VerifyAccess();
				SetPropertyField(LectionaryResourceResultsProperty, value, ref m_collLectionaryResourceResults);
			}
		}

		protected override GuideSection OnCopy()
		{
			return new LectionariesSection(
				m_resourceManager,
				m_resourceLists,
				m_libraryIndex,
				m_libraryCatalog,
				m_keyLinkManager
				);
		}

		/// <summary>
		/// Resets both the visible list and the full list, so FindMore has nothing stale to show.
		/// </summary>
		protected override void Clear()
		{
			LectionaryResourceResults = null;
			m_collAllLectionaryResourceResults = null;
			CanContinue = false;
		}

		/// <summary>
		/// Swaps the capped list for the full list kept by the last DoWork. Nothing more can be
		/// loaded after that, so CanContinue goes false.
		/// </summary>
		protected override void FindMore()
		{
			LectionaryResourceResults = m_collAllLectionaryResourceResults;
			CanContinue = false;
		}

		/// <summary>
		/// Exports the full list rather than the capped one. Each resource gets a title paragraph
		/// padded 8 below, then each reading gets a line of tab, link to its position showing the
		/// article title, tab, date.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			List<RichTextElement> elements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			foreach (LectionaryResourceResult resource in m_collAllLectionaryResourceResults)
			{
				using(RichTextUtility.AddScopedElement(elements, new RichTextParagraph { Padding = new RichTextFrameThickness(0, 0, 0, 8) }))
				{
					elements.Add(new RichTextRun { Text = resource.ResourceTitle });
				}

				foreach (LectionaryResult result in resource.LectionaryResults)
				{
					using (RichTextUtility.AddScopedElement(elements, new RichTextParagraph()))
					{
						elements.Add(new RichTextTab());
						using (RichTextUtility.AddScopedElement(elements, new RichTextResourceLink { ResourceId = result.ResourceId, Position = result.Position.SaveToString() }))
						{
							elements.Add(new RichTextRun { Text = result.ArticleTitle });
						}
						elements.Add(new RichTextTab());
						elements.Add(new RichTextRun { Text = result.Date });
					}
				}
			}

			return elements;
		}

		/// <summary>
		/// The visible list is cleared right away, so stale results from the previous key are not
		/// shown while the new work runs.
		/// </summary>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			LectionaryResourceResults = null;

			return DoWork(this);
		}

		private IEnumerable<AsyncAction> DoWork(LectionariesSection section)
		{
			using (WorkState workState = section.StartWorking())
			using (Scope tempLog = LogUtility.TimedDebug(Log, "Loading Lectionaries"))
			{
				// Things which are unsafe to access off our thread
				ResourceManager resourceManager = m_resourceManager;
				ResourceLists resourceLists = m_resourceLists;
				LibraryIndex libraryIndex = m_libraryIndex;
				LibraryCatalog libraryCatalog = m_libraryCatalog;
				// The cast throws if Key is not a BibleReferenceGuideKey; Kind declares Bible
				// reference keys.
				BibleReference reference = ((BibleReferenceGuideKey) Key).Reference;
				KeyLinkManager keyLinkManager = m_keyLinkManager;

				YearMonthDayDataType ymdType = CommonDataTypes.YearMonthDay;

				// Everything from here until SwitchToSyncContext runs on the thread pool, which is
				// why the fields were copied into locals first.
				yield return AsyncActions.SwitchToThreadPool;

				// The resulting order of resource ids sets both the display order and which
				// resources fit under the cap.
				List<string> seqBibleLectionaries = OrderByPriority(keyLinkManager, ymdType, resourceLists.GetBibleLectionaries(ResourceFieldSet.None, AsyncWorkItem.Current).Select(info => info.RecordId), AsyncWorkItem.Current).ToList();

				Log.Debug("Processing [{0}] Lectionary resources", seqBibleLectionaries.Count);

				// With no lectionaries, the work ends without setting HasContent, and the visible
				// list stays null.
				if (seqBibleLectionaries.Count == 0)
				{
					yield break;
				}

				// Searches only the lectionary resources, matching references that completely
				// include the key's reference. Int32.MaxValue means no limit on the number of
				// results.
				ReadOnlyCollection<SearchResult> seqSearchResults = LibraryRelevanceSearcher.GetSearchResults(
					AsyncWorkItem.Current,
					libraryIndex,
					seqBibleLectionaries,
					new TermQueryNode(QueryTerm.CreateForConvertedReferences(reference, DataTypeReferenceMatch.IncludesCompletely)),
					Int32.MaxValue
					);

				Log.Debug("Processing [{0}] Lectionary search results", seqSearchResults.Count);

				// Process the search results
				Dictionary<string, List<LectionaryResult>> dictLectionaryResults = seqBibleLectionaries.ToDictionary(result => result, result => new List<LectionaryResult>());
				// The dictionary was seeded with every lectionary id, so each one has an empty
				// list even when it gets no hits.
				foreach (SearchResult result in seqSearchResults)
				{
					// Lets the work be cancelled between results, since opening a resource can be
					// slow.
					yield return AsyncActions.AllowCancel;

					Resource resource = resourceManager.OpenResource(result.DocumentId);
					if (resource == null)
						continue;

					// Only the first hit in each document is used.
					SearchResultHit hit = result.Hits[0];

					ResourcePosition position = resource.CreatePositionFromIndexedOffset(hit.Offset);

					// Takes the milestone from the first milestone index that has one at this
					// position. Hits without a dated milestone are dropped.
					ResourceMilestone milestone = resource.MilestoneIndexes.Select(index => index.GetMilestoneAtPosition(position)).WhereNotNull().FirstOrDefault();
					if (milestone != null)
					{
						// A reading dated exactly today still counts as upcoming, because the test
						// below is >=.
						YearMonthDayReference currentDayReference = ymdType.CreateReference(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

						YearMonthDayReference reference2 = milestone.References.FirstOrDefault() as YearMonthDayReference;
						if (reference2 >= currentDayReference)
						{
							string resourceTitle = libraryCatalog.GetResourceInfo(resource.ResourceId, new ResourceFieldSet(ResourceField.Title)).Value.Title;
							ResourcePosition resourcePosition = position.ContentsEntry.Position;
							string contentsEntryTitle = position.ContentsEntry.Title;
							// The article title falls back to the display article's title when the
							// contents entry has no title.
							dictLectionaryResults[resource.ResourceId].Add(new LectionaryResult(resource.ResourceId, resourceTitle, contentsEntryTitle ?? position.DisplayArticle.Title, resourcePosition, reference2));
						}
					}
				}

				List<LectionaryResourceResult> allLectionaryResourceResults = new List<LectionaryResourceResult>();
				foreach (string resourceId in seqBibleLectionaries)
				{
					List<LectionaryResult> lectionaryResults = dictLectionaryResults[resourceId];

					// Keeps one reading per article title, and the earliest one. If a title
					// appears with a later date and then an earlier one, the earlier replaces the
					// later.
					Dictionary<string, LectionaryResult> dictUniqueItems = new Dictionary<string, LectionaryResult>();
					foreach (LectionaryResult result in lectionaryResults)
					{
						LectionaryResult lectionaryResult = dictUniqueItems.GetOrAddValue(result.ArticleTitle, () => result);

						if (result.DateReference < lectionaryResult.DateReference)
						{
							dictUniqueItems[result.ArticleTitle] = result;
						}
					}

					// Resources left with no readings are omitted. The remaining readings are
					// sorted by ascending date.
					if (dictUniqueItems.Values.Count != 0)
						allLectionaryResourceResults.Add(new LectionaryResourceResult(dictLectionaryResults[resourceId].First().ResourceTitle, resourceId, dictUniqueItems.Values.OrderBy(r => r.DateReference)));
				}
				yield return AsyncActions.AllowCancel;

				List<LectionaryResourceResult> lectionaryResourceResults = new List<LectionaryResourceResult>();
				// Worked example with the cap of 10: resources with 4, 5 and 3 readings. The first
				// two are added, leaving 1. The third is cut to 1 reading, hasMoreResults becomes
				// true, and the loop stops.
				int remainingResults = c_nMaxResults;
				bool hasMoreResults = false;
				foreach (LectionaryResourceResult resourceResult in allLectionaryResourceResults)
				{
					if (resourceResult.LectionaryResults.Count <= remainingResults)
					{
						Log.Debug("Adding LectionaryResourceResult [{0}]", resourceResult.ResourceTitle);
						lectionaryResourceResults.Add(resourceResult);
						remainingResults -= resourceResult.LectionaryResults.Count;
					}
					else
					{
						// When exactly 0 remain, the overflowing resource is left out entirely,
						// but more results are still flagged.
						if (remainingResults != 0)
						{
							Log.Debug("Adding additional LectionaryResourceResult [{0}]", resourceResult.ResourceTitle);
							lectionaryResourceResults.Add(new LectionaryResourceResult(resourceResult.ResourceTitle, resourceResult.ResourceId, resourceResult.LectionaryResults.Take(remainingResults)));
						}
						hasMoreResults = true;
						break;
					}
				}

				// The property setters check thread access, so the work returns to the sync
				// context before publishing.
				yield return AsyncActions.SwitchToSyncContext;
				LectionaryResourceResults = lectionaryResourceResults.AsReadOnly();
				HasContent = !(lectionaryResourceResults.Count == 0);

				if (hasMoreResults)
					CanContinue = true;
				// The full list is kept for FindMore and export, even when it matches what is
				// already shown.
				m_collAllLectionaryResourceResults = allLectionaryResourceResults.AsReadOnly();

				Log.Debug("Finished Processing LectionariesSection with [{0}] items found.", lectionaryResourceResults.Count);
			}
		}

		/// <summary>
		/// Asks the key-link manager for the resources it prefers for the date data type, limited
		/// to the given record ids, and returns their resource ids in that preferred order.
		/// </summary>
		private static IEnumerable<string> OrderByPriority(KeyLinkManager keyLinkManager, DataType dataType, IEnumerable<long> seqRecordIds, IWorkState workState)
		{
			KeyLinkPriorityQuery query = new KeyLinkPriorityQuery(dataType)
			{
				ResourceLimit = new ResourceFilter
				{
					IncludeRules = new ResourceFilterRules
					{
						RecordIds = seqRecordIds,
					},
				},
			};
			return keyLinkManager.GetPreferredResourcesForDataType(workState, query).Select(result => result.ResourceId);
		}

		#region Fields

		private readonly LibraryCatalog m_libraryCatalog;
		private readonly LibraryIndex m_libraryIndex;
		private readonly ResourceLists m_resourceLists;
		private readonly ResourceManager m_resourceManager;
		private readonly KeyLinkManager m_keyLinkManager;

		private ReadOnlyCollection<LectionaryResourceResult> m_collLectionaryResourceResults;
		private ReadOnlyCollection<LectionaryResourceResult> m_collAllLectionaryResourceResults;

		/// <summary>
		/// The property name is taken from an expression, so change notifications follow a rename
		/// of the property.
		/// </summary>
		public static readonly String LectionaryResourceResultsProperty = ExpressionUtility.GetPropertyName<LectionariesSection>(s => s.LectionaryResourceResults);

		private static readonly Logger Log = LogManager.GetLogger("LectionariesSection");


		#endregion
	}

	#endregion
}
