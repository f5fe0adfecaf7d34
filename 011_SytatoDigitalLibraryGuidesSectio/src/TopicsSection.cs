/*
 * Builds a guide section that finds topics related to a Bible reference and shows them as weighted
 * words in cloud, tag or list views, with a matching rich-text export. DoWork runs as a sequence
 * of async steps. It counts the verse or chapter units in the reference and searches a
 * per-language set of topical resources for it. It then merges headword milestones from those
 * hits, controlled-vocabulary concepts and sermon-file headwords into one dictionary keyed by
 * FoldString's normalized text, so spelling variants of one topic combine. The merged topics are
 * ranked and turned into resource links ordered by user priority and then title. Finally the
 * results are published to the base section's word properties back on the synchronization context.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.SearchEngine;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;

#endregion

#pragma warning disable 1574

namespace Sytato.DigitalLibrary.Guides.Sections {
    ///<summary>
    /// Topics is an automatically-generated section of a guide that shows the user what topics
    /// are related to the Bible chapter or verse represented by the guide.
    ///</summary>
    [ObjectiveCVisible]
    public sealed class TopicsSection : ResourceWordsSection {
        /// <summary>
        /// The maximum number of topics to look for so we don't bog down the system. 
        /// </summary>
        const int c_nMaxWords = 200;
        /// <summary>
        /// Upper bound on relevance search results passed to LibraryRelevanceSearcher; the next
        /// constant caps the controlled-vocabulary concept query at 30.
        /// </summary>
        const int c_nMaxResults = 150;
        const int c_nMaxLcvResults = 30;
        const int c_nMaxTagFontSize = 60;
        /// <summary>
        /// Derived from the tag size, so the cloud maximum is 60 + 4 = 64.
        /// </summary>
        const int c_nMaxCloudFontSize = c_nMaxTagFontSize + 4;
        const int c_nMinFontSize = 12;
        /// <summary>
        /// When more words can still be loaded (CanContinue), the list export keeps only this many
        /// highest-weight words.
        /// </summary>
        const int c_nMaxInitialWordCount = 20;
        /// <summary>
        /// Cloud and tag bitmaps are exported no larger than 576 by 288 device-independent units,
        /// further limited by the page size.
        /// </summary>
        const int c_nCloudWidth = 576;
        const int c_nCloudHeight = 288;
        /// <summary>
        /// Format pattern where {0} is one insignificant word; "the" gives ^the\W, which removes
        /// "the " from "the Lord" and leaves "Lord", but leaves "theology" alone because a non-word
        /// character must follow.
        /// </summary>
        const string c_strInsignificantWordsRegularExpression = @"^{0}\W";
        const string c_sectionName = "Topics";

        /// <summary>
        /// Maps languages to the topical resources that are best for topics for it.
        /// 
        /// Since we only have resources for English and Spanish right now, that's the only languages covered.
        /// </summary>
        static readonly Sytato.Utility.ReadOnlyDictionary<string, string[]> s_dictLanguageAndTopicsResources = DictionaryUtility.AsReadOnly(new Dictionary<string, string[]> {
            { "en", new[] { "LLS:23.0.3", "LLS:23.0.2", "LLS:23.0.4", "LLS:23.0.7", "LLS:23.0.6" } },
            { "es", new[] { "LLS:14.0.28", "LLS:23.0.8", "LLS:14.0.19", "LLS:14.0.18", "LLS:13.0.6", "LLS:DIMISION" } }
        });
        /// <summary>
        /// Leading articles stripped per language before folding; RemoveInsignificantStartingWords
        /// indexes this directly, so it needs a key for every language
        /// GetLanguageNameOfBestResources can return, which today is "en" or "es" in both tables.
        /// </summary>
        static readonly Sytato.Utility.ReadOnlyDictionary<string, string[]> s_dictLanguageToInsignificantWords = DictionaryUtility.AsReadOnly(new Dictionary<string, string[]> {
            { "en", new[] { "the", "a" } },
            { "es", new[] { "el", "la" } }
        });
        /// <summary>
        /// Strips every non-word character, so "Son of God" becomes "SonofGod" before folding and
        /// spacing or punctuation differences don't split topics.
        /// </summary>
        static readonly Regex s_reNonAlphaNumericCharacters = new Regex(@"\W");

        /// <summary>
        /// Services are handed in by the constructor and shared, not duplicated, with copies made
        /// by OnCopy.
        /// </summary>
        readonly ResourceManager m_resourceManager;
        readonly KeyLinkManager m_keyLinkManager;
        readonly LibraryCatalog m_libraryCatalog;
        readonly LibraryIndex m_libraryIndex;
        readonly PersonalBookIndex m_personalBookIndex;
        readonly ResourceLists m_resourceLists;
        readonly ResourceWordSectionPreferences m_preferences;
        /// <summary>
        /// Set by DoWork to the language whose topical resources were searched, and used for
        /// folding and link ordering.
        /// </summary>
        LanguageName m_language;

        static readonly Logger Log = LogManager.GetLogger( "TopicsSection" );

        /// <summary>
        /// Throws ArgumentNullException for a null resourceManager, keyLinkManager, libraryCatalog,
        /// libraryIndex, personalBookIndex or userPreferences; resourceLists is stored without a
        /// check.
        /// </summary>
        public TopicsSection(ResourceManager resourceManager, KeyLinkManager keyLinkManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, PersonalBookIndex personalBookIndex, ResourceLists resourceLists, PreferencesSource userPreferences) {
            if(resourceManager == null) {
                throw new ArgumentNullException( "resourceManager" );
            }
            if(keyLinkManager == null) {
                throw new ArgumentNullException( "keyLinkManager" );
            }
            if(libraryCatalog == null) {
                throw new ArgumentNullException( "libraryCatalog" );
            }
            if(libraryIndex == null) {
                throw new ArgumentNullException( "libraryIndex" );
            }
            if(personalBookIndex == null) {
                throw new ArgumentNullException( "personalBookIndex" );
            }
            if(userPreferences == null) {
                throw new ArgumentNullException( "userPreferences" );
            }

            m_resourceManager = resourceManager;
            m_keyLinkManager = keyLinkManager;
            m_libraryCatalog = libraryCatalog;
            m_libraryIndex = libraryIndex;
            m_personalBookIndex = personalBookIndex;
            m_resourceLists = resourceLists;
            // Preferences are scoped under the section name, so the chosen view mode is stored per
            // section type.
            m_preferences = new ResourceWordSectionPreferences( userPreferences, c_sectionName );

            // Falls back to DefaultViewMode when the stored view mode is missing or doesn't parse
            // as the enum.
            SelectedViewMode = EnumUtility.TryParse<ResourceWordsSectionViewMode>( m_preferences.ViewMode.GetValue() ) ?? DefaultViewMode;
        }

        #region overrides

        public override string Name {
            get { return c_sectionName; }
        }

        public override string Title {
            get { return OurResources.GuidePanelTopicsSectionTitle; }
        }

        public override string SortTitle {
            get { return OurResources.GuidePanelTopicsSectionTitle; }
        }

        public override string Description {
            get { return OurResources.GuidePanelTopicsSectionDescription; }
        }

        public override GuideKeyKind Kind {
            get { return GuideKeyKind.Bible; }
        }

        public override int Version {
            get { return 1; }
        }

        protected override ResourceWordSectionPreferences Preferences {
            get { return m_preferences; }
        }

        /// <summary>
        /// The copy shares services and the preferences object but starts with no computed topics;
        /// they come from running the work again.
        /// </summary>
        protected override GuideSection OnCopy() {
            return new TopicsSection( this );
        }

        /// <summary>
        /// The base class drives the returned iterator; DoWork is static and receives this section
        /// explicitly.
        /// </summary>
        protected override IEnumerable<AsyncAction> OnStartWork() {
            return DoWork( this );
        }

        /// <summary>
        /// Export order is heading, then the body for the current view mode, then the notes
        /// section.
        /// </summary>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize) {
            List<RichTextElement> listRichText = new List<RichTextElement>( GuideSectionExportUtility.CreateSectionHeading( Title, Subtitle ) );

            // Cloud and tag views export their cached bitmap plus the selected word's links; list
            // view exports text only.
            switch(SelectedViewMode) {
                case ResourceWordsSectionViewMode.Cloud:
                    AddBitmapAndLinks( CloudGenericViewModelWithBitmap.GetBitmap(), pageSize, listRichText );
                    break;
                case ResourceWordsSectionViewMode.Tags:
                    AddBitmapAndLinks( TagGenericViewModelWithBitmap.GetBitmap(), pageSize, listRichText );
                    break;
                case ResourceWordsSectionViewMode.List:
                    listRichText.AddRange( CreateListViewRichTextExport() );
                    break;
            }

            listRichText.AddRange( GuideSectionExportUtility.CreateNotesSection( Notes ) );

            return listRichText;
        }

        /// <summary>
        /// Adds the bitmap, if any, scaled to fit the page, then the selected word's title and its
        /// resource links.
        /// </summary>
        void AddBitmapAndLinks(BitmapSource bitmapSource, Size pageSize, List<RichTextElement> listRichText) {
            if(bitmapSource != null) {
                // ChangeDpi may return null, in which case the original bitmap is kept.
                bitmapSource = bitmapSource.ChangeDpi( BitmapRenderQuality.High ) ?? bitmapSource;

                double dDpi = bitmapSource.DpiX;
                // Caps the display box at the page size and 576x288; a page 500 wide and 700 high
                // gives a 500x288 box.
                Size sizeMaxBitmapSize = new Size( Math.Min( pageSize.Width, c_nCloudWidth ), Math.Min( pageSize.Height, c_nCloudHeight ) );
                // The pixel constraint converts the box from 96-dpi units to the bitmap's dpi; at
                // 192 dpi, 576 becomes 1152 pixels.
                BitmapSizeConstraint constraints = new BitmapSizeConstraint {
                    Kind = BitmapSizeConstraintKind.FitInside,
                    Width = (int)( sizeMaxBitmapSize.Width * dDpi / 96 ),
                    Height = (int)( sizeMaxBitmapSize.Height * dDpi / 96 )
                };

                // Display size is scaled uniformly into the same box in device-independent units,
                // separately from the pixel resampling below.
                Size sizeScaled = new Size( bitmapSource.Width, bitmapSource.Height );
                SizeUtility.ScaleUniformToFit( ref sizeScaled, sizeMaxBitmapSize );

                bitmapSource = bitmapSource.ScaleToUniformlyFitOrFill( constraints ) ?? bitmapSource;
                using(listRichText.AddScopedElement( new RichTextParagraph() )) {
                    listRichText.Add( new RichTextBitmap { Bitmap = bitmapSource, Width = sizeScaled.Width, Height = sizeScaled.Height } );
                }
            }

            // KeepWithNext keeps the selected word's title on the same page as the links that
            // follow it.
            using(listRichText.AddScopedElement( new RichTextParagraph { KeepWithNext = true, Padding = new RichTextFrameThickness( 0, 0, 4, 0 ) } )) {
                listRichText.Add( new RichTextRun { Text = SelectedResourceWordTitle } );
            }

            // Runs even when there is no bitmap, so SelectedResourceWord must be set whenever
            // cloud or tag export is used.
            listRichText.AddRange( CreateRichTextExportResourceLinks( SelectedResourceWord.Items ) );
        }

        /// <summary>
        /// Writes one paragraph per link inside a block quote: tab, description link, tab,
        /// resource-title link.
        /// </summary>
        static IEnumerable<RichTextElement> CreateRichTextExportResourceLinks(IEnumerable<ResourceLink> collResourceLink) {
            List<RichTextElement> listRichText = new List<RichTextElement>();

            using(listRichText.AddScopedElement( new RichTextBlockQuote() )) {
                foreach(ResourceLink rl in collResourceLink) {
                    using(listRichText.AddScopedElement( new RichTextParagraph() )) {
                        listRichText.Add( new RichTextTab() );

                        // The first link carries the description as its Headword; the second link
                        // carries only the resource id.
                        using(listRichText.AddScopedElement( new RichTextResourceLink { ResourceId = rl.ResourceId, Headword = rl.Description } )) {
                            listRichText.Add( new RichTextRun { Text = rl.Description } );
                        }

                        listRichText.Add( new RichTextTab() );

                        using(listRichText.AddScopedElement( new RichTextResourceLink { ResourceId = rl.ResourceId } )) {
                            listRichText.Add( new RichTextRun { Text = rl.ResourceTitle } );
                        }
                    }
                }
            }

            return listRichText;
        }

        IEnumerable<RichTextElement> CreateListViewRichTextExport() {
            // With more words available, takes the 20 heaviest and re-sorts them alphabetically by
            // content; otherwise exports the tree words as they stand.
            ReadOnlyCollection<ResourceWordsSectionTreeViewWordItem> collWordItems = CanContinue? 
				TreeViewWords.OrderByDescending( word => word.ResourceWord.Weight ).Take( c_nMaxInitialWordCount ).OrderBy( word => word.ResourceWord.Content ).ToList().AsReadOnly() : 
                TreeViewWords;

            List<RichTextElement> listRichText = new List<RichTextElement>();

            foreach(ResourceWordsSectionTreeViewWordItem item in collWordItems) {
                using(listRichText.AddScopedElement( new RichTextParagraph { Padding = new RichTextFrameThickness( 0, 0, 0, 8 ) } )) {
                    listRichText.Add( new RichTextRun { Text = item.ResourceWord.Content } );
                }

                // Only expanded items whose articles are loaded get link lists; the rest export
                // their word alone.
                if(item.Articles == null || !item.IsExpanded) {
                    continue;
                }

                listRichText.AddRange( CreateRichTextExportResourceLinks( item.Articles ) );
            }

            return listRichText;
        }

        /// <summary>
        /// Steps run in order: count reference units, search topical resources, gather milestone
        /// headwords, merge concepts, merge sermon headwords, rank, then publish on the sync
        /// context.
        /// </summary>
        static IEnumerable<AsyncAction> DoWork(TopicsSection section) {
            // The working scope is disposed when the iterator finishes or is disposed early by
            // cancellation.
            using(section.StartWorking()) {
                #region prepare

                // View models are created once and reused by later runs of the work.
                if(section.CloudGenericViewModelWithBitmap == null) {
                    section.CloudGenericViewModelWithBitmap = new GenericViewModelWithBitmap();
                }
                if(section.TagGenericViewModelWithBitmap == null) {
                    section.TagGenericViewModelWithBitmap = new GenericViewModelWithBitmap();
                }

                // Fields are read into locals before switching threads so the background steps
                // touch only these references.
                KeyLinkManager keyLinkManager = section.m_keyLinkManager;
                LibraryCatalog libraryCatalog = section.m_libraryCatalog;
                LibraryIndex libraryIndex = section.m_libraryIndex;
                PersonalBookIndex personalBookIndex = section.m_personalBookIndex;
                ResourceManager resourceManager = section.m_resourceManager;
                ResourceLists resourceLists = section.m_resourceLists;
                // The guide key must be a BibleReferenceGuideKey; any other key makes this cast
                // throw.
                BibleReference reference = ( (BibleReferenceGuideKey)section.Key ).Reference;
                // Stored on the section as well, so later use of m_language sees the same language
                // the search used.
                LanguageName languagePreferred = section.m_language = GetLanguageNameOfBestResources();
                #endregion

                // Everything until SwitchToSyncContext runs on the thread pool.
                yield return AsyncActions.SwitchToThreadPool;

                #region load bible indexes

                // A reference inside one chapter is measured in verses; one spanning chapters is
                // measured in chapters, with partial chapters at the ends.
                bool bByVerse = reference.FirstChapter == reference.LastChapter;
                int cReferences = 0;
                BibleReference referenceCurrent = GetFirstReference( bByVerse, reference );
                // Counts units via GetFirstReference and GetNextReference; e.g. 3:16 through the
                // end of chapter 5 yields 3:16 to the end of 3, chapter 4 and chapter 5, so
                // cReferences is 3. Cancellation stops the count early.
                while(!AsyncWorkItem.Current.Canceled && referenceCurrent != null && referenceCurrent <= reference.LastVerse) {
                    referenceCurrent = GetNextReference( reference, referenceCurrent, bByVerse );
                    ++cReferences;
                }

                //Search the best topical resources for the reference
                string[] astrBestResources = GetBestResourcesForCurrentCulture();
                // Matches references similar to this one, allowing conversion between reference
                // data types.
                TermQueryNode termQueryNode = new TermQueryNode( QueryTerm.CreateForConvertedReferences( reference, DataTypeReferenceMatch.Similar ) );
                // Searches only the culture's best topical resources and returns at most 150
                // results.
                ReadOnlyCollection<SearchResult> collSearchResults = LibraryRelevanceSearcher.GetSearchResults( AsyncWorkItem.Current, libraryIndex, astrBestResources, termQueryNode, c_nMaxResults );

                yield return AsyncActions.AllowCancel;
                #endregion
                #region get bible topics

                //Get headword milestone matches from the search results
                List<TupleStruct<string, ResourcePosition>> lstMatchedMilestoneHeadwords = new List<TupleStruct<string, ResourcePosition>>();
                // For each hit, collects headwords from the milestones of the display article
                // holding the first hit; resources that fail to open are skipped.
                foreach(SearchResult searchResult in collSearchResults) {
                    Resource resource = resourceManager.OpenResource( searchResult.DocumentId );
                    if(resource != null) {
                        // Only the first hit of each result is used to locate the article.
                        SearchResultHit searchResultHit = searchResult.Hits[0];
                        ResourcePosition resourcePositionCurrent = resource.CreatePositionFromIndexedOffset( searchResultHit.Offset );
                        List<ResourceMilestone> lstMilestones = new List<ResourceMilestone>();

                        // Null milestone indexes are logged and skipped, and only headword indexes
                        // contribute.
                        foreach(ResourceMilestoneIndex resourceMilestoneIndex in resource.MilestoneIndexes.EmptyIfNull()) {
                            if(resourceMilestoneIndex == null) {
                                Log.Warn( "{0} has a null milestone index.", resource.ResourceId );
                            }
                            else if(resourceMilestoneIndex.Kind == ResourceMilestoneKind.Headword) {
                                lstMilestones.AddRange( resourceMilestoneIndex.GetMilestonesInDisplayArticle( resourcePositionCurrent.DisplayArticle ).EmptyIfNull() );
                            }
                        }

                        List<string> lstHeadwords = new List<string>();
                        foreach(ResourceMilestone resourceMilestone in lstMilestones) {
                            if(resourceMilestone == null) {
                                Log.Warn( "{0} contains a null milestone.", resource.ResourceId );
                            }
                            else {
                                // Empty or null headwords are dropped before pairing.
                                lstHeadwords.AddRange( resourceMilestone.Headwords.Where( headword => !headword.IsNullOrEmpty() ) );
                            }
                        }

                        foreach(string strHeadword in lstHeadwords) {
                            // Each headword is paired with its article's start; duplicates are
                            // kept so group sizes reflect how often a headword matched.
                            lstMatchedMilestoneHeadwords.Add( TupleStruct.Create( strHeadword, resourcePositionCurrent.DisplayArticle.Position ) );
                        }
                    }
                }

                #endregion
                #region add topics

                // Keys are folded text, and later steps may point several keys at one topic
                // object, which is why the ranking step applies Distinct.
                Dictionary<string, TopicsSectionTopic> dictTopics = new Dictionary<string, TopicsSectionTopic>();

                // Groups by exact headword string; groups whose strings fold to the same key merge
                // into one topic named after the first group's headword.
                foreach(var seqGroups in lstMatchedMilestoneHeadwords.GroupBy( i => i.First, i => i.Second )) {
                    yield return AsyncActions.AllowCancel;

                    string strTranslatedHeadword = FoldString( seqGroups.Key, languagePreferred.Language );

                    TopicsSectionTopic topicsSectionTopic = dictTopics.GetOrAddValue( strTranslatedHeadword, () => new TopicsSectionTopic( seqGroups.Key ) );

                    List<ResourcePosition> lstPositions = seqGroups.ToList();
                    // Weight combines this headword's match count, the unit count and the total
                    // number of headword matches.
                    double dWeight = WeightedWord.CalculateWeight( lstPositions.Count, cReferences, lstMatchedMilestoneHeadwords.Count );
                    topicsSectionTopic.AddPositions( lstPositions, dWeight );
                }

                yield return AsyncActions.AllowCancel;
                #endregion

                // Concept steps run only when the controlled vocabulary can be opened; otherwise
                // lstLcvConcepts stays null.
                LorvinixControlledVocabularyResource lcvResource = resourceLists.OpenControlledVocabulary();
                List<TopicsSectionLcvConcept> lstLcvConcepts = null;
                if(lcvResource != null) {
                    #region step5 - calculate lcv/people/places/things references

                    // Concept ids already tied to biblical people, places or things at this
                    // reference are collected so those concepts are left out below.
                    HashSet<string> usedConceptIds = new HashSet<string>();

                    PeopleResource peopleResource = resourceLists.OpenBiblicalPeople();
                    if(peopleResource != null) usedConceptIds.AddRange( peopleResource.FindPeople( new PersonQuery { Reference = reference }, AsyncWorkItem.Current ).Select( x1 => x1.Person ).SelectMany( person => person.RelatedConcepts ) );

                    PlacesResource placesResource = resourceLists.OpenBiblicalPlaces();
                    if(placesResource != null) usedConceptIds.AddRange( placesResource.FindPlaces( new PlaceQuery { Reference = reference }, AsyncWorkItem.Current ).Select( x1 => x1.Place ).SelectMany( place => place.RelatedConcepts ) );

                    ThingsResource thingsResource = resourceLists.OpenBiblicalThings();
                    if(thingsResource != null) usedConceptIds.AddRange( thingsResource.FindRealia( new RealiaQuery { Reference = reference }, AsyncWorkItem.Current ).Select( x1 => x1.Realia ).SelectMany( thing => thing.RelatedConcepts ) );

                    // Takes up to 30 concepts for the reference, minus the excluded ids.
                    lstLcvConcepts = lcvResource.FindConcepts( new ConceptQuery { Reference = reference, MaxResults = c_nMaxLcvResults }, AsyncWorkItem.Current ).Where( result => !usedConceptIds.Contains( result.ConceptId ) ).Select( result => new TopicsSectionLcvConcept( result.Concept ) ).ToList();

                    #endregion
                    #region step6 - fine-grained verse refinement for concepts

                    // Walks the same units as the counting loop; per unit each concept's Count can
                    // rise by up to 3.
                    BibleReference referenceVerse = GetFirstReference( bByVerse, reference );
                    while(referenceVerse != null && referenceVerse <= reference.LastVerse) {
                        yield return AsyncActions.AllowCancel;

                        foreach(TopicsSectionLcvConcept concept in lstLcvConcepts) {
                            Concept conceptCurrent = concept.Concept;
                            if(conceptCurrent.AutoReferences != null && conceptCurrent.AutoReferences.References.Select( autoRef => autoRef.Reference ).Any( dtr => DataTypeUtility.IntersectsWithConversion( dtr, referenceVerse ) )) ++concept.Count;
                            if(conceptCurrent.IncludedReferences.Any( dtr => DataTypeUtility.IntersectsWithConversion( dtr, referenceVerse ) )) ++concept.Count;
                            // Key references are tested against the whole reference, not the unit,
                            // so a match adds 1 for every unit, e.g. 3 with three units.
                            if(conceptCurrent.KeyReferences.Any( dtr => DataTypeUtility.IntersectsWithConversion( dtr, reference ) )) ++concept.Count;
                        }
                        referenceVerse = GetNextReference( reference, referenceVerse, bByVerse );
                    }

                    yield return AsyncActions.AllowCancel;

                    #endregion
                    #region step7 - calculate weight for concepts

                    // The sum of all concept counts is the denominator for each concept's weight.
                    int cLcvTotal = lstLcvConcepts.Sum( c => c.Count );
                    foreach(TopicsSectionLcvConcept concept in lstLcvConcepts) {
                        // When this weight is zero, the fallback uses the concept's resolved
                        // position count instead.
                        double dWeight = concept.Concept.GetEfIpf( concept.Count, cLcvTotal );

                        List<ResourcePosition> lstPositions = GetPositions( resourceManager, libraryCatalog, concept ).ToList();
                        if(dWeight == 0) dWeight = WeightedWord.CalculateWeight( lstPositions.Count, cReferences, lstLcvConcepts.Count );

                        // Every concept term is folded so it can join an existing topic or act as
                        // an alias for this one.
                        List<string> lstFoldedTerms = concept.Concept.Terms.Select( term => FoldString( term.Text, languagePreferred.Language ) ).ToList();

                        TopicsSectionTopic topic = null;
                        // Reuses the first topic matched by any folded term, in term order.
                        foreach(string word in lstFoldedTerms) {
                            if(dictTopics.TryGetValue( word, out topic )) break;
                        }

                        // With no match, a new topic named by the primary label is registered
                        // under the label's folded key, replacing any entry there.
                        if(topic == null) {
                            topic = new TopicsSectionTopic( concept.Concept.PrimaryLabel );
                            string strKeyFromFoldedData = FoldString( concept.Concept.PrimaryLabel, languagePreferred.Language );
                            dictTopics[strKeyFromFoldedData] = topic;
                        }

                        topic.AddLcvPositions( concept.Concept.PrimaryLabel, lstPositions, dWeight );

                        // Terms not yet in the dictionary become aliases for this topic, so later
                        // sermon headwords fold into it; existing keys keep their topics.
                        foreach(string word in lstFoldedTerms.Where( x => !dictTopics.ContainsKey( x ) )) {
                            dictTopics.Add( word, topic );
                        }
                    }

                    #endregion
                }

                #region step8 - sermon file results

                // Sermon matching runs only when the user has at least one sermon file.
                ReadOnlyCollection<ResourceInfo> collSermons = resourceLists.GetSermonFileSermons( ResourceFieldSet.None );
                if(collSermons.Count > 0) {
                    var sermonTopics = SermonFileUtility.GetSermonTopics( reference, personalBookIndex, resourceManager, resourceLists, AsyncWorkItem.Current );

                    // Candidates are non-concept topic names, every concept term and the
                    // reference's sermon topics, deduplicated ignoring case.
                    var headwordsAlreadyUsed = dictTopics.Values.Where( x => !x.ContainsLcvData ).Select( x => x.Topic )
                        .Concat( ( lstLcvConcepts ?? Enumerable.Empty<TopicsSectionLcvConcept>() ).SelectMany( x => x.Concept.Terms.Select( term => term.Text ) ) )
                        .Concat( sermonTopics ).Distinct( StringComparer.OrdinalIgnoreCase );

                    // Each candidate gets its own position list, filled across all sermon files.
                    var headwords = headwordsAlreadyUsed.ToDictionary( x => x, x => new List<ResourcePosition>() );
                    int cTotalSermonPositions = 0;
                    foreach(ResourceInfo info in collSermons.UntilCanceled()) {
                        Resource resource = resourceManager.OpenResource( info.ResourceId );
                        if(resource==null) continue;

                        // Finds headword milestones equal to each candidate in each sermon; both
                        // loops stop on cancellation, and the total feeds the weight below.
                        foreach(var headWord in headwords.UntilCanceled()) {
                            List<ResourcePosition> resourcePositionsCurrent = resource.MilestoneIndexes.Where( x => x.Kind == ResourceMilestoneKind.Headword ).SelectMany( milestoneIndex => milestoneIndex.FindMilestones( new ResourceMilestoneQuery { Headword = headWord.Key } ) ).Select( x => x.Range.TextRange.Position ).ToList();
                            headWord.Value.AddRange( resourcePositionsCurrent );
                            cTotalSermonPositions += resourcePositionsCurrent.Count;
                        }
                    }

                    //Now, we add the topics to the topic list
                    foreach(var topicGroup in headwords.Where( x => x.Value.Count != 0 )) {
                        // Folds the candidate so it lands on an existing topic or alias when one
                        // matches.
                        string strTranslatedTopic = FoldString( topicGroup.Key, languagePreferred.Language );

                        TopicsSectionTopic topic;
                        // Candidates with no existing topic become new topics under their folded
                        // key.
                        if(!dictTopics.TryGetValue( strTranslatedTopic, out topic )) {
                            topic = new TopicsSectionTopic( topicGroup.Key );
                            dictTopics.Add( strTranslatedTopic, topic );
                        }

                        double dWeight = WeightedWord.CalculateWeight( topicGroup.Value.Count, cReferences, cTotalSermonPositions );
                        // The weight passed in never drops below the topic's current Rank.
                        topic.AddPositions( topicGroup.Value, Math.Max( dWeight, topic.Rank ) );
                    }
                }

                #endregion
                #region step9 - smoosh and sort

                //Fixes things so that we can easily order the topics and find words with enough positions
                IEnumerable<TopicsSectionResult> seqAllTopicsSectionTopics = dictTopics.Values.Distinct().Where( topicsSectionTopic => topicsSectionTopic.Positions.Count > 0 ).Select( topicsSectionTopic => TopicsSectionResult.Create( libraryCatalog, resourceManager, keyLinkManager, languagePreferred, topicsSectionTopic ) );

                // Highest rank first; the word lists below rely on this order.
                List<TopicsSectionResult> lstAllTopicsSectionTopics = seqAllTopicsSectionTopics.OrderByDescending( r => r.Rank ).ToList();

                ReadOnlyCollection<WeightedWord> collAllWords = GetOrderedWords( lstAllTopicsSectionTopics );
                // The top-ranked word, or null when nothing was found.
                WeightedWord selectedWord = lstAllTopicsSectionTopics.Select( r => r.WeightedWord ).FirstOrDefault();
                // The cloud keeps topics backed by the vocabulary or found in more than one
                // non-vocabulary resource.
                ReadOnlyCollection<WeightedWord> collCloudWords = GetOrderedWords( lstAllTopicsSectionTopics.Where( r => r.Topic.ContainsLcvData || r.Topic.NonLcvResourceCount > 1 ) );

                #endregion

                // Section properties below are set on the synchronization context.
                yield return AsyncActions.SwitchToSyncContext;

                #region step10 - create generic resource words

                // Keyed by display name; ToDictionary throws on a duplicate key, so display names
                // must be distinct here.
                section.ResourceWords = lstAllTopicsSectionTopics.ToDictionary( r => r.Topic.Topic, r => new ResourceLinkCollection( r.ResourceLinks.Select( link => link.ToResourceLink() ) ) ).AsReadOnly();

                #endregion
                #region finish

                section.Words = collAllWords;
                section.CloudViewWords = collCloudWords;
                // Selection runs only when at least one topic was found.
                if(selectedWord != null) {
                    section.WordSelectedBehavior.Execute( selectedWord );
                }
                section.HasContent = section.ResourceWords.Count > 0;

                // The tree words are reset and then rebuilt from the newly set words.
                section.TreeViewWords = null;
                section.UpdateTreeViewWords();

                #endregion
            }
        }

        /// <summary>
        /// Builds a dictionary key: exactly one comma swaps the halves, a leading article is
        /// removed, non-word characters are dropped and the rest is folded, e.g. "Moses, Law of"
        /// becomes "Law of Moses" and then "LawofMoses". Text with two or more commas is not
        /// reordered.
        /// </summary>
        static string FoldString(string strText, string strLanguage) {
            List<int> indexes = strText.GetIndexesOf( ',' ).ToList();
            if(indexes.Count == 1) {
                string strFirst = strText.Substring( indexes[0] + 1 );
                string strSecond = strText.Substring( 0, indexes[0] );
                strText = string.Format( "{0} {1}", strFirst.Trim(), strSecond.Trim() );
            }

            strText = RemoveInsignificantStartingWords( strText, strLanguage );

            StringFolding folding = StringFoldings.GetFolding( strText.GetTextScriptCode() );
            byte[] abValueFolded;
            // Folding is case-sensitive, and the folded bytes output is not used.
            return folding.Fold( s_reNonAlphaNumericCharacters.Replace( strText, "" ), CaseSensitivity.Sensitive, out abValueFolded );
        }

        /// <summary>
        /// Tries each word in list order and returns after the first one that changes the text, so
        /// at most one leading word is removed; an unlisted language throws KeyNotFoundException.
        /// </summary>
        static string RemoveInsignificantStartingWords(string strText, string strLanguage) {
            foreach(string strInsignificantWord in s_dictLanguageToInsignificantWords[strLanguage]) {
                // Matching ignores case, so "The Exodus" becomes "Exodus"; a regex is built on
                // every call.
                Regex re = new Regex( string.Format( c_strInsignificantWordsRegularExpression, strInsignificantWord ), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
                string strRemoved = re.Replace( strText, "" );
                if(strRemoved != strText) {
                    return strRemoved;
                }
            }
            return strText;
        }

        /// <summary>
        /// Returns the current culture's list, or the first table entry's list when that language
        /// has none.
        /// </summary>
        static string[] GetBestResourcesForCurrentCulture() {
            string strCurrentLanguage = Culture.Current.LanguageName.Language;
            if(s_dictLanguageAndTopicsResources.ContainsKey( strCurrentLanguage )) {
                return s_dictLanguageAndTopicsResources[strCurrentLanguage];
            }
            return s_dictLanguageAndTopicsResources[s_dictLanguageAndTopicsResources.Keys.First()];
        }

        /// <summary>
        /// Uses the same selection as GetBestResourcesForCurrentCulture, so the folding language
        /// matches the resources searched; both must change together.
        /// </summary>
        static LanguageName GetLanguageNameOfBestResources() {
            string strCurrentLanguage = Culture.Current.LanguageName.Language;
            if(s_dictLanguageAndTopicsResources.ContainsKey( strCurrentLanguage )) {
                return new LanguageName( strCurrentLanguage );
            }
            return new LanguageName( s_dictLanguageAndTopicsResources.Keys.First() );
        }

        /// <summary>
        /// Lazily yields one position per concept resource entry, normalizing ids and skipping
        /// resources that fail to open.
        /// </summary>
        static IEnumerable<ResourcePosition> GetPositions(ResourceManager resourceManager, LibraryCatalog libraryCatalog, TopicsSectionLcvConcept concept) {
            foreach(DictionaryReference dictionaryReference in concept.Concept.Resources) {
                Resource resource = resourceManager.OpenResource( libraryCatalog.NormalizeResourceId( dictionaryReference.ResourceId ) );
                if(resource == null)
                    continue;

                yield return resource.LoadPosition( dictionaryReference.ResourcePosition );
            }
        }
        
		/// <summary>
		/// Takes the first 200 before sorting alphabetically, so the input must already be
		/// rank-ordered for the highest ranks to survive.
		/// </summary>
		static ReadOnlyCollection<WeightedWord> GetOrderedWords(IEnumerable<TopicsSectionResult> results) {
            return results.Take( c_nMaxWords ).Select( t => t.WeightedWord ).OrderBy( word => word.Content, Culture.Current.StringComparer ).ToList().AsReadOnly();
        }

        /// <summary>
        /// In verse mode the first unit is the first verse; in chapter mode it runs from the first
        /// verse to its chapter's end, or is just that verse if it is the chapter's last.
        /// </summary>
        static BibleReference GetFirstReference(bool bByVerse, BibleReference reference) {
            return !bByVerse && reference.FirstVerse != reference.FirstChapter.LastVerse ? reference.DataType.CreateReferenceRange( reference.FirstVerse, reference.FirstChapter.LastVerse ) : reference.FirstVerse;
        }

        /// <summary>
        /// Verse mode steps to the next verse. Chapter mode takes the whole next chapter when it
        /// ends inside the reference or starts past it, otherwise a range from its first verse to
        /// the reference's last verse. With no next chapter, or one starting on the last verse, it
        /// steps by verse.
        /// </summary>
        static BibleReference GetNextReference(BibleReference reference, BibleReference referenceCurrent, bool bByVerse) {
            return !bByVerse && referenceCurrent.NextChapter != null && referenceCurrent.NextChapter.FirstVerse != reference.LastVerse ? referenceCurrent.NextChapter.LastVerse <= reference.LastVerse || referenceCurrent.NextChapter.FirstVerse > reference.LastVerse ? referenceCurrent.NextChapter : reference.DataType.CreateReferenceRange( referenceCurrent.NextChapter.FirstVerse, reference.LastVerse ) : referenceCurrent.NextVerse;
        }

        /// <summary>
        /// Positions from user-prioritized resources come first in priority order; the rest follow
        /// by title with a leading article ignored. Zero or one position is returned unchanged.
        /// </summary>
        static IEnumerable<ResourcePosition> OrderPositionsByPriority(LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager, LanguageName language, IEnumerable<ResourcePosition> seqPositions) {
            var listPositions = seqPositions.ToList();
            if(listPositions.Count <= 1) {
                return listPositions.AsReadOnly();
            }

            // Titles are fetched once for all positions and reused by the sort below.
            var collResourceInfos = libraryCatalog.GetResourceInfos( listPositions.Select( p => p.Resource.ResourceId ), new ResourceFieldSet( ResourceField.Id, ResourceField.Title ) );

            var collPriorities = keyLinkManager.GetPreferredResourcesForHeadwordLanguage( WorkState.ToDo, new KeyLinkPriorityQuery( language ) {
                ResourceLimit = new ResourceFilter {
                    IncludeRules = new ResourceFilterRules {
                        RecordIds = collResourceInfos.Select( info => info.RecordId )
                    }
                }
            } );

            List<string> lstUserTopicResources = collPriorities.Where( p => p.IsUserPrioritized ).Select( p => p.ResourceId ).ToList();

            List<ResourcePosition> lstOrderedPositions = new List<ResourcePosition>();
            foreach(string strResourceId in lstUserTopicResources) {
                var listPriorityPositions = listPositions.Where( p => p.Resource.ResourceId == strResourceId ).ToList();
                // Removed here so the prioritized positions aren't repeated among the title-sorted
                // rest.
                listPriorityPositions.ForEach( p => listPositions.Remove( p ) );
                lstOrderedPositions.AddRange( listPriorityPositions );
            }

            // Each remaining position's resource must appear in collResourceInfos, since First
            // throws when none matches.
            lstOrderedPositions.AddRange( listPositions.OrderBy( p => RemoveInsignificantStartingWords( collResourceInfos.First( info => info.ResourceId == p.Resource.ResourceId ).Title, language.Language ) ) );

            return lstOrderedPositions;
        }

        #endregion
        #region We need a constructor that copies for Copy, which must be private as always.

        /// <summary>
        /// Shares services and the preferences object with the source section, then rereads the
        /// view mode the same way as the public constructor.
        /// </summary>
        private TopicsSection(TopicsSection section) {
            m_resourceManager = section.m_resourceManager;
            m_keyLinkManager = section.m_keyLinkManager;
            m_libraryCatalog = section.m_libraryCatalog;
            m_libraryIndex = section.m_libraryIndex;
            m_personalBookIndex = section.m_personalBookIndex;
            m_resourceLists = section.m_resourceLists;
            m_preferences = section.m_preferences;

            SelectedViewMode = EnumUtility.TryParse<ResourceWordsSectionViewMode>( m_preferences.ViewMode.GetValue() ) ?? DefaultViewMode;
        }

        #endregion

        /// <summary>
        /// Immutable snapshot of one ranked topic with its display word and ordered links.
        /// </summary>
        class TopicsSectionResult {
            readonly TopicsSectionTopic m_topic;
            readonly WeightedWord m_weightedWord;
            readonly double m_rank;
            readonly ReadOnlyCollection<ResourceLinkData> m_resourceLinks;

            public static TopicsSectionResult Create(LibraryCatalog libraryCatalog, ResourceManager resourceManager, KeyLinkManager keyLinkManager, LanguageName language, TopicsSectionTopic topic) {
                // One word variant holding the topic text and its position count, weighted by the
                // topic's rank.
                WeightedWord weightedWord = new WeightedWord( new[] { new WordVariant( topic.Topic, topic.Positions.Count ) }, topic.Rank );

                List<ResourceLinkData> listResourceLinks = new List<ResourceLinkData>();
                foreach(ResourcePosition position in OrderPositionsByPriority( libraryCatalog, keyLinkManager, language, topic.Positions )) {
                    // Positions whose resource info lacks a title are left out of the links.
                    ResourceInfo? info = libraryCatalog.GetResourceInfo( position.Resource.ResourceId, new ResourceFieldSet( ResourceField.Title ) );
                    if(info.HasValue) {
                        // Links are created unstarred.
                        listResourceLinks.Add( new ResourceLinkData( position.Resource.ResourceId, info.Value.Title, position, false ) );
                    }
                }

                return new TopicsSectionResult( topic, weightedWord, topic.Rank, listResourceLinks.AsReadOnly() );
            }

            public TopicsSectionTopic Topic {
                get { return m_topic; }
            }

            public WeightedWord WeightedWord {
                get { return m_weightedWord; }
            }

            public double Rank {
                get { return m_rank; }
            }

            public ReadOnlyCollection<ResourceLinkData> ResourceLinks {
                get { return m_resourceLinks; }
            }

            TopicsSectionResult(TopicsSectionTopic topic, WeightedWord weightedWord, double rank, ReadOnlyCollection<ResourceLinkData> resourceLinks) {
                m_topic = topic;
                m_weightedWord = weightedWord;
                m_rank = rank;
                m_resourceLinks = resourceLinks;
            }
        }

        /// <summary>
        /// Holds link fields computed on the thread pool; ToResourceLink is called on the sync
        /// context while publishing ResourceWords.
        /// </summary>
        struct ResourceLinkData {
            readonly string m_resourceId;
            readonly string m_resourceTitle;
            readonly ResourcePosition m_resourcePosition;
            readonly bool m_isStarred;

            public ResourceLinkData(string resourceId, string resourceTitle, ResourcePosition resourcePosition, bool isStarred) {
                m_resourceId = resourceId;
                m_resourceTitle = resourceTitle;
                m_resourcePosition = resourcePosition;
                m_isStarred = isStarred;
            }

            public ResourceLink ToResourceLink() {
                return ResourceLink.Create( m_resourceTitle, m_resourceId, m_resourcePosition, m_isStarred );
            }
        }
    }
}
