using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.Documents.Clippings;
using Sytato.DigitalLibrary.Documents.Handout;
using Sytato.DigitalLibrary.Documents.Searching;
using Sytato.DigitalLibrary.Documents.WordFind;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Excerpts;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.RichText.Filters;
using Sytato.SearchEngine;
using Sytato.SearchEngine.Parser;
using Sytato.Utility.IfNotNull;
using Sytato.Utility;
using Sytato.Utility.Threading;
using System.Windows.Threading;
using Sytato.Utility.Preferences;
using Sytato.Globalization;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Resources.Bible;

namespace Sytato.DigitalLibrary.Guides.Sections
    {
    /// <summary>
    /// Utility methods related to retrieving and managing the collection of items shown in the HandoutControl
    /// </summary>
    public static class HandoutItemUtility
        {
        /// <summary>
        /// The maximum number of media results that can be included in the Handout.
        /// </summary>
        private const int c_nMaxResourceMedia = 10;

        /// <summary>
        /// The maximum number of diagrams that can be included in the Handout.
        /// </summary>
        private const int c_nMaxDiagrams = 3;

        /// <summary>
        /// The maximum number of maps that can be included in the Handout.
        /// </summary>
        private const int c_nMaxMaps = 3;

        /// <summary>
        /// The maximumn number of verses that can be included in the Handout.
        /// </summary>
        private const int c_nMaxVerseCount = 60;

        /// <summary>
        /// Builds the full handout for a reference. The text items and the image items are gathered
        /// separately, then interleaved one by one with text first. With 2 text items and 3 images
        /// the order is T0, I0, T1, I1, I2.
        /// </summary>
        public static ReadOnlyCollection<HandoutItem> GetHandoutItems(BibleReference bibleReference, LicenseManager licenseManager, ResourceManager resourceManager,
            LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, DocumentManager documentManager, ResourceLists resourceLists, PreferencesSource userPreferences,
            Dispatcher dispatcher, IWorkState state)
            {
            // The search data is built from the reference alone, so Text is empty here. Image
            // ranking therefore goes through the reference-only path, and the full-text searches
            // in GetExcerpts are skipped.
            var searchData = new HandoutItemSearchData(bibleReference);

            // get the list of image handout items
            var listImageHandoutItems = GetRankedImageHandoutItems(searchData, licenseManager, resourceManager, libraryCatalog, libraryIndex, resourceLists, userPreferences, dispatcher, state)
                .Cast<HandoutItem>()
                .ToList()
                .AsReadOnly()
                ;

            // get the lsit of text handout items
            var listTextHandoutItems = GetTextHandoutItems(searchData, resourceManager, libraryCatalog, resourceLists, documentManager, state)
                .Cast<HandoutItem>()
                .ToList()
                .AsReadOnly()
                ;

            // distribute the items shuffled - text items first, then image items
            return DistributeItemsShuffle(listTextHandoutItems, listImageHandoutItems);
            }

        /// <summary>
        /// The passage text comes first, when there is one, followed by clippings and excerpts in
        /// the order GetExcerpts returns them.
        /// </summary>
        public static ReadOnlyCollection<TextExcerptHandoutItem> GetTextHandoutItems(HandoutItemSearchData searchData, ResourceManager resourceManager,
            LibraryCatalog libraryCatalog, ResourceLists resourceLists, DocumentManager documentManager, IWorkState state)
            {
            var seqItems = new List<TextExcerptHandoutItem>();

            // reference text
            if ((searchData.Reference != null) &&
                (searchData.Reference.GetVerseCount() <= c_nMaxVerseCount))
                {
                var item = GetReferenceText(searchData.Reference, resourceLists, state);
                // GetReferenceText returns null when no primary Bible covers the reference, or
                // when it has no text ranges for it.
                if (item != null)
                    {
                    seqItems.Add(item);
                    }
                }

            // Excerpts
            seqItems.AddRange(GetExcerpts(searchData, resourceManager, libraryCatalog, documentManager, resourceLists, state));

            return seqItems.AsReadOnly();
            }

        /// <summary>
        /// Retrieves a ranked collection of image HandoutItems we want to show in the handout, limited by the default maximums above:
        /// 
        /// 1) Maps
        ///  Maps of the ranked places, ranked against the reference, limited by the maximum map count.
        /// 2) Diagrams
        ///  People diagrams of the ranked people, ranked against the reference, limited by the maximum diagram count.
        /// 3) Media
        ///  Ranked media matching the reference and the ranked people/places/things, limited by the maximum media count.
        /// 
        /// The lists are interleaved, and a word find is appended when that feature is unlocked.
        /// </summary>
        public static ReadOnlyCollection<ImageHandoutItem> GetRankedImageHandoutItems(HandoutItemSearchData searchData, LicenseManager licenseManager, ResourceManager resourceManager,
            LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences, Dispatcher dispatcher, IWorkState state)
            {
            // Passes the default caps: at most 3 diagrams, 3 maps and 10 media items. The word
            // find is added on top of these caps.
            return GetRankedImageHandoutItems(searchData, nMaxDiagrams : c_nMaxDiagrams, nMaxMaps : c_nMaxMaps, nMaxResourceMedia : c_nMaxResourceMedia, licenseManager : licenseManager, resourceManager : resourceManager,
                libraryCatalog : libraryCatalog, libraryIndex: libraryIndex, userPreferences : userPreferences, resourceLists : resourceLists, state: state, dispatcher : dispatcher);
            }

        /// <summary>
        /// A cap of zero yields no items of that kind. Every list is ranked on its own scale, so
        /// ranks are only compared within one kind, never across kinds.
        /// </summary>
        public static ReadOnlyCollection<ImageHandoutItem> GetRankedImageHandoutItems(HandoutItemSearchData searchData, int nMaxDiagrams, int nMaxMaps, int nMaxResourceMedia,
            LicenseManager licenseManager, ResourceManager resourceManager,
            LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences, Dispatcher dispatcher, IWorkState state)
            {
            // get our list of matching people diagrams and place maps from the reference/text provided
            List<TupleStruct<double, ImageHandoutItem>> diagramItems = null, mapItems = null, mediaItems = null;

            // Any of these resources may be missing; the shown checks guard the people and places
            // resources before their diagrams and maps are used.
            var peopleResource = resourceLists.OpenBiblicalPeople();
            var placesResource = resourceLists.OpenBiblicalPlaces();
            var thingsResource = resourceLists.OpenBiblicalThings();

            // get the ranked list of people, places and things for the text or reference
            var listRankedBkObjects = ((searchData.Text.IsNullOrEmpty()) ? 
                BkRankingUtility.GetRankedBkForReference(searchData.Reference, peopleResource, placesResource, thingsResource, state).ToList().AsReadOnly() :
                BkRankingUtility.GetRankedBkForText(searchData.Text, searchData.Reference, peopleResource, placesResource, thingsResource, state).ToList().AsReadOnly());

            // get the ranked list of pps ids from our ranked list
            var listRankedPeopleIds = listRankedBkObjects.OfType<Person>().Select(x => x.Id).ToList().AsReadOnly();
            // The order of these id lists keeps the ranking order, which the rank functions below
            // receive as input.
            var listRankedPlacesIds = listRankedBkObjects.OfType<Place>().Select(x => x.Id).ToList().AsReadOnly();
            var listRankedRealiaIds = listRankedBkObjects.OfType<Realia>().Select(x => x.Id).ToList().AsReadOnly();

            // set up diagram info on the people we've found
            var resourcePeopleDiagrams = resourceLists.OpenBiblicalPeopleDiagrams();
            // Diagrams are only looked up when both the people resource and the diagram resource
            // are present; otherwise diagramItems stays null and is treated as empty below.
            if ((peopleResource != null) && (resourcePeopleDiagrams != null))
                {
                // we'll store things in here
                var dictPeopleIdsToDiagramNames = new Dictionary<string, ReadOnlyCollection<string>>();
                // Keyed by diagram name so that a diagram shared by several ranked people is
                // fetched and ranked only once.
                var dictDiagramNamesToDiagramInfo = new Dictionary<string, BiblicalPeopleDiagramInfo>();

                // go through our people ids
                foreach (var strPeopleId in listRankedPeopleIds)
                    {
                    // find out all diagram names related to this person
                    dictPeopleIdsToDiagramNames[strPeopleId] = PeopleDiagramsResourceUtility.GetDiagramNames(resourceManager, userPreferences, resourcePeopleDiagrams, strPeopleId);

                    // and then for each diagram name, find out the relevant info for that diagram and store it
                    foreach (var strDiagramName in dictPeopleIdsToDiagramNames[strPeopleId])
                        {
                        // Cancellation is checked before each diagram lookup because every
                        // GetDiagramInfo call can be slow. A canceled run leaves the dictionary
                        // partly filled, but it is never ranked.
                        if (!state.Canceled &&
                            !dictDiagramNamesToDiagramInfo.ContainsKey(strDiagramName))
                            {
                            var info = resourcePeopleDiagrams.GetDiagramInfo(strDiagramName, Culture.Current, AsyncWorkItem.Current);
                            if (info != null)
                                {
                                // A diagram whose info comes back null is left out of the
                                // dictionary, so it can never be ranked or shown.
                                dictDiagramNamesToDiagramInfo[strDiagramName] = info;
                                }
                            }
                        }

                    if (state.Canceled)
                        break;
                    }

                // After a cancel, diagramItems stays null rather than holding a ranking built on
                // partial data.
                if (!state.Canceled)
                    {
                    // rank the diagrams and keep the best ones
                    var listOrderedDiagramInfo = dictDiagramNamesToDiagramInfo
                        .Select(x => new {
                            DiagramId = x.Key, 
                            DiagramTitle = x.Value.DiagramTitle , 
                            Rank = 
                                (searchData.Reference != null) ? 
                                MediaRankingUtility.GetDiagramRank(listRankedPeopleIds, x.Value.PeopleIds, x.Value.PeopleNodeCount, x.Value.SignificantPeopleIds, x.Value.References, searchData.Reference) : 
                                0
                            }) // select {diagramname, diagramtitle, rank}
                            .OrderByDescending(x => x.Rank) // sort by descending rank
                            .Take(nMaxDiagrams) // take the top ones
                            .Select(x => {
                                var item = new PeopleHandoutItem(EnumerableUtility.Enumerate<RichTextElement>(new RichTextRun() { Text = x.DiagramTitle }), 
                                    Enumerable.Empty<RichTextElement>(), Enumerable.Empty<RichTextElement>(), 
                                    Enumerable.Empty<RichTextElement>(), new PeopleImageData(x.DiagramId));
                                // Without a reference, every rank is 0. OrderByDescending is a
                                // stable sort, so the dictionary's enumeration order then decides
                                // which diagrams make the cut.
                                return new TupleStruct<double, ImageHandoutItem>(x.Rank, item); // select them
                                }) // turn items into HI's
                                .ToList() // convert it to a list
                                ;

                    diagramItems = listOrderedDiagramInfo;
                    }
                }

            // find Maps and stuff them into map items
            var resourceMaps = resourceLists.OpenAllBiblicalPlacesMaps();
            // Maps need the places resource and at least one maps resource. Cancellation is also
            // checked here because the diagram loop may have stopped early.
            if (!state.Canceled && (placesResource != null) && resourceMaps.Count > 0)
                {
                var dictPlaceIdsToMaps = new Dictionary<string, ReadOnlyCollection<MapIdWithResource>>();
                var dictMapsToMapInfo = new Dictionary<string, MapDataWithResource>();

                // go through our places IDs
                foreach (var strPlaceId in listRankedPlacesIds)
                    {
                    // Map ids are gathered across every maps resource. When the same id appears in
                    // more than one resource, DistinctBy keeps the first one, and that resource is
                    // used for the title and data.
                    dictPlaceIdsToMaps[strPlaceId] = resourceMaps.SelectMany(x => x.GetMapIds(strPlaceId).Select(id => new MapIdWithResource { MapId = id, MapsResource = x }))
                        .DistinctBy(x => x.MapId) // make sure we've only got one of every map gathered
                        .ToList()
                        .AsReadOnly();

                    // and then for each map, find out the relevant info for that map and store it
                    foreach (var map in dictPlaceIdsToMaps[strPlaceId].UntilCanceled(state))
                        {
                        // A map already seen for an earlier, higher-ranked place keeps the
                        // resource it was first recorded with.
                        if (!dictMapsToMapInfo.ContainsKey(map.MapId))
                            {
                            dictMapsToMapInfo[map.MapId] = new MapDataWithResource
                                {
                                PlaceIds = map.MapsResource.GetMapPlaces(map.MapId),
                                References = map.MapsResource.GetMapReferences(map.MapId),
                                MapsResource = map.MapsResource
                                };
                            }
                        }

                    if (state.Canceled)
                        break;
                    }

                // Unlike diagrams, maps are ranked even after a cancel, using whatever the loop
                // gathered before it stopped.
                var listOrderedMaps = dictMapsToMapInfo
                    .Select(x => { 
                        // The title is also passed to GetMapRank, so it is fetched once here and
                        // reused for both the rank and the item.
                        var title = x.Value.MapsResource.GetMapTitle(x.Key);

                        return new {
                            MapId = x.Key,
                            MapTitle = title,
                            Rank =
                                (searchData.Reference != null) ?
                                MediaRankingUtility.GetMapRank(listRankedPlacesIds, x.Value.PlaceIds, x.Value.References, searchData.Reference, title, listRankedPeopleIds) :
                                0
                            };
                        }) // select the tuple from our place id/map id data
                        .OrderByDescending(x => x.Rank) // sort by descending rank
                        .Take(nMaxMaps) // and take the top ones
                        .Select(x => { 
                            // A null title becomes empty rich text, so the item always has a title
                            // sequence.
                            var item = new MapHandoutItem(x.MapTitle ?? Enumerable.Empty<RichTextElement>(),
                                Enumerable.Empty<RichTextElement>(), Enumerable.Empty<RichTextElement>(),
                                Enumerable.Empty<RichTextElement>(), new MapImageData(x.MapId));

                            // With no reference, every rank is 0 and ties keep dictionary order,
                            // just as for diagrams.
                            return new TupleStruct<double, ImageHandoutItem>(x.Rank, item); // select them
                            }) // turn items into HI's
                            .ToList() // convert it to a list
                            ;

                mapItems = listOrderedMaps;
                }

            // query the media to pull based on reference and text
            if (!state.Canceled && (searchData.Reference != null) || listRankedBkObjects.Count > 0)
                {
                // The query combines the reference, when present, with a reference to each ranked
                // person, place and thing. So media can be found even when there is no reference
                // but there are ranked objects.
                var queryMedia = MediaSearchingUtility.GetMediaQuery((searchData.Reference != null) ? EnumerableUtility.Enumerate<DataTypeReference>(searchData.Reference).Concat(listRankedBkObjects.Select(x => x.CreateReference())).ToList() :
                    listRankedBkObjects.Select(x => x.CreateReference()).ToList());

                // GetMedia applies the nMaxResourceMedia cap and uses the delegate to rank. Media
                // with null metadata get rank 0.
                var listMedia = MediaSearchingUtility.GetMedia(queryMedia, resourceManager, libraryCatalog, libraryIndex,
                    (metadata, strResourceType) => {

                        // The reference match only counts when a reference exists; otherwise the
                        // intersect test is always false.
                        return (metadata == null) ? 0 : MediaRankingUtility.GetResourceImageRank(metadata, strResourceType, listRankedPeopleIds, listRankedPlacesIds, listRankedRealiaIds,
                            listReferences => (searchData.Reference != null) ? listReferences.HasIntersectingReference(searchData.Reference) : false, state);

                    },
                    nMaxResourceMedia, state);

                // now go through the ones that made the cut and create handout items for them
                var seqMediaReferences = listMedia.UntilCanceled(state).Select(m => {
                    // The cast assumes every media result carries a ResourceMediaReference. Any
                    // other reference kind would throw here.
                    var reference = (ResourceMediaReference)m.Reference;

                    var item = new MediaHandoutItem(ListUtility.EmptyIfNull(Sytato.DigitalLibrary.Resources.Media.MediaResourceUtility.GetBestTitle(() => resourceManager.OpenResource(reference.ResourceId), reference, m.Metadata)),
                        Sytato.DigitalLibrary.Resources.Media.MediaResourceUtility.GetBestMatchingForCurrentLanguage(m.Metadata.Descriptions),
                        Sytato.DigitalLibrary.Resources.Media.MediaResourceUtility.GetBestMatchingForCurrentLanguage(m.Metadata.Credits),
                        Sytato.DigitalLibrary.Resources.Media.MediaResourceUtility.GetBestMatchingForCurrentLanguage(m.Metadata.Copyrights),
                        new ResourceImageData(reference.ResourceId, m.Metadata.Name));

                    return new TupleStruct<double, ImageHandoutItem>(m.Rank, item);
                    });

                // Materialized here so the lazy UntilCanceled sequence runs once, inside this
                // call.
                mediaItems = seqMediaReferences.ToList();
                }

            // Maps, diagrams and media are sorted by rank and interleaved in that order, for
            // example M0, D0, X0, M1, D1, X1, and so on. A kind that was skipped or canceled is
            // null and counts as empty.
            var listImageItems = DistributeItemsShuffle<ImageHandoutItem>(
                (mapItems ?? Enumerable.Empty<TupleStruct<double, ImageHandoutItem>>()).OrderByDescending(x => x.First).Select(x => x.Second).ToList(),
                (diagramItems ?? Enumerable.Empty<TupleStruct<double, ImageHandoutItem>>()).OrderByDescending(x => x.First).Select(x => x.Second).ToList(),
                (mediaItems ?? Enumerable.Empty<TupleStruct<double, ImageHandoutItem>>()).OrderByDescending(x => x.First).Select(x => x.Second).ToList());

            // add a word find when that feature is unlocked
            ImageHandoutItem wordFindItem = null;
            // A word find is only built when its feature is unlocked in the license.
            if (licenseManager.IsFeatureUnlocked(WordFindDocument.DocumentKind.CommerceId))
                {
                // GetWordFind returns null on cancel, on a missing Bible, or when no words are
                // found, so the image list is then returned without it.
                wordFindItem = GetWordFind(searchData, resourceManager, libraryCatalog, resourceLists, dispatcher, state);
                }

            if (wordFindItem == null)
                {
                return listImageItems;
                }

            // The word find always goes last, after the interleaved images, never mixed in among
            // them.
            return listImageItems.Concat(EnumerableUtility.Enumerate<ImageHandoutItem>(wordFindItem)).ToList().AsReadOnly();
            }

        /// <summary>
        /// Returns clippings first and then excerpts. Text search only runs when data.Text is not
        /// empty, and reference lookups only run when data.Reference is not null.
        /// </summary>
        public static ReadOnlyCollection<TextExcerptHandoutItem> GetExcerpts(HandoutItemSearchData data,
            ResourceManager resourceManager, LibraryCatalog libraryCatalog, DocumentManager documentManager, ResourceLists resourceLists, IWorkState state)
            {
            // scripture notes and clippings
            var listHandoutItems = new List<TextExcerptHandoutItem>();
            var listAllClippings = new List<Clipping>();

            var listClippingsIds = new List<string>();
            // The text search only collects matching document ids. The clippings themselves are
            // read below, and only from documents that are also tied to the reference.
            if (!String.IsNullOrEmpty(data.Text))
                {
                // create our query parser
                var queryParserSettings = QueryUtility.GetDefaultSettings();
                queryParserSettings.CaseSensitivity = CaseSensitivity.Insensitive;
                queryParserSettings.TextMatch = TextMatch.Text;
                // The search is case-insensitive and matches plain text.
                var query = new Query(data.Text, QueryParser.Parse(data.Text, queryParserSettings), new QueryRange());

                // get our searcher
                using (var searcher = documentManager.CreateSearcher())
                    {
                    // retrieve our results
                    var resultsByRelevance = new DocumentsByRelevanceSearcher(searcher, query);

                    SearchResultSummary summary;
                    // All results are requested (0 to int.MaxValue), because the ids are only used
                    // for a membership test.
                    var seqResults = resultsByRelevance.GetResults(state, 0, int.MaxValue, out summary);

                    listClippingsIds.AddRange(seqResults.Documents);
                    }
                }

            // find appropiate clippings that use the scripture note info
            if (data.Reference != null)
                {
                // Without a reference this block is skipped, so text-only matches produce no
                // clippings even when documents were found.
                var listDocuments = documentManager.GetDocuments(ClippingsDocument.DocumentKind, data.Reference);
                foreach (var info in listDocuments)
                    {
                    // Open may return null, which the check below handles; the using statement
                    // also tolerates a null document.
                    using (var document = (ClippingsDocument) info.Open())
                        {
                        if (document != null)
                            {
                            if (data.Reference != null)
                                {
                                listAllClippings.AddRange(document.GetClippingsWithReference(data.Reference));
                                }

                            // A document that matched both the reference and the text contributes
                            // its text-matching clippings as well. The Distinct call below removes
                            // the resulting duplicates, using Clipping's own equality.
                            if (listClippingsIds.Contains(info.DocumentId))
                                {
                                listAllClippings.AddRange(document.GetClippingsMatchingText(data.Text));
                                }
                            }
                        }
                    }
                }

            // now add the clippings
            listHandoutItems.AddRange(listAllClippings
                .Distinct()
                .Select(clipping => new TextExcerptHandoutItem(CleanText(clipping.Title), CleanText(clipping.Content), 
                    CleanText(libraryCatalog.GetClippingCitation(resourceManager, clipping))))
                );
            
            // excerpts
            IEnumerable<Excerpt> seqExcerpts = new List<Excerpt>();
            // With no excerpts resource, only clippings are returned.
            var resourceExcerpts = resourceLists.OpenExcerpts();
            if (resourceExcerpts != null)
                {
                var listExcerpts = new List<Excerpt>();
                if (data.Reference != null)
                    {
                    listExcerpts.AddRange(resourceExcerpts.GetExcerpts(libraryCatalog, resourceManager, data.Reference, int.MaxValue));
                    }

                if (!string.IsNullOrEmpty(data.Text))
                    {
                    listExcerpts.AddRange(resourceExcerpts.GetExcerptsByFullText(libraryCatalog, resourceManager, data.Text, int.MaxValue, state));
                    }

                // An excerpt found both by reference and by text is kept once. The first
                // occurrence, which is the reference match, decides its position.
                seqExcerpts = listExcerpts.DistinctBy(exc => exc.Id).ToList();
                }

            listHandoutItems.AddRange(seqExcerpts.Select(exc => new TextExcerptHandoutItem(CleanText(exc.Title), CleanText(exc.Content), CleanText(exc.Citation)))) 
                ;

            // CleanText is lazy, so the font and alignment resets happen whenever the items'
            // content is enumerated, not here.
            return listHandoutItems.AsReadOnly();
            }

        /// <summary>
        /// Gets a WorkFindHandoutItem based on the reference and culture for the data, if one exists.  If no WordFind exists, it will return null.
        /// Otherwise, it returns a fully formatted WordFindHandoutItem with an image and text of the Bible passage.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ImageHandoutItem GetWordFind(HandoutItemSearchData data, ResourceManager resourceManager, LibraryCatalog libraryCatalog,
            ResourceLists resourceLists, Dispatcher dispatcher, IWorkState state)
            {
            // Every failure path returns null rather than throwing, because the caller treats null
            // as meaning "no word find".
            if (state.Canceled || (data.Reference == null))
                {
                return null;
                }

            // get our ResourceMilestoneRange and retrieve the Resource
            var resourceMilestoneRange = resourceLists.GetPrimaryBibleDestination(data.Reference, state);
            // The reference may have no primary Bible destination, and then the resource is null.
            var resource = resourceMilestoneRange.IfNotNull(x => x.Resource);
            if (state.Canceled || resource == null)
                {
                return null;
                }

            // get the metadata language for the word find
            var info = libraryCatalog.GetResourceInfo(resource.ResourceId, new ResourceFieldSet(ResourceField.MetadataInfo));
            // A resource with no catalog info gives no metadata language, so no culture can be
            // chosen for the words.
            if (state.Canceled || !info.HasValue)
                {
                return null;
                }

            // The word list follows the Bible resource's metadata language, not the UI culture.
            var culture = Culture.Create(info.Value.MetadataLanguage);

            // create a wordfind search data around the serializable bits of a WordFindDocument
            WordFindData wordFindSearchData = new WordFindData("", ListUtility.CreateReadOnlyCollection<DataTypeReference>(data.Reference), culture, null, null, null, null, null, null,
                WordFindSize.Default, WordListDisplay.SplitLists, true, true, true, true);
            
            // Fills the word list from the passage text in the chosen Bible; a cancel part way
            // through is caught by the check below.
            wordFindSearchData = wordFindSearchData.UpdateWordsFromReferences(resource, state);

            // if we are canceled or there are no words found, return our null value
            var seqRichTextContent = DataTypeUtility.RenderRichTextCurrentCulture(data.Reference, DataTypeRenderStyle.Full);
            // The heading is rendered before this check, so it is built even when the result is
            // discarded.
            if (state.Canceled || wordFindSearchData.Words.Count == 0)
                {
                return null;
                }

            var ImageData = new WordFindImageData(wordFindSearchData, false);

            var item = new WordFindHandoutItem(seqRichTextContent, Enumerable.Empty<RichTextElement>(), Enumerable.Empty<RichTextElement>(), Enumerable.Empty<RichTextElement>(),
                ImageData);

            return item;
            }

        /// <summary>
        /// Renders the reference's passage from the primary Bible, keeping only content from the
        /// "bible" field and leaving out interlinear word detail.
        /// </summary>
        public static TextExcerptHandoutItem GetReferenceText(BibleReference reference, ResourceLists resourceLists, IWorkState state)
            {
            var resourceRange = resourceLists.GetPrimaryBibleDestination(reference, state);
            if (resourceRange == null)
                {
                return null;
                }

            // get the settings we want to render the text with
            var filter = new RichTextIncludeFieldsFilter { Fields = { "bible" } };
            // NoWordDetail keeps interlinear word data out of the rendered passage text.
            var settings = new ResourceRichTextSettings { InterlinearSetting = ResourceRichTextInterlinearSetting.NoWordDetail };

            // now find all the ranges on the resource that are covered by the bible reference
            var seqResourceRanges = resourceRange.Select(m => m.TextRange).WhereNotNull();
            // Returns null when the destination has no text range, so an item is never created
            // with an empty body.
            if (!seqResourceRanges.Any())
                {
                return null;
                }

            // render all the content that's in those ranges
            return new TextExcerptHandoutItem(CleanText(DataTypeUtility.RenderRichTextCurrentCulture(reference, DataTypeRenderStyle.Abbreviated)),
                seqResourceRanges.UntilCanceled(state).SelectMany(tr => CleanText(filter.Execute(tr.GetRichTextContent(settings, state)))),
                Enumerable.Empty<RichTextElement>()
                );
            }

        /// <summary>
        /// Round-robin interleaving: at each index, one item is taken from each source in turn, and
        /// shorter sources simply drop out once used up. For sources of lengths 3, 1 and 2 the
        /// result is A0, B0, C0, A1, C1, A2. Enumerable.Max throws when no sources are passed, so
        /// at least one list is required. Empty lists are fine.
        /// </summary>
        public static ReadOnlyCollection<THandoutItemType> DistributeItemsShuffle<THandoutItemType>(params IList<THandoutItemType>[] sources)
            where THandoutItemType : HandoutItem
            {
            // Sized to the total count, because every item of every source is placed exactly once.
            var result = new List<THandoutItemType>(sources.Sum(i => i.Count));

            var nMaxLength = sources.Max(c => c.Count);

            // go through each index and pull the next thing available from each collection
            for (var iIndex = 0; iIndex < nMaxLength; iIndex++)
                {
                foreach (var collection in sources)
                    {
                    if (iIndex < collection.Count)
                        {
                        result.Add(collection[iIndex]);
                        }
                    }
                }

            return result.AsReadOnly();
            }

        /// <summary>
        /// Spreads the shorter sources across the length of the longest one. A source with count c
        /// gets one item every nMaxLength / c passes (integer division), starting on the first
        /// pass. With a longest length of 6 and a source of 2, that source adds items on passes 0
        /// and 3. Like the shuffle, it needs at least one source. An empty source gets distribution
        /// 0 and is skipped by the index check.
        /// </summary>
        public static ReadOnlyCollection<HandoutItem> DistributeItemsEvenly(params IList<HandoutItem>[] sources)
            {
            var result = new List<HandoutItem>(sources.Sum(i => i.Count));

            var nMaxLength = sources.Max(c => c.Count);

            // calculate distribution counts
            var listDistributions = sources.Select(source => new
                {
                Source = source,
                Distribution = source.Any() ? nMaxLength / source.Count : 0,
                }).Select(c => new HandoutItemDistribution
                {
                    MaxDistribution = c.Distribution, NextDistribution = 0, CurrentIndex = 0, Collection = c.Source
                }).ToList();

            // go through each index until reaching the length
            for (var iIndex = 0; iIndex < nMaxLength; iIndex++)
                {
                // go through each collection
                foreach (var collection in listDistributions)
                    {
                    // only add when we have an index still
                    if (collection.CurrentIndex < collection.Collection.Count)
                        {
                        // decrement next distribution
                        collection.NextDistribution--;

                        // add a new item when next distribution is 0
                        if (collection.NextDistribution <= 0) 
                            {
                            // reset distribution, add element
                            collection.NextDistribution = collection.MaxDistribution;
                            // NextDistribution starts at 0, so its first decrement drops it to -1
                            // and the first item of every non-empty source is added on pass 0.
                            result.Add(collection.Collection[collection.CurrentIndex++]);
                            }
                        }
                    }                
                }

            return result.AsReadOnly();
            }

        /// <summary>
        /// Searches all documents for the text and keeps only the clippings documents, reading from
        /// each one the clippings that match the text.
        /// </summary>
        private static ReadOnlyCollection<Clipping> GetClippingsFromSearch(string strText, ResourceManager resourceManager, LibraryCatalog libraryCatalog, 
            DocumentManager documentManager, IWorkState state)
            {
            var listClippings = new List<Clipping>();

            // create our query parser
            var queryParserSettings = QueryUtility.GetDefaultSettings();
            queryParserSettings.CaseSensitivity = CaseSensitivity.Insensitive;
            queryParserSettings.TextMatch = TextMatch.Text;
            var query = new Query(strText, QueryParser.Parse(strText, queryParserSettings), new QueryRange());

            // get our searcher
            using (var searcher = documentManager.CreateSearcher())
                {
                // retrieve our results
                var resultsByRelevance = new DocumentsByRelevanceSearcher(searcher, query);

                SearchResultSummary summary;
                // All results are requested, because every matching clippings document is opened.
                var seqResults = resultsByRelevance.GetResults(state, 0, int.MaxValue, out summary);

                // go through the results
                foreach (string documentId in seqResults.Documents)
                    {
                    var info = documentManager.GetDocumentInfo(documentId);
                    // Search hits of other document kinds are skipped before the cast to
                    // ClippingsDocument.
                    if (info != null && info.Kind == ClippingsDocument.DocumentKind)
                        {
                        using (var document = (ClippingsDocument) info.Open())
                            {
                            if (document != null)
                                {
                                listClippings.AddRange(document.GetClippingsMatchingText(strText));
                                }
                            }
                        }
                    }
                }

            return listClippings.AsReadOnly();
            }

        /// <summary>
        /// Clears the font family, font size and text alignment so the handout's own styles apply.
        /// The elements are changed in place as they are enumerated, so each enumeration changes
        /// them again, and the caller's objects change too.
        /// </summary>
        private static IEnumerable<RichTextElement> CleanText(IEnumerable<RichTextElement> seqRichText)
            {
            // go through all our content and explicitly reset the font family, font size and text alignment
            foreach (var element in seqRichText)
                {
                var content = element as RichTextContent;
                if (content != null)
                    {
                    content.FontFamily = null;
                    content.FontSize = null;
                    }

                var block = element as RichTextBlock;
                if (block != null)
                    {
                    block.TextAlignment = null;
                    }

                yield return element;
                }
            }
        }
    }
