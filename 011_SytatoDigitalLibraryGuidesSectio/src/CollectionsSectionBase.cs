using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.RichText;
using Sytato.SearchEngine;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Base class for sections that post a list of resources based on the result of performing
	/// a query in one or more of the library indexes.
	/// </summary>
	[ObjectiveCVisible]
	public abstract class CollectionsSectionBase : GuideSection
	{
		/// <summary>
		/// Only display the top N search results.
		/// </summary>
		private const int c_nMaxDisplayedResults = 10;

		/// <summary>
		/// Only collect the top N total results for all items.
		/// </summary>
		private const int c_nTotalMaxResults = 1000;

		/// <summary>
		/// The name of the <see cref="SelectedCollectionTitle" /> property.
		/// </summary>
		public static readonly string SelectedCollectionTitleProperty =
			ExpressionUtility.GetPropertyName<CollectionsSection, string>(section => section.SelectedCollectionTitle);

		/// <summary>
		/// The name of the <see cref="ResourceLinkCollection" /> property.
		/// </summary>
		public static readonly string ResourceLinkCollectionProperty =
			ExpressionUtility.GetPropertyName<CollectionsSectionBase, ResourceLinkCollection>(s => s.ResourceLinkCollection);

		private readonly ResourceManager m_resourceManager;
		private readonly LibraryCatalog m_libraryCatalog;
		private readonly LibraryIndex m_libraryIndex;
		private readonly LibraryIndex m_personalBookIndex;
		private readonly ResourceCollectionManager m_resourceCollectionManager;
		private readonly CollectionResourceListProviderSelectorViewModel m_collectionSelector;

		private ResourceLinkCollection m_articleLinkCollection;
		private ReadOnlyCollection<ResourceLink> m_collCachedResults;
		private ResourceCollectionInfo m_collectionInfo;
		private Scope m_scopeRefreshSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionsSectionBase" /> class.
		/// </summary>
		/// <param name="resourceManager">The resource manager.</param>
		/// <param name="libraryCatalog">The library catalog.</param>
		/// <param name="libraryIndex">Library</param>
		/// <param name="personalBookIndex">Personal books</param>
		/// <param name="resourceCollectionManager">The resource collection manager.</param>
		protected CollectionsSectionBase(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, LibraryIndex personalBookIndex, ResourceCollectionManager resourceCollectionManager)
		{
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");
			if (libraryCatalog == null)
				throw new ArgumentNullException("libraryCatalog");
			if (libraryIndex == null)
				throw new ArgumentNullException("libraryIndex");
			if (personalBookIndex == null)
				throw new ArgumentNullException("personalBookIndex");
			if (resourceCollectionManager == null)
				throw new ArgumentNullException("resourceCollectionManager");

			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
			m_libraryIndex = libraryIndex;
			m_personalBookIndex = personalBookIndex;
			// Starts empty so that FindMore before the first search adds nothing.
			m_collCachedResults = new List<ResourceLink>().AsReadOnly();
			m_resourceCollectionManager = resourceCollectionManager;
			m_collectionSelector = new CollectionResourceListProviderSelectorViewModel(resourceCollectionManager, libraryCatalog,
				GetSelectedResources, SetCollection, OurResources.CollectionsSelectorAllResources);
		}

		/// <summary>
		/// Gets the name to use when saving settings for this instance.
		/// </summary>
		/// <value></value>
		public override string SettingsName
		{
			// Each collection keeps its own settings. A section named "Name" with a collection
			// whose BestId is "x" saves under "Name:x".
			get { return (Collection != null) ? StringUtility.FormatInvariant("{0}:{1}", Name, Collection.BestId) : Name; }
		}

		/// <summary>
		/// Gets the name of the template to use to display the user interface for this object.
		/// </summary>
		/// <value></value>
		/// <returns>The name of a resource available to the <see cref="T:System.Windows.ResourceDictionary" /> loaded for the browser.</returns>
		public sealed override string TemplateName
		{
			get { return "CollectionsSection"; }
		}

		/// <summary>
		/// Gets the kind of guide key this guide is able to create.
		/// </summary>
		/// <value></value>
		public sealed override GuideTransactions.GuideKeyKind Kind
		{
			get { return GuideTransactions.GuideKeyKind.None; }
		}

		/// <summary>
		/// Gets the version number of this instance.
		/// </summary>
		/// <value></value>
		public sealed override int Version
		{
			get { return 1; }
		}

		/// <summary>
		/// Gets whether the section has any user-selectable settings.   Adding any setting implies
		/// user interaction to invoke the SettingsOpenedCommand.
		/// </summary>
		/// <value><c>true</c> if the section has adjustable settings; otherwise, <c>false</c>.</value>
		public override bool HasSettings
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the resource link collection that represents the section's items.
		/// </summary>
		/// <value>The resource link collection.</value>
		public ResourceLinkCollection ResourceLinkCollection
		{
			get { return m_articleLinkCollection; }
			private set { base.SetPropertyField(ResourceLinkCollectionProperty, value, ref m_articleLinkCollection); }
		}

		/// <summary>
		/// Gets the collection selector.
		/// </summary>
		public CollectionResourceListProviderSelectorViewModel CollectionSelector
		{
			get { return m_collectionSelector; }
		}

		/// <summary>
		/// Gets the title of the selected collection (or all resources).
		/// </summary>
		/// <value>The selected collection title.</value>
		public string SelectedCollectionTitle
		{
			get
			{
				VerifyAccess();
				return (m_collectionInfo != null) ? m_collectionInfo.Title : OurResources.CollectionsSelectorAllResources;
			}
		}

		/// <summary>
		/// Gets the resource manager to use when opening resources.
		/// </summary>
		/// <value>The resource manager.</value>
		protected ResourceManager ResourceManager
		{
			get { return m_resourceManager; }
		}

		/// <summary>
		/// Gets the library catalog to use when opening resources.
		/// </summary>
		/// <value>The library catalog.</value>
		protected LibraryCatalog LibraryCatalog
		{
			get { return m_libraryCatalog; }
		}

		/// <summary>
		/// Gets the library index, only for this device's DigitalLibrary directory.
		/// </summary>
		/// <value>The library index.</value>
		protected LibraryIndex LibraryIndex
		{
			get { return m_libraryIndex; }
		}

		/// <summary>
		/// Gets the library index of personal books, only for this device's DigitalLibrary directory.
		/// </summary>
		/// <value>The library index.</value>
		protected LibraryIndex PersonalBookIndex
		{
			get { return m_personalBookIndex; }
		}

		/// <summary>
		/// Gets the resource collection manager to use when querying for collections.
		/// </summary>
		/// <value>The resource collection manager.</value>
		protected ResourceCollectionManager ResourceCollectionManager
		{
			get { return m_resourceCollectionManager; }
		}

		/// <summary>
		/// Gets the current collection.
		/// </summary>
		/// <value>The collection.</value>
		protected ResourceCollectionInfo Collection
		{
			get { return m_collectionInfo; }
		}

		/// <summary>
		/// Exports this instance as rich text.
		/// </summary>
		/// <param name="pageSize">Size of the page for one page.</param>
		/// <returns>The text.</returns>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			// The export starts with the section heading. Each link then becomes one paragraph:
			// the article description linked to its position, a tab, and the resource title linked
			// to the resource.
			List<RichTextElement> list = new(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			foreach (ResourceLink link in ResourceLinkCollection.Items)
			{
				using (RichTextUtility.AddScopedElement(list, new RichTextParagraph()))
				{
					using (RichTextUtility.AddScopedElement(list, new RichTextResourceLink { ResourceId = link.ResourceId, Position = link.ArticlePosition.SaveToString() }))
						list.Add(new RichTextRun { Text = link.Description });
					list.Add(new RichTextTab());
					using (RichTextUtility.AddScopedElement(list, new RichTextResourceLink { ResourceId = link.ResourceId }))
						list.Add(new RichTextRun { Text = link.ResourceTitle });
				}
			}
			// The notes section is added only when notes exist.
			if (Notes != null)
				list.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return list;
		}

		/// <summary>
		/// Initializes the section from the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		protected sealed override void InitializeFromKey(GuideTransactions.GuideKey key)
		{
		}

		/// <summary>
		/// Initializes the section from the specified XML.
		/// </summary>
		/// <param name="reader">The XmlReader.</param>
		protected sealed override void InitializeFromXml(XmlReader reader)
		{
			if (reader.Read())
			{
				// Reads the whole element that follows, so the reader must be positioned on the
				// section's element after Read.
				XElement elem = (XElement)XNode.ReadFrom(reader);
				var elemAdditional = elem.Element("additional-data");
				if (elemAdditional != null)
				{
					string id = elemAdditional.Element("selected-collection").IfNotNull(elemCollection => elemCollection.Value);
					if (id != null)
						SetCollection(ResourceCollectionManager.GetResourceCollection(id, false));

					// Derived classes receive only the additional-data subtree, matching what
					// OnSaveCore writes inside that element.
					InitializeFromXmlCore(elemAdditional.CreateReader());
				}
			}
		}

		/// <summary>
		/// A derived class can override this method to initialize itself from the given reader.
		/// </summary>
		/// <param name="reader">Section data</param>
		protected virtual void InitializeFromXmlCore(XmlReader reader)
		{
		}

		/// <summary>
		/// Called when saving this object to the specified writer, with the given options.
		/// </summary>
		/// <param name="writer">The XmlWriter.</param>
		/// <param name="options">The options.</param>
		protected sealed override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
		{
			using (XmlWriterUtility.WriteScopedElement(writer, "additional-data"))
			{
				// Only the collection Name is stored. InitializeFromXml reads it back through
				// GetResourceCollection. When no collection is selected the element is left out,
				// and on load the section stays on all resources.
				if (m_collectionInfo != null)
					XmlWriterUtility.WriteElement(writer, "selected-collection", m_collectionInfo.Name);
				OnSaveCore(writer, options);
			}
		}

		/// <summary>
		/// A derived class can override this to store additional data in the saved section.
		/// </summary>
		/// <param name="writer">Writer to which additional content can be added</param>
		/// <param name="options">Section options</param>
		protected virtual void OnSaveCore(XmlWriter writer, GuideSectionXmlOptions options)
		{
		}

		/// <summary>
		/// Called when this section is activated and a settings panel is about to be shown.   Possibly
		/// initialize settings.
		/// </summary>
		/// <remarks>
		/// This method is called from the UI thread and should quickly return.
		/// </remarks>
		protected override void OnSettingsOpen()
		{
			ResourceCollectionInfo previousCollection = m_collectionInfo;
			// Remembers the collection in use when the panel opens, so the change can be detected
			// when the panel closes.
			m_scopeRefreshSettings = Scope.Create(() =>
			{
				if (Key != null)
				{
					// Collections are compared by Name, so choosing another instance of the same
					// collection does not trigger a refresh. A null Key also suppresses the
					// refresh.
					if (m_collectionInfo?.Name != previousCollection?.Name)
						BehaviorUtility.TryExecute(RefreshBehavior);
				}
			});
		}

		/// <summary>
		/// Called when this section is no longer active and the settings panel is about to be closed.
		/// Possibly uninitialize settings.
		/// </summary>
		/// <remarks>
		/// This method is called from the UI thread and should quickly return.
		/// </remarks>
		protected override void OnSettingsClose()
		{
			// Disposing the scope runs the check set up in OnSettingsOpen. The guide refreshes
			// only if the collection changed while the panel was open.
			DisposableUtility.Dispose(ref m_scopeRefreshSettings);
		}

		/// <summary>
		/// Gets the resource ids matching the selected collection.
		/// </summary>
		/// <param name="workState"></param>
		/// <returns>Resource ids</returns>
		// ReSharper disable once ReturnTypeCanBeEnumerable.Global
		protected virtual ReadOnlyCollection<string> GetResourceIds(IWorkState workState)
		{
			// Null means no collection filter. A collection with no record ids gives an empty list
			// rather than null, so it filters every result out instead of showing all of them.
			return m_collectionInfo == null ? null :
				LibraryCatalog.GetResourceInfos(ListUtility.EmptyIfNull(m_collectionInfo.GetRecordIds(workState)), ResourceFieldSet.ResourceId).Select(info => info.ResourceId).ToList().AsReadOnly();
		}

		private ResourceListProvider GetSelectedResources()
		{
			// With no collection, the selector lists all resources under the same title used by
			// SelectedCollectionTitle.
			ResourceListProvider provider = m_collectionInfo.IfNotNull(info => new ResourceListCollectionProvider(info, LibraryCatalog));
			if (provider == null)
				provider = new ResourceListAllProvider(OurResources.CollectionsSelectorAllResources);
			return provider;
		}

		/// <summary>
		/// Called when the More button is clicked.
		/// </summary>
		protected override void FindMore()
		{
			if (CanContinue)
			{
				// Each click moves the next batch from the cache into the list. Continuing the
				// 25-match example, the first click shows 10 more and leaves 5. The second shows
				// the last 5, which empties the cache and clears CanContinue.
				ResourceLinkCollection.AddRange(m_collCachedResults.Take(c_nMaxDisplayedResults));
				m_collCachedResults = m_collCachedResults.Skip(c_nMaxDisplayedResults).ToList().AsReadOnly();
				if (m_collCachedResults.Count == 0)
					CanContinue = false;
			}
		}

		/// <summary>
		/// Starts the work necessary to update this instance.
		/// </summary>
		/// <returns>The work to perform.</returns>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		/// <summary>
		/// Sets the collection to display.
		/// </summary>
		/// <param name="info">The collection info.</param>
		protected void SetCollection(ResourceCollectionInfo info)
		{
			// Reference comparison, so a different instance describing the same collection still
			// marks the section as needing saving and raises the change.
			if (!ReferenceEquals(info, m_collectionInfo))
			{
				m_collectionInfo = info;
				NeedsSaving = true;
				RaisePropertyChanged(SelectedCollectionTitleProperty);

				// Called after the field is updated and the title change is raised, so overrides
				// see the new collection.
				SetCollectionCore(info);
			}
		}

		/// <summary>
		/// A derived class can override this method to do additional work when a new collection is selected.
		/// </summary>
		/// <param name="info">The collection info.</param>
		protected virtual void SetCollectionCore(ResourceCollectionInfo info)
		{
		}

		private static IEnumerable<AsyncAction> DoWork(CollectionsSectionBase section)
		{
			// The reference and the indexes are read when enumeration starts, so one run searches
			// a single chapter even if these change later.
			BibleReference reference = section.m_libraryCatalog.GuideSearcherReference;
			LibraryIndex libIndex = section.m_libraryIndex;
			LibraryIndex pbIndex = section.m_personalBookIndex;

			ReadOnlyCollection<string> resourceIds = null;
			yield return TaskUtility.CreateAction(() => resourceIds = section.GetResourceIds(TaskUtility.CurrentWorkState));
			// The search term is the chapter part of the current reference only, not its verses.
			TermQueryNode query = new TermQueryNode(reference.ToString(BibleReferenceParts.Chapter));
			var queryOptions = new QueryOptions(QueryMode.And);
			ReadOnlyCollection<SearchResult> results = null;
			yield return SearchUtility.CreateQueryAction(TaskUtility.CurrentWorkState, query, queryOptions, () => results, libIndex.SearchQuery, pbIndex.SearchQuery);

			List<SearchResult> subset;
			// A null list means no collection is selected. Search every library, but leave out
			// personal books.
			if (resourceIds != null)
			{
				var resultTable = new Dictionary<string, SearchResult>();
				yield return TaskUtility.CreateAction(() =>
				{
					foreach (SearchResult result in results)
						resultTable.Add(result.DocumentId, result);
				});
				subset = [];

				yield return TaskUtility.CreateAction(() =>
				{
					// The subset follows the collection's resource id order, not search relevance.
					// The cap of c_nTotalMaxResults applied later therefore keeps the first ids in
					// that order.
					foreach (string strResourceId in resourceIds)
					{
						SearchResult result;
						if (resultTable.TryGetValue(strResourceId, out result))
							subset.Add(result);
					}
				});
			}
			else
			{
				// All libraries
				subset = [.. from result in results
							where !result.IsPersonal
							select result];
			}

			List<Tuple<Resource, SearchResult>> resources = null;
			ResourceManager resourceManager = section.m_resourceManager;
			yield return
				TaskUtility.CreateAction(
					() =>
					resources =
					[.. (from result in subset.Take(c_nTotalMaxResults)
						 select new Tuple<Resource, SearchResult>(resourceManager.OpenResource(result.DocumentId), result)),]);

			// Deferred query. Nothing in it runs until the sort step at 479 enumerates it, and the
			// resources must still be open at that point. Results whose resource did not open,
			// whose first hit gives no position, or that have no catalog entry are dropped.
			var query2 = from item in resources
						 let position = item.Item1 == null ? null : item.Item1.CreatePositionFromIndexedOffset(item.Item2.Hits[0].Offset)
						 where position != null
						 let info = section.m_libraryCatalog.GetResourceInfo(item.Item2.DocumentId, new ResourceFieldSet(ResourceField.Title, ResourceField.AbbreviatedTitle))
						 where info.HasValue
						 select new Tuple<ResourcePosition, string, string>(position,
																			EnumerableUtility.NullIfEmpty(info.Value.AbbreviatedTitle) ?? info.Value.Title,
																			item.Item1.ResourceId);
			List<Tuple<ResourcePosition, string, string>> items = [];

			yield return TaskUtility.CreateAction(() =>
			{
				items.Clear();
				items.AddRange(from item in query2
							   orderby item.Item1 descending
							   select item);
			});

			yield return
				TaskUtility.CreateAction(() =>
				{
					section.m_collCachedResults = (from item in items
												   select ResourceLink.Create(item.Item2, item.Item3, item.Item1)).ToList().AsReadOnly();
					// The first c_nMaxDisplayedResults links are shown and the rest are kept for
					// FindMore. With 25 matches, 10 are shown now and 15 are cached.
					section.ResourceLinkCollection = new ResourceLinkCollection(section.m_collCachedResults.Take(c_nMaxDisplayedResults));
					section.m_collCachedResults = section.m_collCachedResults.Skip(c_nMaxDisplayedResults).ToList().AsReadOnly();
					section.CanContinue = section.m_collCachedResults.Count != 0;
				});

			// Runs last because query2 is lazy and opens positions on these resources while the
			// sort step enumerates it. Disposing them any earlier would break that step. Resources
			// that failed to open are null and are skipped here.
			yield return TaskUtility.CreateAction(() =>
			{
				foreach (Tuple<Resource, SearchResult> resource in resources)
				{
					if (resource.Item1 != null)
						resource.Item1.Dispose();
				}
			});
		}
	}
}
