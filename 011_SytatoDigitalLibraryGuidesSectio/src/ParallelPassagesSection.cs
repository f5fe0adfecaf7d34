/*
 * Builds the guide section that lists parallel passages for a Bible reference, gathered from
 * library resources that carry the parallel-passage trait. DoWork runs as an async sequence: it
 * fetches and prioritizes those resources on the thread pool, searches them one by one, and
 * switches back to the sync context to append each non-empty result. The first run stops after
 * three resources with results; FindMore resumes from the saved index over the cached resource
 * list with no cap. Width changes and added results feed UpdateViewKind, which switches every
 * section result between column and narrow layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
	public sealed class ParallelPassagesSection : GuideSection
	{
		private const string c_strParallelPassageTraitName = "has-parallel-passages";

		/// <summary>
		/// Number of resources with results shown before FindMore is needed.
		/// </summary>
		private const int c_nMaxResources = 3;

		/// <summary>
		/// Width per parallel column; the narrow view is chosen when the column count times this
		/// exceeds the section width.
		/// </summary>
		public static readonly double ColumnViewWidth = 150d;

		public static readonly string ResultsProperty = ExpressionUtility.GetPropertyName<ParallelPassagesSection, ReadOnlyObservableCollection<ParallelPassageResourceResult>>(x => x.Results);

		private readonly LibraryCatalog m_libraryCatalog;

		private readonly ResourceManager m_resourceManager;

		private readonly KeyLinkManager m_keyLinkManager;

		/// <summary>
		/// Results are added and cleared only here; the view reads them through the read-only
		/// wrapper below.
		/// </summary>
		private readonly ObservableCollection<ParallelPassageResourceResult> m_listResults;

		private readonly ReadOnlyObservableCollection<ParallelPassageResourceResult> m_listResultsReadOnly;

		private double m_fWidth;

		private bool m_bIsNarrowView;

		private bool m_bShowMore;

		/// <summary>
		/// Index into the resource list of the next resource to search; it advances for every
		/// resource tried, with or without results.
		/// </summary>
		private int m_nCurrentIndex;

		/// <summary>
		/// Resource list saved at the end of a run so FindMore can resume without querying the
		/// catalog again.
		/// </summary>
		private ReadOnlyCollection<ResourceInfo> m_collResources;

		private AsyncWorkToken m_work;

		public override string Name
		{
			get
			{
				return "ParallelPassages";
			}
		}

		public override string Title
		{
			get
			{
				return OurResources.GuidePanelParallelPassagesSectionTitle;
			}
		}

		public override string Description
		{
			get
			{
				return OurResources.GuidePanelParallelPassagesSectionDescription;
			}
		}

		public override string SortTitle
		{
			get
			{
				return OurResources.GuidePanelParallelPassagesSectionTitle;
			}
		}

		public override GuideKeyKind Kind
		{
			get
			{
				return default(GuideKeyKind);
			}
		}

		public override int Version
		{
			get
			{
				return 1;
			}
		}

		public ReadOnlyObservableCollection<ParallelPassageResourceResult> Results
		{
			get
			{
				return this.m_listResultsReadOnly;
			}
		}

		public Behavior<double> SizeChangedBehavior
		{
			get
			{
				return new Behavior<double>(this.SizeChanged);
			}
		}

		public ParallelPassagesSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager)
		{
			this.m_libraryCatalog = libraryCatalog;
			this.m_resourceManager = resourceManager;
			this.m_keyLinkManager = keyLinkManager;
			this.m_nCurrentIndex = 0;
			this.m_listResults = new ObservableCollection<ParallelPassageResourceResult>();
			this.m_listResultsReadOnly = new ReadOnlyObservableCollection<ParallelPassageResourceResult>(this.m_listResults);
		}

		/// <summary>
		/// The copy gets the same services but none of the results or paging state.
		/// </summary>
		protected override GuideSection OnCopy()
		{
			return new ParallelPassagesSection(this.m_resourceManager, this.m_libraryCatalog, this.m_keyLinkManager);
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			List<RichTextElement> listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(this.Title, base.Subtitle));
			foreach (ParallelPassageResourceResult resourceResult in this.m_listResults)
			{
				RichTextHeading richTextHeading = new RichTextHeading();
				richTextHeading.Level = 3;
				richTextHeading.Margin = new RichTextFrameThickness(0.0, 8.0, 0.0, 4.0);
				richTextHeading.FontBold = true;
				using (RichTextUtility.AddScopedElement(listElements, richTextHeading))
				{
					listElements.Add(new RichTextRun
					{
						Text = resourceResult.ResourceTitle
					});
				}
				foreach (ParallelPassageSectionResult sectionResult in resourceResult.AllParallelPassageSectionResults)
				{
					using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
					{
						using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
						{
							ResourceId = resourceResult.ResourceId,
							Position = sectionResult.SectionPosition.SaveToString()
						}))
						{
							listElements.Add(new RichTextRun
							{
								Text = sectionResult.SectionTitle
							});
						}
					}
					foreach (ReadOnlyCollection<ParallelPassageResult> collRowPassages in sectionResult.ParallelSectionNarrowResults)
					{
						// Each row of passages becomes an indented paragraph of links, shaped like
						// "   A || B || C".
						string strIndent = new string(' ', 3);
						using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
						{
							listElements.Add(new RichTextRun
							{
								Text = strIndent
							});
							foreach (ParallelPassageResult passage in collRowPassages)
							{
								// Every passage but the row's last is followed by a " || "
								// separator; after the last one an end element and a fresh
								// paragraph are added.
								if (!passage.Equals(collRowPassages.Last()))
								{
									using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
									{
										Reference = passage.Reference
									}))
									{
										listElements.Add(new RichTextRun
										{
											Text = passage.ShortRenderStyle
										});
									}
									listElements.Add(new RichTextRun
									{
										Text = " || "
									});
								}
								else
								{
									using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
									{
										Reference = passage.Reference
									}))
									{
										listElements.Add(new RichTextRun
										{
											Text = passage.ShortRenderStyle
										});
									}
									listElements.Add(new RichTextEndElement());
									listElements.Add(new RichTextParagraph());
								}
							}
						}
					}
				}
			}
			return listElements;
		}

		protected override void Clear()
		{
			// Cancels any running DoWork before the list and paging state are reset.
			AsyncWorkTokenUtility.Cancel(ref this.m_work);
			this.m_listResults.Clear();
			this.m_bIsNarrowView = false;
			this.m_bShowMore = false;
			this.m_nCurrentIndex = 0;
		}

		protected override void FindMore()
		{
			// With this flag set, DoWork reuses the cached resource list and skips the cap,
			// continuing at m_nCurrentIndex.
			this.m_bShowMore = true;
			DispatcherAsyncWorker.Start(base.Parent.WorkGroup, DoWork(this), ref this.m_work);
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		private static IEnumerable<AsyncAction> DoWork(ParallelPassagesSection section)
		{
			using (section.StartWorking())
			{
				// The key must be a BibleReferenceGuideKey, or the cast throws.
				BibleReference bibleReference = ((BibleReferenceGuideKey)section.Key).Reference;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				ResourceManager resources = section.m_resourceManager;
				KeyLinkManager linker = section.m_keyLinkManager;
				// Paging state is read here, before the switch to the thread pool; later changes
				// to it are made back on the sync context.
				bool bShowMore = section.m_bShowMore;
				int nCurrentIndex = section.m_nCurrentIndex;
				yield return AsyncActions.SwitchToThreadPool;
				// The first run queries and prioritizes the catalog; a show-more run reuses the
				// list cached by the previous run.
				ReadOnlyCollection<ResourceInfo> collResources = bShowMore ? section.m_collResources : GetParallelPassageResources(libraryCatalog, linker, bibleReference.DataType, AsyncWorkItem.Current);
				IEnumerator<ResourceInfo> collectionEnumerator = collResources.Skip(nCurrentIndex).GetEnumerator();
				using (collectionEnumerator)
				{
					while (collectionEnumerator.MoveNext())
					{
						ResourceInfo resourceInfo = collectionEnumerator.Current;
						AsyncWorkItem<ParallelPassageResourceResult> awiResourceWork;
						// Each resource is searched as a nested async work item; a null result
						// counts as no match.
						yield return AsyncActions.Execute(ParallelPassagesSectionUtility.DoResourceWork(resourceInfo, resources, bibleReference), out awiResourceWork);
						ParallelPassageResourceResult result = awiResourceWork.Result;
						yield return AsyncActions.SwitchToSyncContext;
						// Advances even for empty results, so a resource without matches is not
						// searched again by FindMore.
						section.m_nCurrentIndex++;
						if (result != null && result.AllParallelPassageSectionResults.Count != 0)
						{
							section.m_listResults.Add(result);
							result.AllParallelPassageSectionResults.ForEach(delegate(ParallelPassageSectionResult resultPassage)
							{
								resultPassage.IsNarrowView = section.m_bIsNarrowView;
							});
							section.UpdateViewKind();
							// Example: if resources 1, 2 and 4 of 10 have results, the first run
							// stops after the fourth with m_nCurrentIndex at 4, so CanContinue is
							// true.
							if (!bShowMore && section.m_listResultsReadOnly.Count >= c_nMaxResources)
							{
								break;
							}
						}
						// Back to the pool before the next resource is searched.
						yield return AsyncActions.SwitchToThreadPool;
					}
				}
				yield return AsyncActions.SwitchToSyncContext;
				section.HasContent = section.m_listResultsReadOnly.Count != 0;
				// True while unsearched resources remain, whether or not they would have results.
				section.CanContinue = (section.m_nCurrentIndex < collResources.Count);
				section.m_collResources = collResources;
			}
		}

		private static ReadOnlyCollection<ResourceInfo> GetParallelPassageResources(LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager, DataType dataType, IWorkState workState)
		{
			// Only resources with the parallel-passage trait are requested, with their extension
			// and index fields, then ordered by the link manager for the reference's data type.
			return keyLinkManager.PrioritizeResources(dataType, libraryCatalog.GetResourcesHavingTrait(c_strParallelPassageTraitName, new ResourceFieldSet(new ResourceField[]
			{
				ResourceField.Extensions,
				ResourceField.Index
			})), workState);
		}

		private void SizeChanged(double fWidth)
		{
			// Repeated reports of the same width do no work.
			if (this.m_fWidth != fWidth)
			{
				this.m_fWidth = fWidth;
				this.UpdateViewKind();
			}
		}

		private void UpdateViewKind()
		{
			// Index 0 is safe because only results with at least one section result are added; the
			// widest result's column count decides the layout.
			int nMaxColumnCount = this.m_listResultsReadOnly.IsNullOrEmpty() ? 0 : this.m_listResultsReadOnly.Select(delegate(ParallelPassageResourceResult result)
			{
				return result.AllParallelPassageSectionResults[0].ColumnHeaders.Count;
			}).Max();
			// Example: 4 columns need 600, so a width of 500 gives the narrow view; with no
			// results the product is 0, so any positive width stays wide.
			bool bIsNarrowView = nMaxColumnCount * ColumnViewWidth > this.m_fWidth;
			// Section results are only rewritten when the layout flips; new results get the
			// current flag when DoWork adds them.
			if (this.m_bIsNarrowView != bIsNarrowView)
			{
				this.m_bIsNarrowView = bIsNarrowView;
				this.m_listResultsReadOnly.SelectMany((ParallelPassageResourceResult result) => result.AllParallelPassageSectionResults).ForEach(delegate(ParallelPassageSectionResult results)
				{
					results.IsNarrowView = bIsNarrowView;
				});
			}
		}
	}
}
