/*
 * Finds the resources linked to a Bible reference key and lists up to six of them, or all of them
 * after FindMore, keeping only resources whose type is in the configured list or that carry one of
 * the configured traits. When the section is named "Commentaries" it also lets the user pick a
 * resource collection, which then limits the search to that collection's records and sets the
 * subtitle. DoWork is an async iterator: it either restores saved ranges once, or queries the key
 * link manager on the thread pool while a handler marshals each batch of results back to the
 * dispatcher to filter and add them. Links, the can-continue flag, removed resource ids and the
 * selected collection are written by OnSave and read back by InitializeFromXml. Ids of links the
 * user removes are remembered so that later runs never add those resources again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class CommentariesSection : GuideSection
    {
        /// <summary>
        /// Number of links shown before the user asks for more. While fewer than this are shown,
        /// the query asks for one result more than fits, so an extra result tells DoWork that
        /// CanContinue should be true.
        /// </summary>
        const int c_nSmallCollectionSize = 6;

        /// <summary>
        /// Element and attribute names shared by OnSave and InitializeFromXml; a change to one side
        /// must be made to the other or saved guides stop loading.
        /// </summary>
        const string c_strLinks = "links";
        const string c_strCanContinue = "can-continue";
        const string c_strSelectedCollection = "selected-collection";
        const string c_strRemovedLinks = "removed-links";
        const string c_strId = "id";

        /// <summary>
        /// Property-name strings passed to SetPropertyField so that change notifications name the
        /// right property.
        /// </summary>
        public static readonly string SelectedCollectionTitleProperty = ExpressionUtility.GetPropertyName<CommentariesSection, string>(s => s.SelectedCollectionTitle);
        public static readonly string ResourceLinkCollectionProperty = ExpressionUtility.GetPropertyName<CommentariesSection, ResourceLinkCollection>(s => s.ResourceLinkCollection);

        private readonly ResourceCollectionManager m_resourceCollectionManager;
        private readonly ResourceManager m_resourceManager;
        private readonly LibraryCatalog m_libraryCatalog;
        private readonly KeyLinkManager m_keyLinkManager;
        private readonly ResourceLists m_resourceLists;
        /// <summary>
        /// A resource qualifies when its type is in m_collResourceTypes or it has any trait in
        /// m_collTraits. HasRequiredResources, the query filter and the result handler in DoWork
        /// all use this rule.
        /// </summary>
        private readonly ReadOnlyCollection<string> m_collResourceTypes;
        private readonly ReadOnlyCollection<string> m_collTraits;
        private readonly string m_strSectionName;
        private readonly string m_strSectionTitle;
        private readonly string m_strSectionDescription;
        private readonly string m_strSectionSortTitle;
        private readonly CollectionResourceListProviderSelectorViewModel m_collectionSelector;
        /// <summary>
        /// Filled by RemoveSelectedResultsBehavior and by InitializeFromXml, checked by the result
        /// handler in DoWork, and saved only when results are saved.
        /// </summary>
        private readonly List<string> m_listRemovedLinkResourceIds;
        private ResourceLinkCollection m_articleLinkCollection;
        /// <summary>
        /// Set by InitializeFromXml. DoWork uses it once to rebuild links and then sets it to null,
        /// so the next run queries the key link manager instead.
        /// </summary>
        private ReadOnlyCollection<RatedRange> m_savedRanges;
        /// <summary>
        /// Null means all commentaries. It feeds SettingsName, the subtitle, the record filter in
        /// DoWork and GetSelectedResources.
        /// </summary>
        private ResourceCollectionInfo m_collectionInfo;
        /// <summary>
        /// Holds the check built in OnSettingsOpen until OnSettingsClose disposes it.
        /// </summary>
        private Scope m_scopeRefreshSettings;
        private string m_strSelectedCollectionTitle;

        /// <summary>
        /// Every argument except the two collections is checked, and the four strings must also be
        /// non-empty. Only a section named "Commentaries" gets a collection selector, so
        /// CollectionSelector is null for every other section; the code that touches
        /// m_collectionSelector is guarded by the same test.
        /// </summary>
        public CommentariesSection(ResourceCollectionManager resourceCollectionManager, ResourceManager resourceManager, LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager, ResourceLists resourceLists, string strSectionName, string strSectionTitle, string strSectionDescription, string strSectionSortTitle, ReadOnlyCollection<string> collResourceTypes, ReadOnlyCollection<string> colTraits)
        {
            if (resourceCollectionManager == null)
                throw new ArgumentNullException("resourceCollectionManager");
            if (resourceManager == null)
                throw new ArgumentNullException("resourceManager");
            if (libraryCatalog == null)
                throw new ArgumentNullException("libraryCatalog");
            if (keyLinkManager == null)
                throw new ArgumentNullException("keyLinkManager");
            if (resourceLists == null)
                throw new ArgumentException("resourceLists");
            if (strSectionName == null)
                throw new ArgumentNullException("strSectionName");
            if (strSectionName.Length == 0)
                throw new ArgumentException("strSectionName cannot be empty.", "strSectionName");
            if (strSectionTitle == null)
                throw new ArgumentNullException("strSectionTitle");
            if (strSectionTitle.Length == 0)
                throw new ArgumentException("strSectionTitle cannot be empty.", "strSectionTitle");
            if (strSectionDescription == null)
                throw new ArgumentNullException("strSectionDescription");
            if (strSectionDescription.Length == 0)
                throw new ArgumentException("strSectionDescription cannot be null.", "strSectionDescription");
            if (strSectionSortTitle == null)
                throw new ArgumentNullException("strSectionSortTitle");
            if (strSectionSortTitle.Length == 0)
                throw new ArgumentException("strSectionSortTitle cannot be null.", "strSectionSortTitle");

            m_resourceCollectionManager = resourceCollectionManager;
            m_resourceManager = resourceManager;
            m_libraryCatalog = libraryCatalog;
            m_keyLinkManager = keyLinkManager;
            m_resourceLists = resourceLists;

            m_strSectionName = strSectionName;
            m_strSectionTitle = strSectionTitle;
            m_strSectionDescription = strSectionDescription;
            m_strSectionSortTitle = strSectionSortTitle;

            m_collResourceTypes = collResourceTypes;
            m_collTraits = colTraits;

            m_listRemovedLinkResourceIds = new List<string>();

            if (IsCommentariesSection)
            {
                // The selector reads the current choice through GetSelectedResources and reports a
                // new choice through SetAndSaveCollectionInfo, which marks the section as needing
                // saving.
                m_collectionSelector = new CollectionResourceListProviderSelectorViewModel(
                    resourceCollectionManager, libraryCatalog,
                    GetSelectedResources, SetAndSaveCollectionInfo,
                    OurResources.CommentariesSectionAllCommentaries);
            }
        }

        /// <summary>
        /// Gets the view model for collection selection.
        /// </summary>
        /// <value>
        /// The collection selector.
        /// </value>
        public CollectionResourceListProviderSelectorViewModel CollectionSelector
        {
            get { return m_collectionSelector; }
        }

        public override string Name
        {
            get { return m_strSectionName; }
        }

        /// <summary>
        /// The selected collection is part of the settings name, so each collection keeps its own
        /// settings. For example, Name "Commentaries" with BestId 42 gives "Commentaries:42"; with
        /// no collection the name is just "Commentaries".
        /// </summary>
        public override string SettingsName
        {
            get
            {
                if (m_collectionInfo != null)
                    return StringUtility.FormatInvariant("{0}:{1}", Name, m_collectionInfo.BestId);
                else
                    return Name;
            }
        }

        public override string TemplateName
        {
            get { return "CommentariesSection"; }
        }

        public override string Title
        {
            get { return m_strSectionTitle; }
        }

        public override string Description
        {
            get { return m_strSectionDescription; }
        }

        public override string SortTitle
        {
            get { return m_strSectionSortTitle; }
        }

        public override GuideKeyKind Kind
        {
            get { return GuideKeyKind.None; }
        }

        public override int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Only the "Commentaries" section has settings and may appear more than once per template.
        /// </summary>
        public override bool HasSettings
        {
            get { return IsCommentariesSection; }
        }

        public override bool SupportsManyPerTemplate
        {
            get { return IsCommentariesSection; }
        }

        public string SelectedCollectionTitle
        {
            get { return m_strSelectedCollectionTitle; }
            private set { SetPropertyField(SelectedCollectionTitleProperty, value, ref m_strSelectedCollectionTitle); }
        }

        private bool ShowAllItems { get; set; }

        public ResourceLinkCollection ResourceLinkCollection
        {
            get { return m_articleLinkCollection; }
            // The handler is detached from the old collection before the swap and attached to the
            // new one afterwards, so only the current collection's NeedsSaving changes can mark
            // this section dirty.
            private set
            {
                if (m_articleLinkCollection != null)
                    m_articleLinkCollection.PropertyChanged -= ResourceLinkCollection_PropertyChanged;

                SetPropertyField(ResourceLinkCollectionProperty, value, ref m_articleLinkCollection);

                if (m_articleLinkCollection != null)
                    m_articleLinkCollection.PropertyChanged += ResourceLinkCollection_PropertyChanged;
            }
        }

        public IBehavior RemoveSelectedResultsBehavior
        {
            get
            {
                // A new behavior is built on each get. It removes the link through the
                // collection's own behavior, then records the resource id so later runs skip that
                // resource.
                return new Behavior<ResourceLink>(result =>
                     {
                         ResourceLinkCollection.RemoveSelectedResultsBehavior.Execute(result);   
                         m_listRemovedLinkResourceIds.Add(result.Range.Resource.ResourceId);
                     });
            }
        }

        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
        {
            // True when any configured resource type is among the available types, or when the
            // catalog holds at least one resource with any configured trait. The resourceManager,
            // resourceLists and workState arguments are not used.
            return m_collResourceTypes.Any(availableResourceTypes.Contains) || m_collTraits.Any(x => (libraryCatalog.GetResourcesHavingTrait(x, ResourceFieldSet.None).Count > 0));
        }

        protected override void InitializeFromKey(GuideKey key)
        {
            // We throw away the saved results if we start up from a key, so there should not be results already there.
            ResourceLinkCollection = null;
        }

        /// <summary>
        /// Reads one root element. With no links element there are no saved ranges and CanContinue
        /// is false. Removed ids are appended to the list, not put in its place.
        /// </summary>
        protected override void InitializeFromXml(XmlReader reader)
        {
            if (reader.Read())
            {
                XElement elemRoot = (XElement)XNode.ReadFrom(reader);

                XElement elemLinks = elemRoot.Element(c_strLinks);
                if (elemLinks != null)
                {
                    // The explicit cast throws if the attribute is missing. The cast lowercases
                    // the text first, so the "True" or "False" written by OnSave reads back
                    // correctly.
                    CanContinue = (bool)elemLinks.Attribute(c_strCanContinue);
                    m_savedRanges = RatedRange.CreateFromXml(elemLinks);
                }
                else
                {
                    m_savedRanges = null;
                    CanContinue = false;
                }

                XElement elemRemovedLinks = elemRoot.Element(c_strRemovedLinks);
                if (elemRemovedLinks != null)
                {
                    m_listRemovedLinkResourceIds.AddRange(elemRemovedLinks.Elements(c_strId).Select(elemId=>(string)elemId));
                }

                if (IsCommentariesSection)
                {
                    // The collection is restored only for the "Commentaries" section, which is the
                    // only kind that has a selector.
                    string strId = elemRoot.Element(c_strSelectedCollection).IfNotNull(elemSelectedCollection => elemSelectedCollection.Value);
                    if (strId != null)
                    {
                        // Whatever the lookup returns, including null, goes to SetCollectionInfo,
                        // which treats null as all commentaries. The selector is refreshed
                        // afterwards so its list matches the restored choice.
                        SetCollectionInfo(m_resourceCollectionManager.GetResourceCollection(strId, false));
                        m_collectionSelector.RefreshResourceListProviders();
                    }
                }
            }
        }

        protected override GuideSection OnCopy()
        {
            // The copy gets the same configuration and selected collection but no links, saved
            // ranges or removed ids. SetCollectionInfo is used rather than
            // SetAndSaveCollectionInfo, so the copy is not marked as needing saving.
            CommentariesSection section = new CommentariesSection(m_resourceCollectionManager, m_resourceManager, m_libraryCatalog, m_keyLinkManager, m_resourceLists, m_strSectionName, m_strSectionTitle, m_strSectionDescription, m_strSectionSortTitle, m_collResourceTypes, m_collTraits);
            section.SetCollectionInfo(m_collectionInfo);
            return section;
        }

        /// <summary>
        /// Builds a heading with the title and subtitle, then one paragraph per link. Each
        /// paragraph holds a resource link, with the id and the position saved as a string,
        /// wrapping a run with the resource title.
        /// </summary>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            List<RichTextElement> listRichTextElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

            foreach (ResourceLink resourceLink in ResourceLinkCollection.Items)
            {
                using(listRichTextElements.AddScopedElement(new RichTextParagraph()))
                using (listRichTextElements.AddScopedElement(new RichTextResourceLink()
                        {
                            ResourceId = resourceLink.ResourceId,
                            Position= resourceLink.ResourcePosition.SaveToString()
                        }))
                {
                    listRichTextElements.Add(new RichTextRun()
                    {
                        Text= resourceLink.ResourceTitle
                    });
                }
            }

            // If notes are present, add an empty paragraph, the Notes heading as a bold run, then the notes
            // themselves.
            if (Notes != null)
            {
                using (listRichTextElements.AddScopedElement(new RichTextParagraph()))
                {
                    listRichTextElements.Add(new RichTextRun() { FontBold = true, Text = OurResources.GuidePanelCommentariesSectionNotesText});
                }

                listRichTextElements.AddRange(Notes);
            }

            return listRichTextElements;
        }

        private void ResourceLinkCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // NeedsSaving is set to true whenever the collection reports that property as changed,
            // whatever its new value.
            if (e.HasChanged(ResourceLinkCollection.NeedsSavingProperty))
            {
                NeedsSaving = true;
            }
        }

        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            // Only builds the iterator; the caller runs its steps.
            return DoWork(this);
        }

        /// <summary>
        /// Setting this does not mark the section dirty; use SetAndSaveCollectionInfo for a user's
        /// choice. The subtitle and title change only for the "Commentaries" section, with null
        /// shown as the all-commentaries text.
        /// </summary>
        private void SetCollectionInfo(ResourceCollectionInfo info)
        {
            m_collectionInfo = info;
            if (IsCommentariesSection)
            {
                string strSelectedCollectionTitle = (m_collectionInfo == null ? OurResources.CommentariesSectionAllCommentaries : m_collectionInfo.Title);
                Subtitle = strSelectedCollectionTitle;
                SelectedCollectionTitle = strSelectedCollectionTitle;
            }
        }

        private void SetAndSaveCollectionInfo(ResourceCollectionInfo info)
        {
            SetCollectionInfo(info);
            NeedsSaving = true;
        }

        /// <summary>
        /// Static iterator. Each yielded AsyncAction is a step for the async runner, and
        /// SwitchToThreadPool and SwitchToSyncContext move the code after them to that context. The
        /// StartWorking scope spans the whole run.
        /// </summary>
        private static IEnumerable<AsyncAction> DoWork(CommentariesSection section)
        {
            using (section.StartWorking())
            {
                // A new run (after a new key or a restore) starts an empty link collection; a run
                // that finds more keeps adding to the one it has.
                if (section.ResourceLinkCollection == null)
                    section.ResourceLinkCollection = new ResourceLinkCollection();

                // Get the saved links
                if (section.m_savedRanges != null)
                {
                    AsyncWorkItem<ReadOnlyCollection<ResourceLink>> awiResources;
                    // Rebuilds links from the saved ranges in the background. Verify is called
                    // before Result is read, and the links are added after switching back to the
                    // sync context.
                    yield return AsyncActions.Execute(RatedRange.DoCreateResourceLinksWork(section.m_savedRanges, section.m_libraryCatalog, section.m_resourceManager), out awiResources);
                    awiResources.Verify();
                    yield return AsyncActions.SwitchToSyncContext;
                    section.ResourceLinkCollection.AddRange(awiResources.Result);
                    section.m_savedRanges = null;
                }
                else
                {
                    // Get more links as necessary
                    var keyLinkManager = section.m_keyLinkManager;
                    var resourceLists = section.m_resourceLists;
                    var showAllItems = section.ShowAllItems;
                    var key = section.Key;

                    var listResourceTypes = section.m_collResourceTypes;
                    var listTraits = section.m_collTraits;
                    var collectionInfo = section.m_collectionInfo;
                    var resourceLinkCollection = section.ResourceLinkCollection;

                    var listLinks = resourceLinkCollection.Items;
                    var listResourceMilestoneRanges = new ObservableCollection<ResourceMilestoneRange>();
                    // Runs each time the query adds ranges to the result list. The work is sent to
                    // the section's dispatcher before touching the link collection.
                    listResourceMilestoneRanges.CollectionChanged += (sender, e) =>
                    {
                        section.Dispatcher.Invoke(AsyncWorkItem.Current, () =>
                            {
                                var listResourceLinks = new List<ResourceLink>();
                                foreach (var item in e.NewItems.EmptyIfNull().Cast<ResourceMilestoneRange>())
                                {
                                    // Skips a resource that is already linked or that the user
                                    // removed. Otherwise it looks up the type, traits and title,
                                    // and keeps the resource only if the type or any trait matches
                                    // the configured lists.
                                    if (!listLinks.Select(link => link.Range.Resource).Contains(item.Resource)
                                        && !section.m_listRemovedLinkResourceIds.Contains(item.Resource.ResourceId))
                                    {
                                        var info = section.m_libraryCatalog.GetResourceInfo(item.Resource.ResourceId, 
                                            new ResourceFieldSet(
                                                ResourceField.TraitList, 
                                                ResourceField.ResourceType, 
                                                ResourceField.Title));
                                        if (info.HasValue
                                            && (listResourceTypes.Any(type => type == info.Value.Type) || listTraits.Any(traitToFind=>(info.Value.Traits.Any(traitInResource=>(traitToFind==traitInResource))))))
                                        {
                                            listResourceLinks.Add(ResourceLink.Create(item, info.Value.Title));
                                        }
                                    }
                                }

                                // If we are showing all items, just add them all now. 
                                if (section.ShowAllItems)
                                {
                                    // After FindMore there is nothing left to continue to, so
                                    // every match is added.
                                    section.CanContinue = false;
                                    resourceLinkCollection.AddRange(listResourceLinks);
                                }
                                else
                                {
                                    // If we're not showing all items, see if we have room for any posts now.
                                    var listAdditionalResourceLinks = listResourceLinks.ToList();
                                    int nLinksToAdd = 0;
                                    if (listLinks.Count < c_nSmallCollectionSize)
                                    {
                                        nLinksToAdd = c_nSmallCollectionSize - listLinks.Count;
                                        resourceLinkCollection.AddRange(listAdditionalResourceLinks.Take(nLinksToAdd));
                                    }

                                    // Now determine whether we can continue
                                    section.CanContinue = (listAdditionalResourceLinks.Count > nLinksToAdd);
                                }
                            });
                    };

                    // Null means no limit, either when showing all or when the collection is
                    // already full. Example: 0 links gives 6 - 0 + 1 = 7 results, one more than
                    // fits.
                    int? nFinalResultLimit = (showAllItems || listLinks.Count >= c_nSmallCollectionSize) ? null : ((int?)(c_nSmallCollectionSize - listLinks.Count + 1));

                    List<long> listRecords;
                    yield return AsyncActions.SwitchToThreadPool;
                    // A selected collection restricts the query to its record ids. Otherwise the
                    // resource lists build a filter from the types and traits.
                    listRecords = (collectionInfo == null ? null : collectionInfo.GetRecordIds(AsyncWorkItem.Current).ToList());

                    // The key must be a BibleReferenceGuideKey, or the cast throws.
                    KeyLinkQuery queryKeyLinks = new KeyLinkQuery(((BibleReferenceGuideKey) key).Reference)
                    {
                        ResultList = listResourceMilestoneRanges,
                        ResultLimit = nFinalResultLimit,
                        ResourceLimit = (listRecords != null
                                             ? new ResourceFilter { IncludeRules = new ResourceFilterRules { RecordIds = listRecords } } 
                                             : resourceLists.GetFilterForResourceTypesAndTraits(listResourceTypes, listTraits))
                    };

                    // Results go into listResourceMilestoneRanges, which runs the handler above.
                    keyLinkManager.GetKeyLinkDestinations(AsyncWorkItem.Current, queryKeyLinks);

                    yield return AsyncActions.SwitchToSyncContext;

                    // When the query leaves fewer than six links, there is nothing more to find,
                    // so CanContinue is cleared even if the handler set it.
                    section.CanRestart = false;
                    if (listLinks.Count < c_nSmallCollectionSize)
                    {
                        section.CanContinue = false;
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;
                // Shared by both branches, so a restore and a query both update HasContent from
                // the final link count.
                section.HasContent = section.ResourceLinkCollection.Items.Count != 0;
            }
        }

        protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
        {
            // Links and removed ids are written only with IncludeResults. A save with
            // DoNotIncludeResults keeps only the selected collection, so removed ids are lost when
            // such a save is reloaded.
            if (options == GuideSectionXmlOptions.IncludeResults && ResourceLinkCollection != null)
            {
                using(XmlWriterUtility.WriteScopedElement(writer, c_strLinks, c_strCanContinue, CanContinue.ToString()))
                    ResourceLinkCollection.SaveLinksToXml(writer);

                if (m_listRemovedLinkResourceIds.Count > 0)
                {
                    using (XmlWriterUtility.WriteScopedElement(writer, c_strRemovedLinks))
                    {
                        foreach (string strResourceId in m_listRemovedLinkResourceIds)
                        {
                            XmlWriterUtility.WriteElement(writer, c_strId, strResourceId);
                        }
                    }
                }
            }

            if (options == GuideSectionXmlOptions.DoNotIncludeResults || options == GuideSectionXmlOptions.IncludeResults)
            {
                if (m_collectionInfo != null)
                {
                    // The collection's Name is written here, and InitializeFromXml passes it to
                    // GetResourceCollection.
                    XmlWriterUtility.WriteElement(writer, c_strSelectedCollection, m_collectionInfo.Name);
                }
            }
        }

        protected override void FindMore()
        {
            // Runs DoWork again with no result limit. Because m_savedRanges is null and the
            // collection is kept, it adds every remaining match not already listed. Nothing in
            // this class sets ShowAllItems back to false.
            ShowAllItems = true;
            DispatcherAsyncWorker.Start(Parent.WorkGroup, DoWork(this));
        }

        protected override void OnSettingsOpen()
        {
            // Remembers the collection that was selected when the settings opened. The check
            // compares references and runs RefreshBehavior only when a key is set and the
            // selection differs.
            ResourceCollectionInfo collectionInfoPrevious = m_collectionInfo;
            m_scopeRefreshSettings = Scope.Create(() =>
            {
                if (Key != null && m_collectionInfo != collectionInfoPrevious)
                {
                    BehaviorUtility.TryExecute(RefreshBehavior);
                }
            });
        }

        protected override void OnSettingsClose()
        {
            DisposableUtility.Dispose(ref m_scopeRefreshSettings);
        }

        private ResourceListProvider GetSelectedResources()
        {
            // A selected collection gives a provider for that collection; otherwise an
            // all-resources provider labelled with the all-commentaries text is used.
            ResourceListProvider provider = m_collectionInfo.IfNotNull(info => new ResourceListCollectionProvider(info, m_libraryCatalog));
            if (provider == null)
            {
                provider = new ResourceListAllProvider(OurResources.CommentariesSectionAllCommentaries);
            }

            return provider;
        }

        private bool IsCommentariesSection
        {
            // This name comparison decides whether the section has a collection selector,
            // settings, many instances per template and a subtitle.
            get { return m_strSectionName == "Commentaries"; }
        }
    }
}
