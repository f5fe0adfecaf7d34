/*
 * Loads the verses of the section's passage on the thread pool and turns them into verse models
 * back on the synchronization context. Each update iterator first reads the key, the selected
 * resource and the services, then switches to the thread pool and gathers one VerseData per verse
 * from GetVerses. It then switches back and hands the list to SetVerseModels. SetVerseModels drops
 * verses whose original range was not found, makes a word display for each unit with a lemma, and
 * replaces the section's units and models, moving its change handler from the old models to the
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Morph;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed partial class WordByWordSection
    {
        /// <summary>
        /// Builds the verse models from a resource with morphology: the words of each verse of the
        /// passage (at most c_nMaxVerseCount) come from the content extractor, and the verse is
        /// found in the resource through its key links.
        /// </summary>
        private static IEnumerable<AsyncAction> DoUpdateTextStandardResource(WordByWordSection section)
        {
            // The working scope stays open across every yield, so the section counts as working
            // until the models are set or the iteration ends.
            using (section.StartWorking())
            {
                // Section state is read here, before the switch to the thread pool, so the
                // background loop uses only these local copies.
                BibleReference reference = ((BibleReferenceGuideKey)section.Key).Reference;
                WordByWordResource resource = section.SelectedResource;
                GuideServices guideServices = section.m_guideServices;

                yield return AsyncActions.SwitchToThreadPool;

                var listVerses = new List<VerseData>();
                foreach (BibleReference verse in GetVerses(reference))
                {
                    // A cancellation point before each verse, so a cancel takes effect between
                    // verses.
                    yield return AsyncActions.AllowCancel;

                    var collUnits = guideServices.Extractor.ExtractUnitsOld(AsyncWorkItem.Current, resource.ResourceId, verse).ToList().AsReadOnly();
                    // The destination is searched only in this resource. A null range makes
                    // SetVerseModels skip the verse, along with its units.
                    var rangeOriginal = guideServices.KeyLinkManager.GetPrimaryKeyLinkDestination(AsyncWorkItem.Current, new KeyLinkQuery(verse)
                    {
                        OverrideResourceIds = ListUtility.CreateReadOnlyCollection(resource.ResourceId)
                    });
                    listVerses.Add(new VerseData { Verse = verse, Units = collUnits, RangeOriginal = rangeOriginal });
                }

                yield return AsyncActions.SwitchToSyncContext;

                // No interlinear is passed, so no word of this resource gets a
                // ReverseInterlinearReference.
                section.SetVerseModels(resource, listVerses, null);
            }
        }

        /// <summary>
        /// Builds the verse models from a reverse interlinear: the words of each verse of the
        /// passage (at most c_nMaxVerseCount) come from its alignment, and the verse is found in the
        /// interlinear and in the translation it aligns.
        /// </summary>
        private static IEnumerable<AsyncAction> DoUpdateTextReverseInterlinear(WordByWordSection section)
        {
            using (section.StartWorking())
            {
                BibleReference reference = ((BibleReferenceGuideKey)section.Key).Reference;
                WordByWordResource resource = section.SelectedResource;
                GuideServices guideServices = section.m_guideServices;

                yield return AsyncActions.SwitchToThreadPool;

                // If the interlinear cannot be opened, the list stays empty and SetVerseModels
                // clears the section's units and models.
                var resourceInterlinear = guideServices.ResourceManager.OpenResource<ReverseInterlinearResource>(resource.ResourceId);
                var listVerses = new List<VerseData>();
                if (resourceInterlinear != null)
                {
                    Culture culture = Culture.Create(resourceInterlinear.OriginalLanguages.FirstOrDefault());
                    // The title is looked up once for all verses. Without catalog info, the
                    // associated resource id serves as the translated name.
                    ResourceInfo? infoTranslated = guideServices.LibraryCatalog.GetResourceInfo(resource.AssociatedResourceId, ResourceFieldSet.Title);
                    foreach (BibleReference verse in GetVerses(reference))
                    {
                        yield return AsyncActions.AllowCancel;

                        // A new map for each verse, filled by CreateRichTextContentUnits from tag
                        // to data. Its second value becomes the word's position in the
                        // ReverseInterlinearReference.
                        var dictTagData = new Dictionary<string, TupleStruct<string, int>>();
                        var collUnits = CreateRichTextContentUnits(resourceInterlinear.GetTextAlignment(AsyncWorkItem.Current, verse), dictTagData, culture);
                        var rangeOriginal = guideServices.KeyLinkManager.GetPrimaryKeyLinkDestination(AsyncWorkItem.Current, new KeyLinkQuery(verse)
                        {
                            OverrideResourceIds = ListUtility.CreateReadOnlyCollection(resource.ResourceId)
                        });
                        // The same verse, located in the translation the interlinear aligns with
                        // rather than in the interlinear itself.
                        var rangeTranslated = guideServices.KeyLinkManager.GetPrimaryKeyLinkDestination(AsyncWorkItem.Current, new KeyLinkQuery(verse)
                        {
                            OverrideResourceIds = ListUtility.CreateReadOnlyCollection(resource.AssociatedResourceId)
                        });
                        listVerses.Add(new VerseData
                        {
                            Verse = verse,
                            Units = collUnits,
                            RangeOriginal = rangeOriginal,
                            RangeTranslated = rangeTranslated,
                            TranslatedName = infoTranslated.HasValue ? infoTranslated.Value.Title : resource.AssociatedResourceId,
                            TagData = dictTagData
                        });
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;

                section.SetVerseModels(resource, listVerses, resourceInterlinear);
            }
        }

        /// <summary>
        /// The verses of the passage, at most c_nMaxVerseCount.
        /// </summary>
        private static IEnumerable<BibleReference> GetVerses(BibleReference reference)
        {
            // ToList evaluates the sequence once. A passage longer than c_nMaxVerseCount verses
            // yields only its first c_nMaxVerseCount.
            return BibleReferenceUtility.EnumerateVerses(reference.FirstVerse, reference.LastVerse).Take(c_nMaxVerseCount).ToList();
        }

        /// <summary>
        /// Makes a verse model of each verse read that was found in the resource (the export reads
        /// its text there): a word display for each unit that has a lemma,
        /// with the state saved for its tag, and hands the models to the section.
        /// </summary>
        private void SetVerseModels(WordByWordResource resource, List<VerseData> listVerses, ReverseInterlinearResource resourceInterlinear)
        {
            // Unhooks the old models so they no longer raise into this section once they are
            // replaced.
            if (VerseModels != null)
            {
                foreach (var modelOld in VerseModels)
                    modelOld.PropertyChanged -= VerseModel_PropertyChanged;
            }

            var listUnits = new List<RichTextContentUnitOld>();
            var listModels = new List<WordByWordVerseModel>();
            // Verses with no original range get no model, and their units are left out of
            // RichTextContentUnits.
            foreach (VerseData data in listVerses.Where(d => d.RangeOriginal != null))
            {
                listUnits.AddRange(data.Units);
                // Falls back to the default language name when GetLanguage finds none.
                LanguageName language = GetLanguage(data.Units) ?? default(LanguageName);
                // Saved settings are keyed by the verse reference as a string.
                var settings = GetVerseSettings(data.Verse.ToString(), ConvertPartsOfSpeech(data.Units, m_setSelectedPartsOfSpeech));

                var listWords = new List<WordDisplayBase>();
                foreach (RichTextContentUnitOld unit in data.Units)
                {
                    // A unit with no lemma in any of its content data gets no word display, but it
                    // stays in the verse's units.
                    RichTextContentWordData wordData = unit.ContentData.FirstOrDefault(d => d.Lemma != null);
                    if (wordData == null)
                        continue;

                    // Null when nothing was saved for this tag. The word then starts collapsed
                    // with no notes, and its selection is left as constructed.
                    VerseWordSavedSettings wordSettings = settings.WordSettings.GetValueOrDefault(unit.Tag);
                    TupleStruct<string, int> tagData;
                    // Set only for an interlinear whose map has the unit's tag. Otherwise null.
                    ReverseInterlinearReference referenceInterlinear = resourceInterlinear != null && data.TagData.TryGetValue(unit.Tag, out tagData)
                        ? new ReverseInterlinearReference(resourceInterlinear.ResourceId, data.Verse, tagData.Second) : null;
                    ReadOnlyCollection<RichTextElement> collTransliteration = m_guideServices.TransliterationManager.Transliterate(unit.RichTextRun.Text, language);
                    // Glosses are joined with "; ". The model uses the associated resource id, or
                    // the resource's own id when that is null.
                    var modelWord = new OriginalLanguageWordModel(wordData.Lemma, wordData.WordNumber, StringUtility.Join(LemmaUtility.GetGlosses(wordData.Lemma, m_guideServices.ResourceLists, WorkState.None), "; "),
                        collTransliteration, null, null, m_guideServices, null, Parent.WorkGroup, () => StartWorking(), resource.AssociatedResourceId ?? resource.ResourceId);
                    var word = new WordDisplaySingle(unit.RichTextRun.Text, language, data.RangeOriginal == null ? null : data.RangeOriginal.First.Position, referenceInterlinear,
                        collTransliteration, unit, unit.Tag, modelWord, null, wordSettings != null && wordSettings.IsExpanded, wordSettings == null ? null : wordSettings.Notes);
                    if (wordSettings != null)
                        word.IsSelected = wordSettings.IsSelected;
                    listWords.Add(word);
                }

                var model = new WordByWordVerseModel(data.Verse, resource, data.RangeOriginal, data.RangeTranslated, data.TranslatedName, data.Units, listWords.AsReadOnly(), settings, m_setSelectedPartsOfSpeech);
                // Paired with the unsubscribe at the top, which runs on the next call.
                model.PropertyChanged += VerseModel_PropertyChanged;
                listModels.Add(model);
            }

            RichTextContentUnits = listUnits.AsReadOnly();
            VerseModels = listModels.AsReadOnly();
        }

        /// <summary>
        /// What is read of one verse.
        /// </summary>
        private sealed class VerseData
        {
            public BibleReference Verse;
            public ReadOnlyCollection<RichTextContentUnitOld> Units;
            public ResourceMilestoneRange RangeOriginal;
            public ResourceMilestoneRange RangeTranslated;
            public string TranslatedName;
            /// <summary>
            /// Starts empty, so a VerseData from the standard path, which never sets it, still has
            /// a map. RangeTranslated and TranslatedName stay null there.
            /// </summary>
            public Dictionary<string, TupleStruct<string, int>> TagData = new Dictionary<string, TupleStruct<string, int>>();
        }
    }
}
