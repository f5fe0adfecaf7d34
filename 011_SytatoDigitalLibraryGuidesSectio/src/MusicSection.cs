/*
 * Builds a passage-guide section listing the music media tagged with a Bible reference.
 * OnStartWork hands the base class the DoWork iterator. DoWork marks the section as working and
 * searches the library on the thread pool for media whose music metadata touches the passage. It
 * then reads each kept item's title and description there, and returns to the sync context to
 * publish Items and HasContent. Clear sets Items back to null. ExportToRichTextCore turns whatever
 * Items holds into a heading, a linked bold title and a description paragraph per item, then the
 * notes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A passage-guide section: the music (hymns, songs) of the user's music resources tagged with the passage, most
	/// relevant first, each with its title and description.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class MusicSection : GuideSection
	{
		/// <summary>
		/// Both HasRequiredResources and the ranking lambda in DoWork compare against this type, so
		/// media of any other type get rank 0 and are dropped.
		/// </summary>
		private const string c_strMusicResourceType = "media.music";
		/// <summary>
		/// The item limit passed to MediaSearchingUtility.GetMedia.
		/// </summary>
		private const int c_nMaxItems = 20;

		public static readonly string ItemsProperty = ExpressionUtility.GetPropertyName((MusicSection s) => s.Items);

		private readonly ResourceManager m_resourceManager;
		private readonly LibraryCatalog m_libraryCatalog;
		private readonly LibraryIndex m_libraryIndex;
		private readonly ResourceLists m_resourceLists;
		private readonly PreferencesSource m_userPreferences;

		private ReadOnlyCollection<MusicMediaItemModel> m_collItems;

		public MusicSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences)
		{
			// Only resourceManager and libraryIndex are checked; the catalog, lists and
			// preferences are stored as given, null or not.
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");
			if (libraryIndex == null)
				throw new ArgumentNullException("libraryIndex");

			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
			m_libraryIndex = libraryIndex;
			m_resourceLists = resourceLists;
			m_userPreferences = userPreferences;
		}

		public override string Name { get { return "Music"; } }

		public override string Title { get { return OurResources.GuidePanelMusicSectionTitle; } }

		public override string Description { get { return OurResources.GuidePanelMusicSectionDescription; } }

		public override string SortTitle { get { return OurResources.GuidePanelMusicSectionTitle; } }

		public override GuideKeyKind Kind { get { return GuideKeyKind.BibleReference; } }

		public override int Version { get { return 1; } }

		/// <summary>
		/// The music found.
		/// </summary>
		public ReadOnlyCollection<MusicMediaItemModel> Items
		{
			get { return m_collItems; }
			private set { SetPropertyField(ItemsProperty, value, ref m_collItems); }
		}

		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
		{
			// The section is offered only when the library holds a resource of the music type; the
			// other arguments are not consulted.
			return availableResourceTypes.Contains(c_strMusicResourceType);
		}

		protected override GuideSection OnCopy()
		{
			// The copy shares the same services but none of the found Items; they are filled only
			// when its own work runs.
			return new MusicSection(m_resourceManager, m_libraryCatalog, m_libraryIndex, m_resourceLists, m_userPreferences);
		}

		protected override void Clear()
		{
			Items = null;
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			if (Items != null)
			{
				foreach (MusicMediaItemModel item in Items)
				{
					// The title paragraph nests a resource link at the item's offset around a bold
					// span, so the exported title opens the item where it sits in its resource.
					var reference = (ResourceMediaReference)item.Reference;
					using (listElements.AddScopedElement(new RichTextParagraph()))
					{
						using (listElements.AddScopedElement(new RichTextResourceLink { ResourceId = reference.ResourceId, Offset = reference.Offset }))
						using (listElements.AddScopedElement(new RichTextSpan { FontBold = true }))
							listElements.AddRange(item.RichTextTitle);
					}
					using (listElements.AddScopedElement(new RichTextParagraph()))
						listElements.AddRange(item.RichTextDescription);
				}
			}
			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
			return listElements;
		}

		private static IEnumerable<AsyncAction> DoWork(MusicSection section)
		{
			// The using disposes StartWorking's result when the iterator completes or is disposed,
			// so the working state also ends if the work is cancelled.
			using (section.StartWorking())
			{
				// The key and services are read before leaving the sync context, so the
				// thread-pool steps use only these locals.
				BibleReferenceGuideKey key = (BibleReferenceGuideKey)section.Key;
				ResourceManager resourceManager = section.m_resourceManager;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				LibraryIndex libraryIndex = section.m_libraryIndex;

				// Example of the ranking below: a music item whose metadata lists three
				// references, two of which intersect the passage, gets rank 2. A non-music item,
				// or a music item with no intersecting reference, gets rank 0 and the Where drops
				// it.
				yield return AsyncActions.SwitchToThreadPool;

				// Only the media of music resources count; the rank is how many of the item's
				// references touch the passage.
				var collMedia = MediaSearchingUtility.GetMedia(MediaSearchingUtility.GetMediaQuery(key.Reference), resourceManager, libraryCatalog, libraryIndex,
					(metadata, strResourceType) => strResourceType == c_strMusicResourceType ? metadata.References.Count(r => r.Intersects(key.Reference)) : 0,
					c_nMaxItems, AsyncWorkItem.Current)
					.Where(info => info.Rank > 0)
					.ToList();

				// A point where the work can be cancelled after the search and before each item's
				// resource is opened for its title.
				yield return AsyncActions.AllowCancel;

				// Titles and descriptions are read into read-only lists here on the thread pool,
				// so the sync-context step only wraps them in models.
				var listData = collMedia.Select(info => new
				{
					Info = info,
					Title = MediaResourceUtility.GetBestTitle(resourceManager.OpenResource(((ResourceMediaReference)info.Reference).ResourceId), (ResourceMediaReference)info.Reference, info.Metadata).ToList().AsReadOnly(),
					Description = MediaResourceUtility.GetBestMatchingForCurrentLanguage(info.Metadata.Descriptions).ToList().AsReadOnly()
				}).ToList();

				// The section's properties are set back on the sync context, the thread the views
				// read them on.
				yield return AsyncActions.SwitchToSyncContext;

				section.Items = listData.Select(x => new MusicMediaItemModel(x.Info.Reference, x.Info.Rank, x.Title, x.Description)).ToList().AsReadOnly();
				// HasContent is true only when at least one item survived the rank filter.
				section.HasContent = section.Items.Count != 0;
			}
		}
	}
}
