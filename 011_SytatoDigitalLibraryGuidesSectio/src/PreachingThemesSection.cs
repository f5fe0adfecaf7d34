/*
 * Builds a guide section that, for a Bible reference key, gets the preaching themes the themes
 * resource returns for that verse and shows them as a weighted cloud, tag view or list, with each
 * theme linked to articles in resources. The constructor reads the saved view mode from
 * preferences scoped to this section. OnStartWork returns an iterator of async steps that runs in
 * three stages: it reads section fields on the calling context, queries themes and resources on
 * the thread pool, then switches back to publish ResourceWords, Words and the tree view words.
 * Rich text export writes a heading, then the view's content, then the notes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.PreachingThemes;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public sealed class PreachingThemesSection : ResourceWordsSection
    {
        /// <summary>
        /// Upper bounds, in device-independent units, for exported cloud and tag bitmaps; a smaller
        /// page size shrinks them further.
        /// </summary>
        private const int c_cloudWidth = 576;
        private const int c_cloudHeight = 288;

        /// <summary>
        /// Serves both as the section Name and as the key that scopes this section's stored
        /// preferences.
        /// </summary>
        private const string c_sectionName = "PreachingThemes";

        private readonly ResourceManager m_resourceManager;
        private readonly LibraryCatalog m_libraryCatalog;
        private readonly ResourceLists m_resourceLists;
        private readonly ResourceWordSectionPreferences m_preferences;

        public PreachingThemesSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, PreferencesSource userPreferences)
        {
            if (resourceManager == null) throw new ArgumentNullException("resourceManager");
            if (libraryCatalog == null) throw new ArgumentNullException("libraryCatalog");
            if (userPreferences == null) throw new ArgumentNullException("userPreferences");

            m_resourceManager = resourceManager;
            m_libraryCatalog = libraryCatalog;
            m_resourceLists = resourceLists;

            m_preferences = new ResourceWordSectionPreferences(userPreferences, c_sectionName);

            // When the stored view mode doesn't parse, TryParse gives null and DefaultViewMode is
            // used instead.
            ResourceWordsSectionViewMode? selectedViewMode = EnumUtility.TryParse<ResourceWordsSectionViewMode>(m_preferences.ViewMode.GetValue());
            SelectedViewMode = selectedViewMode ?? DefaultViewMode;
        }

        /// <summary>
        /// Used by OnCopy; the copy shares the same services and the same preferences object. It
        /// re-reads the view mode from preferences rather than copying the source's
        /// SelectedViewMode, so it starts in whatever mode is stored.
        /// </summary>
        private PreachingThemesSection(PreachingThemesSection section)
        {
            m_resourceManager = section.m_resourceManager;
            m_libraryCatalog = section.m_libraryCatalog;
            m_resourceLists = section.m_resourceLists;
            m_preferences = section.m_preferences;

            ResourceWordsSectionViewMode? selectedViewMode = EnumUtility.TryParse<ResourceWordsSectionViewMode>(m_preferences.ViewMode.GetValue());
            SelectedViewMode = selectedViewMode ?? DefaultViewMode;
        }

        public override string Name
        {
            get { return c_sectionName; }
        }

        public override string Title
        {
            get { return OurResources.PreachingThemesSectionTitle; }
        }

        public override string SortTitle
        {
            get { return OurResources.PreachingThemesSectionTitle; }
        }

        public override string Description
        {
            get { return OurResources.PreachingThemesSectionDescription; }
        }

        public override GuideKeyKind Kind
        {
            get { return GuideKeyKind.BibleReference; }
        }

        public override int Version
        {
            get { return 1; }
        }

        protected override ResourceWordSectionPreferences Preferences
        {
            get { return m_preferences; }
        }

        protected override GuideSection OnCopy()
        {
            return new PreachingThemesSection(this);
        }

        /// <summary>
        /// Returns the lazy iterator from LoadThemesWork; none of its code runs until the caller
        /// enumerates it.
        /// </summary>
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            return LoadThemesWork(this);
        }

        /// <summary>
        /// Cloud and Tags export the current bitmap of the matching view model followed by the
        /// selected word's links, while List exports text only. Any other view mode adds nothing
        /// between the heading and the notes.
        /// </summary>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            var richText = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
            switch (SelectedViewMode)
            {
                case ResourceWordsSectionViewMode.Cloud:
                    AddBitmapAndLinks(CloudGenericViewModelWithBitmap.GetBitmap(), pageSize, richText);
                    break;

                case ResourceWordsSectionViewMode.Tags:
                    AddBitmapAndLinks(TagGenericViewModelWithBitmap.GetBitmap(), pageSize, richText);
                    break;

                case ResourceWordsSectionViewMode.List:
                    richText.AddRange(CreateListViewRichTextExport());
                    break;
            }

            richText.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
            return richText;
        }

        /// <summary>
        /// Ignores every argument except availableResourceTypes and returns true only when that set
        /// contains this exact resource type name.
        /// </summary>
        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
        {
            return availableResourceTypes.Contains("zenmevio.preachingthemes");
        }

        protected override string GetCommerceId()
        {
            return "{A71442CF-555C-49B2-8372-4F23C8F2B174}";
        }

        /// <summary>
        /// With a null bitmap, only the selected word's title and links are written.
        /// SelectedResourceWord is dereferenced directly, so a word must be selected before this
        /// runs.
        /// </summary>
        private void AddBitmapAndLinks(BitmapSource bitmapSource, Size pageSize, List<RichTextElement> richText)
        {
            if (bitmapSource != null)
            {
                // Falls back to the unconverted bitmap when ChangeDpi returns null.
                bitmapSource = bitmapSource.ChangeDpi(BitmapRenderQuality.Accurate) ?? bitmapSource;
                double dpi = bitmapSource.DpiX;

                // For example, a 500 by 700 page with a 144 dpi bitmap gives a target of 500 by
                // 288 and a pixel constraint of 750 by 432, because each side is multiplied by dpi
                // / 96.
                Size targetSize = new Size(Math.Min(pageSize.Width, c_cloudWidth), Math.Min(pageSize.Height, c_cloudHeight));
                BitmapSizeConstraint constraint = new BitmapSizeConstraint
                {
                    Kind = BitmapSizeConstraintKind.ScaleToFit,
                    Width = (int)(targetSize.Width * dpi / 96.0),
                    Height = (int)(targetSize.Height * dpi / 96.0)
                };

                // actualSize starts as the bitmap's own width and height and is adjusted in place
                // against targetSize. That result, not the pixel constraint, becomes the displayed
                // width and height of the bitmap element.
                Size actualSize = new Size(bitmapSource.Width, bitmapSource.Height);
                SizeUtility.ScaleUniformToFit(ref actualSize, targetSize);

                // Keeps the unscaled bitmap if scaling returns null.
                bitmapSource = bitmapSource.ScaleToUniformlyFitOrFill(constraint) ?? bitmapSource;
                using (richText.AddScopedElement(new RichTextParagraph()))
                    richText.Add(new RichTextBitmap { Bitmap = bitmapSource, Width = actualSize.Width, Height = actualSize.Height });
            }

            // The title paragraph is marked KeepWithNext and padded, and it precedes the block of
            // links for the selected word.
            using (richText.AddScopedElement(new RichTextParagraph { KeepWithNext = true, Padding = new RichTextFrameThickness(0, 0, 4, 0) }))
                richText.Add(new RichTextRun { Text = SelectedResourceWordTitle });
            richText.AddRange(CreateRichTextExportResourceLinks(SelectedResourceWord.Items));
        }

        /// <summary>
        /// Wraps all links in one block quote, with one paragraph per link: a tab, then a link
        /// whose text is the article description (also set as its Headword), then a tab, then a
        /// second link to the same resource showing the resource title.
        /// </summary>
        private static IEnumerable<RichTextElement> CreateRichTextExportResourceLinks(IEnumerable<ResourceLink> resourceLinks)
        {
            List<RichTextElement> richText = new List<RichTextElement>();

            using (richText.AddScopedElement(new RichTextBlockQuote()))
            {
                foreach (var item in resourceLinks)
                {
                    using (richText.AddScopedElement(new RichTextParagraph()))
                    {
                        richText.Add(new RichTextTab());
                        using (richText.AddScopedElement(new RichTextResourceLink { ResourceId = item.ResourceId, Headword = item.Description}))
                        {
                            richText.Add(new RichTextRun { Text = item.Description });
                        }
                        richText.Add(new RichTextTab());
                        using (richText.AddScopedElement(new RichTextResourceLink { ResourceId = item.ResourceId }))
                        {
                            richText.Add(new RichTextRun { Text = item.ResourceTitle });
                        }
                    }
                }
            }

            return richText;
        }

        private IEnumerable<RichTextElement> CreateListViewRichTextExport()
        {
            // Sorts heaviest words first and orders equal weights by content, then materializes
            // the result once before the loop. For example, weights 3 "Grace", 3 "Faith" and 1
            // "Hope" come out as Faith, Grace, Hope.
            var sortedWords = TreeViewWords.OrderByDescending(word => word.ResourceWord.Weight).ThenBy(word => word.ResourceWord.Content).ToReadOnlyCollection();
            var richText = new List<RichTextElement>();
            foreach (ResourceWordsSectionTreeViewWordItem word in sortedWords)
            {
                using (richText.AddScopedElement(new RichTextParagraph { Padding = new RichTextFrameThickness(0, 0, 0, 8) }))
                    richText.Add(new RichTextRun { Text = word.ResourceWord.Content });
                // Only words that are expanded and have articles get their links exported, so the
                // list follows the tree's current expansion state.
                if (word.Articles != null && word.IsExpanded)
                {
                    richText.AddRange(CreateRichTextExportResourceLinks(word.Articles));
                }
            }

            return richText;
        }

        /// <summary>
        /// Holds one article found on the thread pool; each is turned into a ResourceLink once the
        /// iterator is back on the sync context.
        /// </summary>
        private sealed class LinkedResourceInfo
        {
            public string Title { get; set; }
            public string ResourceId { get; set; }
            public ResourcePosition Position { get; set; }
        }

        /// <summary>
        /// Code before SwitchToThreadPool runs on the caller's context, code between the two
        /// switches runs on the thread pool, and the rest runs back on the sync context. The using
        /// block disposes the StartWorking task when the iterator finishes, exits early or is
        /// disposed.
        /// </summary>
        private static IEnumerable<AsyncAction> LoadThemesWork(PreachingThemesSection section)
        {
            using (var task = section.StartWorking())
            {
                // make sure our last known status is glued to the object
                if (section.CloudGenericViewModelWithBitmap == null) section.CloudGenericViewModelWithBitmap = new GenericViewModelWithBitmap();
                if (section.TagGenericViewModelWithBitmap == null) section.TagGenericViewModelWithBitmap = new GenericViewModelWithBitmap();

                // Grab some local references so that we don't need to access section data from the thread pool.
                LibraryCatalog libraryCatalog = section.m_libraryCatalog;
                ResourceManager resourceManager = section.m_resourceManager;
                ResourceLists resourceLists = section.m_resourceLists;
                
                // The cast throws unless the key is a BibleReferenceGuideKey. When the reference
                // converts to the common Bible type, the first converted value replaces it, and
                // that value is null if the conversion yields nothing.
                BibleReference keyVerse = ((BibleReferenceGuideKey)section.Key).Reference;
                if (keyVerse.CanConvertTo(CommonDataTypes.Bible))
                    keyVerse = (BibleReference) keyVerse.ConvertTo(CommonDataTypes.Bible).FirstOrDefault();

                yield return AsyncActions.SwitchToThreadPool;

                var words = new List<WeightedWord>();
                // Load the preaching themes and associate resources
                PreachingThemesResource preachingThemes = resourceLists.OpenPreachingThemes();
                // Exits without touching the section, so ResourceWords, Words and HasContent keep
                // their previous values.
                if (preachingThemes == null) // must have disappeared since we verified it earlier
                    yield break;

                ReadOnlyCollection<PreachingTheme> themes = preachingThemes.GetThemesByKeyVerses(keyVerse);
                var themeResources = new Dictionary<string, List<LinkedResourceInfo>>();
                foreach (PreachingTheme theme in themes.UntilCanceled())
                {
                    var related = preachingThemes.GetResourcesForTheme(theme);
                    // Only Primary references are considered. Each is kept only if its resource
                    // opens and the catalog reports it as available and not hidden.
                    var primaryResourceReferences = related.Where(r => r.Relevance == ResourceRelevance.Primary)
                        .ToReadOnlyCollection();
                    var resourceInfoList = new List<LinkedResourceInfo>();
                    foreach (var resourceReference in primaryResourceReferences)
                    {
                        var resource = resourceManager.OpenResource(resourceReference.ResourceId);
                        if (resource != null)
                        {
                            var info = libraryCatalog.GetResourceInfo(resource.ResourceId, new ResourceFieldSet(ResourceField.Title, ResourceField.IsAvailable, ResourceField.IsHidden));
                            if (info != null && info.Value.IsAvailable && !info.Value.IsHidden)
                            {
                                resourceInfoList.Add(new LinkedResourceInfo()
                                {
                                    Title = info.Value.Title,
                                    ResourceId = resource.ResourceId,
                                    Position = resource.GetDisplayArticle(resourceReference.ArticleId).Position
                                });
                            }
                        }
                    }
                    if (resourceInfoList.Count > 0)
                    {
                        // A theme becomes a word only if at least one link survived. It is built
                        // with the link count and the number of distinct resources, so three
                        // articles from two resources give 3 and 2.
                        words.Add(new WeightedWord(new[] { new WordVariant(theme.Name, 1) }, resourceInfoList.Count, resourceInfoList.DistinctBy(x => x.ResourceId).Count()));
                        // Dictionary.Add throws on a duplicate key, so two themes with the same
                        // Name in one result end the work here.
                        themeResources.Add(theme.Name, resourceInfoList);
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;

                // Keys are theme names, and each value wraps that theme's links converted to
                // ResourceLink, passing null as the first collection argument.
                section.ResourceWords = themeResources.Keys.ToDictionary(key => key, key => new ResourceLinkCollection(null, themeResources[key].Select(x => ResourceLink.Create(x.Title, x.ResourceId, x.Position)))).AsReadOnly();
                // Words and CloudViewWords are assigned the same collection.
                section.CloudViewWords = section.Words = words.ToReadOnlyCollection();
                // The first theme, in the order the resource returned them, is selected through
                // WordSelectedBehavior; when there are no themes, nothing is selected.
                WeightedWord startingWord = words.FirstOrDefault();
                if (startingWord != null)
                    section.WordSelectedBehavior.Execute(startingWord);
                section.HasContent = section.ResourceWords.Count > 0;
                // Reset to null before UpdateTreeViewWords so that call starts with no tree words.
                section.TreeViewWords = null;
                section.UpdateTreeViewWords();
            }
        }

    }
}
