/*
 * Builds a paged gallery of resource images related to a guide's Bible reference, shown as one
 * guide section. DoWork gathers the people, places, realia and concepts tied to the reference,
 * collects candidate media for the reference and for each concept, drops media already in the
 * locked used-media set, keeps the highest-ranked, and adds them to that set. It then publishes
 * MediaItemModel objects on the synchronization context and loads their thumbnails one at a time
 * from the thread pool. Items per page and a 1-based current page drive CurrentPage, TotalPages
 * and the next/previous behaviors. ExportToRichTextCore writes the loaded images into a
 * five-column table.
 */
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Collections;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Logging;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
namespace Sytato.DigitalLibrary.Guides.Sections
{
[ObjectiveCVisible]
public sealed class MediaResourcesSection : MediaGuideSectionBase
{
	/// <summary>
	/// Number of cells in each exported table row before a new row starts.
	/// </summary>
	private const int c_nMaxExportTableColumns = 5;
	/// <summary>
	/// Upper limit on how many media items DoWork keeps after de-duplication and ranking.
	/// </summary>
	private const int c_nMaxMedia = 96;
	/// <summary>
	/// Passed as MaxResults to the concept query, so at most this many concepts add extra media
	/// searches.
	/// </summary>
	private const int c_nMaxConcepts = 10;
	/// <summary>
	/// Width and height given to each exported bitmap element; the bitmap itself holds
	/// c_nSizeAtPrintDpi pixels per side.
	/// </summary>
	private const int c_nSize = 80;
	/// <summary>
	/// Pixel size of the crop constraint used both for loading thumbnails and for the exported
	/// bitmaps.
	/// </summary>
	private const int c_nSizeAtPrintDpi = 250;
	/// <summary>
	/// Property-name strings filled by the static constructor and passed to SetPropertyField and
	/// RaisePropertyChanged.
	/// </summary>
	public static readonly string MaxMediaPerPageProperty;
	public static readonly string CurrentPageProperty;
	public static readonly string CurrentPageNumberProperty;
	public static readonly string TotalPagesProperty;
	public static readonly string TotalMediaProperty;
	public static readonly string HasMediaProperty;
	/// <summary>
	/// Items per page; starts at 1 and is used as a divisor by the paging members.
	/// </summary>
	private int m_nMaxMediaPerPage;
	/// <summary>
	/// 1-based page number; stays 0 until DoWork finds media and sets it to 1.
	/// </summary>
	private int m_nCurrentPageNumber;
	/// <summary>
	/// All loaded-or-pending media models in rank order; null before work publishes them and after
	/// Clear.
	/// </summary>
	private ReadOnlyCollection<MediaItemModel> m_collItems;
	/// <summary>
	/// Shared 250 by 250 crop constraint used for both thumbnail loading and export scaling.
	/// </summary>
	private static readonly BitmapSizeConstraint s_constraint;
	private static readonly Logger Log;
    /// <summary>
    /// Passes GuideSectionMediaRank.High to the base; paging starts at one item per page until
    /// MaxMediaPerPage is set.
    /// </summary>
    public MediaResourcesSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences)
        : base(resourceManager, libraryCatalog, libraryIndex, resourceLists, userPreferences, GuideSectionMediaRank.High)
    {
        this.m_nMaxMediaPerPage = 1;
    }
    public override string Name
    {
        get
        {
            return "MediaResources";
        }
    }
    public override string Title
    {
        get
        {
            return OurResources.MediaResourcesSectionTitle;
        }
    }
    public override string Description
    {
        get
        {
            return OurResources.MediaResourcesSectionDescription;
        }
    }
    public override string SortTitle
    {
        get
        {
            return OurResources.MediaResourcesSectionTitle;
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
    public override bool SupportsRefresh
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// Changing the page size keeps the first item of the current page visible by moving to the
    /// page that now holds it.
    /// </summary>
    public int MaxMediaPerPage
    {
        get
        {
            return this.m_nMaxMediaPerPage;
        }
        set
        {
            this.VerifyAccess();
            // Index of the first item on the current page before the change; for example, 10 per
            // page on page 3 gives 20.
            int nFirstItemIndex = this.m_nMaxMediaPerPage * (this.m_nCurrentPageNumber - 1);
            // SetPropertyField returns whether the value changed, and the page is recomputed only
            // for a nonzero size so the division below never divides by zero.
            if (base.SetPropertyField(MaxMediaPerPageProperty, value, ref this.m_nMaxMediaPerPage) && this.m_nMaxMediaPerPage != 0)
            {
                // Continuing the example, a new size of 8 gives 20 / 8 + 1 = 3, and page 3 now
                // covers items 16 to 23, which includes item 20.
                this.CurrentPageNumber = nFirstItemIndex / this.m_nMaxMediaPerPage + 1;
                base.RaisePropertyChanged(TotalPagesProperty);
            }
        }
    }
    /// <summary>
    /// Slices m_collItems to the current page; an empty collection yields null rather than an empty
    /// page.
    /// </summary>
    public ReadOnlyCollection<MediaItemModel> CurrentPage
    {
        get
        {
            return this.m_collItems.IfNotNull(x =>
            {
                if (x.Count <= 0)
                {
                    return null;
                }
                // Page 2 with 10 per page skips 10 items and takes the next 10, and the last page
                // may hold fewer.
                return x.Skip((this.m_nCurrentPageNumber - 1) * this.m_nMaxMediaPerPage).Take(this.m_nMaxMediaPerPage).ToList().AsReadOnly();
            });
        }
    }
    public int CurrentPageNumber
    {
        get
        {
            return this.m_nCurrentPageNumber;
        }
        // Only the paging commands, the page-size setter and DoWork change the page, and each
        // change also refreshes CurrentPage.
        private set
        {
            this.VerifyAccess();
            base.SetPropertyField(CurrentPageNumberProperty, value, ref this.m_nCurrentPageNumber);
            base.RaisePropertyChanged(CurrentPageProperty);
            // Asks WPF to re-query command CanExecute so the next/previous behaviors update their
            // enabled state for the new page.
            CommandManager.InvalidateRequerySuggested();
        }
    }
    public int TotalPages
    {
        get
        {
            return this.m_collItems.IfNotNull(x =>
            {
                // Rounds up so a partial page counts; 96 items at 10 per page gives 10 pages, and
                // a null collection gives 0.
                return (int)Math.Ceiling((double)x.Count / this.m_nMaxMediaPerPage);
            }, 0);
        }
    }
    public int TotalMedia
    {
        get
        {
            return this.m_collItems.IfNotNull(x =>
            {
                return x.Count;
            });
        }
    }
    /// <summary>
    /// Checks thread access before reading; true only when the item collection exists and is not
    /// empty.
    /// </summary>
    public bool HasMedia
    {
        get
        {
            this.VerifyAccess();
            return this.m_collItems.IfNotNull(x =>
            {
                return x.Count > 0;
            }, false);
        }
    }
    /// <summary>
    /// A new Behavior is built on each get, pairing the page step with its availability check.
    /// </summary>
    public Behavior GoToNextPageBehavior
    {
        get
        {
            return new Behavior(this.GoToNextPage, this.CanGoToNextPage);
        }
    }
    public Behavior GoToPreviousPageBehavior
    {
        get
        {
            return new Behavior(this.GoToPreviousPage, this.CanGoToPreviousPage);
        }
    }
    /// <summary>
    /// The controlled vocabulary resource type is required, along with at least one of biblical
    /// people, places or things, matching the resources DoWork opens.
    /// </summary>
    public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
    {
        return availableResourceTypes.Contains("lbx.logoscontrolledvocabulary") && (availableResourceTypes.Contains("lbx.biblicalpeople") || availableResourceTypes.Contains("lbx.biblicalplaces") || availableResourceTypes.Contains("lbx.biblicalthings"));
    }
    /// <summary>
    /// The copy shares the services but starts with no items and default paging; it is filled only
    /// when its own work runs.
    /// </summary>
    protected override GuideSection OnCopy()
    {
        return new MediaResourcesSection(this.ResourceManager, this.LibraryCatalog, this.LibraryIndex, base.ResourceLists, base.UserPreferences);
    }
    /// <summary>
    /// Drops the items and notifies the page and HasMedia bindings; paging numbers are left as they
    /// were.
    /// </summary>
    protected override void Clear()
    {
        this.m_collItems = null;
        base.RaisePropertyChanged(CurrentPageProperty, HasMediaProperty);
    }
    /// <summary>
    /// Uses TotalPages, so with no items (0 pages) there is never a next page.
    /// </summary>
    private bool CanGoToNextPage()
    {
        return this.m_nCurrentPageNumber < this.TotalPages;
    }
    private void GoToNextPage()
    {
        if (this.CanGoToNextPage())
        {
            this.CurrentPageNumber++;
        }
    }
    private bool CanGoToPreviousPage()
    {
        return this.m_nCurrentPageNumber > 1;
    }
    private void GoToPreviousPage()
    {
        if (this.CanGoToPreviousPage())
        {
            this.CurrentPageNumber--;
        }
    }
    /// <summary>
    /// The work is a static iterator so each yield hands control back to the async runner between
    /// thread switches and cancellation points.
    /// </summary>
    protected override IEnumerable<AsyncAction> OnStartWork()
    {
        return DoWork(this);
    }
    /// <summary>
    /// Returns the section heading, then a table of loaded images when items exist, then the notes
    /// section.
    /// </summary>
    protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
    {
        List<RichTextElement> listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(this.Title, base.Subtitle));
        if (this.m_collItems != null)
        {
            using (RichTextUtility.AddScopedElement(listElements, new RichTextTable()))
            {
                int nCell = 0;
                // Only models with a reference that have finished loading are exported, so
                // unloaded thumbnails leave no empty cell.
                using (IEnumerator<MediaItemModel> enumerator = (from mediaItemModel in this.m_collItems
                 where mediaItemModel.Reference != null && mediaItemModel.IsLoaded
                 select mediaItemModel).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        MediaItemModel item = enumerator.Current;
                        // Starts a new table row every c_nMaxExportTableColumns (5) exported
                        // images.
                        if (nCell % c_nMaxExportTableColumns == 0)
                        {
                            listElements.Add(new RichTextTableRow
                            {
                                KeepRowsTogether = true
                            });
                        }
                        // Each cell wraps a paragraph holding a link to the resource at the
                        // media's offset, and the link wraps the image.
                        using (RichTextUtility.AddScopedElement(listElements, new RichTextTableCell
                        {
                            TextAlignment = RichTextAlignment.Center,
                            Padding = new RichTextFrameThickness(0.5, 0.5, 0.5, 0.5)
                        }))
                        {
                            using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
                            {
                                using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
                                {
                                    ResourceId = ((ResourceMediaReference)item.Reference).ResourceId,
                                    Offset = ((ResourceMediaReference)item.Reference).Offset
                                }))
                                {
                                    // The image is fit to the shared 250-pixel constraint, then
                                    // center-cropped to a 250 by 250 square.
                                    listElements.Add(new RichTextBitmap
                                    {
                                        Bitmap = item.Item.Media.ScaleToUniformlyFitOrFill(s_constraint).CropCenter(c_nSizeAtPrintDpi, c_nSizeAtPrintDpi),
                                        Width = c_nSize,
                                        Height = c_nSize
                                    });
                                }
                            }
                        }
                        // Closes the row after the fifth cell of that row (nCell 4, 9, 14 and so
                        // on).
                        if (nCell % c_nMaxExportTableColumns == c_nMaxExportTableColumns - 1)
                        {
                            listElements.Add(new RichTextEndElement());
                        }
                        nCell++;
                    }
                }
                // Closes a partly filled last row; with 7 images, rows open at 0 and 5, the first
                // closes at 4, and the second closes here since 7 % 5 is 2.
                if (nCell % c_nMaxExportTableColumns != 0)
                {
                    listElements.Add(new RichTextEndElement());
                }
            }
        }
        // Notes are appended whether or not any media were exported.
        listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(base.Notes));
        return listElements;
    }
    /// <summary>
    /// Runs across several threads: setup on the calling context, searches and thumbnail loads on
    /// the thread pool, and model updates back on the synchronization context.
    /// </summary>
    private static IEnumerable<AsyncAction> DoWork(MediaResourcesSection section) {
        using (section.StartWorking())
        {
            using (UsedMediaProvider usedMediaProvider = section.GetUsedMediaProvider())
            {
                ResourceManager resourceManager = section.ResourceManager;
                LibraryCatalog libraryCatalog = section.LibraryCatalog;
                LibraryIndex libraryIndex = section.LibraryIndex;
                // Assumes the section's key is a Bible reference key; any other key type makes
                // this cast throw.
                BibleReferenceGuideKey key = (BibleReferenceGuideKey)section.Key;
                ResourceLists resourceLists = section.ResourceLists;
                // Service references and the key are read before leaving the calling context;
                // everything until the used-media wait runs on the thread pool.
                yield return AsyncActions.SwitchToThreadPool;
                List<MediaReferenceInfo> listMedia = new List<MediaReferenceInfo>();
                Stopwatch swResourceMedia = Stopwatch.StartNew();
                // A resource that cannot be opened gives null, and each search below then falls
                // back to an empty id list.
                PeopleResource peopleResource = resourceLists.OpenBiblicalPeople();
                PlacesResource placesResource = resourceLists.OpenBiblicalPlaces();
                ThingsResource thingsResource = resourceLists.OpenBiblicalThings();
                LorvinixControlledVocabularyResource lorvinixControlledVocabularyResource = resourceLists.OpenControlledVocabulary();
                ReadOnlyCollection<string> personIds;
                if (peopleResource != null)
                {
                    // People are not capped, while concepts are limited to c_nMaxConcepts.
                    personIds = peopleResource.FindPeople(new PersonQuery
                    {
                        Reference = key.Reference,
                        MaxResults = 2147483647
                    }, AsyncWorkItem.Current).Select(x => x.PersonId).ToList().AsReadOnly();
                }
                else
                {
                    personIds = new List<string>().AsReadOnly();
                }
                // Each AllowCancel lets the runner stop the work between the searches.
                yield return AsyncActions.AllowCancel;
                ReadOnlyCollection<string> placeIds;
                if (placesResource != null)
                {
                    placeIds = placesResource.FindPlaces(new PlaceQuery
                    {
                        Reference = key.Reference,
                        WantOnlyIds = true
                    }, AsyncWorkItem.Current).Select(x => x.PlaceId).ToList().AsReadOnly();
                }
                else
                {
                    placeIds = new List<string>().AsReadOnly();
                }
                yield return AsyncActions.AllowCancel;
                ReadOnlyCollection<string> realiaIds;
                if (thingsResource != null)
                {
                    realiaIds = thingsResource.FindRealia(new RealiaQuery
                    {
                        Reference = key.Reference
                    }, AsyncWorkItem.Current).Select(x => x.RealiaId).ToList().AsReadOnly();
                }
                else
                {
                    realiaIds = new List<string>().AsReadOnly();
                }
                yield return AsyncActions.AllowCancel;
                ReadOnlyCollection<Concept> concepts;
                if (lorvinixControlledVocabularyResource != null)
                {
                    concepts = (from result in lorvinixControlledVocabularyResource.FindConcepts(new ConceptQuery
                    {
                        Reference = key.Reference,
                        MaxResults = c_nMaxConcepts
                    }, AsyncWorkItem.Current)
                        select result.Concept).ToArray().AsReadOnly();
                }
                else
                {
                    concepts = new List<Concept>().AsReadOnly();
                }
                // Media tied to the reference itself are gathered first with the flag set to true;
                // concept media below pass false.
                listMedia.AddRange(BiblicalSectionsUtility.GetMedia(MediaSearchingUtility.GetMediaQuery(key.Reference), resourceManager, libraryCatalog, libraryIndex, personIds, placeIds, realiaIds, key.Reference, true, AsyncWorkItem.Current));
                yield return AsyncActions.AllowCancel;
                BibleKnowledgebaseDataType bibleKnowledgebase = CommonDataTypes.BibleKnowledgebase;
                foreach (Concept concept in concepts)
                {
                    Log.Debug("Getting resource images for {0}", concept.Id);
                    Query mediaQuery = MediaSearchingUtility.GetMediaQuery(bibleKnowledgebase.CreateReference(concept.Id));
                    // Each concept adds the media found for its knowledgebase reference, using the
                    // same person, place and realia ids.
                    listMedia.AddRange(BiblicalSectionsUtility.GetMedia(mediaQuery, resourceManager, libraryCatalog, libraryIndex, personIds, placeIds, realiaIds, key.Reference, false, AsyncWorkItem.Current));
                    yield return AsyncActions.AllowCancel;
                }
                swResourceMedia.Stop();
                Log.Debug("swResourceMedia: {0}ms", swResourceMedia.ElapsedMilliseconds);
                Stopwatch swWaitForUsedMedia = Stopwatch.StartNew();
                List<MediaReferenceInfo> mediaToLoad;
                AsyncAction next;
                // The used-media lock is held only while media are chosen and claimed, so no other
                // user of the set claims the same media in between.
                using (LockedUsedMediaSet usedMedia = section.WaitForUsedMedia(usedMediaProvider, out next))
                {
                    // The action handed back by WaitForUsedMedia is yielded so the runner can
                    // finish the wait before the set is read.
                    yield return next;
                    swWaitForUsedMedia.Stop();
                    Log.Debug("swWaitForUsedMedia: {0}ms", swWaitForUsedMedia.ElapsedMilliseconds);
                    yield return AsyncActions.AllowCancel;
                    // Duplicates are removed by reference, media already in the used set are
                    // dropped, and the rest are sorted by rank, highest first.
                    listMedia = listMedia.DistinctBy(info => info.Reference)
                        .Where(info => !usedMedia.Contains(info.Reference))
                        .OrderByDescending(info => info.Rank)
                        .ToList();
                    // For example, 150 candidates with 20 already used leaves 130, of which the
                    // top 96 by rank are kept.
                    mediaToLoad = listMedia.Take(c_nMaxMedia).ToList();
                    yield return AsyncActions.AllowCancel;
                    // Claims the chosen media in the set, so later checks against it see them as
                    // used.
                    usedMedia.AddRange(mediaToLoad.Select(info => info.Reference).ToList());
                }
                Stopwatch swLoadMedia = Stopwatch.StartNew();
                // Models are created and published on the synchronization context, where
                // property-change notifications and the page setter run.
                yield return AsyncActions.SwitchToSyncContext;
                ReadOnlyCollection<MediaItemModel> collItems = mediaToLoad.Select(x => new MediaItemModel(x.Reference, x.Rank, MediaItemType.ResourceMedia)).ToList().AsReadOnly();
                section.m_collItems = collItems;
                if (collItems.Count > 0)
                {
                    section.RaisePropertyChanged(TotalPagesProperty, HasMediaProperty);
                    // Property notifications and the move to page 1 only happen when something was
                    // found; otherwise the page number stays as it was.
                    section.CurrentPageNumber = 1;
                }
                section.HasContent = (collItems.Count > 0);
                // Thumbnails load on the thread pool after the models are visible, so the gallery
                // appears before its images do.
                yield return AsyncActions.SwitchToThreadPool;
                int nModelIndex = 0;
                foreach (MediaReferenceInfo info in mediaToLoad)
                {
                    ResourceMediaReference resourceMediaReference = (ResourceMediaReference)info.Reference;
                    MediaItem item;
                    // Times each thumbnail load in the debug log, naming the resource id and media
                    // path.
                    using (LogUtility.TimedDebug(Log, "Loading resource image: ResourceId={0}, Name={1}", resourceMediaReference.ResourceId, resourceMediaReference.MediaPath))
                    {
                        item = BiblicalSectionsUtility.GetResourceMediaThumbnailItem(section.Dispatcher, resourceManager, info, s_constraint, AsyncWorkItem.Current);
                    }
                    if (item != null)
                    {
                        yield return AsyncActions.SwitchToSyncContext;
                        // Thumbnails load in the same order as mediaToLoad, which is also the
                        // order of collItems, so the model at the same index is the one
                        // matching info. When GetResourceMediaThumbnailItem returns null, that
                        // model stays unloaded.
                        MediaItemModel mediaItemModel = collItems[nModelIndex];
                        mediaItemModel.SetMediaItem(item);
                        mediaItemModel.SetLoaded();
                        yield return AsyncActions.SwitchToThreadPool;
                    }
                    nModelIndex++;
                    // The index advances even when a thumbnail fails to load, keeping it aligned
                    // with collItems.
                    yield return AsyncActions.AllowCancel;
                }
                swLoadMedia.Stop();
                Log.Debug("swLoadMedia: {0}ms", swLoadMedia.ElapsedMilliseconds);
            }
        }
    }
    /// <summary>
    /// Fills the property-name strings from expressions over the properties, builds the shared crop
    /// constraint and creates the logger.
    /// </summary>
    static MediaResourcesSection()
    {
        MaxMediaPerPageProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.MaxMediaPerPage);
        CurrentPageProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.CurrentPage);
        CurrentPageNumberProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.CurrentPageNumber);
        TotalPagesProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.TotalPages);
        TotalMediaProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.TotalMedia);
        HasMediaProperty = ExpressionUtility.GetPropertyName((MediaResourcesSection x) => x.HasMedia);
        s_constraint = new BitmapSizeConstraint
        {
            Width = c_nSizeAtPrintDpi,
            Height = c_nSizeAtPrintDpi,
            Kind = BitmapSizeConstraintKind.Crop
        };
        Log = LogManager.GetLogger("MediaResourcesSection");
    }
}}
