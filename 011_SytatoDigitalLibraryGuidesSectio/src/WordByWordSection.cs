/*
 * Builds the word-by-word guide section for a Bible reference. It finds original-language
 * morphology resources and reverse interlinears that cover the reference, ranks them, picks one,
 * and runs a text update suited to the chosen resource type. The view settings are held in fields
 * whose setters keep one another consistent and mark the settings as changed: all words, a lemma
 * occurrence threshold, and either all parts of speech or a chosen subset. DoWork, returned from
 * OnStartWork, does the loading. Later changes to the selection or the settings restart the text
 * through UpdateText. Settings, the selected resource id and per-verse state round-trip through
 * XML, and the verse models can be exported to rich text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Windows;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Morph;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.RichText.Filters;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed partial class WordByWordSection : GuideSection
    {
        #region '=== Constants/properties/fields ==='
        private const int c_nMaxVerseCount = 15;

        /// <summary>
        /// Lemma occurrence threshold applied by SetDefaultViewSettings.
        /// LemmaOccurrenceCountThreshold rejects values of 0 or less, so this default stays within
        /// the accepted range.
        /// </summary>
        private const int c_nDefaultLemmaCountThreshold = 30;

        /// <summary>
        /// Element and attribute names shared by OnSave and InitializeFromXml. If one of them
        /// changes on only one side, saved sections read back with default settings, or without
        /// their part-of-speech list or verse entries.
        /// </summary>
        private const string c_strSettings = "settings";

        private const string c_strSelectedPartsOfSpeech = "selected-parts-of-speech";
        private const string c_strPartOfSpeech = "part-of-speech";
        private const string c_strName = "name";

        private const string c_strVerses = "verses";

        /// <summary>
        /// Property names used for change notification. Four of them also serve as XML attribute
        /// names in OnSave and InitializeFromXml: ShowAllWords, LemmaOccurrenceCountThreshold,
        /// ShowAllPartsOfSpeech and SelectedResource. Renaming one of those properties therefore
        /// changes the saved format. XML written under the former names would then fail the int and
        /// bool casts when read.
        /// </summary>
        public static readonly string ReferenceProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.Reference);
        public static readonly string ResourcesProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.Resources);
        public static readonly string SelectedResourceProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.SelectedResource);
        public static readonly string SelectedResourceTitleProperty = ExpressionUtility.GetPropertyName((WordByWordSection x) => x.SelectedResourceTitle);
        public static readonly string SelectedResourceAbbreviatedTitleProperty = ExpressionUtility.GetPropertyName((WordByWordSection x) => x.SelectedResourceAbbreviatedTitle);
        public static readonly string ResourceSelectorProperty = ExpressionUtility.GetPropertyName((WordByWordSection x) => x.ResourceSelector);
        public static readonly string VerseModelProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.VerseModels);
        public static readonly string RichTextContentUnitsProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.RichTextContentUnits);

        public static readonly string ShowAllWordsProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowAllWords);
        public static readonly string ShowAllPartsOfSpeechProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowAllPartsOfSpeech);
        public static readonly string ShowPartOfSpeechVerbProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechVerb);
        public static readonly string ShowPartOfSpeechNounProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechNoun);
        public static readonly string ShowPartOfSpeechAdjectiveProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechAdjective);
        public static readonly string ShowPartOfSpeechAdverbProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechAdverb);
        public static readonly string ShowPartOfSpeechPronounProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechPronoun);
        public static readonly string ShowPartOfSpeechPrepositionProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechPreposition);
        public static readonly string ShowPartOfSpeechConjunctionProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.ShowPartOfSpeechConjunction);
        public static readonly string LemmaOccurrenceCountThresholdProperty = ExpressionUtility.GetPropertyName((WordByWordSection s) => s.LemmaOccurrenceCountThreshold);

        /// <summary>
        /// Language codes for Greek, Hebrew, Aramaic and Syriac. DoWork keeps only morphology
        /// resources whose Languages include at least one of these.
        /// </summary>
        private static readonly ReadOnlyCollection<LanguageName> s_collOriginalLanguages = new List<LanguageName>()
        {
            new LanguageName("el"),
            new LanguageName("he"),
            new LanguageName("arc"),
            new LanguageName("syr")
        }.AsReadOnly();

        /// <summary>
        /// Fields requested for every resource info in DoWork. Languages feeds the
        /// original-language filter, while Title and AbbreviatedTitle feed the WordByWordResource
        /// names and GetShortTitle.
        /// </summary>
        private static readonly ResourceFieldSet s_fields = new ResourceFieldSet(
            ResourceField.ResourceInfo,
            ResourceField.ResourceId,
            ResourceField.Title,
            ResourceField.ResourceAttributes,
            ResourceField.References,
            ResourceField.AbbreviatedTitle,
            ResourceField.Languages);

        private readonly GuideServices m_guideServices;
        private readonly ResourceIdResourceListProviderSelectorViewModel m_resourceSelector;
        private ReadOnlyCollection<WordByWordResource> m_listResources;
        private WordByWordResource m_selectedResource;
        /// <summary>
        /// Token of the text update started by UpdateText. DispatcherAsyncWorker.Start fills it
        /// through ref, and UpdateText and DoWork cancel through it.
        /// </summary>
        private AsyncWorkToken m_workToken;
        private ReadOnlyCollection<WordByWordVerseModel> m_listVerseModels;
        private ReadOnlyCollection<RichTextContentUnitOld> m_listRichTextContentUnits;
        private bool m_bShowAllWords;
        private bool m_bShowAllPartsOfSpeech;
        private bool m_bShowPartOfSpeechVerb;
        private bool m_bShowPartOfSpeechNoun;
        private bool m_bShowPartOfSpeechAdjective;
        private bool m_bShowPartOfSpeechAdverb;
        private bool m_bShowPartOfSpeechPronoun;
        private bool m_bShowPartOfSpeechPreposition;
        private bool m_bShowPartOfSpeechConjunction;
        /// <summary>
        /// Set by the view-setting setters when they report a change, cleared by OnSettingsOpen,
        /// and read by OnSettingsClose to decide whether to save and rebuild the text.
        /// </summary>
        private bool m_bHaveSettingsChanged;
        private int m_nLemmaOccurrenceCountThreshold;
        /// <summary>
        /// Mirrors which specific part-of-speech flags are on. UpdatePartOfSpeech adds or removes
        /// entries as those setters change, and OnSave writes the set out as the
        /// selected-parts-of-speech list.
        /// </summary>
        private HashSet<GenericPartOfSpeech> m_setSelectedPartsOfSpeech;
        /// <summary>
        /// Resource id to reselect once resources are loaded. It is filled from XML or by the
        /// SelectedResource setter, and DoWork matches it against the loaded list.
        /// </summary>
        private string m_strSavedSelectedResourceId;
        private Dictionary<string, ResourceInfo> m_dictResourceInfos;
        /// <summary>
        /// Per-verse saved state keyed by reference string. It is filled from the verses element on
        /// load, replaced by Clear, and created on demand by GetVerseSettings.
        /// </summary>
        private Dictionary<string, WordByWordVerseModelSavedSettings> m_dictVerseModelSavedSettings;
        private string m_strSelectedResourceTitle;
        private string m_strSelectedResourceAbbreviatedTitle;
        #endregion

        #region '=== Constructor(s) ==='
        /// <summary>
        /// The selector view model receives the catalog and three callbacks. The first builds a
        /// single-resource provider from the current selection's catalog info. The second applies a
        /// choice made in the selector back to this section. The third lists the ids of the current
        /// Resources. SetDefaultViewSettings runs last, so the default flags go through their
        /// setters and fill the selected part-of-speech set.
        /// </summary>
        public WordByWordSection(GuideServices guideServices)
        {
            m_guideServices = guideServices;
            m_setSelectedPartsOfSpeech = new HashSet<GenericPartOfSpeech>();

            m_resourceSelector = new ResourceIdResourceListProviderSelectorViewModel(
                guideServices.LibraryCatalog,
                () => guideServices.LibraryCatalog.GetResourceInfo(SelectedResource.ResourceId, ResourceListSingleProvider.RequiredFields)
                    .IfNotNull(info => new ResourceListSingleProvider(info)),
                rlp => {
                    // Picks the loaded resource whose ResourceId equals the first sorted id of the
                    // chosen provider. SetSelectedResource marks the section for saving only when
                    // this differs from the current selection.
                    SetSelectedResource(Resources.Where(r => r.ResourceId == rlp.GetSortedResourceIds(WorkState.None).FirstOrDefault()).FirstOrDefault());
                    SelectedResourceTitle = rlp.IfNotNull(x => x.Title);
                    SelectedResourceAbbreviatedTitle = rlp.IfNotNull(x => x.AbbreviatedTitle);
                },
                () => Resources.Select(r => r.ResourceId));

            SetDefaultViewSettings();
        }
        #endregion

        #region '=== GuideSection: Meta-data ==='
        public override string Name
        {
            get { return "WordByWord"; }
        }

        public override string Title
        {
            get { return OurResources.GuidePanelWordByWordSectionTitle; }
        }

        public override string Description
        {
            get { return OurResources.GuidePanelWordByWordSectionDescription; }
        }

        /// <summary>
        /// A fixed literal, unlike Title and Description, which come from localized resources.
        /// </summary>
        public override string SortTitle
        {
            get { return "Word by Word"; }
        }

        public override bool AcceptsNotes
        {
            get { return false; }
        }

        /// <summary>
        /// Sections of this kind are keyed by Bible reference. Reference and DoWork cast Key to
        /// BibleReferenceGuideKey, and those casts throw for any other key type.
        /// </summary>
        public override GuideKeyKind Kind
        {
            get { return GuideKeyKind.BibleReference; }
        }

        public override int Version
        {
            get { return 1; }
        }
        #endregion

        #region '--- WordByWordSection: Properties ---'
        public BibleReference Reference
        {
            get { return ((BibleReferenceGuideKey)Key).Reference; }
        }

        /// <summary>
        /// Assigned by DoWork after loading. Clear resets the field directly, bypassing this setter
        /// and its notification.
        /// </summary>
        public ReadOnlyCollection<WordByWordResource> Resources
        {
            get { return m_listResources; }
            set
            {
                VerifyAccess();
                SetPropertyField(ResourcesProperty, value, ref m_listResources);
            }
        }

        public WordByWordResource SelectedResource
        {
            get { return m_selectedResource; }
            set
            {
                VerifyAccess();
                // On a change, the new id is remembered for saving and reloading. UpdateText then
                // cancels any running update and starts one for the new resource.
                if (SetPropertyField(SelectedResourceProperty, value, ref m_selectedResource))
                {
                    m_strSavedSelectedResourceId = SelectedResource.ResourceId;
                    UpdateText();
                }
            }
        }

        /// <summary>
        /// Used for selections that come from the resource selector. Unlike a direct assignment to
        /// SelectedResource, as DoWork makes, it also marks the section as needing to be saved. It
        /// does nothing when the same instance is passed again.
        /// </summary>
        private void SetSelectedResource(WordByWordResource resource)
        {
            if (!ReferenceEquals(resource, SelectedResource))
            {
                SelectedResource = resource;
                NeedsSaving = true;
            }
        }

        /// <summary>
        /// Only the selector callback in the constructor assigns this and
        /// SelectedResourceAbbreviatedTitle; DoWork's own choice of resource leaves them as they
        /// are.
        /// </summary>
        public string SelectedResourceTitle
        {
            get
            {
                VerifyAccess();
                return m_strSelectedResourceTitle;
            } 
            set
            {
                SetPropertyField(SelectedResourceTitleProperty, value, ref m_strSelectedResourceTitle);
            }
        }

        public string SelectedResourceAbbreviatedTitle
        {
            get
            {
                VerifyAccess();
                return m_strSelectedResourceAbbreviatedTitle;
            }
            set
            {
                SetPropertyField(SelectedResourceAbbreviatedTitleProperty, value, ref m_strSelectedResourceAbbreviatedTitle);
            }
        }

        public ResourceListProviderSelectorViewModel ResourceSelector
        {
            get
            {
                VerifyAccess();
                return m_resourceSelector;
            }
        }

        /// <summary>
        /// Null until verse models are loaded. Export, saving and UpdatePartOfSpeech each check for
        /// that before using it.
        /// </summary>
        public ReadOnlyCollection<WordByWordVerseModel> VerseModels
        {
            get { return m_listVerseModels; }
            set
            {
                VerifyAccess();
                SetPropertyField(VerseModelProperty, value, ref m_listVerseModels);
            }
        }

        public ReadOnlyCollection<RichTextContentUnitOld> RichTextContentUnits
        {
            get { return m_listRichTextContentUnits; }
            set
            {
                VerifyAccess();
                SetPropertyField(RichTextContentUnitsProperty, value, ref m_listRichTextContentUnits);
            }
        }

        /// <summary>
        /// Only records that the settings changed. The text is rebuilt when the settings panel
        /// closes, not here.
        /// </summary>
        public bool ShowAllWords
        {
            get { return m_bShowAllWords; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowAllWordsProperty, value, ref m_bShowAllWords))
                {
                    m_bHaveSettingsChanged = true;
                }
            }
        }

        public bool ShowAllPartsOfSpeech
        {
            get { return m_bShowAllPartsOfSpeech; }
            set
            {
                VerifyAccess();

                if (SetPropertyField(ShowAllPartsOfSpeechProperty, value, ref m_bShowAllPartsOfSpeech))
                {
                    m_bHaveSettingsChanged = true;

                    // Turning the all flag on clears the seven specific flags. Each of those
                    // setters removes its entry from the selected set and, because it is being set
                    // false, leaves this flag alone, so the calls do not loop. Turning the all
                    // flag off leaves the specific flags as they are.
                    if (m_bShowAllPartsOfSpeech)
                    {
                        ShowPartOfSpeechAdjective = false;
                        ShowPartOfSpeechAdverb = false;
                        ShowPartOfSpeechConjunction = false;
                        ShowPartOfSpeechNoun = false;
                        ShowPartOfSpeechPreposition = false;
                        ShowPartOfSpeechPronoun = false;
                        ShowPartOfSpeechVerb = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechVerb
        {
            get { return m_bShowPartOfSpeechVerb; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechVerbProperty, value, ref m_bShowPartOfSpeechVerb))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Verb, value);

                    // Selecting a specific part of speech turns the all flag off. That setter
                    // clears the specific flags only when it becomes true, so the other specific
                    // flags survive. The six part-of-speech setters further down follow the same
                    // pattern.
                    if (m_bShowPartOfSpeechVerb)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        /// <summary>
        /// Produces nothing until verse models exist. Otherwise the output is a heading and the
        /// selected resource's name, then a gray two-column table for each verse. The table has the
        /// reference across both columns, then the original text with a link to its resource, and,
        /// when a translated range exists, the filtered translation with a link to it. Expanded
        /// verses add their words below the table. Each using scope wraps the elements added inside
        /// it.
        /// </summary>
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            var listRichTextElements = new List<RichTextElement>();

            if (VerseModels != null)
            {
                listRichTextElements.AddRange(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

                using (listRichTextElements.AddScopedElement(new RichTextParagraph
                {
                    KeepWithNext = true
                }))
                {
                    listRichTextElements.Add(new RichTextRun
                    {
                        Text = SelectedResource.Name
                    });
                }

                foreach (var model in VerseModels)
                {
                    using (listRichTextElements.AddScopedElement(new RichTextSection
                    {
                        BackgroundColor = GuideSectionExportUtility.LightGrayColor
                    }))
                    using (listRichTextElements.AddScopedElement(new RichTextTable()))
                    {
                        using (listRichTextElements.AddScopedElement(new RichTextTableRow
                        {
                            KeepRowsTogether = true
                        }))
                        using (listRichTextElements.AddScopedElement(new RichTextTableCell
                        {
                            ColumnSpan = 2
                        }))
                        using (listRichTextElements.AddScopedElement(new RichTextParagraph()))
                        {
                            listRichTextElements.AddRange(model.Reference.RenderRichTextCurrentCulture(DataTypeRenderStyle.Detailed));
                        }

                        using (listRichTextElements.AddScopedElement(new RichTextTableRow
                        {
                            KeepRowsTogether = true
                        }))
                        {
                            using (listRichTextElements.AddScopedElement(new RichTextTableCell()))
                            using (listRichTextElements.AddScopedElement(new RichTextParagraph
                            {
                                KeepWithNext = true,
                                BackgroundColor = GuideSectionExportUtility.LightGrayColor
                            }))
                            {
                                // The original text runs come straight from the verse model's
                                // content. A separator follows, then a link to the first reference
                                // of the original milestone range, labelled with the resource's
                                // abbreviated name.
                                listRichTextElements.AddRange(
                                    model.OriginalText
                                    .Select(content => content.RichTextRun)
                                    .Cast<RichTextElement>());
                                listRichTextElements.Add(new RichTextRun
                                {
                                    Text = " | "
                                });
                                using (listRichTextElements.AddScopedElement(new RichTextResourceLink
                                {
                                    ResourceId = model.OriginalMilestoneRange.Resource.ResourceId,
                                    Reference = model.OriginalMilestoneRange.References.First()
                                }))
                                {
                                    listRichTextElements.Add(new RichTextRun()
                                    {
                                        Text = model.Resource.AbbreviatedName
                                    });
                                }
                            }

                            // The second column is filled only when the verse has a translated
                            // range; otherwise the row holds just the original cell.
                            if (model.TranslatedMilestoneRange != null)
                            {
                                using (listRichTextElements.AddScopedElement(new RichTextTableCell()))
                                {
                                    var filterChain = new RichTextFilterChain
                                    {
                                        Filters = 
                                        {
                                            // get rid of everything outside the bible. Milestone ranges pad out to paragraph boundaries.
                                            new RichTextIncludeFieldsFilter
                                            {
                                                Fields = { "bible" }
                                            },
                                            // move the interlinear line to the text for display
                                            new RichTextInterlinearTopLineFilter(),
                                            // get rid of the line breaks and images the interlinear line filter creates.
                                            new RichTextRemoveElementsFilter
                                            {
                                                RemoveElementCallback = elem => !(elem is RichTextRun) && !(elem is RichTextTab) && !(elem is RichTextResourceLink)
                                            },
                                            // remove formatting that we can't represent.
                                            new RichTextFormattingFilter
                                            {
                                                AllowMargin = false,
                                                AllowFontItalic = false,
                                                AllowFontBold = false,
                                                AllowTextIndent = false
                                            }
                                        }

                                    };
                                    using (listRichTextElements.AddScopedElement(new RichTextParagraph
                                    {
                                        KeepWithNext = true,
                                        BackgroundColor = GuideSectionExportUtility.LightGrayColor
                                    }))
                                    {
                                        listRichTextElements.AddRange(filterChain.Execute(model.TranslatedMilestoneRange.TextRange.GetRichTextContent(AsyncWorkItem.Current)));

                                        // clean up the source reference
                                        listRichTextElements.Remove(
                                            listRichTextElements.Last());

                                        // add the destination reference
                                        listRichTextElements.Add(new RichTextRun
                                        {
                                            Text = " | "
                                        });
                                        using (listRichTextElements.AddScopedElement(new RichTextResourceLink
                                        {
                                            ResourceId = model.TranslatedMilestoneRange.Resource.ResourceId,
                                            Reference = model.TranslatedMilestoneRange.References.First()
                                        }))
                                        {
                                            listRichTextElements.Add(new RichTextRun()
                                            {
                                                Text = model.TranslatedResourceName
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Words are listed only for verses the user expanded. Each word is a single or
                    // a series, and both become a sequence of singles. Any other kind becomes an
                    // empty sequence, so the loops below treat all three alike.
                    if (model.IsExpanded)
                    {
                        using (listRichTextElements.AddScopedElement(new RichTextBlockQuote()))
                        {
                            if (model.OriginalWords != null)
                            {
                                // These two margins differ only in their first value, 0 versus 16.
                                // Each word's main line uses the first, and collapsed lemma lines
                                // under an expanded word use the indented second.
                                var thicknessForMain = new RichTextFrameThickness(0, 2, 0, 2);
                                var thicknessForExpanded = new RichTextFrameThickness(16, 2, 0, 2);
                                foreach (var wordDisplayBase in model.OriginalWords)
                                {
                                    var single = wordDisplayBase as WordDisplaySingle;
                                    var series = wordDisplayBase as WordDisplaySeries;
                                    var wordSingles =
                                        single != null ? single.Enumerate() :
                                        series != null ? series.WordDisplays.WhereNotNull() :
                                        Enumerable.Empty<WordDisplaySingle>();
                                    using (listRichTextElements.AddScopedElement(new RichTextParagraph
                                    {
                                        KeepWithNext = true,
                                        BackgroundColor = GuideSectionExportUtility.LightGrayColor,
                                        Margin = thicknessForMain
                                    }))
                                    {
                                        listRichTextElements.Add(new RichTextRun
                                        {
                                            FontBold = true,
                                            Text = wordDisplayBase.Text + " " // UI show original then transliteration
                                        });
                                        // An expanded word adds its transliteration to the same
                                        // paragraph as its bold text. It also adds the reverse
                                        // interlinear text of its first single, when there is one.
                                        if (wordDisplayBase.IsExpanded)
                                        {
                                            listRichTextElements.AddRange(wordDisplayBase.Transliteration);

                                            var wd = wordSingles.FirstOrDefault();
                                            if (wd != null)
                                            {
                                                listRichTextElements.AddRange(CreateReverseInterlinearExport(wd));
                                            }
                                        }
                                    }

                                    // Under an expanded word, each expanded single gets the full
                                    // breakdown from CreateRichTextSpeechPartsExport. Each
                                    // collapsed single gets one indented line that links to its
                                    // lemma.
                                    if (wordDisplayBase.IsExpanded)
                                    {
                                        foreach (var wd in wordSingles)
                                        {
                                            if (wd.IsExpanded)
                                            {
                                                listRichTextElements.AddRange(CreateRichTextSpeechPartsExport(wd, pageSize));
                                            }
                                            else
                                            {
                                                using (listRichTextElements.AddScopedElement(new RichTextParagraph
                                                {
                                                    KeepWithNext = true,
                                                    BackgroundColor = GuideSectionExportUtility.LightGrayColor,
                                                    Margin = thicknessForExpanded
                                                }))
                                                using (listRichTextElements.AddScopedElement(new RichTextResourceLink()
                                                {
                                                    IsLink = true,
                                                    Reference = wd.WordModel.Lemma
                                                }))
                                                {
                                                    listRichTextElements.Add(new RichTextRun()
                                                    {
                                                        Text = wd.WordModel.LemmaText
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return listRichTextElements;
        }

        /// <summary>
        /// Always starts with a space run so the hit text stands apart from the word before it. The
        /// hit's pre-text, text and post-text follow in that order, each only when present. With no
        /// hit model, only the space is returned.
        /// </summary>
        private static IEnumerable<RichTextElement> CreateReverseInterlinearExport(WordDisplaySingle wdSingle)
        {
            var listRichTextElements = new List<RichTextElement>
                                           {
                                               new RichTextRun { Text = " " }
                                           };
            if (wdSingle.ReverseInterlinearHitModel != null)
            {
                if (wdSingle.ReverseInterlinearHitModel.PreText != null)
                {
                    listRichTextElements.AddRange(wdSingle.ReverseInterlinearHitModel.PreText);
                }
                if (wdSingle.ReverseInterlinearHitModel.Text != null)
                {
                    listRichTextElements.AddRange(wdSingle.ReverseInterlinearHitModel.Text);
                }
                if (wdSingle.ReverseInterlinearHitModel.PostText != null)
                {
                    listRichTextElements.AddRange(wdSingle.ReverseInterlinearHitModel.PostText);
                }
            }
            return listRichTextElements;
        }

        /// <summary>
        /// Builds the breakdown of one word. A table row holds the lemma link, transliteration and
        /// bold glosses on the left and the density bitmap on the right. Below it come a line of
        /// morphology links, a list of resource links and any notes, each in its own block quote.
        /// </summary>
        private static IEnumerable<RichTextElement> CreateRichTextSpeechPartsExport(WordDisplaySingle wdSingle, Size pageSize)
        {
            var listRichTextElements = new List<RichTextElement>();

            using (listRichTextElements.AddScopedElement(new RichTextBlockQuote()))
            using (listRichTextElements.AddScopedElement(new RichTextTable()))
            {
                using (listRichTextElements.AddScopedElement(new RichTextTableRow
                {
                    KeepRowsTogether = true
                }))
                {
                    using (listRichTextElements.AddScopedElement(new RichTextTableCell()))
                    using (listRichTextElements.AddScopedElement(new RichTextParagraph
                    {
                        KeepWithNext = true
                    }))
                    {
                        // The lemma link and the space after it appear only when the word has a
                        // lemma. The space before the glosses is always added.
                        if (wdSingle.WordModel.Lemma != null)
                        {
                            using (listRichTextElements.AddScopedElement(new RichTextGuideLink()
                            {
                                Lemma = wdSingle.WordModel.Lemma
                            }))
                            {
                                listRichTextElements.Add(new RichTextRun()
                                {
                                    Text = wdSingle.WordModel.LemmaText
                                });
                            }
                            listRichTextElements.Add(new RichTextRun() { Text = " " });
                        }
                        if (wdSingle.WordModel.Transliteration != null)
                        {
                            listRichTextElements.AddRange(wdSingle.WordModel.Transliteration);
                        }
                        listRichTextElements.Add(new RichTextRun() { Text = " " });
                        listRichTextElements.Add(new RichTextRun
                        {
                            FontBold = true,
                            Text = wdSingle.WordModel.Glosses
                        });
                    }
                    using (listRichTextElements.AddScopedElement(new RichTextTableCell()))
                    using (listRichTextElements.AddScopedElement(new RichTextParagraph
                    {
                        TextAlignment = RichTextAlignment.Right,
                        KeepWithNext = true
                    }))
                    {
                        if (wdSingle.WordModel.DensityModel != null)
                        {
                            // The density bitmap is optional. Its pixel size is passed by ref to
                            // ScaleUniformToFit against the page size, and the adjusted size
                            // becomes the element's width and height.
                            var bitmap = wdSingle.WordModel.DensityModel.GetBitmap();
                            if (bitmap != null)
                            {
                                var size = new Size(bitmap.Width, bitmap.Height);

                                SizeUtility.ScaleUniformToFit(ref size, pageSize);

                                listRichTextElements.Add(new RichTextBitmap()
                                {
                                    Bitmap = bitmap,
                                    Width = size.Width,
                                    Height = size.Height
                                });
                            }
                        }
                    }
                }
            }

            // Morphology links are collected apart from the output so the trailing separator can
            // be dropped before they are wrapped in their paragraph. Common morphs come first,
            // then variations, and each non-null reference is followed by a comma run.
            var seqElements = new List<RichTextElement>();
            // common
            if (wdSingle.WordModel.MorphologyComparison.CommonMorphs != null)
            {
                foreach (var morphReference in wdSingle.WordModel.MorphologyComparison.CommonMorphs)
                {
                    if (morphReference != null)
                    {
                        using (seqElements.AddScopedElement(new RichTextResourceLink { IsLink = true, Reference = morphReference }))
                        {
                            seqElements.AddRange(morphReference.RenderRichTextCurrentCulture(DataTypeRenderStyle.Abbreviate));
                        }
                        seqElements.Add(new RichTextRun
                        {
                            Text = ", "
                        });
                    } // if
                } // foreach
            } // if

            // variation
            if (wdSingle.WordModel.MorphologyComparison.VariationMorphs != null)
            {
                foreach (var morphReference in wdSingle.WordModel.MorphologyComparison.VariationMorphs)
                {
                    if (morphReference != null)
                    {
                        using (seqElements.AddScopedElement(new RichTextResourceLink() { IsLink = true, Reference = morphReference }))
                        {
                            seqElements.AddRange(morphReference.RenderRichTextCurrentCulture(DataTypeRenderStyle.Abbreviate));
                        }
                        seqElements.Add(new RichTextRun
                        {
                            Text = ", "
                        });
                    } // if
                } // for each                
            } // if
            // Every morph added ends with a comma run, so whenever this list is non-empty its last
            // element is that run, and it is removed. Example: common [A] and variation [B] give
            // A, comma, B, comma, and the final comma is dropped.
            if (seqElements.Count > 0 && seqElements.Last() is RichTextRun)
            {
                var runEnd = seqElements.Last() as RichTextRun;
                if (runEnd != null && runEnd.Text.Equals(", "))
                {
                    seqElements.Remove(seqElements.Last());
                }
            }

            using (listRichTextElements.AddScopedElement(new RichTextBlockQuote()))
            using (listRichTextElements.AddScopedElement(new RichTextParagraph
            {
                KeepWithNext = true
            }))
            {
                listRichTextElements.AddRange(seqElements);
            }
            using (listRichTextElements.AddScopedElement(new RichTextBlockQuote()))
            {
                // A resource link is exported only when both its resource id and its position are
                // present. The position is stored in its saved string form, and a description,
                // when given, follows the title after a space.
                if (wdSingle.WordModel.ResourceLinkCollection.Items != null)
                {
                    foreach (var link in wdSingle.WordModel.ResourceLinkCollection.Items)
                    {
                        if (link.ResourceId != null && link.ResourcePosition != null)
                        {
                            using (listRichTextElements.AddScopedElement(new RichTextParagraph()))
                            {
                                using (listRichTextElements.AddScopedElement(new RichTextResourceLink
                                {
                                    IsLink = true,
                                    ResourceId = link.ResourceId,
                                    Position = link.ResourcePosition.SaveToString()
                                }))
                                {
                                    listRichTextElements.Add(new RichTextRun
                                    {
                                        Text = link.ResourceTitle
                                    });
                                }
                                if (link.Description != null)
                                {
                                    listRichTextElements.Add(new RichTextRun
                                    {
                                        Text = " " + link.Description
                                    });
                                }
                            }
                        } // if
                    } // foreach
                } // if
            } // using
            // Notes are optional and go in their own block quote after the links.
            if (wdSingle.Notes != null)
            {
                using (listRichTextElements.AddScopedElement(new RichTextBlockQuote()))
                {
                    listRichTextElements.AddRange(GuideSectionExportUtility.CreateNotesSection(wdSingle.Notes));
                }
            } // if
            return listRichTextElements;
        }

        /// <summary>
        /// Keeps the selected set in step with a flag change and marks the settings as changed. The
        /// updated set is then assigned to every loaded verse model. Before verse models exist,
        /// only the set is updated.
        /// </summary>
        private void UpdatePartOfSpeech(GenericPartOfSpeech partOfSpeech, bool bIsSelected)
        {
            if (bIsSelected)
            {
                m_setSelectedPartsOfSpeech.Add(partOfSpeech);
            }
            else
            {
                m_setSelectedPartsOfSpeech.Remove(partOfSpeech);
            }

            m_bHaveSettingsChanged = true;

            if (VerseModels != null)
            {
                foreach (var verseModel in VerseModels)
                {
                    verseModel.SelectedPartsOfSpeech = m_setSelectedPartsOfSpeech;
                }
            }
        }

        public bool ShowPartOfSpeechNoun
        {
            get { return m_bShowPartOfSpeechNoun; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechNounProperty, value, ref m_bShowPartOfSpeechNoun))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Noun, value);

                    if (m_bShowPartOfSpeechNoun)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechAdjective
        {
            get { return m_bShowPartOfSpeechAdjective; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechAdjectiveProperty, value, ref m_bShowPartOfSpeechAdjective))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Adjective, value);

                    if (m_bShowPartOfSpeechAdjective)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechAdverb
        {
            get { return m_bShowPartOfSpeechAdverb; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechAdverbProperty, value, ref m_bShowPartOfSpeechAdverb))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Adverb, value);

                    if (m_bShowPartOfSpeechAdverb)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechPronoun
        {
            get { return m_bShowPartOfSpeechPronoun; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechPronounProperty, value, ref m_bShowPartOfSpeechPronoun))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Pronoun, value);

                    if (m_bShowPartOfSpeechPronoun)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechPreposition
        {
            get { return m_bShowPartOfSpeechPreposition; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechPrepositionProperty, value, ref m_bShowPartOfSpeechPreposition))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Preposition, value);

                    if (m_bShowPartOfSpeechPreposition)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public bool ShowPartOfSpeechConjunction
        {
            get { return m_bShowPartOfSpeechConjunction; }
            set
            {
                VerifyAccess();
                if (SetPropertyField(ShowPartOfSpeechConjunctionProperty, value, ref m_bShowPartOfSpeechConjunction))
                {
                    UpdatePartOfSpeech(GenericPartOfSpeech.Conjuction, value);

                    if (m_bShowPartOfSpeechConjunction)
                    {
                        ShowAllPartsOfSpeech = false;
                    }
                }
            }
        }

        public int LemmaOccurrenceCountThreshold
        {
            get { return m_nLemmaOccurrenceCountThreshold; }
            set
            {
                VerifyAccess();
                // Values of 0 or less are ignored and leave the threshold as it was. XML carrying
                // such a value therefore keeps the previous or default threshold.
                if (value <= 0)
                {
                    return;
                }

                // A real change turns ShowAllWords off and marks the settings as changed. Example:
                // going from 30 to 50 sets ShowAllWords to false, while assigning 50 again changes
                // nothing.
                if (SetPropertyField(LemmaOccurrenceCountThresholdProperty, value, ref m_nLemmaOccurrenceCountThreshold))
                {
                    ShowAllWords = false;
                    m_bHaveSettingsChanged = true;
                }
            }
        }
        #endregion

        #region '--- WordByWordSection: Settings ---'
        public override bool HasSettings
        {
            get { return true; }
        }
        #endregion

        #region '--- WordByWordSection: Resources ---'
        /// <summary>
        /// The section is offered only when the resource lists contain at least one morphology
        /// resource. The other arguments are not consulted.
        /// </summary>
        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
        {
            return resourceLists.GetMorphResources(ResourceFieldSet.None).Count > 0;
        }
        #endregion

        #region '=== GuideSection: Methods ==='
        /// <summary>
        /// Drops the loaded resources and starts a fresh, empty per-verse settings store. The view
        /// settings and the saved resource id are kept.
        /// </summary>
        protected override void Clear()
        {
            m_listResources = null;
            m_dictVerseModelSavedSettings = new Dictionary<string, WordByWordVerseModelSavedSettings>();
        }

        /// <summary>
        /// Opening the settings clears both the changed flag and NeedsSaving, so OnSettingsClose
        /// can tell whether anything was edited in between.
        /// </summary>
        protected override void OnSettingsOpen()
        {
            m_bHaveSettingsChanged = false;
            NeedsSaving = false;
        }

        /// <summary>
        /// If nothing was edited, closing the settings does nothing. Otherwise the section is
        /// marked for saving and the text is rebuilt with the new settings.
        /// </summary>
        protected override void OnSettingsClose()
        {
            if (!m_bHaveSettingsChanged)
            {
                return;
            }

            NeedsSaving = true;
            UpdateText();
        }

        /// <summary>
        /// The copy takes view settings only; resources, selection and verse state are rebuilt when
        /// the copy loads. The constructor defaults run first, and the initializer then overwrites
        /// them through the setters in order, with their side effects; the threshold goes before
        /// ShowAllWords, which its setter would clear.
        /// </summary>
        protected override GuideSection OnCopy()
        {
            return new WordByWordSection(m_guideServices)
            {
                LemmaOccurrenceCountThreshold = LemmaOccurrenceCountThreshold,
                ShowAllWords = ShowAllWords,
                ShowAllPartsOfSpeech = ShowAllPartsOfSpeech,
                ShowPartOfSpeechVerb = ShowPartOfSpeechVerb,
                ShowPartOfSpeechNoun = ShowPartOfSpeechNoun,
                ShowPartOfSpeechAdjective = ShowPartOfSpeechAdjective,
                ShowPartOfSpeechAdverb = ShowPartOfSpeechAdverb,
                ShowPartOfSpeechPronoun = ShowPartOfSpeechPronoun,
                ShowPartOfSpeechPreposition = ShowPartOfSpeechPreposition,
                ShowPartOfSpeechConjunction = ShowPartOfSpeechConjunction
            };
        }

        /// <summary>
        /// Nothing is read from the key here; DoWork reads the reference from Key when work starts.
        /// </summary>
        protected override void InitializeFromKey(GuideKey key)
        {
        }

        /// <summary>
        /// Reads a single element. The first Read moves onto it and XNode.ReadFrom consumes it; any
        /// other node leaves the section unchanged. Settings are read first, then the specific
        /// parts of speech, then the per-verse state.
        /// </summary>
        protected override void InitializeFromXml(XmlReader reader)
        {
            if (!reader.Read())
            {
                return;
            }

            var element = XNode.ReadFrom(reader) as XElement;
            if (element == null)
            {
                return;
            }

            var settingsElement = element.Element(c_strSettings);
            if (settingsElement != null)
            {
                // The explicit casts throw if an attribute is missing, so a settings element must
                // carry all three of these attributes.
                // Set before ShowAllWords, because the setter clears ShowAllWords when the value
                // changes. Values of 0 or less are ignored.
                LemmaOccurrenceCountThreshold = (int)settingsElement.Attribute(LemmaOccurrenceCountThresholdProperty);
                ShowAllWords = (bool)settingsElement.Attribute(ShowAllWordsProperty);
                ShowAllPartsOfSpeech = (bool)settingsElement.Attribute(ShowAllPartsOfSpeechProperty);
                m_strSavedSelectedResourceId = (string)settingsElement.Attribute(SelectedResourceProperty);

                // All specific flags are cleared after the saved values are applied, and they are
                // switched back on below from the saved list. Because they are set to false, the
                // ShowAllPartsOfSpeech value just read is not altered by these calls.
                ShowPartOfSpeechVerb = false;
                ShowPartOfSpeechNoun = false;
                ShowPartOfSpeechAdjective = false;
                ShowPartOfSpeechAdverb = false;
                ShowPartOfSpeechPronoun = false;
                ShowPartOfSpeechPreposition = false;
                ShowPartOfSpeechConjunction = false;
            }
            else
            {
                // Without a settings element the defaults apply, and the saved resource id stays
                // as it was.
                SetDefaultViewSettings();
            }

            // A new, empty set replaces the one built so far. The setters called below add to it
            // when they turn a flag on.
            m_setSelectedPartsOfSpeech = new HashSet<GenericPartOfSpeech>();

            var selectedPartsOfSpeech = element.Element(c_strSelectedPartsOfSpeech);
            if (selectedPartsOfSpeech != null)
            {
                // Each part-of-speech element's name is parsed as a GenericPartOfSpeech. Names
                // that fail to parse, and values other than the seven handled below, are skipped.
                // Turning a flag on here also clears ShowAllPartsOfSpeech through its setter, so a
                // saved all flag survives only when the list names none of the seven.
                foreach (var partOfSpeechAttribute in selectedPartsOfSpeech.Elements(c_strPartOfSpeech).Select(e => e.Attribute(c_strName)))
                {
                    var strPartOfSpeech = (string)partOfSpeechAttribute;
                    GenericPartOfSpeech partOfSpeech;
                    if (EnumUtility.TryParse(strPartOfSpeech, out partOfSpeech))
                    {
                        switch (partOfSpeech)
                        {
                            case GenericPartOfSpeech.Verb:
                                ShowPartOfSpeechVerb = true;
                                break;
                            case GenericPartOfSpeech.Noun:
                                ShowPartOfSpeechNoun = true;
                                break;
                            case GenericPartOfSpeech.Adjective:
                                ShowPartOfSpeechAdjective = true;
                                break;
                            case GenericPartOfSpeech.Adverb:
                                ShowPartOfSpeechAdverb = true;
                                break;
                            case GenericPartOfSpeech.Pronoun:
                                ShowPartOfSpeechPronoun = true;
                                break;
                            case GenericPartOfSpeech.Preposition:
                                ShowPartOfSpeechPreposition = true;
                                break;
                            case GenericPartOfSpeech.Conjuction:
                                ShowPartOfSpeechConjunction = true;
                                break;
                        }
                    }
                }
            }

            // Per-verse state is replaced only when a verses element exists; otherwise the store
            // already held is kept.
            var versesElement = element.Element(c_strVerses);
            if (versesElement != null)
            {
                m_dictVerseModelSavedSettings = WordByWordVerseModel.ReadSavedSettings(versesElement);
            }
        }

        protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
        {
            // Only internal storage and transitory external saves carry this section's state; any
            // other option writes nothing.
            if (options != GuideSectionXmlOptions.InternalStorage && options != GuideSectionXmlOptions.ExternalTransitory)
            {
                return;
            }

            // The array alternates attribute names and values, all formatted with XmlConvert so
            // that InitializeFromXml can read them back with explicit casts.
            using (writer.WriteScopedElement(c_strSettings, new[]
            {
                ShowAllWordsProperty, XmlConvert.ToString(ShowAllWords),
                LemmaOccurrenceCountThresholdProperty, XmlConvert.ToString(LemmaOccurrenceCountThreshold),
                ShowAllPartsOfSpeechProperty, XmlConvert.ToString(ShowAllPartsOfSpeech)
            }))
            {
                // The selection id is an extra attribute on the same element. It is written while
                // the element is still open, and only when a resource is selected. The reader
                // casts it to string, which gives null when it is absent.
                if (SelectedResource != null)
                {
                    writer.WriteAttributeString(SelectedResourceProperty, SelectedResource.ResourceId);
                }
            }

            if (m_setSelectedPartsOfSpeech != null)
            {
                using (writer.WriteScopedElement(c_strSelectedPartsOfSpeech))
                {
                    foreach (var partOfSpeech in m_setSelectedPartsOfSpeech)
                    {
                        // Names come from the enum's ToString, the form that TryParse expects on
                        // reading.
                        writer.WriteElement(c_strPartOfSpeech, c_strName, partOfSpeech.ToString());
                    }
                }
            }

            if (VerseModels != null)
            {
                using (writer.WriteScopedElement(c_strVerses))
                {
                    // Each verse model writes its own state inside the verses element.
                    // WordByWordVerseModel.ReadSavedSettings reads that back into the per-verse
                    // store.
                    foreach (var verseModel in VerseModels)
                    {
                        verseModel.Save(writer);
                    }
                }
            }
        }

        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            return DoWork(this);
        }
        #endregion

        #region '--- WordByWordSection: Utility methods ---'
        /// <summary>
        /// Restarts the text for the current selection. An update already started here is cancelled
        /// through its token. A new update matching the resource type is then started on the
        /// parent's work group, and its token is kept in m_workToken. With nothing selected, no new
        /// update starts.
        /// </summary>
        private void UpdateText()
        {
            if (IsWorking && m_workToken == null)
            {
                // Another operation on this guide section is working, so run the cancel operations of all the other sync tokens
                CancelBehavior.Execute(null);
            }

            if (IsWorking && m_workToken != null)
            {
                m_workToken.Cancel();
            }

            if (SelectedResource != null)
            {
                // Standard resources and reverse interlinears take different update paths. Any
                // type other than StandardResource goes down the reverse interlinear path.
                if (SelectedResource.Type == WordByWordResourceType.StandardResource)
                {
                    DispatcherAsyncWorker.Start(Parent.WorkGroup, DoUpdateTextStandardResource(this), ref m_workToken);
                }
                else
                {
                    DispatcherAsyncWorker.Start(Parent.WorkGroup, DoUpdateTextReverseInterlinear(this), ref m_workToken);
                }
            }
        }

        /// <summary>
        /// Loads the candidate resources for the section's reference, ranks them and selects one.
        /// Section properties are assigned only after SwitchToSyncContext; before that, the work
        /// uses locals and the captured services.
        /// </summary>
        private static IEnumerable<AsyncAction> DoWork(WordByWordSection section)
        {
            using (section.StartWorking())
            {
                AsyncWorkItem workItem;
                BibleReferenceGuideKey key = (BibleReferenceGuideKey)section.Key;
                BibleReference reference = key.Reference;

                ResourceLists resourceLists = section.m_guideServices.ResourceLists;
                LibraryCatalog libraryCatalog = section.m_guideServices.LibraryCatalog;
                KeyLinkManager keyLinkManager = section.m_guideServices.KeyLinkManager;
                ResourceManager resourceManager = section.m_guideServices.ResourceManager;

                yield return AsyncActions.SwitchToThreadPool;

                Dictionary<string, ResourceInfo> dictResources;
                {
                    // Only morphology resources in an original language are candidates. This
                    // dictionary keyed by ResourceId feeds the record-id filter and the title
                    // lookups. After reverse interlinears are added to it, it becomes
                    // section.m_dictResourceInfos.
                    var seqResourceInfos = resourceLists.GetMorphResources(s_fields);
                    dictResources = seqResourceInfos
                        .Where(info => info.Languages.Any(lang => s_collOriginalLanguages.Contains(lang)))
                        .ToDictionary(item => item.ResourceId, item => item);
                }
                ResourceFilterRules rules = new ResourceFilterRules
                {
                    RecordIds = dictResources.Values.Select(info => info.RecordId)
                };
                // Requests the key-link destinations of the reference, limited to the candidate
                // records. Each destination's resource is looked up in dictResources to build its
                // entry, keyed by resource id.
                KeyLinkQuery query = new KeyLinkQuery(reference)
                {
                    ResourceLimit = new ResourceFilter
                    {
                        IncludeRules = rules
                    }
                };

                Dictionary<string, WordByWordResource> dictWordByWordResources = keyLinkManager
                    .GetKeyLinkDestinations(AsyncWorkItem.Current, query)
                    .Select(milestone =>
                    {
                        ResourceInfo resourceInfo = dictResources[milestone.Resource.ResourceId];
                        return new WordByWordResource(milestone.Resource.ResourceId, resourceInfo.Title, GetShortTitle(resourceInfo));
                    })
                    .ToDictionary(item => item.ResourceId, item => item);

                yield return AsyncActions.AllowCancel;

                // A reverse interlinear that covers the reference gets an entry only if it opens
                // as a ReverseInterlinearResource and its associated resource is found in the
                // catalog. That entry is keyed by the associated resource id and replaces any
                // entry already under that id, but it carries the reverse interlinear's own id and
                // title. Reverse interlinears that fail either check are skipped.
                foreach (ResourceInfo reverseInterlinearInfo in resourceLists.GetReverseInterlinearsForReference(reference, s_fields, AsyncWorkItem.Current))
                {
                    ReverseInterlinearResource resource = resourceManager.OpenResource(reverseInterlinearInfo.ResourceId) as ReverseInterlinearResource;
                    if (resource != null)
                    {
                        String associatedResourceId = resource.GetAssociatedResourceId();
                        ResourceInfo? associatedResourceInfo = libraryCatalog.GetResourceInfo(associatedResourceId, s_fields);
                        if (associatedResourceInfo != null)
                        {
                            dictWordByWordResources[associatedResourceId] = new WordByWordResource(reverseInterlinearInfo.ResourceId, reverseInterlinearInfo.Title, GetShortTitle(reverseInterlinearInfo), associatedResourceId);
                            dictResources[associatedResourceId] = associatedResourceInfo.Value;
                        }
                    }
                }
                
                yield return AsyncActions.AllowCancel;

                ReadOnlyCollection<WordByWordResource> listResources;
                // Ranking asks for the preferred resources of the reference's data type, limited
                // to the records of the dictionary keys, and maps each result back by resource id.
                // The list therefore holds only what the priority query returns, in its order. A
                // reverse interlinear is ranked under its associated resource's id. With no
                // candidates, an empty list is used.
                if (dictWordByWordResources.Count > 0)
                {
                    ReadOnlyCollection<ResourceInfo> listResourceInfos = libraryCatalog.GetResourceInfos(dictWordByWordResources.Keys, ResourceFieldSet.None);
                    var resourceFilterRules = new ResourceFilterRules
                    {
                        RecordIds = listResourceInfos.Select(info => info.RecordId)
                    };
                    
                    KeyLinkPriorityQuery priorityQuery = new KeyLinkPriorityQuery(reference.DataType)
                    {
                        ResourceLimit = new ResourceFilter
                        {
                            IncludeRules = resourceFilterRules
                        }
                    };
                    listResources = keyLinkManager
                        .GetPreferredResourcesForDataType(AsyncWorkItem.Current, priorityQuery)
                        .Select(id => dictWordByWordResources[id.ResourceId])
                        .ToList()
                        .AsReadOnly();
                }
                else
                {
                    listResources = ListUtility.CreateReadOnlyCollection<WordByWordResource>();
                }

                // Section state is assigned only after this switch.
                yield return AsyncActions.SwitchToSyncContext;

                section.m_dictResourceInfos = dictResources;
                section.Resources = listResources;

                if (section.Resources.Count > 0)
                {
                    section.HasContent = true;

                    // A saved id is matched first, and falls back to the first resource when it is
                    // no longer present. A key with no source resource takes the first resource.
                    // Otherwise the key's source resource is matched against either the resource
                    // id or the associated id, again falling back to the first. Example: source X
                    // plus a reverse interlinear whose associated id is X selects that reverse
                    // interlinear. The setter also stores the chosen id.
                    if (!string.IsNullOrEmpty(section.m_strSavedSelectedResourceId))
                    {
                        section.SelectedResource = section.Resources.Where(r => r.ResourceId == section.m_strSavedSelectedResourceId).
                            FirstOrDefault(section.Resources.First());
                    }
                    else if (string.IsNullOrEmpty(key.SourceResourceId))
                    {
                        section.SelectedResource = section.Resources.First();
                    }
                    else
                    {
                        section.SelectedResource = section.Resources.Where(r => r.ResourceId == key.SourceResourceId || r.AssociatedResourceId == key.SourceResourceId).FirstOrDefault(section.Resources.First());
                    }

                    yield return AsyncActions.AllowCancel;

                    // The selector is refreshed now that Resources holds the loaded list its id
                    // callback enumerates.
                    section.ResourceSelector.RefreshResourceListProviders();

                    // Cancel any prior work token
                    AsyncWorkToken workToken = section.m_workToken;
                    // Assigning SelectedResource above may already have started an update through
                    // UpdateText; that token is the one cancelled here. Only the local copy is
                    // passed by ref, so the field itself is not reassigned.
                    AsyncWorkTokenUtility.Cancel(ref workToken);

                    // The update for the selected type runs through AsyncActions.Execute, and its
                    // work item is verified before DoWork ends.
                    if (section.SelectedResource.Type == WordByWordResourceType.StandardResource)
                    {
                        yield return AsyncActions.Execute(DoUpdateTextStandardResource(section), out workItem);
                    }
                    else
                    {
                        yield return AsyncActions.Execute(DoUpdateTextReverseInterlinear(section), out workItem);
                    }

                    workItem.Verify();
                }
                else
                {
                    // Resources is an empty list at this point, not null.
                    section.HasContent = false;
                }
            }
        }

        /// <summary>
        /// Prefers the catalog's abbreviated title. A null or empty one is replaced by an
        /// abbreviation simulated from the full title.
        /// </summary>
        private static string GetShortTitle(ResourceInfo info)
        {
            if (string.IsNullOrEmpty(info.AbbreviatedTitle))
            {
                return ResourceUtility.SimulateAbbreviatedTitleIfNecessary(info.Title);
            }
            return info.AbbreviatedTitle;
        }

        /// <summary>
        /// Returns the saved entry for a verse, or a new one (true, with an empty word dictionary)
        /// when none is stored. Its four view settings are then overwritten with the section's
        /// current values, so section-wide settings always take precedence over the saved ones. The
        /// dictionary is created here when it is still null.
        /// </summary>
        private WordByWordVerseModelSavedSettings GetVerseSettings(string strReference, HashSet<MorphPartOfSpeech> setSpecificPartsOfSpeech)
        {
            if (m_dictVerseModelSavedSettings == null)
            {
                m_dictVerseModelSavedSettings = new Dictionary<string, WordByWordVerseModelSavedSettings>();
            }

            var savedSettings = m_dictVerseModelSavedSettings.GetValueOrDefault(strReference, () => new WordByWordVerseModelSavedSettings(true, new Dictionary<string, VerseWordSavedSettings>()));
            savedSettings.ShowAllWords = ShowAllWords;
            savedSettings.ShowAllPartsOfSpeech = ShowAllPartsOfSpeech;
            savedSettings.LemmaOccurrenceCountThreshold = LemmaOccurrenceCountThreshold;
            savedSettings.SpecificPartsOfSpeech = setSpecificPartsOfSpeech;
            return savedSettings;
        }

        /// <summary>
        /// Assigns ShowAllWords, the default threshold and four part-of-speech flags through their
        /// setters. Each change therefore raises notification, updates the selected set, and marks
        /// the settings as changed.
        /// </summary>
        private void SetDefaultViewSettings()
        {
            ShowAllWords = true;
            LemmaOccurrenceCountThreshold = c_nDefaultLemmaCountThreshold;
            ShowPartOfSpeechNoun = true;
            ShowPartOfSpeechVerb = true;
            ShowPartOfSpeechAdverb = true;
            ShowPartOfSpeechAdjective = true;
        }

        private void VerseModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to changes of NeedsSaving and only ever raises the section's flag. A
            // verse model that clears its own NeedsSaving leaves the section marked.
            if (NotifyPropertyChangedUtility.HasChanged(e, WordByWordVerseModel.NeedsSavingProperty))
            {
                NeedsSaving = NeedsSaving || ((WordByWordVerseModel)sender).NeedsSaving;
            }
        }

        /// <summary>
        /// Returns the language of the first non-null lemma found across all content data, in unit
        /// order, or null when no unit carries a lemma.
        /// </summary>
        private static LanguageName? GetLanguage(IEnumerable<RichTextContentUnitOld> seqRichTextContentUnits)
        {
            var lemma =
                seqRichTextContentUnits
                .SelectMany(word => word.ContentData)
                .Select(data => data.Lemma)
                .WhereNotNull().FirstOrDefault();

            if (lemma != null)
            {
                return lemma.Language;
            }

            return null;
        }

        /// <summary>
        /// Maps generic parts of speech onto the text's morphology scheme. Only the data type of
        /// the first morphology found is used. If there is none, or it is not a MorphDataType, the
        /// result is null rather than an empty set. An empty generic input with a usable scheme
        /// gives an empty set.
        /// </summary>
        private static HashSet<MorphPartOfSpeech> ConvertPartsOfSpeech(IEnumerable<RichTextContentUnitOld> seqContentUnits, IEnumerable<GenericPartOfSpeech> setGenericPartsOfSpeech)
        {
            MorphDataType dtMorph = seqContentUnits
                .SelectMany(word => word.ContentData)
                .Select(data => data.Morphology)
                .WhereNotNull()
                .Select(morph => morph.DataType)
                .FirstOrDefault() as MorphDataType;

            if (dtMorph == null)
            {
                return null;
            }

            return setGenericPartsOfSpeech
                .Select(g => dtMorph.GetPartOfSpeech(g))
                .ToSet();
        }

        /// <summary>
        /// Builds display units from alignment columns. The original words of every container are
        /// paired with that container's first document position and ordered by verse position. They
        /// are grouped into runs that end at a word whose suffix is a single space. Each group
        /// becomes one unit through JoinWords, followed by a separate unit for the space with its
        /// own tag and no word data. Words after the last space form a final unit.
        /// </summary>
        private static ReadOnlyCollection<RichTextContentUnitOld> CreateRichTextContentUnits(ReadOnlyCollection<TextAlignmentColumnBase> seqAlignmentColumns,
            IDictionary<string,TupleStruct<string,int>> dictReverseInterlinearTagData, Culture culture)
        {
            var listRichTextContentUnit = new List<RichTextContentUnitOld>();
            var seqWordsItems = seqAlignmentColumns.OfType<TextAlignmentContainer>()
                .SelectMany(container => container.GetOriginalWords(true), (container, originalWord) => TupleStruct.Create(originalWord, container.FirstDocumentPosition));
            // Worked example with words A (no suffix), B (space suffix) and C (period suffix): A
            // and B join into unit AB, tagged 1:2, with word tags 1:1 and 2:1. The space gets 3:1,
            // and C becomes C. tagged 4:1, leaving the counter at 5.
            var tag = 1;

            var listRichTextTagData = new List<TupleStruct<TextAlignmentOriginalWord, int>>();
            foreach (var item in seqWordsItems.OrderBy(item => item.First.VersePosition))
            {
                listRichTextTagData.Add(item);
                if (item.First.Suffix == " ")
                {
                    listRichTextContentUnit.Add(JoinWords(listRichTextTagData, dictReverseInterlinearTagData, culture, ref tag));
                    listRichTextContentUnit.Add(new RichTextContentUnitOld(new RichTextRun
                    {
                        Text = item.First.Suffix,
                        Tag = string.Format("{0}:1", tag++)
                    }, new List<RichTextContentWordData>().AsReadOnly(), culture));
                    listRichTextTagData.Clear();
                }
            }
            // JoinWords reads the group's first item, so it is called only on a non-empty group.
            // This check covers the words after the last space.
            if (listRichTextTagData.Count > 0)
            {
                listRichTextContentUnit.Add(JoinWords(listRichTextTagData, dictReverseInterlinearTagData, culture, ref tag));
            }

            return listRichTextContentUnit.AsReadOnly();
        }

        /// <summary>
        /// Joins a group into one unit. Each word adds its form, plus its suffix unless that suffix
        /// is a single space, and gets its own tag n:1, with n counting up from nTag. The unit's
        /// tag is nTag:count. Both kinds of tag are recorded in dictReverseInterlinearTagData: each
        /// word with its form and position, and the unit with the joined text and the first word's
        /// position. nTag then advances by the count.
        /// </summary>
        private static RichTextContentUnitOld JoinWords(IEnumerable<TupleStruct<TextAlignmentOriginalWord, int>> seqWordsItems,
            IDictionary<string, TupleStruct<string,int>> dictReverseInterlinearTagData, Culture culture, ref int nTag)
        {
            var index = 0;
            var text = string.Empty;
            var listWordData = new List<RichTextContentWordData>();
            foreach (var item in seqWordsItems)
            {
                var wordItem = item.First;
                text = text + wordItem.Form + (wordItem.Suffix != " " ? wordItem.Suffix : "");
                var tagItem = string.Format("{0}:1", nTag + index++);
                dictReverseInterlinearTagData[tagItem] = TupleStruct.Create(wordItem.Form, item.Second);
                // Word data carries the first lemma, the first morph code (the default when a word
                // has none) and the word number.
                listWordData.Add(new RichTextContentWordData(tagItem, new List<DataTypeReference>
                {
                    wordItem.Lemmas.FirstOrDefault(), wordItem.MorphCodes.FirstOrDefault(), wordItem.WordNumber
                }));
            }
            var tag = string.Format("{0}:{1}", nTag, index);
            nTag = nTag + index;
            // For a one-word group the unit tag equals the word's tag. This entry then replaces
            // the word's form with the joined text, including any suffix.
            dictReverseInterlinearTagData[tag] = TupleStruct.Create(text, seqWordsItems.First().Second);
            return new RichTextContentUnitOld(new RichTextRun { Text = text, Tag = tag }, listWordData.AsReadOnly(), culture);
        }
        #endregion
    }
}
