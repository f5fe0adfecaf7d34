using Sytato.DataTypes;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.RichText.Conversions;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// Class responsible for viewing the Biblical Places section of a Guide
    /// </summary>
    [ObjectiveCVisible]
    public sealed class BiblicalPlacesSection : MediaGuideSectionBase
    {
        private const int c_nMaxPrimaryItems = 3;
        private const int c_nMaxMediaPerPlace = 9;
        private const int c_nImageSize = 160;
        private const int c_nImageSizeAtPrintDpi = 500;

        #region Property names

        public static readonly string PrimaryItemsProperty = ExpressionUtility.GetPropertyName((BiblicalPlacesSection x) => x.PrimaryItems);
        public static readonly string AdditionalItemsProperty = ExpressionUtility.GetPropertyName((BiblicalPlacesSection x) => x.AdditionalItems);

        #endregion

        #region Fields

        private ReadOnlyCollection<BiblicalPlaceModel> m_collPrimaryItems;
        private ReadOnlyCollection<BiblicalPlaceModel> m_collAdditionalItems;
        private AsyncWorkToken m_workTokenAdditional;

        /// <summary>
        /// This size limit is shared by map and resource thumbnails. AtLeast asks for images no
        /// smaller than the print size, not no larger.
        /// </summary>
        private static readonly BitmapSizeConstraint s_constraint = new BitmapSizeConstraint
        {
            Width = c_nImageSizeAtPrintDpi,
            Height = c_nImageSizeAtPrintDpi,
            Kind = BitmapSizeConstraintKind.AtLeast
        };

        private static readonly Logger Log = LogManager.GetLogger("BiblicalPlacesSection");

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BiblicalPlacesSection"/> class.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="libraryCatalog">The catalog.</param>
        /// <param name="libraryIndex">Index of the library.</param>
        /// <param name="resourceLists">The resource lists.</param>
        /// <param name="userPreferences">The user preferences.</param>
        public BiblicalPlacesSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences)
            : base(resourceManager, libraryCatalog, libraryIndex, resourceLists, userPreferences, GuideSectionMediaRank.Bronze)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get { return "BiblicalPlaces"; }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return OurResources.BiblicalPlacesSectionTitle; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get { return OurResources.BiblicalPlacesSectionDescription; }
        }

        /// <summary>
        /// Gets the sort title.
        /// </summary>
        /// <value>The sort title.</value>
        public override string SortTitle
        {
            get { return OurResources.BiblicalPlacesSectionTitle; }
        }

        /// <summary>
        /// Gets the guide section type.
        /// </summary>
        /// <value>The guide section type.</value>
        public override GuideKeyKind Kind
        {
            get { return GuideKeyKind.Scripture; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports refreshing.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance supports refreshing; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsRefresh
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the primary items.
        /// </summary>
        /// <value>The primary items.</value>
        public ReadOnlyCollection<BiblicalPlaceModel> PrimaryItems
        {
            get { return m_collPrimaryItems; }
            private set
            {
                VerifyAccess();
                SetPropertyField(PrimaryItemsProperty, value, ref m_collPrimaryItems);
            }
        }

        /// <summary>
        /// Gets the additional items.
        /// </summary>
        /// <value>The additional items.</value>
        public ReadOnlyCollection<BiblicalPlaceModel> AdditionalItems
        {
            get { return m_collAdditionalItems; }
            private set
            {
                VerifyAccess();
                SetPropertyField(AdditionalItemsProperty, value, ref m_collAdditionalItems);
            }
        }

        /// <summary>
        /// Gets the show all behavior.
        /// </summary>
        /// <value>The show all behavior.</value>
        public Behavior ShowAllBehavior
        {
            get { return new Behavior(ShowAll, CanShowAll); }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Determines whether this instance has the required resources.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="libraryCatalog">The library catalog.</param>
        /// <param name="resourceLists">The resource lists.</param>
        /// <param name="availableResourceTypes">The available resource types.</param>
        /// <param name="workState">State of the work.</param>
        /// <returns>
        /// 	<c>true</c> if this instance has the required resources; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
        {
            // The section is offered only when both the places data and its maps are available.
            return availableResourceTypes.Contains("lbx.biblicalplaces") &&
                   availableResourceTypes.Contains("lbx.biblicalplacesmaps");
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        protected override GuideSection OnCopy()
        {
            return new BiblicalPlacesSection(ResourceManager, LibraryCatalog, LibraryIndex, ResourceLists, UserPreferences);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void Clear()
        {
            PrimaryItems = null;
            AdditionalItems = null;
        }

        #endregion

        #region Behavior

        private bool CanShowAll()
        {
            return m_collAdditionalItems != null;
        }

        private void ShowAll()
        {
            if (CanShowAll())
            {
                // The primary items are compared directly to these object
                // references, so the additional items must be added to the
                // collection instead of removed from it.
                // 
                // The backing collection is only used to initialize the
                // collection properties, and since they're set in separate
                // steps, it is safe to use the content of the backing
                // collections until the second set.
                PrimaryItems = m_collPrimaryItems.Concat(m_collAdditionalItems).ToReadOnlyCollection();
                // Clearing this disables ShowAll, so the additional items cannot be appended or
                // loaded a second time.
                AdditionalItems = null;

                // Load the maps and images of the rest of the items
                StartAdditionalWork();
            }
        }

        #endregion

        #region Work

        /// <summary>
        /// Called to start work.
        /// </summary>
        /// <returns>The work to do.</returns>
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            return DoWork(this);
        }

        /// <summary>
        /// Performs the work of exporting to rich text.
        /// </summary>
        /// <returns>The rich text elements.</returns>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            // The heading comes first and the notes come last, with every primary place in
            // between.
            var collRTItems = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

            // PrimaryItems is null when the section found no places, so then only the heading and
            // notes are exported.
            if (PrimaryItems != null)
            {
                foreach (BiblicalPlaceModel model in PrimaryItems)
                {
                    // This export gets the full info for each primary place, unlike LoadPlace,
                    // which gets the shorter info for display.
                    ReadOnlyCollection<RichTextElement> collRichText = BiblicalSectionsUtility.GetAllInfo(model.Place.Id, model.Place.PrimaryLabel, ((BibleReferenceGuideKey)Key).Reference, GuideSectionExportUtility.ConsolidateNamedBysReferences(model.Place.NamedBys), AsyncWorkItem.Current).ToReadOnlyCollection();
                    collRTItems.AddRange(collRichText);
                    // Only media already chosen and kept in the model are exported. Items still
                    // loading are exported in whatever state they have reached.
                    ExportMediaToRichText(pageSize, model.Place.BkReference, model.Media.Upcast<BiblicalPlaceMediaItemModel, MediaItemModel>().ToReadOnlyCollection(), collRTItems);
                }
            }

            collRTItems.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

            return collRTItems;
        }

        /// <summary>
        /// Performs the initial work.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns>The background work item.</returns>
        private static IEnumerable<AsyncAction> DoWork(BiblicalPlacesSection section)
        {
            var listItems = new List<BiblicalPlaceModel>();

            // StartWorking marks the section busy for as long as this work runs, including an
            // early yield break.
            using (section.StartWorking())
            {
                ReadOnlyCollection<Place> collPlaces;
                ReadOnlyCollection<MapsResource> listMapsResources;
                Dictionary<Place, List<MediaReferenceInfo>> dictIndexMediaByPlace;

                using (UsedMediaProvider providerMediaUsed = section.GetUsedMediaProvider())
                {
                    // get the key and the dependencies that we will need to
                    // complete our work
                    var key = (BibleReferenceGuideKey)section.Key;
                    ResourceManager resourceManager = section.ResourceManager;
                    LibraryCatalog libraryCatalog = section.LibraryCatalog;
                    LibraryIndex libraryIndex = section.LibraryIndex;
                    ResourceLists resourceLists = section.ResourceLists;

                    // switch to do our work in the background
                    yield return AsyncActions.SwitchToThreadPool;

                    PlacesResource resPlaces = resourceLists.OpenBiblicalPlaces();
                    listMapsResources = resourceLists.OpenAllBiblicalPlacesMaps();

                    // Without the places resource or at least one maps resource, the section ends
                    // with no items and HasContent is never set.
                    if ((resPlaces == null) || 0 == listMapsResources.Count)
                    {
                        yield break;
                    }

                    // get all the media counts per place for the given
                    // reference that will be used in ranking the importance
                    // of the place for the section
                    PlaceQuery queryPlaces = new PlaceQuery
                    {
                        Reference = key.Reference,
                    };
                    var listPlaceEntityCountPairs = resPlaces.FindPlaces(queryPlaces, AsyncWorkItem.Current).Select(x => new { x.Place, EntityCount = resPlaces.GetPlaceCount(x.PlaceId, key.Reference) }).ToList();

                    yield return AsyncActions.AllowCancel;

                    // The sum over all found places is the denominator used by GetEfIpf. When no
                    // places are found it is zero, but the list being ordered is then empty.
                    int nTotalEntityCount = listPlaceEntityCountPairs.Sum(x => x.EntityCount);

                    // get the list of all places sorted in descending importance order
                    collPlaces = listPlaceEntityCountPairs.OrderByDescending(x => x.Place.GetEfIpf(x.EntityCount, nTotalEntityCount)).ThenByDescending(x => x.Place.Rank).ThenBy(x => x.Place.PrimaryLabel).Select(x => x.Place).ToReadOnlyCollection();

                    ReadOnlyCollection<string> collPlaceIds = collPlaces.Select(place => place.Id).ToReadOnlyCollection();

                    yield return AsyncActions.AllowCancel;

                    Dictionary<Place, ReadOnlyCollection<MapIdWithResource>> dictPlacesAndMaps = new Dictionary<Place, ReadOnlyCollection<MapIdWithResource>>();
                    Dictionary<string, MapDataWithResource> dictMapIdAndMapsResource = new Dictionary<string, MapDataWithResource>();

                    // get all the maps for all the places
                    foreach (var place in collPlaces)
                    {
                        using (Log.TimedDebug("Getting maps for {0}", place.Id))
                        {
                            // The same map can come from more than one maps resource; DistinctBy
                            // keeps the first resource found for each map id, so a place never
                            // lists one map twice.
                            dictPlacesAndMaps[place] = listMapsResources.SelectMany(x => x.GetMapIds(place.Id).Select(
                                id => new MapIdWithResource
                                {
                                    MapId = id,
                                    MapsResource = x
                                })).DistinctBy(x => x.MapId).ToReadOnlyCollection();

                            // We cache the maps resource Map Places and References
                            // data for each map to save lookup times for rankings.
                            foreach (MapIdWithResource mapIdWithResource in dictPlacesAndMaps[place])
                            {
                                // Map places and references are read once per map id and cached,
                                // because a map shared by several places would otherwise be read
                                // again for each of them.
                                if (false == dictMapIdAndMapsResource.ContainsKey(mapIdWithResource.MapId))
                                {
                                    dictMapIdAndMapsResource[mapIdWithResource.MapId] =
                                        new MapDataWithResource
                                        {
                                            PlaceIds = mapIdWithResource.MapsResource.GetMapPlaces(mapIdWithResource.MapId),
                                            References = mapIdWithResource.MapsResource.GetMapReferences(mapIdWithResource.MapId),
                                            MapsResource = mapIdWithResource.MapsResource
                                        };
                                }

                                yield return AsyncActions.AllowCancel;
                            }
                        }

                        yield return AsyncActions.AllowCancel;
                    }

                    // get the people for the given reference
                    PeopleResource resPeople = resourceLists.OpenBiblicalPeople();
                    ReadOnlyCollection<string> collPersonIds;
                    if (null == resPeople)
                    {
                        // With no people resource, an empty id list is still used, so the ranking
                        // calls further down never get null.
                        collPersonIds = ListUtility.CreateReadOnlyCollection<string>();
                    }
                    else
                    {
                        PersonQuery query = new PersonQuery
                        {
                            Reference = key.Reference,
                        };
                        collPersonIds = resPeople.FindPeople(query, AsyncWorkItem.Current).Select(x => x.PersonId).ToReadOnlyCollection();
                    }

                    yield return AsyncActions.AllowCancel;

                    Dictionary<Place, List<MediaReferenceInfo>> listRefsByPlace =
                            new Dictionary<Place, List<MediaReferenceInfo>>();

                    // rank all the maps of each place
                    foreach (KeyValuePair<Place, ReadOnlyCollection<MapIdWithResource>> pairMaps in dictPlacesAndMaps)
                    {
                        foreach (MapIdWithResource mapIdWithResource in pairMaps.Value)
                        {
                            MapDataWithResource mapData = dictMapIdAndMapsResource[mapIdWithResource.MapId];
                            // Each map is ranked against all the place, person and passage ids of
                            // the reference, so maps that show more of what the passage mentions
                            // rank higher.
                            listRefsByPlace.GetOrAddValue(pairMaps.Key, () => new List<MediaReferenceInfo>()).Add(
                                new MediaReferenceInfo(new BiblicalPlacesMapReference(mapIdWithResource.MapId), null,
                                    MediaRankingUtility.GetMapRank(collPlaceIds, mapData.PlaceIds, mapData.References, key.Reference,
                                        mapIdWithResource.MapsResource.GetMapTitle(mapIdWithResource.MapId), collPersonIds)));
                        }
                    }

                    ThingsResource resThings = resourceLists.OpenBiblicalThings();

                    yield return AsyncActions.AllowCancel;

                    ReadOnlyCollection<string> collThingIds;
                    if (null == resThings)
                    {
                        // With no things resource, an empty id list is used for the same reason as
                        // the people ids.
                        collThingIds = ListUtility.CreateReadOnlyCollection<string>();
                    }
                    else
                    {
                        RealiaQuery queryThings = new RealiaQuery
                        {
                            Reference = key.Reference,
                        };
                        collThingIds = resThings.FindRealia(queryThings, AsyncWorkItem.Current).Select(x => x.RealiaId).ToReadOnlyCollection();
                    }

                    yield return AsyncActions.AllowCancel;

                    // get all the media for all places for the given reference
                    foreach (Place placeItem in collPlaces)
                    {
                        Query queryMedia = placeItem.CreateReference().GetMediaQuery();
                        ReadOnlyCollection<MediaReferenceInfo> collMediaRefs =
                            BiblicalSectionsUtility.GetMedia(queryMedia, resourceManager, libraryCatalog, libraryIndex, collPersonIds, collPlaceIds, collThingIds, key.Reference, false, AsyncWorkItem.Current);

                        yield return AsyncActions.AllowCancel;

                        listRefsByPlace.GetOrAddValue(placeItem, () => new List<MediaReferenceInfo>()).AddRange(collMediaRefs);

                        yield return AsyncActions.AllowCancel;
                    }

                    Stopwatch swWaitForUsedMedia = Stopwatch.StartNew();

                    // wait for the media used elsewhere in the guide to be available
                    AsyncAction actionWaitForUsedMedia;
                    // The used-media set stays locked until the chosen references are added at the
                    // end of this block, so sections choosing media at the same time see one
                    // another's picks.
                    using (LockedUsedMediaSet usedMedia = section.WaitForUsedMedia(providerMediaUsed, out actionWaitForUsedMedia))
                    {
                        // This waits for the other sections to publish their used media. Choosing
                        // earlier could pick media that another section is about to use.
                        yield return actionWaitForUsedMedia;
                        swWaitForUsedMedia.Stop();
                        Log.Debug("swWaitForUsedMedia: {0}ms", swWaitForUsedMedia.ElapsedMilliseconds);

                        yield return AsyncActions.AllowCancel;

                        // remove the media that is already used and then
                        // order the media list by the item rank in descending
                        // order
                        foreach (KeyValuePair<Place, List<MediaReferenceInfo>> pair in listRefsByPlace.ToList())
                        {
                            // Already-used media are filtered out before ranking, so nothing shown
                            // in another section of the guide is repeated here. Sorting by
                            // descending rank puts the strongest candidate at the front of each
                            // list.
                            listRefsByPlace[pair.Key] = pair.Value.Where(infoFind => !usedMedia.Contains(infoFind.Reference)).OrderByDescending(
                                info => info.Rank).ToList();
                        }

                        // ensure that each item has a media item even if it is empty
                        dictIndexMediaByPlace = new Dictionary<Place, List<MediaReferenceInfo>>();
                        // Every place gets an entry, even one with no media, because the
                        // model-building loop below indexes this dictionary for every place.
                        foreach (Place place in collPlaces)
                        {
                            dictIndexMediaByPlace[place] = new List<MediaReferenceInfo>();
                        }

                        // Media are dealt out round-robin, one item per place per pass, in ranking
                        // order. With three places and nine passes, each place gets at most nine
                        // items, and the higher-ranked places choose first on every pass.
                        for (int i = 0; i < c_nMaxMediaPerPlace; i++)
                        {
                            // Stops early once every list is empty, so passes are not wasted when
                            // the places have fewer candidates than c_nMaxMediaPerPlace.
                            if (false == listRefsByPlace.Any(pairRefs => pairRefs.Value.Count != 0))
                            {
                                break;
                            }

                            foreach (Place place in collPlaces)
                            {
                                MediaReferenceInfo info =
                                    BiblicalSectionsUtility.GetBestMediaItem(listRefsByPlace[place]);

                                if (info != null)
                                {
                                    dictIndexMediaByPlace[place].Add(info);

                                    // Removing the chosen reference from every place's list, and
                                    // not only from this place's, keeps one map or picture from
                                    // being given to two places. Only the first match in each list
                                    // is removed, so a reference listed twice for the same place
                                    // could still be picked again.
                                    listRefsByPlace.ForEach(pairAllMedia => pairAllMedia.Value.Remove(pairAllMedia.Value.FirstOrDefault(
                                                                    infoFind => infoFind.Reference == info.Reference)));
                                }
                            }
                        }

                        yield return AsyncActions.AllowCancel;

                        // get a list of the chosen media references
                        List<MediaReference> collMedia = dictIndexMediaByPlace.Values.SelectMany(list => list.Select(info => info.Reference)).ToList();

                        // Recording the chosen references here, while the set is still locked,
                        // lets sections that run later avoid them.
                        usedMedia.AddRange(collMedia);
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;

                // we will now create our items to show on the control
                var dictPlaceToBiblicalPlaceModel = new Dictionary<Place, BiblicalPlaceModel>();
                foreach (Place place in collPlaces)
                {
                    BiblicalPlaceModel modelPlace = new BiblicalPlaceModel(place, dictIndexMediaByPlace[place].Select(info => new BiblicalPlaceMediaItemModel(place, info.Reference, info.Rank)).ToReadOnlyCollection());
                    dictPlaceToBiblicalPlaceModel[place] = modelPlace;
                    listItems.Add(modelPlace);
                }

                // Null, rather than an empty collection, means there are no items. The first
                // c_nMaxPrimaryItems places are shown, and any others are held back until ShowAll.
                ReadOnlyCollection<BiblicalPlaceModel> collPrimaryTemp = listItems.Count == 0 ? null : listItems.Take(c_nMaxPrimaryItems).ToReadOnlyCollection();

                // These setters call VerifyAccess, so they must run after SwitchToSyncContext.
                section.PrimaryItems = collPrimaryTemp;
                // AdditionalItems stays null when nothing is held back, which also makes
                // CanShowAll return false.
                section.AdditionalItems = listItems.Count <= c_nMaxPrimaryItems ? null : listItems.Skip(c_nMaxPrimaryItems).ToReadOnlyCollection();

                // got some content! set some indicators
                section.HasContent = listItems.Count != 0;
                yield return AsyncActions.SwitchToThreadPool;

                // Only the primary items load their thumbnails and info now; the additional ones
                // load when ShowAll starts StartAdditionalWork.
                if (collPrimaryTemp != null)
                {
                    AsyncWorkItem awiSubWork;
                    // The media loading runs as sub-work, and Verify surfaces its failure instead
                    // of dropping it.
                    yield return AsyncActions.Execute(LoadPlacesMediaWork(section, collPrimaryTemp, listMapsResources), out awiSubWork);
                    awiSubWork.Verify();
                }
            }
        }

        private void StartAdditionalWork()
        {
            // The token keeps track of this work so that ShowAll starts a single tracked worker
            // for the additional items.
            DispatcherAsyncWorker.Start(Parent.WorkGroup, LoadAdditionalWork(this), ref m_workTokenAdditional);
        }

        private static IEnumerable<AsyncAction> LoadAdditionalWork(BiblicalPlacesSection section)
        {
            using (section.StartWorking())
            {
                // get the collections we'll need for our work
                yield return AsyncActions.SwitchToSyncContext;
                // The additional items are read on the dispatcher thread. ShowAll starts this work
                // after appending them to the primary items and clearing AdditionalItems, so they
                // are taken from the primary items past the first c_nMaxPrimaryItems.
                ReadOnlyCollection<BiblicalPlaceModel> collPlaces = section.m_collPrimaryItems.Skip(c_nMaxPrimaryItems).ToReadOnlyCollection();
                ResourceLists resourceLists = section.ResourceLists;

                // switch to the background
                yield return AsyncActions.SwitchToThreadPool;

                ReadOnlyCollection<MapsResource> listMapsResources = resourceLists.OpenAllBiblicalPlacesMaps();
                if (0 == listMapsResources.Count)
                {
                    yield break;
                }

                AsyncWorkItem awiSubWork;
                yield return AsyncActions.Execute(LoadPlacesMediaWork(section, collPlaces, listMapsResources), out awiSubWork);
                awiSubWork.Verify();
            }
        }

        /// <summary>
        /// Loads the work for all places that match this queries criteria.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="listItems">The list of items.</param>
        /// <param name="listMapsResources">The list of map resources.</param>
        /// <returns>
        /// The background work item.
        /// </returns>
        private static IEnumerable<AsyncAction> LoadPlacesMediaWork(BiblicalPlacesSection section, ReadOnlyCollection<BiblicalPlaceModel> listItems, ReadOnlyCollection<MapsResource> listMapsResources)
        {
            // switch to our context for resource media reference lookups
            yield return AsyncActions.SwitchToSyncContext;
            ResourceManager resourceManager = section.ResourceManager;

            yield return AsyncActions.SwitchToThreadPool;
            using (Log.TimedDebug("Loading places media"))
            {
                // work in increasing sizes for each place
                foreach (BiblicalPlaceModel model in listItems)
                {
                    AsyncWorkItem awiSubWork;
                    yield return AsyncActions.Execute(LoadPlace(section, model, resourceManager, listMapsResources), out awiSubWork);

                    awiSubWork.Verify();
                }
            }
        }

        private static IEnumerable<AsyncAction> LoadPlace(BiblicalPlacesSection section, BiblicalPlaceModel modelPlace, ResourceManager resourceManager, ReadOnlyCollection<MapsResource> listMapsResources)
        {
            yield return AsyncActions.SwitchToSyncContext;
            var key = (BibleReferenceGuideKey)section.Key;

            Place placeTemp = modelPlace.Place;
            using (Log.TimedDebug("Loading person id={0}", placeTemp.Id))
            {
                yield return AsyncActions.SwitchToThreadPool;

                // get the references for the place and build a rich text
                // item from it
                ReadOnlyCollection<DataTypeReference> collReferences;
                using (Log.TimedDebug("Load references"))
                {
                    collReferences = placeTemp.NamedBys.SelectMany(x => x.References).ToReadOnlyCollection();
                }

                yield return AsyncActions.AllowCancel;

                ReadOnlyCollection<RichTextElement> collRichText =
                    BiblicalSectionsUtility.GetInfo(placeTemp.Id, placeTemp.PrimaryLabel, key.Reference, collReferences, AsyncWorkItem.Current).ToReadOnlyCollection();

                yield return AsyncActions.SwitchToSyncContext;
                modelPlace.SetInfo(collRichText);

                foreach (BiblicalPlaceMediaItemModel itemModelMedia in modelPlace.Media)
                {
                    MediaReference referenceMap;
                    double flRank;
                    // The media model is read on the dispatcher thread and the image is built in
                    // the background. Each loop pass switches back again because the previous pass
                    // can end on the thread pool.
                    yield return AsyncActions.SwitchToSyncContext;
                    referenceMap = itemModelMedia.Reference;
                    flRank = itemModelMedia.Rank;

                    yield return AsyncActions.SwitchToThreadPool;

                    // load the media image and set it in the model list item
                    var referenceMap1 = referenceMap as BiblicalPlacesMapReference;
                    MediaItem itemMediaNew = null;

                    if (referenceMap1 != null)
                    {
                        // The map is taken from the first maps resource that can supply it;
                        // resources that return null are skipped.
                        Map mapTemp = listMapsResources.Select(x => x.GetMap(referenceMap1.MapId)).WhereNotNull().FirstOrDefault();

                        yield return AsyncActions.AllowCancel;

                        if (null != mapTemp)
                        {
                            using (Log.TimedDebug("Loading map: Id={0}", referenceMap1.MapId))
                            {
                                BitmapSource imageInfoTemp;
                                using (Stream streamImageTemp = mapTemp.GetThumbnailStream())
                                {
                                    // The thumbnail is decoded to at least c_nImageSizeAtPrintDpi
                                    // pixels on each side, so it stays sharp when exported for
                                    // print rather than only at the c_nImageSize used on screen.
                                    imageInfoTemp = BitmapSourceUtility.CreateFromStream(streamImageTemp, s_constraint);
                                }

                                if (null != imageInfoTemp)
                                {
                                    itemMediaNew = new BiblicalPlacesMapMedia(RichTextToPlainText.Convert(mapTemp.Title), imageInfoTemp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any reference that is not a map is cast to a resource media reference
                        // here; this is the only other kind this loop handles.
                        var referenceResource = (ResourceMediaReference)referenceMap;
                        Resource resourceTemp;
                        resourceTemp = resourceManager.OpenResource(referenceResource.ResourceId);

                        if (null != resourceTemp)
                        {
                            MediaMetadata metadataTemp;
                            metadataTemp = MediaResourceUtility.GetMediaMetadataForName(resourceTemp, referenceResource.MediaPath, AsyncWorkItem.Current);

                            yield return AsyncActions.AllowCancel;

                            if (null != metadataTemp)
                            {
                                // load the image
                                MediaReferenceInfo infoReferenceTemp = new MediaReferenceInfo(referenceResource, metadataTemp, flRank);

                                using (Log.TimedDebug("Loading resource image: ResourceId={0}, Name={1}", referenceResource.ResourceId, referenceResource.MediaPath))
                                {
                                    itemMediaNew = BiblicalSectionsUtility.GetResourceMediaThumbnailItem(section.Dispatcher, resourceManager,
                                        infoReferenceTemp, s_constraint, AsyncWorkItem.Current);
                                }

                                yield return AsyncActions.AllowCancel;
                            }
                        }
                    }

                    // set the newly loaded item
                    if (null != itemMediaNew)
                    {
                        yield return AsyncActions.SwitchToSyncContext;
                        itemModelMedia.SetMediaItem(itemMediaNew);
                        itemModelMedia.SetLoaded();
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;
                modelPlace.SetLoaded();
            }
        }

        #endregion
    }
}
