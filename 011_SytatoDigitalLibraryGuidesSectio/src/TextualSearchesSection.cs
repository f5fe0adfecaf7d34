/*
 * Builds a word-study section showing where the key's word occurs in the indexed library. DoWork
 * builds a case-insensitive text query for the word in the key's language and runs a
 * hits-by-resource search on the thread pool. From the ten resources with the most hits, it keeps
 * those that open and have catalog info, turning each one's first hit into a position. On the sync
 * context it publishes those as links, stores the library-wide hit count, formats it into the
 * subtitle and sets HasContent. The export writes one linked paragraph per kept resource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A word-study section: where the word stands in the library. It searches the library index for the word and
	/// lists the resources with the most hits first, each linked at its first hit.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class TextualSearchesSection : GuideSection
	{
		/// <summary>
		/// Only this many top resources are looked at; ones that fail to open or lack catalog info
		/// are skipped, not replaced, so fewer links can result.
		/// </summary>
		private const int c_nMaxResources = 10;

		/// <summary>
		/// Names passed to SetPropertyField when ResourceLinkCollection or HitCount changes.
		/// </summary>
		public static readonly string ResourceLinkCollectionProperty = ExpressionUtility.GetPropertyName((TextualSearchesSection s) => s.ResourceLinkCollection);
		public static readonly string HitCountProperty = ExpressionUtility.GetPropertyName((TextualSearchesSection s) => s.HitCount);

		private readonly ResourceManager m_resourceManager;
		private readonly ResourceLists m_resourceLists;
		private readonly LibraryIndex m_libraryIndex;
		private readonly KeyLinkManager m_keyLinkManager;
		private readonly LibraryCatalog m_libraryCatalog;

		private ResourceLinkCollection m_resourceLinkCollection;
		private int m_nHitCount;

		public TextualSearchesSection(ResourceManager resourceManager, ResourceLists resourceLists, LibraryIndex libraryIndex, KeyLinkManager keyLinkManager, LibraryCatalog libraryCatalog)
		{
			// DoWork needs resourceManager, libraryIndex and libraryCatalog, so those three are
			// checked; resourceLists and keyLinkManager are only stored and handed to copies.
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");
			if (libraryIndex == null)
				throw new ArgumentNullException("libraryIndex");
			if (libraryCatalog == null)
				throw new ArgumentNullException("libraryCatalog");

			m_resourceManager = resourceManager;
			m_resourceLists = resourceLists;
			m_libraryIndex = libraryIndex;
			m_keyLinkManager = keyLinkManager;
			m_libraryCatalog = libraryCatalog;
		}

		public override string Name { get { return "TextualSearches"; } }

		public override string Title { get { return OurResources.GuidePanelTextualSearchesSectionTitle; } }

		public override string Description { get { return OurResources.GuidePanelTextualSearchesSectionDescription; } }

		public override string SortTitle { get { return OurResources.GuidePanelTextualSearchesSectionTitle; } }

		public override GuideKeyKind Kind { get { return GuideKeyKind.Word; } }

		public override int Version { get { return 1; } }

		/// <summary>
		/// The resources the word is found in, most hits first.
		/// </summary>
		public ResourceLinkCollection ResourceLinkCollection
		{
			get { return m_resourceLinkCollection; }
			private set { SetPropertyField(ResourceLinkCollectionProperty, value, ref m_resourceLinkCollection); }
		}

		/// <summary>
		/// The number of hits in the whole library.
		/// </summary>
		public int HitCount
		{
			get { return m_nHitCount; }
			private set { SetPropertyField(HitCountProperty, value, ref m_nHitCount); }
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// Null or empty words are refused, since the query is built from key.Word.
			return !string.IsNullOrEmpty(key.Word);
		}

		protected override GuideSection OnCopy()
		{
			return new TextualSearchesSection(m_resourceManager, m_resourceLists, m_libraryIndex, m_keyLinkManager, m_libraryCatalog);
		}

		protected override void Clear()
		{
			ResourceLinkCollection = null;
			// HitCount returns to 0 and Subtitle to null together with the links, so a cleared
			// section shows no stale count.
			HitCount = 0;
			Subtitle = null;
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			if (ResourceLinkCollection != null)
			{
				foreach (ResourceLink link in ResourceLinkCollection.Items)
				{
					using (listElements.AddScopedElement(new RichTextParagraph()))
					using (listElements.AddScopedElement(new RichTextResourceLink { ResourceId = link.ResourceId, Position = link.ResourcePosition.SaveToString() }))
						listElements.Add(new RichTextRun { Text = link.ResourceTitle });
				}
			}
			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
			return listElements;
		}

		private static IEnumerable<AsyncAction> DoWork(TextualSearchesSection section)
		{
			using (section.StartWorking())
			{
				WordGuideKey key = (WordGuideKey)section.Key;
				LibraryIndex libraryIndex = section.m_libraryIndex;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				ResourceManager resourceManager = section.m_resourceManager;

				yield return AsyncActions.SwitchToThreadPool;

				// Case is ignored and the language comes from the key, so the match follows that
				// language's rules.
				Query query = new BasicQueryBuilder().BuildQuery(key.Word, new QueryRange(), new TextMatchSettings
				{
					CaseSensitivity = CaseSensitivity.Insensitive,
					LanguageInfo = new LanguageInfo(key.Language),
					TextMatch = TextMatch.Text
				});
				SearchResultSummary summary;
				// The search fills summary, which later supplies both HitCount and the number in
				// the subtitle.
				HitsByResourceResults results = new HitsByResourceLibrarySearcher(libraryIndex, Comparer<string>.Default, query)
					.GetResults(AsyncWorkItem.Current, 0, Int32.MaxValue, out summary);

				yield return AsyncActions.AllowCancel;

				var listFound = new List<Tuple<string, string, ResourcePosition>>();
				// Example: with twelve resources having 40, 25, 3 and fewer hits, the ten with
				// most hits are taken in descending order and the last two are left out.
				foreach (ResourceHitsSearchResult result in results.Resources.OrderByDescending(r => r.Hits.Count).Take(c_nMaxResources))
				{
					Resource resource = resourceManager.OpenResource(result.ResourceId);
					ResourceInfo? info = libraryCatalog.GetResourceInfo(result.ResourceId, ResourceFieldSet.Title);
					// A resource that can't be opened or has no catalog entry is skipped; no
					// further resource is pulled in to take its place.
					if (resource == null || !info.HasValue)
						continue;
					// Hits[0] is taken as the first hit; its indexed offset is converted into the
					// position the link opens at.
					listFound.Add(Tuple.Create(result.ResourceId, info.Value.Title, resource.CreatePositionFromIndexedOffset(result.Hits[0].Offset)));
				}

				yield return AsyncActions.SwitchToSyncContext;

				// The links are built here on the sync context from the title, resource id and
				// position gathered on the thread pool, in hit-count order.
				section.ResourceLinkCollection = new ResourceLinkCollection(listFound.Select(x => ResourceLink.Create(x.Item2, x.Item1, x.Item3)));
				section.HitCount = summary.HitCount;
				// The subtitle shows the library-wide hit count from the summary, not the number
				// of links listed.
				section.Subtitle = Culture.Current.Format(OurResources.GuidePanelTextualSearchesSectionHitCount, summary.HitCount);
				// HasContent follows the links, so hits only in resources that could not be opened
				// leave the section empty though HitCount is nonzero.
				section.HasContent = listFound.Count != 0;
			}
		}
	}
}
