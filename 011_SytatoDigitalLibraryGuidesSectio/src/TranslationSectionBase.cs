/*
 * Builds a word-study section that shows how a key word or lemma is rendered in a reverse
 * interlinear resource, as a density graph and a ring graph, with concordances for chosen ring
 * segments. DoWork resets the models on the calling context, has the subclass's
 * TranslationSectionSourceBase generate data on the thread pool, then copies its results onto the
 * section back on the sync context. Selecting a ring data point or the ring center starts a
 * separate concordance job, and both kinds of job are started through the one token field
 * m_workTokenConcordance. The optional resource override is set through the selector callbacks,
 * XML settings or copying, and is folded into SettingsName. Hovering a ring segment runs
 * CreateTooltip, which builds per-word or per-lemma graph models for a popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Threading;
using Sytato.Utility.ViewModels;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// This type represents the core of a translation review type section.
	/// </summary>
	[ObjectiveCVisible]
	public abstract class TranslationSectionBase : GuideSection
	{
		#region Constants

		/// <summary>
		/// Passed as the reference limit to every TranslationSectionConcordanceResultContainer
		/// built by the single and all concordance jobs.
		/// </summary>
		private const int c_nMaxReferencesPerConcordance = 100;
		/// <summary>
		/// Element name that OnSave writes and InitializeFromXml reads for the override resource
		/// id.
		/// </summary>
		private const string c_strResourceOverride = "resource-override";

		#endregion

		#region Fields

		/// <summary>
		/// Property names are taken from lambdas, so the strings passed to SetPropertyField and
		/// RaisePropertyChanged follow the property names rather than being typed by hand.
		/// </summary>
		public static readonly string DensityModelProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.DensityModel);
		public static readonly string TotalHitCountProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.TotalHitCount);
		public static readonly string RingModelProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.RingModel);
		public static readonly string SelectedDataPointProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.SelectedDataPoint);
		public static readonly string SelectedSegmentConcordanceProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.SelectedSegmentConcordance);
		public static readonly string AllConcordancesProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.AllConcordances);
		public static readonly string IsCenterSelectedProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.IsCenterSelected);
		public static readonly string SelectedResourceTitleProperty = ExpressionUtility.GetPropertyName((TranslationSectionBase x) => x.SelectedResourceTitle);

		/// <summary>
		/// Null means the section accepts terms from any language; the value is also handed to the
		/// resource selector.
		/// </summary>
		protected LanguageName? m_language;

		/// <summary>
		/// Filled only by AllConcordanceWork, and cleared whenever the single or center selection
		/// changes; AllConcordances exposes it through the read-only wrapper below, so bindings see
		/// changes but callers cannot add or remove items.
		/// </summary>
		private readonly ObservableCollection<TranslationSectionConcordanceResultContainer> m_collConcordances;
		private readonly ReadOnlyObservableCollection<TranslationSectionConcordanceResultContainer> m_collConcordancesReadOnly;

		private readonly GuideServices m_guideServices;
		private readonly LibraryCatalog m_libraryCatalog;

		private readonly ReverseInterlinearResourceListProviderSelectorViewModel m_resourceSelector;
		private readonly ReverseInterlinearManager m_reverseInterlinearManager;

		private RingGraphModel m_modelRing;
		private DensityGraphModel m_modelDensity;
		private RingGraphDataPoint m_selectedRingDataPoint;

		TranslationSectionConcordanceResultContainer m_selectedSegmentConcordance;
		/// <summary>
		/// Both GenerateSingleConcordance and GenerateAllConcordance start their jobs through this
		/// one token.
		/// </summary>
		private AsyncWorkToken m_workTokenConcordance;

		private bool m_bIsCenterSelected;

		/// <summary>
		/// Set by DoWork from the source once data is generated; while it is null, CreateTooltip
		/// and SingleConcordanceWork return without producing anything.
		/// </summary>
		private ReverseInterlinearResource m_resourceCurrent;
		private int m_nTotalHitCount;

		/// <summary>
		/// Resource id chosen by the user; null means the default Bible is used, and the
		/// abbreviated title below is then null as well.
		/// </summary>
		private string m_strResourceOverride;
		private string m_strResourceOverrideAbbreviatedTitle;

		/// <summary>
		/// Created when the settings UI opens and disposed when it closes; disposing it runs the
		/// refresh check set up in OnSettingsOpen.
		/// </summary>
		private Scope m_scopeCollectionSelectionActivation;

		#endregion

		#region Constructors

		/// <summary>
		/// Base constructor for subclasses.
		/// </summary>
		/// <param name="reverseInterlinearManager">Required manager to use internal reverse interlinear data.</param>
		/// <param name="language">
		/// Optional language the guide section is restricted to.  Leaving this null means the section is capable of
		/// handling terms from any language.
		/// </param>
		/// <param name="libraryCatalog">Required library catalog to be used to ensure correct resource is available.</param>
		/// <param name="guideServices">Services that may be required to create sections.</param>
		protected TranslationSectionBase(ReverseInterlinearManager reverseInterlinearManager, LanguageName? language, LibraryCatalog libraryCatalog, GuideServices guideServices)
		{
			// guideServices is stored without a null check, so a null value only fails later when
			// its members are read.
			if (reverseInterlinearManager == null)
				throw new ArgumentNullException("reverseInterlinearManager");

			if (libraryCatalog == null)
				throw new ArgumentNullException("libraryCatalog");

			m_guideServices = guideServices;

			m_collConcordances = new ObservableCollection<TranslationSectionConcordanceResultContainer>();
			m_collConcordancesReadOnly = new ReadOnlyObservableCollection<TranslationSectionConcordanceResultContainer>(m_collConcordances);

			m_reverseInterlinearManager = reverseInterlinearManager;

			m_language = language;

			m_libraryCatalog = libraryCatalog;
			// The selector is given GetSelectedResources and SetSelectedResources as callbacks, so
			// it reads and writes the override through this section's fields instead of keeping a
			// separate copy.
			m_resourceSelector = new ReverseInterlinearResourceListProviderSelectorViewModel(reverseInterlinearManager, language, libraryCatalog, GetSelectedResources, SetSelectedResources);
		}

		#endregion

		#region Internal and Protected Methods

		protected abstract GuideSection OnCopyCore(ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog libraryCatalog, GuideServices guideServices);
		protected abstract TranslationSectionSourceBase GetTranslationSectionSource();

		#endregion

		#region Base GuideSection Overrides and Related

		/// <summary>
		/// Example: with Name "X" and override "R1" this returns "X:R1"; with no override it is
		/// just "X", so choosing or clearing a resource changes the settings name.
		/// </summary>
		public override string SettingsName
		{
			get
			{
				//the actual resource id is appended to the name because the name is used to associate a settings version string
				//for the change-tracking mechanism used to re-run sections when needed.
				if (m_strResourceOverride != null)
					return StringUtility.FormatInvariant("{0}:{1}", Name, m_strResourceOverride);

				return Name;
			}
		}

		public DensityGraphModel DensityModel
		{
			get { return m_modelDensity; }
			set { SetPropertyField(DensityModelProperty, value, ref m_modelDensity); }
		}

		public int TotalHitCount
		{
			get { return m_nTotalHitCount; }
			set { SetPropertyField(TotalHitCountProperty, value, ref m_nTotalHitCount); }
		}

		/// <summary>
		/// Getters here call VerifyAccess to check the caller's thread access; the setters go
		/// straight to SetPropertyField.
		/// </summary>
		public RingGraphModel RingModel
		{
			get
			{
				VerifyAccess();
				return m_modelRing;
			}
			set { SetPropertyField(RingModelProperty, value, ref m_modelRing); }
		}

		public RingGraphDataPoint SelectedDataPoint
		{
			get
			{
				VerifyAccess();
				return m_selectedRingDataPoint;
			}
			set
			{
				// SetPropertyField returns true only when the value actually changes, so
				// re-selecting the same data point does not start another concordance job.
				if (SetPropertyField(SelectedDataPointProperty, value, ref m_selectedRingDataPoint))
					GenerateSingleConcordance();
			}
		}

		public TranslationSectionConcordanceResultContainer SelectedSegmentConcordance
		{
			get
			{
				VerifyAccess();
				return m_selectedSegmentConcordance;
			}
			set { SetPropertyField(SelectedSegmentConcordanceProperty, value, ref m_selectedSegmentConcordance); }
		}

		public ReadOnlyObservableCollection<TranslationSectionConcordanceResultContainer> AllConcordances
		{
			get
			{
				VerifyAccess();
				return m_collConcordancesReadOnly;
			}
		}

		public bool IsCenterSelected
		{
			get
			{
				VerifyAccess();
				return m_bIsCenterSelected;
			}
			set
			{
				// Only a real change regenerates; both turning the center on and turning it off
				// clear the list, but only turning it on fills it again.
				if (SetPropertyField(IsCenterSelectedProperty, value, ref m_bIsCenterSelected))
					GenerateAllConcordance();
			}
		}

		public string SelectedResourceTitle
		{
			get
			{
				VerifyAccess();
				// With no override chosen, the title shown is the resource string for the default
				// Bible.
				return m_strResourceOverrideAbbreviatedTitle ?? OurResources.DefaultBibleForTranslation;
			}
		}

		/// <summary>
		/// Output order is heading, density bitmap, ring bitmap, then either the selected segment's
		/// concordance or all concordances, then notes; a graph whose bitmap is null is simply left
		/// out.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var listRichText = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			//add the density graph
			var densityBitmap = (m_modelDensity != null) ? m_modelDensity.GetBitmap() : null;

			if (densityBitmap != null)
			{
				Size sizeNewDensity = new Size(densityBitmap.Width, densityBitmap.Height);
				// The bitmap's own size is scaled in place against pageSize, and the scaled width
				// and height are what the rich-text bitmap is given.
				SizeUtility.ScaleUniformToFit(ref sizeNewDensity, pageSize);

				using (listRichText.AddScopedElement(new RichTextParagraph { TextAlignment = RichTextAlignment.Center }))
					listRichText.Add(new RichTextBitmap { Bitmap = densityBitmap, Width = sizeNewDensity.Width, Height = sizeNewDensity.Height });
			}

			//add the ring graph and all the expanded words
			if (RingModel != null)
			{
				// The RingModel check above goes through the property and VerifyAccess, while the
				// bitmap is read from the backing field.
				var ringBitmap = m_modelRing.GetBitmap();

				if (ringBitmap != null)
				{
					Size sizeNewRing = new Size(ringBitmap.Width, ringBitmap.Height);
					SizeUtility.ScaleUniformToFit(ref sizeNewRing, pageSize);

					using (listRichText.AddScopedElement(new RichTextParagraph()))
						listRichText.Add(new RichTextBitmap { Bitmap = ringBitmap, Width = sizeNewRing.Width, Height = sizeNewRing.Height });
				}

				// A selected data point takes precedence over a selected center; since picking a
				// point does not clear IsCenterSelected, both can be set, and then only the single
				// segment is exported.
				if (SelectedDataPoint != null)
				{
					//one concordance was selected from the graph
					if (SelectedSegmentConcordance != null)
						ExportSegmentToRichText(SelectedSegmentConcordance, listRichText);
				}
				else if (IsCenterSelected)
				{
					//the center of the graph was selected, so all concordances should be added.
					foreach (var concordance in AllConcordances)
						ExportSegmentToRichText(concordance, listRichText);
				}
			}

			//add notes at the end
			if (Notes != null)
				using (listRichText.AddScopedElement(new RichTextBlockQuote()))
					listRichText.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return listRichText;
		}

		/// <summary>
		/// Writes one concordance as a heading paragraph (word links or lemma links with
		/// transliterations, then " | " and the hit count against TotalHitCount) followed by a
		/// block quote holding one paragraph per reference.
		/// </summary>
		private void ExportSegmentToRichText(TranslationSectionConcordanceResultContainer selectedSegmentConcordance, List<RichTextElement> listRichText)
		{
			using (listRichText.AddScopedElement(new RichTextParagraph()))
			{
				// The concordance is checked against two result types; if it is neither, the
				// heading holds only the hit count text.
				var wordsTitle = selectedSegmentConcordance.Concordance as TranslationSectionConcordanceResultWords;
				var lemmasTitle = selectedSegmentConcordance.Concordance as TranslationSectionConcordanceResultLemmas;

				if (wordsTitle != null)
				{
					//just a word translation - print translations
					foreach (var wordGuideKey in wordsTitle.Keys.WhereNotNull())
						using (listRichText.AddScopedElement(new RichTextGuideLink { Headword = wordGuideKey.Word, HeadwordLanguage = wordGuideKey.Language }))
							listRichText.Add(new RichTextRun { Text = wordGuideKey.Word + ' ' });
				}
				else if (lemmasTitle != null)
				{
					// Lemmas and transliterations are paired by index; the bounds check below
					// drops the transliteration for any lemma past the end of the transliteration
					// list.
					for (var i = 0; i < lemmasTitle.Lemmas.Count; i++)
					{
						using (listRichText.AddScopedElement(new RichTextGuideLink { Lemma = lemmasTitle.Lemmas[i], Language = lemmasTitle.Lemmas[i].Language}))
							listRichText.AddRange(DataTypeUtility.RenderRichTextCurrentCulture(lemmasTitle.Lemmas[i], DataTypeRenderStyle.ResourceNameOnly));

						//each lemma direction is itself directional is a joined result.  This means the transliterations
						//don't match up with the lemmas after splitting.  Transliterations are already reversed into the
						//correct reading order, but the lemmas that they are retrieved with are in the joined direction.
						listRichText.Add(new RichTextRun { Text = " " });

						if (i < lemmasTitle.Transliterations.Count)
							listRichText.AddRange(lemmasTitle.Transliterations[i]);
					}
				}

				//add the translation count
				//Styles are not available in this syntax, but are set in the consumer (Word, mostly).
				listRichText.Add(new RichTextRun { Text = " | " + Globalization.Culture.Current.Format(OurResources.GuideSectionsTranslationSectionBaseHitCount,
					selectedSegmentConcordance.Concordance.HitCount, TotalHitCount) });
			}

			// Each reference becomes a paragraph of a verse-number link to the reference, a space,
			// then the reference's own rich text.
			using (listRichText.AddScopedElement(new RichTextBlockQuote()))
			{
				//add the references
				foreach (var reference in selectedSegmentConcordance.ReferenceHits)
					using (listRichText.AddScopedElement(new RichTextParagraph()))
					{
						using (listRichText.AddScopedElement(new RichTextResourceLink { Reference = reference.Reference }))
							listRichText.AddRange(DataTypeUtility.RenderRichTextCurrentCulture(reference.Reference, DataTypeRenderStyle.VerseNumberOnly));

						//Styles are not available in this syntax, but are set in the consumer (Word, mostly).
						listRichText.Add(new RichTextRun { Text = " " });

						listRichText.AddRange(reference.RichText);
					}
			}
		}

		public ReverseInterlinearResourceListProviderSelectorViewModel ResourceSelector
		{
			get
			{
				VerifyAccess();
				return m_resourceSelector;
			}
		}

		public override GuideKeyKind Kind
		{
			get { return GuideKeyKind.Word; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists,
			HashSet<string> availableResourceTypes, IWorkState workState)
		{
			// Only the set of available resource types is consulted: the section is usable
			// whenever a reverse interlinear type is present.
			return availableResourceTypes.Contains("lbx.reverse-interlinear");
		}

		/// <summary>
		/// Nothing is reset here; the models are replaced at the start of the next DoWork run.
		/// </summary>
		protected override void Clear()
		{
		}

		/// <summary>
		/// The override is captured when the dialog opens; example: opened with no override, user
		/// picks R1, and on close the delegate sees R1 differing from null and runs
		/// RefreshBehavior.
		/// </summary>
		protected override void OnSettingsOpen()
		{
			string strOldOverride = m_strResourceOverride;

			m_scopeCollectionSelectionActivation = Scope.Create(delegate
			{
				//refresh the section only if its key hasn't changed since the dialog was opened and the
				//resource has changed since the dialog was opened
				if (Key != null && m_strResourceOverride != strOldOverride)
					BehaviorUtility.TryExecute(RefreshBehavior);
			});
		}

		/// <summary>
		/// Disposing the scope is what runs the delegate created in OnSettingsOpen, so the refresh
		/// check happens at close.
		/// </summary>
		protected override void OnSettingsClose()
		{
			Sytato.Utility.DisposableUtility.Dispose(ref m_scopeCollectionSelectionActivation);
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
		{
			// The override is written only for save options that include settings, and only when
			// one is set, so the default resource leaves no element.
			if (options == GuideSectionXmlOptions.AllSaveOperations || options == GuideSectionXmlOptions.SettingsOnly)
			{
				if (m_strResourceOverride != null)
					writer.WriteElement(c_strResourceOverride, m_strResourceOverride);
			}
		}

		protected override void InitializeFromXml(XmlReader reader)
		{
			// Reads the next node as the settings element; when it has no override element
			// IfNotNull yields null and nothing changes.
			if (reader.Read())
			{
				XElement elemSettings = (XElement)XNode.ReadFrom(reader);
				string stringContext = elemSettings.Element(c_strResourceOverride).IfNotNull(elemSelectedResource => elemSelectedResource.Value);

				if (stringContext != null)
				{
					// The stored id is resolved through the catalog; if the catalog no longer
					// knows it, the override is not applied and the section falls back to the
					// default resource.
					var resourceInfo = m_libraryCatalog.GetResourceInfo(stringContext, ResourceListSingleProvider.RequiredFields);

					if (resourceInfo != null)
						UpdateSelectedInfo(resourceInfo.Value.ResourceId, resourceInfo.Value.AbbreviatedTitle);
				}
			}
		}

		protected override GuideSection OnCopy()
		{
			// The subclass builds a fresh instance with the same services, and only the override
			// id and title are copied onto it, not the graphs or concordances.
			var sectionNew = (TranslationSectionBase)OnCopyCore(m_reverseInterlinearManager, m_libraryCatalog, m_guideServices);

			sectionNew.UpdateSelectedInfo(m_strResourceOverride, m_strResourceOverrideAbbreviatedTitle);

			return sectionNew;
		}

		#endregion

		#region Translation Area Work

		/// <summary>
		/// Runs as an async iterator: reads section state and resets the models on the calling
		/// context, generates on the thread pool using only the captured locals, then assigns
		/// results on the sync context.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(TranslationSectionBase section)
		{
			using (section.StartWorking())
			{
				//Before retrieving the selected resource here, the settings control should have saved any settings

				var guideServices = section.m_guideServices;
				var strResourceOverride = section.m_strResourceOverride;
				var strResourceAbbreviatedTitle = section.m_strResourceOverrideAbbreviatedTitle;

				//get key
				var keyWord = (WordGuideKey)section.Key;

				//create empty models
				section.DensityModel = new DensityGraphModel(OurResources.GuidePanelDensityGraphTitle,
					Enumerable.Empty<DensityData>(), new DensityGraphModelWordSource(keyWord.Word, null));

				// The ring title falls back to the lemma text when the key has no word.
				section.RingModel = new RingGraphModel(keyWord.Word ?? keyWord.Lemma.Text, Enumerable.Empty<RingGraphDataPoint>());

				var source = section.GetTranslationSectionSource();

				// Everything the background step needs was copied into locals above, so
				// GenerateData does not read section fields off the sync context.
				yield return AsyncActions.SwitchToThreadPool;

				//get data
				source.GenerateData(AsyncWorkItem.Current, keyWord, strResourceOverride, strResourceAbbreviatedTitle, guideServices);

				// Results are assigned only after returning to the sync context, since these
				// setters raise property change notifications.
				yield return AsyncActions.SwitchToSyncContext;

				//populate models
				section.TotalHitCount = source.TotalHitCount;
				section.DensityModel = source.GetDensityGraphModel();
				// CreateTooltip is handed to the ring model as a callback with this section as its
				// context object, which CreateTooltip casts back.
				section.RingModel = source.GetRingGraphModel(AsyncWorkItem.Current.Group, CreateTooltip, section);
				section.m_resourceCurrent = source.ReverseInterlinearResource;
				section.Subtitle = source.Subtitle;

				// HasContent is set last, after every model and the subtitle have been assigned.
				section.HasContent = source.HasContent;
			}
		}

		/// <summary>
		/// Builds tooltip graph models for a hovered ring point: a CombinedTranslationResult gives
		/// one model per translated word, a ReverseInterlinearJoinedLemmaResult gives one model per
		/// lemma with a selected segment; the list is shown only if the work is not canceled, and
		/// may be empty.
		/// </summary>
		private static IEnumerable<AsyncAction> CreateTooltip(object objContext, RingGraphDataPoint dataPoint, Action<object> fnShowTooltip)
		{
			var section = objContext as TranslationSectionBase;

			// No tooltip can be built before a DoWork run has set the current resource.
			if (section == null || section.m_resourceCurrent == null)
				yield break;

			using (section.StartWorking())
			{
				// Services, key and resource are read into locals on the calling context before
				// the switch to the thread pool.
				var resourceManager = section.m_guideServices.ResourceManager;
				var libraryCatalog = section.m_guideServices.LibraryCatalog;
				var resourceLists = section.m_guideServices.ResourceLists;
				var keyWord = (WordGuideKey)section.Key;
				var resource = section.m_resourceCurrent;

				yield return AsyncActions.SwitchToThreadPool;

				var lemmaModels = new List<TranslationSectionGraphModel>();

				var combinedResult = dataPoint.Data as CombinedTranslationResult;

				if (combinedResult != null)
				{
					//Handling word translations (not a reverse concordance)

					//add a lemma model for each word in the CombinedTranslationResult
					var stopList = StopListUtility.GetStopList(resource.TranslationLanguage);
					// wordCount counts down to the number of words still after the current one, so
					// the last word always has wordCount 0.
					var words = combinedResult.GetWords();
					var wordCount = words.Count;
					int countWord = 0;

					foreach (var word in words)
					{
						wordCount--;
						// Cancellation is allowed between each costly step of the loop.
						yield return AsyncActions.AllowCancel;

						// Translations with multi-word combinations won't be found in the stop list,
						// so count wordCount will be bigger than 0.
						if (word == null || (countWord == 0 && wordCount > 0 && stopList.Contains(word)))
							continue;

						countWord++;
						var lemmas = TranslationSectionUtility.GetJoinedLemmasForTranslation(resource, libraryCatalog, word, AsyncWorkItem.Current);

						yield return AsyncActions.AllowCancel;
						var references = lemmas.SelectMany(r => r.References).ToList().AsReadOnly();

						yield return AsyncActions.AllowCancel;
						var densityDataPoints = TranslationSectionUtility.GetDensityData(resource, references, AsyncWorkItem.Current);

						yield return AsyncActions.AllowCancel;
						var ringDataPoints = TranslationSectionUtility.GetDataPointsForTranslation(resourceManager, resourceLists, lemmas, AsyncWorkItem.Current);

						yield return AsyncActions.AllowCancel;
						// Word models carry no selected segment index, and the density source uses
						// the key's lemma rather than the translated word.
						lemmaModels.Add(new TranslationSectionGraphModel(new DensityGraphModel(OurResources.GuidePanelDensityGraphTitle, densityDataPoints, new DensityGraphModelLemmaSource(keyWord.Lemma, (resource != null) ? resource.GetAssociatedResourceId() : null)),
							new RingGraphModel(word, ringDataPoints), null));
					}
				}

				var lemmaResult = dataPoint.Data as ReverseInterlinearJoinedLemmaResult;

				if (lemmaResult != null)
				{
					//Handling reverse concordance - The ring chart here only has one segment in the center part, because
					//we are only looking for the meaning of the selected word in our bible version.
					var stopList = resource.OriginalLanguages.SelectMany(l=>StopListUtility.GetStopList(l)).ToList().AsReadOnly();

					// The same leading-skip rule as for words applies here, matching each lemma's
					// Text against the pooled stop list.
					var lemmaKeysCount = lemmaResult.Lemmas.Count;
					int countLemmaKey = 0;

					foreach (var lemmaKey in lemmaResult.Lemmas)
					{
						lemmaKeysCount--;

						// Cancellation is checked directly at the top of each lemma, breaking out
						// so the models built so far still reach the final step.
						if (AsyncWorkItem.Current.Canceled)
							break;

						if (countLemmaKey == 0 && lemmaKeysCount > 0 && stopList.Contains(lemmaKey.Text))
							continue;

						countLemmaKey++;

						var lemmaKeyAnalysis = resource.GetAnalysisForLanguage(lemmaKey.Language);
						// The lemma is converted using the key's word number and the resource's
						// analysis for that lemma's language before any lookup.
						var lemmaKeyWithWordNumAndStudyForm = LemmaUtility.ConvertTo(lemmaKey, keyWord.WordNumber, lemmaKeyAnalysis, resourceLists, AsyncWorkItem.Current);

						//calculate concordances
						var combinedResults = TranslationSectionUtility.GetJoinedTranslationsForLemma(resource, lemmaKeyWithWordNumAndStudyForm, AsyncWorkItem.Current);

						//calculate densityDataPoints for this lemma
						yield return AsyncActions.AllowCancel;
						var references = combinedResults.SelectMany(r => r.References).ToList().AsReadOnly();
						var densityDataPoints = TranslationSectionUtility.GetDensityData(resource, references, AsyncWorkItem.Current);

						yield return AsyncActions.AllowCancel;
						var ringDataPoints = TranslationSectionUtility.GetDataPointsForLemma(combinedResults, AsyncWorkItem.Current);

						//only populate the selected gloss - there may be more than one
						yield return AsyncActions.AllowCancel;
						// Glosses are joined into one caption, for example "light; lamp".
						var glosses = string.Join("; ", LemmaUtility.GetGlosses(lemmaKeyWithWordNumAndStudyForm, resourceLists, AsyncWorkItem.Current));
						int? intSelectedIndex = null;

						//find the index for the selected gloss
						for (int i = 0; i < ringDataPoints.Count; i++)
						{
							// The selected index is the first ring point whose title equals the
							// key word; it stays null when none matches.
							if (keyWord.Word == ringDataPoints[i].Title)
							{
								intSelectedIndex = i;
								break;
							}
						}

						//add a model for this lemma
						lemmaModels.Add(new TranslationSectionGraphModel(new DensityGraphModel(OurResources.GuidePanelDensityGraphTitle, densityDataPoints, new DensityGraphModelLemmaSource(lemmaKeyWithWordNumAndStudyForm, (resource != null) ? resource.GetAssociatedResourceId() : null)),
							new RingGraphModel(lemmaKeyWithWordNumAndStudyForm.Text, glosses, ringDataPoints), intSelectedIndex));
					}
				}

				//dispatch back to UI thread and show tooltip
				yield return AsyncActions.SwitchToSyncContext;

				// A canceled run ends without calling fnShowTooltip at all.
				if (!AsyncWorkItem.Current.Canceled)
					fnShowTooltip(lemmaModels);
			}
		}

		#endregion

		#region Private and Presentation Helper Methods

		/// <summary>
		/// Clears the all-concordances list before starting; the single result goes to
		/// SelectedSegmentConcordance instead.
		/// </summary>
		private void GenerateSingleConcordance()
		{
			m_collConcordances.Clear();

			DispatcherAsyncWorker.Start(Parent.WorkGroup, SingleConcordanceWork(this), ref m_workTokenConcordance);
		}

		private void GenerateAllConcordance()
		{
			// If a point was selected, clearing it here goes through the setter and starts a
			// single-concordance job that just clears SelectedSegmentConcordance and exits.
			SelectedDataPoint = null;
			m_collConcordances.Clear();

			// Work starts only when the center has become selected; deselecting leaves the list
			// empty.
			if (m_bIsCenterSelected)
				DispatcherAsyncWorker.Start(Parent.WorkGroup, AllConcordanceWork(this), ref m_workTokenConcordance);
		}

		private static IEnumerable<AsyncAction> SingleConcordanceWork(TranslationSectionBase section)
		{
			using (section.StartWorking())
			{
				var guideServices = section.m_guideServices;
				var resourceLists = guideServices.ResourceLists;
				var transliterationManager = guideServices.TransliterationManager;

				// The previous result is cleared first, so the view shows nothing while the new
				// concordance is computed.
				section.SelectedSegmentConcordance = null;
				int nTotalHitCount = section.m_nTotalHitCount;

				// With no selected point or no resource from a completed DoWork, the job ends with
				// SelectedSegmentConcordance left null.
				if (section.SelectedDataPoint == null || section.m_resourceCurrent == null)
					yield break;

				var lemmaKey = ((WordGuideKey)section.Key).Lemma;
				var dataPoint = section.SelectedDataPoint;
				var resource = section.m_resourceCurrent;
				var source = section.GetTranslationSectionSource();

				yield return AsyncActions.SwitchToThreadPool;
				var result = source.GetConcordanceFromData(dataPoint, resource, lemmaKey, transliterationManager, resourceLists, nTotalHitCount, AsyncWorkItem.Current);

				yield return AsyncActions.SwitchToSyncContext;
				section.SelectedSegmentConcordance = new TranslationSectionConcordanceResultContainer(result, c_nMaxReferencesPerConcordance);
			}
		}

		private static IEnumerable<AsyncAction> AllConcordanceWork(TranslationSectionBase section)
		{
			using (section.StartWorking())
			{
				// Switches to the sync context before reading section state, so the reads and
				// every list addition below happen there.
				yield return AsyncActions.SwitchToSyncContext;

				var resourceLists = section.m_guideServices.ResourceLists;
				var transliterationManager = section.m_guideServices.TransliterationManager;
				var lemmaKey = ((WordGuideKey)section.Key).Lemma;
				var resource = section.m_resourceCurrent;
				var source = section.GetTranslationSectionSource();
				int nTotalHitCount = section.m_nTotalHitCount;

				// Each ring data point is queried on the thread pool and its container added back
				// on the sync context, so items appear one by one in ring order.
				foreach (var dataPoint in section.RingModel.DataPoints)
				{
					yield return AsyncActions.SwitchToThreadPool;
					var result = source.GetConcordanceFromData(dataPoint, resource, lemmaKey, transliterationManager, resourceLists, nTotalHitCount, AsyncWorkItem.Current);

					yield return AsyncActions.SwitchToSyncContext;
					section.m_collConcordances.Add(new TranslationSectionConcordanceResultContainer(result, c_nMaxReferencesPerConcordance));
				}
			}
		}

		/// <summary>
		/// Order of preference: the override id, then the resource from the last run, then the
		/// default Bible provider; an id the catalog cannot resolve also falls through to the
		/// default.
		/// </summary>
		private ResourceListProvider GetSelectedResources()
		{
			ResourceListProvider providerSelected = null;

			if (m_strResourceOverride != null)
			{
				var resourceInfo = m_libraryCatalog.GetResourceInfo(m_strResourceOverride, ResourceListSingleProvider.RequiredFields);

				if (resourceInfo != null)
					providerSelected = new ResourceListSingleProvider(resourceInfo.Value);
			}
			else if (m_resourceCurrent != null)
			{
				var resourceInfo = m_libraryCatalog.GetResourceInfo(m_resourceCurrent.ResourceId, ResourceListSingleProvider.RequiredFields);

				if (resourceInfo != null)
					providerSelected = new ResourceListSingleProvider(resourceInfo.Value);
			}

			return providerSelected ?? new ResourceListDefaultProvider(OurResources.DefaultBibleForTranslation);
		}

		/// <summary>
		/// Called by the selector: any provider other than a single-resource one must be the
		/// default provider, which clears the override. No rerun happens here; the settings close
		/// check in OnSettingsOpen handles that.
		/// </summary>
		private void SetSelectedResources(ResourceListProvider provider)
		{
			if (provider is ResourceListSingleProvider)
			{
				var singleProvider = (ResourceListSingleProvider)provider;
				UpdateSelectedInfo(singleProvider.ResourceId, singleProvider.AbbreviatedTitle);
			}
			else
			{
				Verify.IsTrue(provider is ResourceListDefaultProvider);
				ClearSelectedInfo();
			}

			// The center selection is cleared, the section is marked for saving, and the title
			// change is announced.
			IsCenterSelected = false;
			NeedsSaving = true;
			RaisePropertyChanged(SelectedResourceTitleProperty);
		}

		/// <summary>
		/// Update resource ID and AbbreviatedTitle and Subtitle.
		/// </summary>
		private void UpdateSelectedInfo(string strResourceId, string strAbbreviatedTitle)
		{
			// Subtitle follows the abbreviated title, so clearing the override also clears the
			// subtitle.
			m_strResourceOverride = strResourceId;
			m_strResourceOverrideAbbreviatedTitle = strAbbreviatedTitle;
			Subtitle = m_strResourceOverrideAbbreviatedTitle;
		}

		/// <summary>
		/// Clears the resource ID and title of the currently selected resource that are used to override the
		/// section default resource.
		/// </summary>
		private void ClearSelectedInfo()
		{
			// Passing nulls resets the id, title and subtitle together.
			UpdateSelectedInfo(null, null);
		}

		#endregion
	}
}
