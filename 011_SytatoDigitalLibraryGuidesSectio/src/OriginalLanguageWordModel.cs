/*
 * Models one original-language word in a guide section. Lemma, gloss, transliteration and
 * pronunciation go to the base class; this class adds the word number, a morphology comparison, a
 * collection of key-linked resources and an optional density graph. PostProcessing is an iterator
 * of async steps: it reads model state on the sync context, queries key-link destinations and
 * density data on the thread pool, then switches back to write results, because the
 * NextResourceLink and CanContinue setters call VerifyAccess. FindMore reruns PostProcessing with
 * density graphs inside the scope returned by the start-work delegate. A first pass can hold one
 * link back in NextResourceLink; a later pass clears it and adds every new destination, which can
 * include the held-back one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.RichText.Conversions;
using Sytato.RichText.Filters;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Preferences;
using Sytato.Utility.ViewModels;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class OriginalLanguageWordModel : LemmaWordModelBase
    {
        /// <summary>
        /// Threshold on existing links. With fewer than 3 links, the key-link query is capped at 4
        /// results. With 3 or more (typically after a first pass), the query is uncapped.
        /// </summary>
        private const int c_nSmallCollectionSize = 3;

        #region property names

        public static readonly string DensityModelProperty = ExpressionUtility.GetPropertyName<OriginalLanguageWordModel, DensityGraphModel>(x => x.DensityModel);
        public static readonly string NextResourceLinkProperty = ExpressionUtility.GetPropertyName<OriginalLanguageWordModel, ResourceLink>(s => s.NextResourceLink);
        public static readonly string CanContinueProperty = ExpressionUtility.GetPropertyName<OriginalLanguageWordModel, bool>(s => s.CanContinue);

        #endregion

        #region fields

        private readonly DataTypeReference m_dtrWordNumber;
        private readonly MorphologyComparison m_morphologyComparison;
        private readonly GuideServices m_guideServices;
        private readonly AsyncWorkGroup m_workGroup;
        private readonly Func<Scope> m_fnStartWork;
        private readonly ResourceLinkCollection m_resourceLinkCollection;
        private readonly bool m_bLinkToBibleWordStudy;
        private readonly string m_strSourceResourceId;
        private ResourceLink m_nextResourceLink;
        private DensityGraphModel m_modelDensity;
        private bool m_bCanContinue;

        #endregion

        #region constructors

        public OriginalLanguageWordModel(LemmaReference dtrLemma, DataTypeReference dtrWordNumber, string strGloss, ReadOnlyCollection<RichTextElement> collTransliteration, Pronunciation pronunciation, MorphologyComparison morphologyComparison, GuideServices guideServices, Action<UndoableOperation> fnExecute, AsyncWorkGroup workGroup, Func<Scope> fnStartWork)
            : this(dtrLemma, dtrWordNumber, strGloss, collTransliteration, pronunciation, morphologyComparison, guideServices, fnExecute, workGroup, fnStartWork, false, null)
        {
        }

        public OriginalLanguageWordModel(LemmaReference dtrLemma, DataTypeReference dtrWordNumber, string strGloss, ReadOnlyCollection<RichTextElement> collTransliteration, Pronunciation pronunciation, MorphologyComparison morphologyComparison, GuideServices guideServices, Action<UndoableOperation> fnExecute, AsyncWorkGroup workGroup, Func<Scope> fnStartWork, string strSourceResourceId)
            : this(dtrLemma, dtrWordNumber, strGloss, collTransliteration, pronunciation, morphologyComparison, guideServices, fnExecute, workGroup, fnStartWork, true, strSourceResourceId)
        {
        }

        /// <summary>
        /// The two public constructors differ only here. The one taking a source resource id sets
        /// LinkToBibleWordStudy to true, even when that id is null. The other sets it to false with
        /// no source id.
        /// </summary>
        private OriginalLanguageWordModel(LemmaReference dtrLemma, DataTypeReference dtrWordNumber, string strGloss, ReadOnlyCollection<RichTextElement> collTransliteration, Pronunciation pronunciation, MorphologyComparison morphologyComparison, GuideServices guideServices, Action<UndoableOperation> fnExecute, AsyncWorkGroup workGroup, Func<Scope> fnStartWork, bool bLinkToBibleWordStudy, string strSourceResourceId)
            : base(dtrLemma, strGloss, pronunciation, collTransliteration, guideServices.ResourceManager)
        {
            m_dtrWordNumber = dtrWordNumber;

            m_guideServices = guideServices;
            m_workGroup = workGroup;
            m_fnStartWork = fnStartWork;
            m_morphologyComparison = morphologyComparison;
            // The collection is created empty. Links are only added through PostProcessing, which
            // uses AddRange.
            m_resourceLinkCollection = new ResourceLinkCollection(fnExecute);
            m_bLinkToBibleWordStudy = bLinkToBibleWordStudy;
            m_strSourceResourceId = strSourceResourceId;
        }

        #endregion

        #region properties

        public MorphologyComparison MorphologyComparison
        {
            get { return m_morphologyComparison; }
        }

        public string SourceResourceId
        {
            get { return m_strSourceResourceId; }
        }

        public DataTypeReference WordNumber
        {
            get { return m_dtrWordNumber; }
        }

        public ResourceLinkCollection ResourceLinkCollection
        {
            get { return m_resourceLinkCollection; }
        }

        public bool LinkToBibleWordStudy
        {
            get { return m_bLinkToBibleWordStudy; }
        }

        #endregion

        public DensityGraphModel DensityModel
        {
            get
            {
                return m_modelDensity;
            }
            set
            {
                SetPropertyField(DensityModelProperty, value, ref m_modelDensity);
            }
        }

        /// <summary>
        /// A new Behavior wrapping FindMore is created on every read of this property.
        /// </summary>
        public IBehavior FindMoreBehavior
        {
            get { return new Behavior(FindMore); }
        }

        public ResourceLink NextResourceLink
        {
            get { return m_nextResourceLink; }
            private set
            {
                // The setter must run on the owning thread. This is why PostProcessing switches
                // back to the sync context before assigning.
                VerifyAccess();
                this.SetPropertyField(NextResourceLinkProperty, value, ref m_nextResourceLink);
            }
        }

        public bool CanContinue
        {
            get { return m_bCanContinue; }
            private set
            {
                VerifyAccess();
                this.SetPropertyField(CanContinueProperty, value, ref m_bCanContinue);
            }
        }

        #region Post-processing

        public static IEnumerable<AsyncAction> PostProcessing(OriginalLanguageWordModel wordModel, bool bGenerateDensityGraphs)
        {
            // Starts on the sync context so that the link list and model properties are read on
            // the thread that owns them.
            yield return AsyncActions.SwitchToSyncContext;

            var listLinks = wordModel.ResourceLinkCollection.Items;

            var lemma = wordModel.Lemma;
            var wordNumber = wordModel.WordNumber;

            LibraryCatalog libraryCatalog = wordModel.m_guideServices.LibraryCatalog;
            KeyLinkManager keyLinkManager = wordModel.m_guideServices.KeyLinkManager;
            ResourceLists resourceLists = wordModel.m_guideServices.ResourceLists;

            // This predicate excludes destinations whose resource already appears among the
            // existing links. On a later pass, resources that were already added are therefore not
            // offered again.
            Func<ResourceMilestoneRange, bool> fnPredicate = item => !listLinks.Select(link => link.Range.Resource).Contains(item.Resource);

            // Search for new key-link destinations.
            if (lemma != null)
            {
                yield return AsyncActions.SwitchToThreadPool;
                KeyLinkQuery query = new KeyLinkQuery(lemma.Text, lemma.Language);
                // Example: with 2 existing links, ResultLimit is 4. With 3 existing links, it is
                // null, meaning no cap.
                query.ResultLimit = listLinks.Count >= c_nSmallCollectionSize ? (int?)null : 4;
                query.OverrideReference = wordNumber;

                var collDestinations = keyLinkManager.GetKeyLinkDestinations(AsyncWorkItem.Current, query);
                // The query is lazy. Resource-info lookups and gloss extraction run when the
                // ToList below forces it, which happens while still on the thread pool.
                var collData = from item in collDestinations
                               where fnPredicate(item)
                               select new
                               {
                                   MilestoneRange = item,
                                   Title = GetDisplayTitle(libraryCatalog.GetResourceInfo(item.Resource.ResourceId,
                                                                                          new ResourceFieldSet(new[] {
                                                                                              ResourceField.UserAbbreviatedTitle,
                                                                                              ResourceField.AbbreviatedTitle,
                                                                                              ResourceField.ActualAbbreviatedTitle,
                                                                                              ResourceField.Title }))),
                                   Gloss = GetGlossText(item, AsyncWorkItem.Current),
                               };
                // Drops destinations with no usable title, including the null that GetDisplayTitle
                // returns when every title field is empty.
                var collNewLinkData = (from item in collData
                                       where !(item.Title ?? "").IsNullOrEmpty()
                                       select item).ToList();
                yield return AsyncActions.SwitchToSyncContext;

                // Create new links.
                var collNewLinks = from item in collNewLinkData
                                   select ResourceLink.Create(item.MilestoneRange,
                                                              item.Title,
                                                              item.Gloss);

                // Re-count.
                int nCount = collNewLinks.Count();

                // If we have a next link, remove it.
                if (wordModel.NextResourceLink != null)
                {
                    wordModel.NextResourceLink = null;
                }
                else if (nCount > 3)
                {
                    // Otherwise, if we have too many links, move the last one to the next-link property.
                    wordModel.NextResourceLink = collNewLinks.Last();
                    --nCount;
                }

                wordModel.CanContinue = wordModel.NextResourceLink != null;
                wordModel.ResourceLinkCollection.AddRange(collNewLinks.Take(nCount));
            }

            // Density work needs a lemma. Even when the reverse interlinear lookup below fails,
            // the graph model is still set, but with empty data.
            if (bGenerateDensityGraphs && lemma != null)
            {
                yield return AsyncActions.SwitchToThreadPool;

                // Get all other word numbers which combine to form this lemma's counterpart.
                var collWordNumbers = (ReadOnlyCollection<DataTypeReference>)null;
                var collDensityData = (ReadOnlyCollection<DensityData>)null;
                // May return null. In that case the lemma is left unconverted, and collDensityData
                // stays null.
                var reverseInterlinearResource = resourceLists.OpenPreferredReverseInterlinear(lemma.Language, AsyncWorkItem.Current);
                if (reverseInterlinearResource != null)
                {
                    // Converts the lemma into the reverse interlinear's analysis for its language
                    // before collecting translations. The converted lemma is also what the density
                    // graph source receives.
                    lemma = lemma.ConvertTo(null,
                                            reverseInterlinearResource.GetAnalysisForLanguage(lemma.Language),
                                            resourceLists,
                                            AsyncWorkItem.Current);

                    // Flattens the word-number references of every joined translation into one
                    // list.
                    collWordNumbers = (from item in TranslationSectionUtility.GetJoinedTranslationsForLemma(reverseInterlinearResource, lemma, AsyncWorkItem.Current)
                                       from element in item.References
                                       select element).ToList().AsReadOnly();
                    collDensityData = TranslationSectionUtility.GetDensityData(reverseInterlinearResource, collWordNumbers, AsyncWorkItem.Current);
                }

                yield return AsyncActions.SwitchToSyncContext;

                // A null collDensityData is replaced by an empty list, so the graph model always
                // receives a collection.
                wordModel.DensityModel = new DensityGraphModel(OurResources.GuidePanelDensityGraphTitle,
                                                               collDensityData
                                                               ?? new List<DensityData>().AsReadOnly(),
                                                               new DensityGraphModelLemmaSource(lemma,
                                                                                                reverseInterlinearResource.IfNotNull(r => r.GetAssociatedResourceId())));
            }
        }

        #endregion

        #region implementation

        public void FindMore()
        {
            // Runs FindMoreWork as an async sequence on the shared work group. The call returns
            // without waiting for the work to finish.
            DispatcherAsyncWorker.Start(m_workGroup,
                                        FindMoreWork(this));
        }

        /// <summary>
        /// Returns the first non-empty title in priority order: user abbreviation, abbreviation,
        /// actual abbreviation, then the full title passed through
        /// SimulateAbbreviatedTitleIfNecessary. Returns "" for missing info, and FirstOrDefault
        /// yields null if every candidate is empty.
        /// </summary>
        private static string GetDisplayTitle(ResourceInfo? info)
        {
            if (info == null)
                return "";
            string[] listNames = new[] {
                info.Value.UserAbbreviatedTitle,
                info.Value.AbbreviatedTitle,
                info.Value.ActualAbbreviatedTitle,
                ResourceUtility.SimulateAbbreviatedTitleIfNecessary(info.Value.Title) };
            return listNames.FirstOrDefault(str => !string.IsNullOrEmpty(str));
        }

        private static string GetGlossText(ResourceMilestoneRange range,
                                           IWorkState state)
        {
            // Builds a text range from the start of the first milestone to the end of the last,
            // covering the whole destination.
            ResourceTextRange rangeText = range.Last.TextRange.End.Union(range.First.TextRange.Start);
            var filter = new RichTextIncludeFieldsFilter { Fields = { "gloss", "formeq" } };
            ReadOnlyCollection<RichTextElement> collRichText = rangeText.GetRichTextContent(state);
            // Strips trailing commas, colons, semicolons and whitespace from each piece. For
            // example, "word, " becomes "word".
            Regex regex = new Regex("[,:;\\s]+$");
            List<RichTextElement> list = filter.Execute(collRichText).ToList();
            // Only RichTextRun elements that survive the gloss/formeq field filter are used. Each
            // is converted to plain text on its own, trimmed, and then joined with the section
            // separator resource.
            return (from item in list.OfType<RichTextRun>()
                    select RichTextToPlainText.Convert(new List<RichTextElement> { item })).ToStrings().Select(str => regex.Replace(str,
                                                                                                                                string.Empty)).
                JoinFormat(OurResources.GuidePanelOriginalLanguageTranslationSectionSeparator);
        }

        private static IEnumerable<AsyncAction> FindMoreWork(OriginalLanguageWordModel self)
        {
            // The scope returned by the start-work delegate stays open across all the async steps
            // and is disposed once PostProcessing has finished.
            using (self.m_fnStartWork())
            {
                yield return AsyncActions.SwitchToSyncContext;
                // Cleared on the sync context before the work starts, so CanContinue is false
                // while the pass runs. PostProcessing then sets it again from NextResourceLink.
                self.CanContinue = false;
                AsyncWorkItem workItem;
                yield return AsyncActions.Execute(PostProcessing(self,
                                                                 true),
                                                  out workItem);
                // Verify is called on the finished PostProcessing work item before the scope is
                // disposed.
                workItem.Verify();
            }
        }

        #endregion
    }
}
