/*
 * Builds a guide section that lists the biblical people referenced by a Bible passage key, each
 * with diagrams and other media. DoWork runs as a sequence of async actions. On the thread pool it
 * finds and ranks the people, collects candidate media per person, waits for the set of media
 * already in use, and deals out the remainder round-robin. On the sync context it builds the
 * models and splits them into primary and additional lists. Media for the primary models loads at
 * once through LoadPeopleMediaWork; the additional models load only after ShowAll moves them into
 * the primary list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.RichText;
using Sytato.DataTypes;
using Sytato.SearchEngine;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;
using Sytato.Utility.ViewModels;
using Sytato.Utility.Preferences;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Controls;
using Sytato.Utility.Windows.Threading;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.Controls;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.DigitalLibrary.Searching;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// The biblical people guide section.
    /// </summary>
    [ObjectiveCVisible]
    public sealed partial class BiblicalPeopleSection : MediaGuideSectionBase
    {
        /// <summary>
        /// Number of ranked models that go into PrimaryItems; DoWork copies it into a local before
        /// splitting, and every model after that goes into AdditionalItems.
        /// </summary>
        private const int c_nMaxPrimaryItems = 3;
        /// <summary>
        /// Number of rounds in DoWork's media deal-out, so each person can receive at most nine
        /// media items.
        /// </summary>
        private const int c_nMaxMediaPerPerson = 9;
        private const Double c_fDiagramScale = 1;
        private const Int32 c_nImageSize = 160;
        private const Int32 c_nImageSizeAtPrintDpi = 500;

        /// <summary>
        /// Property-name strings are taken from lambda expressions, so each one stays equal to the
        /// property it names and can be passed to SetPropertyField.
        /// </summary>
        public static readonly String PrimaryItemsProperty = ExpressionUtility.GetPropertyName((BiblicalPeopleSection x) => x.PrimaryItems);
        public static readonly String AdditionalItemsProperty = ExpressionUtility.GetPropertyName((BiblicalPeopleSection x) => x.AdditionalItems);

        /// <summary>
        /// Handed by reference to DispatcherAsyncWorker.Start each time StartAdditionalWork runs.
        /// </summary>
        private AsyncWorkToken m_workTokenAdditional;

        private ReadOnlyCollection<BiblicalPersonModel> m_collPrimaryItems;

        private ReadOnlyCollection<BiblicalPersonModel> m_collAdditionalItems;

        /// <summary>
        /// Uses the print-DPI size for both width and height, with the Larger constraint kind.
        /// </summary>
        private static readonly BitmapSizeConstraint s_constraint = new BitmapSizeConstraint { Width = c_nImageSizeAtPrintDpi, Height = c_nImageSizeAtPrintDpi, Kind = BitmapSizeConstraintKind.Larger };

        private static readonly Logger Log = LogManager.GetLogger("BiblicalPeopleSection");

        /// <summary>
        /// Initializes a new instance of the <see cref="BiblicalPeopleSection"/> class.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="libraryCatalog">The library catalog.</param>
        /// <param name="libraryIndex">The library index.</param>
        /// <param name="resourceLists">The resource lists.</param>
        /// <param name="userPreferences">The user preferences.</param>
        public BiblicalPeopleSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences) : base(resourceManager, libraryCatalog, libraryIndex, resourceLists, userPreferences, GuideSectionMediaRank.BiblicalPeople)
        {
        }

        /// <summary>
        /// Gets the name of the section.
        /// </summary>
        public override string Name
        {
            get { return "BiblicalPeople"; }
        }

        /// <summary>
        /// Gets the section title.
        /// </summary>
        public override string Title
        {
            get { return OurResources.BiblicalPeopleSectionTitle; }
        }

        /// <summary>
        /// Gets the user-displayable description of the section.
        /// </summary>
        public override string Description
        {
            get { return OurResources.BiblicalPeopleSectionDescription; }
        }

        /// <summary>
        /// Gets the text used when sorting the section.
        /// </summary>
        public override String SortTitle
        {
            get { return OurResources.BiblicalPeopleSectionTitle; }
        }

        /// <summary>
        /// Gets the guide section kind.
        /// </summary>
        public override GuideKeyKind Kind
        {
            get { return GuideKeyKind.Normal; }
        }

        /// <summary>
        /// Gets the implementation version.
        /// </summary>
        public override Int32 Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns true if the guide section supports refreshing its content.
        /// </summary>
        public override bool SupportsRefresh
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the primary items.
        /// </summary>
        /// <value>The primary items.</value>
        public ReadOnlyCollection<BiblicalPersonModel> PrimaryItems
        {
            get { return m_collPrimaryItems; }
            private set
            {
                // VerifyAccess runs before the field changes, so DoWork switches to the sync
                // context before it assigns this property.
                VerifyAccess();

                SetPropertyField(PrimaryItemsProperty, value, ref m_collPrimaryItems);
            }
        }

        /// <summary>
        /// Gets the additional items.
        /// </summary>
        /// <value>The additional items.</value>
        public ReadOnlyCollection<BiblicalPersonModel> AdditionalItems
        {
            get { return m_collAdditionalItems; }
            private set
            {
                // Same thread check as PrimaryItems; ShowAll and Clear both reset this to null.
                VerifyAccess();

                SetPropertyField(AdditionalItemsProperty, value, ref m_collAdditionalItems);
            }
        }

        /// <summary>
        /// Gets the show all links behavior.
        /// </summary>
        /// <value>The show all links behavior.</value>
        public Behavior ShowAllBehavior
        {
            // A new Behavior is created on each read, wired to ShowAll and to CanShowAll for its
            // enabled state.
            get { return new Behavior(ShowAll, CanShowAll); }
        }

        /// <summary>
        /// Determines whether the guide section has the resources it requires to run (even partially).
        /// </summary>
        /// <param name="availableResourceTypes">The item types of all the resources currently available in the library.</param>
        /// <returns><c>true</c> if the guide section has sufficient resources to run that it will not render pointless and useless to the user; <c>false</c> if it is completely useless.</returns>
        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<String> availableResourceTypes, IWorkState workState)
        {
            // Both resource types are needed, matching DoWork, which stops with no content when
            // either resource fails to open.
            return availableResourceTypes.Contains("lbx.biblicalpeople") && availableResourceTypes.Contains("lbx.biblicalpeoplediagrams");
        }

        /// <summary>
        /// Exports the section content to rich text elements.
        /// </summary>
        /// <param name="pageSize">The preferred page size for images and diagrams.</param>
        /// <returns>The equivalent rich text content.</returns>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            // The output starts with the heading, then adds each person's info and media, and ends
            // with the notes section.
            var ole = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

            // PrimaryItems is null before work completes, after Clear, or when no people were
            // found; in that case only the heading and notes are exported.
            if (PrimaryItems != null)
            {
                foreach (var itemModel in PrimaryItems)
                {
                    // Key is cast to BibleReferenceGuideKey, so any other key type throws
                    // InvalidCastException here.
                    ReadOnlyCollection<RichTextElement> collElements =
                        BiblicalSectionsUtility.GetAllInfo(itemModel.Person.Id, itemModel.Person.PrimaryLabel, ((BibleReferenceGuideKey)Key).Reference, GuideSectionExportUtility.ConsolidateNamedBysReferences(itemModel.Person.NamedBys), AsyncWorkItem.Current).ToReadOnlyCollection();

                    ole.AddRange(collElements);

                    // Media models are upcast to the base media model type so the shared
                    // base-class export can append them to the same list.
                    ExportMediaToRichText(pageSize, itemModel.Person.BkReference, itemModel.Media.Upcast<BiblicalPersonMediaItemModel, MediaItemModel>().ToReadOnlyCollection(), ole);
                }
            }

            ole.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

            return ole;
        }

        /// <summary>
        /// When overridden by a derived class, creates a duplicate <see cref="GuideSection"/> object <i><b>without</b></i>
        /// copying the <see cref="Key"/> or any other event subscriptions, expanded states, content or other data
        /// associated with this instance.
        /// </summary>
        /// <returns>New empty <see cref="GuideSection"/> object of the same type as this object.</returns>
        protected override GuideSection OnCopy()
        {
            // Only the constructor dependencies are passed on; key and content start empty in the
            // copy.
            return new BiblicalPeopleSection(ResourceManager, LibraryCatalog, LibraryIndex, ResourceLists, UserPreferences);
        }

        /// <summary>
        /// Resets the content.
        /// </summary>
        protected override void Clear()
        {
            // Setting AdditionalItems to null also makes CanShowAll return false.
            PrimaryItems = null;
            AdditionalItems = null;
        }

        private Boolean CanShowAll()
        {
            // Non-null only when DoWork found more than c_nMaxPrimaryItems people and the extras
            // have not yet been shown.
            return m_collAdditionalItems != null;
        }

        private void ShowAll()
        {
            // Repeats the CanShowAll check, so a second call after the list is cleared does
            // nothing.
            if (CanShowAll())
            {
                StartAdditionalWork();

                // Appends the additional models after the primary ones, keeping the ranked order.
                // Clearing AdditionalItems afterwards disables the show-all behavior.
                PrimaryItems = m_collPrimaryItems.Concat(m_collAdditionalItems).ToReadOnlyCollection();

                AdditionalItems = null;
            }
        }


        /// <summary>
        /// Specifies the work that should begin when <see cref="MediaGuideSectionBase.StartWork"/> is called.
        /// </summary>
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            // The section is passed to a static iterator so every member access goes through the
            // explicit section reference.
            return DoWork(this);
        }

        private static IEnumerable<AsyncAction> DoWork(BiblicalPeopleSection section)
        {
            // Key is read before the first yield, while still on the thread that started the work.
            var key = (BibleReferenceGuideKey) section.Key;

            var nPrimaryItems = c_nMaxPrimaryItems;

            var listAllModels = new List<BiblicalPersonModel>();

            PeopleResource resPeople;
            PeopleDiagramsResource resDiagrams;

            ReadOnlyCollection<Person> collPeople;
            Dictionary<Person, List<MediaReferenceInfo>> dictPersonToUsedMedia;

            // Both usings cover the whole iterator, so they are disposed when it finishes, hits
            // yield break, or is abandoned.
            using (section.StartWorking())
            {
                using (UsedMediaProvider usedMediaProvider = section.GetUsedMediaProvider())
                {
                    // Section properties are copied into locals before switching to the thread
                    // pool, which keeps the following code from reading them off the sync context.
                    ResourceManager resourceManager = section.ResourceManager;
                    LibraryCatalog libraryCatalog = section.LibraryCatalog;
                    LibraryIndex libraryIndex = section.LibraryIndex;
                    ResourceLists resourceLists = section.ResourceLists;
                    PreferencesSource userPreferences = section.UserPreferences;

                    yield return AsyncActions.SwitchToThreadPool;

                    resPeople = resourceLists.OpenBiblicalPeople();
                    resDiagrams = resourceLists.OpenBiblicalPeopleDiagrams();

                    // Stops with no models, so PrimaryItems, AdditionalItems and HasContent are
                    // left as they were.
                    if (resPeople == null || resDiagrams == null)
                        yield break;

                    // Each person found in the reference is paired with the number of times that
                    // person appears in it; these counts drive the ranking below.
                    var listPeople =
                        resPeople.FindPeople(new PersonQuery {Reference = key.Reference},
                            AsyncWorkItem.Current).Select(x => new { x.Person, EntityCount = resPeople.GetPersonCountInReference(x.PersonId, key.Reference) }).ToList();

                    yield return AsyncActions.AllowCancel;

                    // Sum of all per-person counts, passed to GetEfIpf so each person's score is
                    // computed against the whole passage.
                    int nTotalEntityCount = listPeople.Sum(x => x.EntityCount);

                    // Ranking is by GetEfIpf score descending, then Rank descending, then
                    // PrimaryLabel ascending. This order decides which people become primary and
                    // the order in which people pick media.
                    collPeople = listPeople.OrderByDescending(x => x.Person.GetEfIpf(x.EntityCount, nTotalEntityCount)).ThenByDescending(x => x.Person.Rank).ThenBy(x => x.Person.PrimaryLabel).Select(x => x.Person).ToReadOnlyCollection();

                    ReadOnlyCollection<string> collPeopleIds = collPeople.Select(person => person.Id).ToReadOnlyCollection();

                    yield return AsyncActions.AllowCancel;

                    var dictPeopleToDiagramName = new Dictionary<Person, ReadOnlyCollection<String>>();

                    var dictDiagramNameToMetadata = new Dictionary<String, TupleStruct<IList<String>, IList<String>>>();

                    var dictPersonDiagramIdToReferences = new Dictionary<String, ReadOnlyCollection<DataTypeReference>>();

                    // Diagram names come from PeopleDiagramsResourceUtility. A diagram shared by
                    // several people is loaded only once, because its metadata is cached by name.
                    foreach (var person in collPeople)
                    {
                        Log.Debug("Getting diagrams for {0}", person.Id);

                        dictPeopleToDiagramName[person] = PeopleDiagramsResourceUtility.GetDiagramNames(resourceManager, userPreferences, resDiagrams, person.Id);

                        foreach (var strDiagramName in dictPeopleToDiagramName[person])
                        {
                            if (!dictDiagramNameToMetadata.ContainsKey(strDiagramName))
                            {
                                BiblicalDiagramModel modelDiagram =
                                    resDiagrams.GetDiagram(strDiagramName,
                                        Culture.Current, strPersonId => null,
                                        AsyncWorkItem.Current, person.Id);

                                yield return AsyncActions.AllowCancel;

                                // Only nodes of type BiblicalDiagramNodeModel are counted; other
                                // node types are ignored.
                                IEnumerable<BiblicalDiagramNodeModel> enumSelectedNodes = ((DiagramModel) modelDiagram).Nodes.OfType<BiblicalDiagramNodeModel>();

                                // First holds the ids of all nodes and Second the ids of the
                                // significant nodes; both feed GetDiagramRank.
                                dictDiagramNameToMetadata[strDiagramName] = new TupleStruct<IList<String>, IList<String>>(
                                    enumSelectedNodes.Select(node => node.Id).ToList(),
                                    enumSelectedNodes.Where(node => node.IsSignificant).Select(node => node.Id).ToList());

                                dictPersonDiagramIdToReferences[strDiagramName] = modelDiagram.References;
                            }

                            yield return AsyncActions.AllowCancel;
                        }

                        yield return AsyncActions.AllowCancel;
                    }

                    var dictPersonToMediaList = new Dictionary<Person, List<MediaReferenceInfo>>();

                    // Every diagram named for a person becomes one media candidate for that
                    // person, ranked by GetDiagramRank.
                    foreach (KeyValuePair<Person, ReadOnlyCollection<String>> pairDiagramNames in dictPeopleToDiagramName)
                    {
                        foreach (String strDiagramName in pairDiagramNames.Value)
                        {
                            // GetOrAddValue creates the person's list on first use, so a person
                            // with no diagram names gets no entry here.
                            List<MediaReferenceInfo> listMedia = dictPersonToMediaList.GetOrAddValue(pairDiagramNames.Key, () => new List<MediaReferenceInfo>());

                            var diagramReference = new BiblicalPeopleDiagramReference(strDiagramName);

                            // Node ids are split on whitespace and flattened before ranking, while
                            // the count passed next is the number of nodes, taken before
                            // splitting.
                            listMedia.Add(new MediaReferenceInfo(diagramReference, null, MediaRankingUtility.GetDiagramRank(collPeopleIds, dictDiagramNameToMetadata[strDiagramName].First.SelectMany(x => x.Split()).ToList(), dictDiagramNameToMetadata[strDiagramName].First.Count, dictDiagramNameToMetadata[strDiagramName].Second, dictPersonDiagramIdToReferences[strDiagramName], key.Reference)));
                        }
                    }

                    // Places and things resources are optional; when either fails to open, an
                    // empty id list is used in its place.
                    PlacesResource resPlaces = resourceLists.OpenBiblicalPlaces();
                    ThingsResource resThings = resourceLists.OpenBiblicalThings();

                    // Holds the ids of the ranked people and is passed to GetMedia together with
                    // the place and thing ids.
                    ReadOnlyCollection<String> collPlaceRefIds = collPeople.Select(person => person.Id).ToReadOnlyCollection();

                    yield return AsyncActions.AllowCancel;

                    ReadOnlyCollection<String> collPlaceReferenceIds =
                        (resPlaces == null)
                            ? ListUtility.CreateReadOnlyCollection<String>()
                            : resPlaces.FindPlaces(
                                new PlaceQuery {Reference = key.Reference, WantOnlyIds = true},
                                AsyncWorkItem.Current).Select(x => x.PlaceId).ToReadOnlyCollection();

                    yield return AsyncActions.AllowCancel;

                    ReadOnlyCollection<String> collThingReferenceIds =
                        (resThings == null)
                            ? ListUtility.CreateReadOnlyCollection<String>()
                            : resThings.FindRealia(
                                new RealiaQuery {Reference = key.Reference}, AsyncWorkItem.Current)
                                .Select(x => x.RealiaId).ToReadOnlyCollection();

                    yield return AsyncActions.AllowCancel;

                    // Search results are appended after each person's diagram candidates.
                    foreach (var person in collPeople)
                    {
                        Query querySearch = MediaSearchingUtility.GetMediaQuery(((SemanticDataObject)person).CreateReference());

                        ReadOnlyCollection<MediaReferenceInfo> collResults = BiblicalSectionsUtility.GetMedia(querySearch, resourceManager, libraryCatalog, libraryIndex, collPlaceRefIds, collPlaceReferenceIds, collThingReferenceIds, key.Reference, false, AsyncWorkItem.Current);

                        // After this loop every ranked person has an entry in
                        // dictPersonToMediaList, which the indexer in the deal-out loop relies on.
                        dictPersonToMediaList.GetOrAddValue(person, () => new List<MediaReferenceInfo>()).AddRange(collResults);

                        yield return AsyncActions.AllowCancel;
                    }

                    Stopwatch watch = Stopwatch.StartNew();

                    //Wait for the used media result to arrive.
                    using (LockedUsedMediaSet usedMedia = section.WaitForUsedMedia(usedMediaProvider, out AsyncAction waitAction))
                    {
                        // Yielding the wait action suspends the iterator until the used-media set
                        // is available; the stopwatch measures that wait.
                        yield return waitAction;

                        watch.Stop();

                        Log.Debug("Waited for used media: {0}ms", watch.ElapsedMilliseconds);

                        yield return AsyncActions.AllowCancel;

                        //Exclude media that has already been used.
                        foreach (KeyValuePair<Person, List<MediaReferenceInfo>> pairAllMedia in dictPersonToMediaList.ToList())
                        {
                            // Iterating a ToList snapshot allows assigning back into the
                            // dictionary without invalidating the enumerator. Each list loses
                            // already-used references and is then sorted by rank, highest first.
                            dictPersonToMediaList[pairAllMedia.Key] = pairAllMedia.Value.Where(info => !usedMedia.Contains(info.Reference)).OrderByDescending(info => info.Rank).ToList();
                        }

                        //Then splice in all the media.
                        dictPersonToUsedMedia = new Dictionary<Person, List<MediaReferenceInfo>>();

                        // Each person gets an empty list up front, so a person who receives
                        // nothing still gets a model with no media.
                        foreach (var person in collPeople)
                        {
                            dictPersonToUsedMedia[person] = new List<MediaReferenceInfo>();
                        }

                        // Round-robin: in each round every person, in ranked order, takes one
                        // item, so higher-ranked people choose first without any one person taking
                        // all the media.
                        for (var i = 0; i < c_nMaxMediaPerPerson; i++)
                        {
                            // Ends early once every candidate list is empty, for example when
                            // three people have two candidates in total.
                            if (!dictPersonToMediaList.Any(pair => pair.Value.Count != 0)) break;

                            foreach (var person in collPeople)
                            {
                                // A null result means this person has no candidates left in this
                                // round.
                                MediaReferenceInfo info = BiblicalSectionsUtility.GetBestMediaItem(dictPersonToMediaList[person]);

                                if (info != null)
                                {
                                    dictPersonToUsedMedia[person].Add(info);

                                    // The chosen reference is taken out of every person's list
                                    // (the first match in each). For example, if person A takes m1
                                    // and person B also had m1, B can no longer receive it.
                                    dictPersonToMediaList.ForEach(pairAllMedia => pairAllMedia.Value.Remove(pairAllMedia.Value.FirstOrDefault(infoFind => infoFind.Reference == info.Reference)));
                                }
                            }
                        }

                        yield return AsyncActions.AllowCancel;

                        // The chosen references are added to the used set inside the same using
                        // block that holds it.
                        List<MediaReference> listUsedRefs = dictPersonToUsedMedia.Values.SelectMany(list => list.Select(info => info.Reference)).ToList();

                        usedMedia.AddRange(listUsedRefs);
                    }
                }

                // Back on the sync context, because the property setters below call VerifyAccess.
                yield return AsyncActions.SwitchToSyncContext;

                var dictPersonToModel = new Dictionary<Person, BiblicalPersonModel>();

                foreach (var person in collPeople)
                {
                    // Each model gets its person's dealt media in dealt order, with the rank
                    // carried over.
                    BiblicalPersonModel modelPerson = new BiblicalPersonModel(person, dictPersonToUsedMedia[person].Select(info => new BiblicalPersonMediaItemModel(person, info.Reference, info.Rank)).ToReadOnlyCollection());

                    dictPersonToModel[person] = modelPerson;

                    listAllModels.Add(modelPerson);
                }

                // With five models, the first three become primary and two additional. With
                // exactly three, AdditionalItems is null. With none, both are null and HasContent
                // is false.
                ReadOnlyCollection<BiblicalPersonModel> collPrimaryItems = (listAllModels.Count == 0) ? null : listAllModels.Take(nPrimaryItems).ToReadOnlyCollection();

                section.PrimaryItems = collPrimaryItems;
                section.AdditionalItems = (listAllModels.Count <= nPrimaryItems) ? null : listAllModels.Skip(nPrimaryItems).ToReadOnlyCollection();

                section.HasContent = listAllModels.Count != 0;

                AsyncWorkItem workItem;
                // Only the primary models' media loads now; additional models wait for ShowAll.
                if (collPrimaryItems != null)
                {
                    yield return AsyncActions.Execute(LoadPeopleMediaWork(section, collPrimaryItems, resPeople, resDiagrams), out workItem);

                    //Make sure our load succeeded
                    workItem.Verify();
                }
            }
        }


        private void StartAdditionalWork()
        {
            // Runs in the parent's work group.
            DispatcherAsyncWorker.Start(Parent.WorkGroup, LoadAdditionalWork(this), ref m_workTokenAdditional);
        }

        private static IEnumerable<AsyncAction> LoadAdditionalWork(BiblicalPeopleSection section)
        {
            using (section.StartWorking())
            {
                // Switches to the sync context so the field and section properties are read on the
                // section's own thread.
                yield return AsyncActions.SwitchToSyncContext;

                // The field is read directly rather than through the property.
                ReadOnlyCollection<BiblicalPersonModel> listItems = section.m_collAdditionalItems;

                ResourceManager resourceManager = section.ResourceManager;

                ResourceLists resourceLists = section.ResourceLists;

                // Resources are reopened on the thread pool; if either fails to open, no media
                // loads for the additional models.
                yield return AsyncActions.SwitchToThreadPool;

                PeopleResource resPeople = resourceLists.OpenBiblicalPeople();

                PeopleDiagramsResource resDiagrams = resourceLists.OpenBiblicalPeopleDiagrams();

                if (resPeople != null && resDiagrams != null)
                {
                    AsyncWorkItem workItem;

                    yield return AsyncActions.Execute(LoadPeopleMediaWork(section, listItems, resPeople, resDiagrams), out workItem);

                    //Make sure LoadPeopleMediaWork succeeded
                    workItem.Verify();
                }
            }
        }


        private static IEnumerable<AsyncAction> LoadPeopleMediaWork(BiblicalPeopleSection section, ReadOnlyCollection<BiblicalPersonModel> listItems, PeopleResource resPeople, PeopleDiagramsResource resDiagrams)
        {
            // ResourceManager is read on the sync context, then work moves to the thread pool for
            // loading.
            yield return AsyncActions.SwitchToSyncContext;

            ResourceManager resourceManager = section.ResourceManager;

            yield return AsyncActions.SwitchToThreadPool;

            // The timed log entry covers loading every model in the list.
            using (Log.TimedDebug("Loading people media"))
            {
                foreach (BiblicalPersonModel model in listItems)
                {
                    // People load one at a time, in list order, and each child work item is
                    // verified before the next person starts.
                    yield return AsyncActions.Execute(LoadPerson(section, model, resourceManager, resPeople, resDiagrams), out AsyncWorkItem childWorkItem);

                    childWorkItem.Verify();
                }
            }
        }
    }
}
