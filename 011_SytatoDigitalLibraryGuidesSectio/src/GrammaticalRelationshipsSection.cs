/*
 * Builds and exports a guide section that lists grammatical relationships for the lemma in a word
 * guide key, shown either grouped by verse context or by related word. StartWork runs OnStartWork,
 * which picks the verses worker or the related-word worker from the selected display option. Each
 * worker captures the section's managers while on the synchronization context, does its resource
 * lookups on the thread pool, and switches back before assigning the GrammaticalContexts or
 * GrammaticalConstituents property and HasContent. In related-word mode the hits for one word are
 * loaded later through LoadHits, and the UpdateConstituent and UpdateContext methods replace a
 * collection after clearing one model's MoreItemsAvailable flag. ExportToRichTextCore turns
 * whichever collection matches the current option into headings, paragraphs and a
 * five-column-weighted hit table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Parsing;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows.Threading;
using Resources = Sytato.DigitalLibrary.Resources;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class GrammaticalRelationshipsSection : GuideSection
    {
        #region Class Data

        /// <summary>
        /// Prefix for resource string keys built in ConvertDisplayTextToLocalizedString, giving
        /// keys such as "Grammar_" followed by the constituent display text.
        /// </summary>
        const string c_strResourcePrefix = "Grammar";

        /// <summary>
        /// Property name derived from the lambda, so a rename of GrammaticalContexts carries
        /// through to the change notification raised by SetPropertyField.
        /// </summary>
        public static readonly string GrammaticalContextsProperty   = ExpressionUtility.GetPropertyName <GrammaticalRelationshipsSection, ReadOnlyCollection<GrammaticalContextModel>>(grammaticalRelationshipsSection => grammaticalRelationshipsSection.GrammaticalContexts);
        public static readonly string GrammaticalConstituentsProperty = ExpressionUtility.GetPropertyName <GrammaticalRelationshipsSection, ReadOnlyCollection<GrammaticalConstituentModel>>(grammaticalRelationshipsSection => grammaticalRelationshipsSection.GrammaticalConstituents);
        public static readonly string SelectedDisplayOptionProperty = ExpressionUtility.GetPropertyName<GrammaticalRelationshipsSection, GrammaticalRelationshipsDisplayOption>(grammaticalRelationshipsSection => grammaticalRelationshipsSection.SelectedDisplayOption);

        /// <summary>
        /// The managers, catalog and lists below come from the constructor, are handed on unchanged
        /// to copies made by OnCopy, and are read by the static workers through the section
        /// argument.
        /// </summary>
        readonly ResourceManager m_resourceManager;
        readonly TransliterationManager m_transliterationManager;
        readonly LibraryCatalog m_libraryCatalog;
        /// <summary>
        /// Holds the two options in a fixed order, related word first and verses second;
        /// ExportToRichTextCore tells the modes apart by index into this list, so the order must be
        /// kept.
        /// </summary>
        readonly ReadOnlyCollection<GrammaticalRelationshipsDisplayOption> m_collAvailableDisplayOptions;
        readonly GrammaticalRelationshipsDisplayOption m_byVerses;
        readonly GrammaticalRelationshipsDisplayOption m_byRelatedWord;
        readonly ResourceLists m_resourceLists;
        readonly ReverseInterlinearManager m_reverseInterlinearManager;
        /// <summary>
        /// Shared by every CreateGrammaticalHits call in the verses worker and GetHitsWork, and
        /// kept for the life of this section; OnCopy builds a new section, which gets its own empty
        /// dictionary.
        /// </summary>
        readonly Dictionary<BibleReference, ReadOnlyCollection<Resources.ReverseInterlinear.TextAlignmentColumnBase>> m_dictReferenceToAlignment;
        GrammaticalRelationshipsDisplayOption m_selectedDisplayOption;
        ReadOnlyCollection<GrammaticalContextModel> m_collGrammaticalContexts;
        ReadOnlyCollection<GrammaticalConstituentModel> m_collGrammaticalConstituentModels;
        /// <summary>
        /// Raw constituents from the last related-word run, stored next to the ordered models;
        /// UpdateConstituent indexes into this list with an index found in the model list.
        /// </summary>
        ReadOnlyCollection<GrammaticalConstituent> m_collGrammaticalConstituents;

        #endregion

        #region Constructor

        /// <summary>
        /// Public constructor for a new section, which always starts in related-word mode.
        /// </summary>
        public GrammaticalRelationshipsSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, ReverseInterlinearManager reverseInterlinearManager, TransliterationManager transliterationManager)
        {
            m_resourceManager = resourceManager;
            m_libraryCatalog = libraryCatalog;
            m_resourceLists = resourceLists;
            m_reverseInterlinearManager = reverseInterlinearManager;
            m_transliterationManager = transliterationManager;
            // Created empty here and filled only by the GrammarUtility calls that receive it.
            m_dictReferenceToAlignment       = new Dictionary<BibleReference, ReadOnlyCollection<Resources.ReverseInterlinear.TextAlignmentColumnBase>>();

            m_byVerses = new GrammaticalRelationshipsDisplayOption(OurResources.GuidePanelGrammaticalRelationshipsSectionVerses, "verses");
            m_byRelatedWord = new GrammaticalRelationshipsDisplayOption(OurResources.GuidePanelGrammaticalRelationshipsSectionByWord, "by word");
            // Related word is placed first and verses second; the export code depends on this
            // order.
            m_collAvailableDisplayOptions = new List<GrammaticalRelationshipsDisplayOption> { m_byRelatedWord, m_byVerses }.AsReadOnly();
            // Goes through the property setter, so work is started only if Parent is already set
            // at this point.
            SelectedDisplayOption = m_byRelatedWord;
        }

        /// <summary>
        /// Used only by OnCopy, so the copy keeps the display mode of the section it was copied
        /// from.
        /// </summary>
        GrammaticalRelationshipsSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, ReverseInterlinearManager reverseInterlinearManager, TransliterationManager transliterationManager, string strDisplayOptionName)
        {
            m_resourceManager = resourceManager;
            m_libraryCatalog = libraryCatalog;
            m_resourceLists = resourceLists;
            m_reverseInterlinearManager = reverseInterlinearManager;
            m_transliterationManager = transliterationManager;
            m_dictReferenceToAlignment = new Dictionary<BibleReference, ReadOnlyCollection<Resources.ReverseInterlinear.TextAlignmentColumnBase>>();

            m_byVerses = new GrammaticalRelationshipsDisplayOption(OurResources.GuidePanelGrammaticalRelationshipsSectionVerses, "verses");
            m_byRelatedWord = new GrammaticalRelationshipsDisplayOption(OurResources.GuidePanelGrammaticalRelationshipsSectionByWord, "by word");
            m_collAvailableDisplayOptions = new List<GrammaticalRelationshipsDisplayOption> { m_byRelatedWord, m_byVerses }.AsReadOnly();
            // Any name other than the verses option's Name, null included, falls back to
            // related-word mode.
            SelectedDisplayOption = strDisplayOptionName == m_byVerses.Name ? m_byVerses : m_byRelatedWord;
        }
        #endregion

        #region Properties

        public ReadOnlyCollection<GrammaticalContextModel> GrammaticalContexts
        {
            get
            {
                VerifyAccess();
                return m_collGrammaticalContexts;
            }
            private set
            {
                // SetPropertyField takes the property name so listeners can tell which collection
                // changed.
                SetPropertyField(GrammaticalContextsProperty, value, ref m_collGrammaticalContexts);
            }
        }
        public ReadOnlyCollection<GrammaticalConstituentModel> GrammaticalConstituents
        {
            get
            {
                VerifyAccess();
                return m_collGrammaticalConstituentModels;
            }
            private set
            {
                SetPropertyField(GrammaticalConstituentsProperty, value, ref m_collGrammaticalConstituentModels);
            }
        }
        public ReadOnlyCollection<GrammaticalRelationshipsDisplayOption> AvailableDisplayOptions
        {
            get
            {
                return m_collAvailableDisplayOptions;
            }
        }
        /// <summary>
        /// Changing the option rebuilds the section's content for the new mode.
        /// </summary>
        public GrammaticalRelationshipsDisplayOption SelectedDisplayOption
        {
            get
            {
                VerifyAccess();
                return m_selectedDisplayOption;
            }
            set
            {
                // Work restarts only when SetPropertyField returns true and the section has a
                // Parent, so setting the same option again, or setting one before the section has
                // a Parent, starts nothing.
                if (SetPropertyField(SelectedDisplayOptionProperty, value, ref m_selectedDisplayOption) && Parent != null)
                {
                    // Settings are closed before the new work begins.
                    SettingsOpen = false;
                    StartWork(Parent.WorkGroup);
                }
            }
        }
        /// <summary>
        /// Fixed identifier for the section, separate from the localized Title.
        /// </summary>
        public override string Name
        {
            get
            {
                return "GrammaticalRelationships";
            }
        }
        public override string Title
        {
            get
            {
                return OurResources.GuidePanelGrammaticalRelationshipsSectionTitle;
            }
        }
        public override string Description
        {
            get
            {
                return OurResources.GuidePanelGrammaticalRelationshipsSectionDescription;
            }
        }
        public override string SortTitle
        {
            get
            {
                return OurResources.GuidePanelGrammaticalRelationshipsSectionTitle;
            }
        }
        /// <summary>
        /// Word-kind keys only; OnSupportsKey further requires a lemma.
        /// </summary>
        public override GuideKeyKind Kind
        {
            get
            {
                return GuideKeyKind.Word;
            }
        }
        /// <summary>
        /// Fixed at 1 in this code.
        /// </summary>
        public override int Version
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Returns true, which goes with the display-option choice among the settings.
        /// </summary>
        public override bool HasSettings
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region GuideSection Overrides

        /// <summary>
        /// Only the resource-type set is consulted; the other arguments are not used. Both a
        /// reverse interlinear type and a grammar type must be present, and every worker below
        /// returns early without either resource.
        /// </summary>
        public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
        {
            return availableResourceTypes.Contains("lbx.reverse-interlinear") && availableResourceTypes.Contains("lbx.grammar");
        }

        protected override GuideSection OnCopy()
        {
            // Passes the option name rather than the option object because the copy builds its own
            // option instances, and the private constructor matches on the name.
            return new GrammaticalRelationshipsSection(m_resourceManager, m_libraryCatalog, m_resourceLists, m_reverseInterlinearManager, m_transliterationManager, m_selectedDisplayOption.Name);
        }

        /// <summary>
        /// No cached state is reset here; the content collections are replaced by the next worker
        /// run instead.
        /// </summary>
        protected override void Clear()
        {
        }

        /// <summary>
        /// Reads the settings written by OnSave.
        /// </summary>
        protected override void InitializeFromXml(XmlReader reader)
        {
            // Read advances to the first node, and XNode.ReadFrom then loads that whole element so
            // its children can be queried.
            if (reader.Read())
            {
                XElement element = (XElement)XNode.ReadFrom(reader);

                // Any display-option child selects verses mode, whatever its name attribute says,
                // because OnSave writes the element only when verses mode is selected.
                XElement displayOption   = element.Element("display-option");
                if (displayOption != null)
                {
                    // Assigns the field directly, so no property change is raised and no work is
                    // started from here.
                    m_selectedDisplayOption = m_byVerses;
                }
            }
        }

        /// <summary>
        /// Related-word mode is the default and writes nothing; only verses mode is saved, as a
        /// display-option element whose name attribute holds the option Name.
        /// </summary>
        protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
        {
            if (m_selectedDisplayOption == m_byVerses)
            {
                writer.WriteElement("display-option", "name", m_selectedDisplayOption.Name);
            }
        }

        /// <summary>
        /// A key without a lemma is rejected, because every worker reads Lemma.Language and
        /// Lemma.Analysis.
        /// </summary>
        protected override bool OnSupportsKey(WordGuideKey key)
        {
            return key.Lemma != null;
        }

        /// <summary>
        /// Any option other than the verses instance, including one from an outside source, runs
        /// the related-word worker.
        /// </summary>
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            if (m_selectedDisplayOption != m_byVerses)
            {
                return DoByRelatedWordWork(this);
            }
            return DoByVersesWork(this);
        }

        /// <summary>
        /// Fills GrammaticalContexts with one model per grammatical context that has at least one
        /// built hit, ordered by GrammaticalRelationshipsUtility.
        /// </summary>
        static IEnumerable<AsyncAction> DoByVersesWork(GrammaticalRelationshipsSection section)
        {
            // The scope from StartWorking is disposed on every exit path, including the early
            // yield breaks.
            using (Scope workScope = section.StartWorking())
            {
                var key = (WordGuideKey)section.Key;
                // A null key ends the work before anything is opened, leaving the previous
                // contexts in place.
                if (key == null)
                    yield break;
                
                // Fields are copied into locals while still on the synchronization context, before
                // the switch to the thread pool.
                LemmaReference lemma = key.Lemma;
                LibraryCatalog libraryCatalog = section.m_libraryCatalog;
                ResourceManager resourceManager = section.m_resourceManager;
                ResourceLists resourceLists = section.m_resourceLists;
                var reverseInterlinearManager = section.m_reverseInterlinearManager;
                var dictReferenceToAlignment = section.m_dictReferenceToAlignment;

                // From here on the resource work runs on the thread pool.
                yield return AsyncActions.SwitchToThreadPool;

                ReverseInterlinearResource reverseInterlinear = SectionsUtility.OpenSectionReverseInterlinear(key.SourceResourceId, lemma.Language, reverseInterlinearManager, resourceManager, resourceLists, AsyncWorkItem.Current);
                // Both a missing reverse interlinear and one whose data type is not a Bible type
                // end the work; the switch back before yield break makes the iterator finish on
                // the synchronization context.
                if (reverseInterlinear == null || !(reverseInterlinear.DataType is BibleDataType))
                {
                    yield return AsyncActions.SwitchToSyncContext;
                    yield break;
                }
                // The reference supersets are cast to BibleReference, which the data type check
                // just above allows for.
                IEnumerable<BibleReference> references = reverseInterlinear.GetReferenceSupersets().Cast<BibleReference>();

                // The grammar resource for the lemma's own analysis is tried first; only when that
                // lookup returns null is the preferred one for the language used.
                var grammaticalInfo = resourceLists.GetGrammaticalRelationships(lemma.Analysis, lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current) ?? resourceLists.GetPreferredGrammaticalRelationships(lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current);
                GrammaticalRelationshipsResource grammaticalRelationshipsResource = resourceManager.OpenResource<GrammaticalRelationshipsResource>(grammaticalInfo);
                if (grammaticalRelationshipsResource == null)
                {
                    yield return AsyncActions.SwitchToSyncContext;
                    yield break;
                }
                // The associated resource is opened by id and passed to every hit builder along
                // with the alignment dictionary.
                Resource grammaticalRelationshipAssocResource = resourceManager.OpenResource(grammaticalRelationshipsResource.GetAssociatedResourceId());

                // The lemma is converted to the opened resource's Analysis, with the key's word
                // number, before it is used to query that resource.
                lemma = LemmaUtility.ConvertTo(lemma, key.WordNumber, grammaticalRelationshipsResource.Analysis, resourceLists, AsyncWorkItem.Current);

                // Cancellation is allowed only from this point, after the resources are open.
                yield return AsyncActions.AllowCancel;

                ReadOnlyCollection<GrammaticalContext> contexts = grammaticalRelationshipsResource.GetLemmaHitsByContext(lemma, AsyncWorkItem.Current);

                List<GrammaticalContextModel> models = new List<GrammaticalContextModel>();
                // Contexts and their hits are enumerated through UntilCanceled.
                foreach (GrammaticalContext context in contexts.UntilCanceled())
                {
                    List<GrammaticalHitModel> hits = new List<GrammaticalHitModel>();
                    foreach (GrammaticalHit hit in context.Hits.UntilCanceled())
                    {
                        // Each raw hit becomes a model tied to the reverse interlinear and its
                        // references; the shared dictionary is passed on with each call.
                        GrammaticalHitModel hitModel = GrammarUtility.CreateGrammaticalHits(AsyncWorkItem.Current, libraryCatalog, reverseInterlinear, hit, references, grammaticalRelationshipAssocResource, dictReferenceToAlignment);
                        // A null result from the builder is dropped rather than added.
                        if (hitModel != null) 
                            hits.Add(hitModel);
                    }

                    // A context whose hits all came back null gets no model, so empty groups never
                    // appear. For example, three contexts where one built no hits give two models.
                    if (hits.Count > 0)
                        models.Add(new GrammaticalContextModel(section, context.Title, hits));
                }

                // The list is materialized on the thread pool, so the synchronization context only
                // has to assign it.
                ReadOnlyCollection<GrammaticalContextModel> orderedModels = GrammaticalRelationshipsUtility.OrderModels(models).UntilCanceled().ToList().AsReadOnly();

                yield return AsyncActions.SwitchToSyncContext;

                // Assigned only after the switch back, because the property notifies listeners and
                // the getters call VerifyAccess.
                section.GrammaticalContexts = orderedModels;
                // HasContent is true only when at least one context model was built.
                section.HasContent = section.GrammaticalContexts.Count > 0;                
            }
        }

        /// <summary>
        /// Fills GrammaticalConstituents with one model per constituent, each listing its related
        /// words with glosses and a pronunciation; the hit lists for a word are filled in later by
        /// GetHitsWork.
        /// </summary>
        static IEnumerable<AsyncAction> DoByRelatedWordWork(GrammaticalRelationshipsSection section)
        {
            using (Scope workScope = section.StartWorking())
            {
                var key = (WordGuideKey)section.Key;
                if (key == null)
                    yield break;
                
                LemmaReference lemma = key.Lemma;
                ResourceManager resourceManager;
                resourceManager = section.m_resourceManager;
                LibraryCatalog libraryCatalog;
                libraryCatalog = section.m_libraryCatalog;
                ResourceLists resourceLists = section.m_resourceLists;
                var reverseInterlinearManager = section.m_reverseInterlinearManager;
                var transliterationManager = section.m_transliterationManager;

                yield return AsyncActions.SwitchToThreadPool;

                ReverseInterlinearResource reverseInterlinear = SectionsUtility.OpenSectionReverseInterlinear(key.SourceResourceId, lemma.Language, reverseInterlinearManager, resourceManager, resourceLists, AsyncWorkItem.Current);
                // Unlike the verses worker, these early exits do not switch back to the
                // synchronization context first.
                if (reverseInterlinear == null || !(reverseInterlinear.DataType is BibleDataType))
                    yield break;

                // Opens every pronunciations resource in the catalog; ids that fail to open and
                // resources of another type are both dropped, so the list can be empty.
                ReadOnlyCollection<PronunciationsResource> pronunciations = libraryCatalog.GetResourcesByResourceType("lbx.pronunciations", ResourceFieldSet.ResourceId).Select(delegate (ResourceInfo info)
                {
                    return resourceManager.OpenResource(info.ResourceId);
                }).WhereNotNull().OfType<PronunciationsResource>().ToList().AsReadOnly();
                // The same fallback as in the verses worker: the resource for the lemma's analysis
                // first, then the preferred one for the language.
                var grammaticalInfo = resourceLists.GetGrammaticalRelationships(lemma.Analysis, lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current) ?? resourceLists.GetPreferredGrammaticalRelationships(lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current);
                GrammaticalRelationshipsResource grammaticalRelationshipsResource = resourceManager.OpenResource<GrammaticalRelationshipsResource>(grammaticalInfo);
                if (grammaticalRelationshipsResource == null)
                    yield break;

                lemma = LemmaUtility.ConvertTo(lemma, key.WordNumber, grammaticalRelationshipsResource.Analysis, resourceLists, AsyncWorkItem.Current);

                // The constituent query runs on the thread pool, after the lemma has been
                // converted to the resource's analysis.
                ReadOnlyCollection<GrammaticalConstituent> constituents = grammaticalRelationshipsResource.GetLemmaHitsByConstituent(lemma, AsyncWorkItem.Current);

                // The model-building loop starts on the synchronization context and goes to the
                // thread pool only for each word's lookups.
                yield return AsyncActions.SwitchToSyncContext;

                List<GrammaticalConstituentModel> models = new List<GrammaticalConstituentModel>();
                foreach (GrammaticalConstituent constituent in constituents.UntilCanceled())
                {
                    List<GrammaticalRelatedWordModel> relatedWords = new List<GrammaticalRelatedWordModel>();

                    // This enumeration passes the current work item to UntilCanceled.
                    foreach (GrammaticalRelatedWord relatedWord in constituent.RelatedWords.UntilCanceled(AsyncWorkItem.Current))
                    {
                        // Each related word costs two context switches, one for the lookups and
                        // one to build the model.
                        yield return AsyncActions.SwitchToThreadPool;

                        ReadOnlyCollection<string> glosses = LemmaUtility.GetGlosses(relatedWord.Lemma, resourceLists, AsyncWorkItem.Current);
                        // The first pronunciation found in any opened resource is used; with no
                        // match, or no pronunciations resources at all, the value is null.
                        Pronunciation pronunciation = pronunciations.SelectMany(res => res.GetPronunciations(relatedWord.Lemma)).FirstOrDefault();

                        // The word model is built back on the synchronization context.
                        yield return AsyncActions.SwitchToSyncContext;

                        relatedWords.Add(new GrammaticalRelatedWordModel(section, relatedWord, glosses, pronunciation, resourceManager, transliterationManager));
                    }

                    // The last argument is true when there are more than five related words. For
                    // example, six words give true and five give false.
                    models.Add(new GrammaticalConstituentModel(section, constituent.DisplayText, relatedWords, (relatedWords.Count > 5)));
                }

                // The raw list is kept in the order GetLemmaHitsByConstituent returned it, while
                // the property gets the ordered models.
                section.m_collGrammaticalConstituents = constituents;
                section.GrammaticalConstituents = GrammaticalRelationshipsUtility.OrderModels(models).ToList().AsReadOnly();
                // Here too, HasContent is true only when at least one model was built.
                section.HasContent = section.GrammaticalConstituents.Count > 0;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Needs Parent to be set, because its WorkGroup runs the hit-loading worker.
        /// </summary>
        public void LoadHits(GrammaticalRelatedWordModel model)
        {
            // The worker runs on the dispatcher worker, so model.Hits is assigned on the
            // synchronization context when it completes.
            DispatcherAsyncWorker.Start(Parent.WorkGroup, GetHitsWork(this, model));
        }

        /*!
          @method GetHitsWork
          @anchor GetHitsWork
            This method retrieves the hits for a given model

            @return \c IEnumerable<AsyncAction> The IEnumberable will perform work on GrammaticalRelationshipsSection to get relationships
         */
        public IEnumerable<AsyncAction> GetHitsWork(GrammaticalRelationshipsSection section, GrammaticalRelatedWordModel model)
        {
            using (Scope workScope = section.StartWorking())
            {
                // Query for hits 
                WordGuideKey guideKey = (WordGuideKey)section.Key;
                // The key is used without a null check, so this worker needs Key to hold a
                // WordGuideKey with a lemma when it runs.
                LemmaReference lemma = guideKey.Lemma;
                LibraryCatalog libraryCatalog = section.m_libraryCatalog;
                ResourceManager resourceManager = section.m_resourceManager;
                ReverseInterlinearManager reverseInterlinearManager = section.m_reverseInterlinearManager;
                ResourceLists resourceLists = section.m_resourceLists;
                var reverseInterlinearDictReference = section.m_dictReferenceToAlignment;

                // The resource lookups below repeat the ones in the main workers, because none of
                // the opened resources are kept on the section.
                yield return AsyncActions.SwitchToThreadPool;

                ReverseInterlinearResource reverseInterlinear = SectionsUtility.OpenSectionReverseInterlinear(guideKey.SourceResourceId, lemma.Language, reverseInterlinearManager, resourceManager, resourceLists, AsyncWorkItem.Current);
                if (reverseInterlinear == null || !(reverseInterlinear.DataType is BibleDataType))
                    yield break;

                ResourceInfo? grammaticalInfo = resourceLists.GetGrammaticalRelationships(lemma.Analysis, lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current) ?? resourceLists.GetPreferredGrammaticalRelationships(lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current);
                GrammaticalRelationshipsResource grammaticalRelationshipsResource = resourceManager.OpenResource<GrammaticalRelationshipsResource>(grammaticalInfo);
                if (grammaticalRelationshipsResource == null)
                    yield break;

                // The references and associated resource are built the same way as in the verses
                // worker, so hits built here match those of verses mode.
                IEnumerable<BibleReference> references = reverseInterlinear.GetReferenceSupersets().Cast<BibleReference>();
                Resource grammaticalRelationshipAssocResource = resourceManager.OpenResource(grammaticalRelationshipsResource.GetAssociatedResourceId());

                List<GrammaticalHitModel> hits = new List<GrammaticalHitModel>();
                // The hits are read from the GrammaticalRelatedWord held by the model.
                foreach (GrammaticalHit hit in model.Word.Hits.UntilCanceled())
                {
                    // Every builder result is added here, with no null filter, unlike the verses
                    // worker.
                    hits.Add(GrammarUtility.CreateGrammaticalHits(AsyncWorkItem.Current, libraryCatalog, reverseInterlinear, hit, references, grammaticalRelationshipAssocResource, reverseInterlinearDictReference));
                }

                yield return AsyncActions.SwitchToSyncContext;

                // Assigning Hits is the only change this worker makes, and it happens after the
                // switch back.
                model.Hits = hits.AsReadOnly();
            }
        }

        /*!
          @method UpdateConstituent
          @anchor UpdateConstituent
            This method updates the model to show that all the items in a GrammaticalConstituent
            have been loaded.

            @param model GrammaticalConstituentModel The model of type GrammaticalConstituent to update
            @return void
         */
        public void UpdateConstituent(GrammaticalConstituentModel model)
        {
            // IndexOf uses the model list's default equality; a model not in the current list is
            // ignored.
            int index = m_collGrammaticalConstituentModels.IndexOf(model);
            if (index < 0)
                return;

            // The raw constituent at the same index must be non-null before anything changes.
            GrammaticalConstituent constituent = m_collGrammaticalConstituents[index];
            if (constituent != null)
            {
                // ToList copies the list of references, so the flag change below applies to the
                // same model object that is already shown.
                List<GrammaticalConstituentModel> models = m_collGrammaticalConstituentModels.ToList();
                models[index].MoreItemsAvailable = false;
                // A new read-only list is assigned so the change goes through SetPropertyField
                // under the GrammaticalConstituents name.
                GrammaticalConstituents = models.AsReadOnly();
            }
        }

        /*!
          @method UpdateContext
          @anchor UpdateContext
            This method updates the model to show that all the items in a GrammaticalContext
             have been loaded.
            
            @param model GrammaticalContextModel The model of type GrammaticalContext to update
            @return void
         */
        public void UpdateContext(GrammaticalContextModel model)
        {
            // Works the same way as UpdateConstituent, but checks the context model itself for
            // null instead of a raw list entry.
            int index = m_collGrammaticalContexts.IndexOf(model);
            if (index < 0)
                return;

            GrammaticalContextModel context = m_collGrammaticalContexts[index];
            if (context != null)
            {
                List<GrammaticalContextModel> models = m_collGrammaticalContexts.ToList();
                // The flag is set on the shared model object, and a new list is then assigned to
                // the property.
                models[index].MoreItemsAvailable = false;
                GrammaticalContexts = models.AsReadOnly();                
            }
        }
        #endregion


        #region RichText Export Overrides

        /*!
          @method ExportToRichTextCore
          @anchor ExportToRichTextCore
            This method exports the Grammatical Relationships section to rich text.

            @param pageSize \c Size The dimensions of a page, which can affect which text is shown
            @return \c IEnumerable<RichTextElement> A collection of rich text elements for exporting purposes
         */
        protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
        {
            // The heading is written first and the notes last, whichever mode is selected.
            List<RichTextElement> richTextElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

            // Index 0 is the related-word option, given the order set in the constructor.
            if (SelectedDisplayOption == AvailableDisplayOptions[0]) // By Related Word
            {
                if (GrammaticalConstituents != null)
                {
                    foreach (GrammaticalConstituentModel constituent in GrammaticalConstituents)
                    {
                        using (RichTextUtility.AddScopedElement(richTextElements, new RichTextParagraph()))
                        {
                            // The constituent label is looked up as a localized string, falling
                            // back to its raw text.
                            richTextElements.Add(new RichTextRun { FontBold = true, Text = ConvertDisplayTextToLocalizedString(constituent.DisplayText) });
                        }

                        if (constituent.RelatedWords != null)
                        {
                            foreach (GrammaticalRelatedWordModel relatedWord in constituent.RelatedWords)
                            {
                                // Each related word becomes a level-3 heading on a light gray
                                // background. It holds the lemma text, each transliteration
                                // element with a space before it, then the glosses and the hit
                                // count.
                                using (RichTextUtility.AddScopedElement(richTextElements, new RichTextHeading { Level = 3, BackgroundColor = GuideSectionExportUtility.LightGrayColor }))
                                {
                                    richTextElements.Add(new RichTextRun { Text = relatedWord.LemmaText });
                                    foreach (RichTextElement item in relatedWord.Transliteration)
                                    {
                                        richTextElements.Add(new RichTextRun { Text = " " });
                                        richTextElements.Add(item);
                                    }
                                    richTextElements.Add(new RichTextRun { Text = " " + relatedWord.Glosses }); 
                                    richTextElements.Add(new RichTextRun { Text = " " + relatedWord.HitCount }); 

                                    
                                }
                                   
                                // A table is added only for words whose hits have been loaded and
                                // that are expanded, so collapsed or unloaded words export as
                                // headings only.
                                if ((relatedWord.Hits != null) && relatedWord.IsExpanded)
                                {
                                    richTextElements.AddRange(CreateRichTextTableFromHits(relatedWord.Hits));
                                }
                            }
                        }
                    }
                } 
            }
            else if (SelectedDisplayOption == AvailableDisplayOptions[1] && GrammaticalContexts != null) // By Verse Contexts
            {
                foreach (GrammaticalContextModel context in GrammaticalContexts)
                {
                    // The paragraph is opened and closed by hand here; the table closes itself.
                    richTextElements.Add(new RichTextParagraph());
                    // The context's title and total count are filled into the localized results
                    // format for the current culture.
                    richTextElements.Add(new RichTextRun { FontBold = true, Text = Culture.Current.Format(OurResources.GrammaticalRelationshipsResults, context.Title, context.TotalCount) });
                    // This end element closes the paragraph added above.
                    richTextElements.Add(new RichTextEndElement());

                    // Contexts with a null Hits list export only their title line.
                    if(context.Hits != null)
                    {
                        richTextElements.AddRange(CreateRichTextTableFromHits(context.Hits));
                    }
                }
            }
            // Notes are added after the content of either mode, and also when neither collection
            // is set.
            richTextElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
            return richTextElements;
        }

        /// <summary>
        /// Builds one table with a row per hit: a narrow reference cell with a column span of 5,
        /// then the original text and the translated text in cells with a span of 15 each.
        /// </summary>
        static IEnumerable<RichTextElement> CreateRichTextTableFromHits(IEnumerable<GrammaticalHitModel> grammaticalHits)
        {
            List<RichTextElement> richTextElements = new List<RichTextElement>();
            // Each scoped element is closed when its using block ends, so the nesting of the using
            // blocks is the nesting in the output.
            using (RichTextUtility.AddScopedElement(richTextElements, new RichTextTable()))
            {
                foreach (GrammaticalHitModel grammaticalHit in grammaticalHits)
                {
                    var hitPresent = grammaticalHit as GrammaticalHitPresent;
                    var hitNotPresent = grammaticalHit as GrammaticalHitNotPresent;


                    // KeepRowsTogether is set on every row.
                    using (RichTextUtility.AddScopedElement(richTextElements, new RichTextTableRow { KeepRowsTogether = true }))
                    {
                        // The reference cell comes first. A present hit renders its Bible
                        // reference with verse numbers in parentheses, and a not-present hit
                        // renders its reference's ToString.
                        using (RichTextUtility.AddScopedElement(richTextElements, new RichTextTableCell { ColumnSpan = 5 }))
                        using (RichTextUtility.AddScopedElement(richTextElements, new RichTextParagraph()))
                        {
                            if (hitPresent != null)
                            {
                                // The link carries only the Bible reference, while the text links
                                // in the other cells also set the resource id.
                                using (RichTextUtility.AddScopedElement(richTextElements, new RichTextResourceLink { Reference = hitPresent.Reference.BibleReference }))
                                {
                                    richTextElements.AddRange(hitPresent.Reference.BibleReference.RenderRichTextCurrentCulture(BibleVerseNumberStyle.Parentheses));
                                }
                            }
                            else if (hitNotPresent != null)
                            {
                                // A hit of neither type still gets its three cells, and they stay
                                // empty.
                                using (RichTextUtility.AddScopedElement(richTextElements, new RichTextResourceLink { Reference = hitNotPresent.Reference }))
                                {
                                    richTextElements.Add(new RichTextRun { Text = hitNotPresent.Reference.ToString() });
                                }
                            }
                        }

                        using (RichTextUtility.AddScopedElement(richTextElements, new RichTextTableCell { ColumnSpan = 15 }))
                        {
                            if (hitPresent != null)
                            {
                                // The paragraph direction comes from the hit's original text
                                // direction, cast to the rich text enum, so right-to-left text
                                // keeps its direction.
                                using (RichTextUtility.AddScopedElement(richTextElements, new RichTextParagraph { Margin = new RichTextFrameThickness(5), FlowDirection = (RichTextFlowDirection) hitPresent.OriginalTextFlowDirection }))
                                {
                                    using (RichTextUtility.AddScopedElement(richTextElements, new RichTextResourceLink { ResourceId = hitPresent.Reference.ResourceId, Reference = hitPresent.Reference.BibleReference, HasUnderline = false, FontColor = GuideSectionExportUtility.GrayColor }))
                                    {
                                        richTextElements.AddRange(hitPresent.OriginalText);
                                    }
                                }
                            }
                            else if (hitNotPresent != null)
                            {
                                // A not-present hit shows its display message in the original-text
                                // column, aligned left.
                                using (RichTextUtility.AddScopedElement(richTextElements, new RichTextParagraph { Margin = new RichTextFrameThickness(5), TextAlignment = RichTextAlignment.Left }))
                                {
                                    using (RichTextUtility.AddScopedElement(richTextElements, new RichTextResourceLink { Reference = hitNotPresent.Reference, HasUnderline = false, FontColor = GuideSectionExportUtility.GrayColor }))
                                    {
                                        richTextElements.Add(new RichTextRun { Text = hitNotPresent.DisplayMessage });
                                    }
                                }
                            }
                        }

                        // The translated-text cell is always written; it has content only for a
                        // present hit.
                        using (RichTextUtility.AddScopedElement(richTextElements, new RichTextTableCell { ColumnSpan = 15 }))
                        {
                            using (RichTextUtility.AddScopedElement(richTextElements, new RichTextParagraph { Margin = new RichTextFrameThickness(5), TextAlignment = RichTextAlignment.Left }))
                            {
                                if (hitPresent != null)
                                {
                                    using (RichTextUtility.AddScopedElement(richTextElements, new RichTextResourceLink { ResourceId = hitPresent.Reference.ResourceId, Reference = hitPresent.Reference.BibleReference, HasUnderline = false, FontColor = GuideSectionExportUtility.GrayColor }))
                                    {
                                        richTextElements.AddRange(hitPresent.TranslatedText);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The list holds the table start, the rows and the table end, ready to be added to the
            // caller's element list.
            return richTextElements;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Returns the localized string for a display text, or the text itself when there is none.
        /// </summary>
        string ConvertDisplayTextToLocalizedString(string strValue)
        {
            string strLocalizedValue = null;
            if (strValue != null)
            {
                // The key joins the prefix and the value with an underscore; for example, a value
                // of "Subject" is looked up as "Grammar_Subject".
                strLocalizedValue     = OurResources.ResourceManager == null ? null : OurResources.ResourceManager.GetString(c_strResourcePrefix + "_" + strValue);
            }
            // A missing resource string or a null resource manager gives back the original value,
            // and a null input returns null.
            return strLocalizedValue ?? strValue;
        }
        #endregion
     }
}
