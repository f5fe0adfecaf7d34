/*
 * Compares several Bible versions over the passage in the guide's Bible reference key, publishing
 * a river graph, a distance matrix and pair percentages for the view. DoWork reads the provider,
 * reference and managers on the UI thread, opens the resources and computes on the thread pool,
 * then assigns results back on the sync context. Settings run in pairs: OnSettingsOpen builds the
 * resource picker and a refresh scope, and OnSettingsClose takes the picked provider, cancels the
 * provider-list work and disposes both. The provider and the display dimensions are saved under a
 * "settings" element and read back by InitializeFromXml.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;
using OurResources = Sytato.DigitalLibrary.Guides.Sections.OurResources;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
    //--------------------------------------------------------------------------
    [ObjectiveCVisible]
    public sealed class VersionComparisonSection : GuideSection
    {
        /// <summary>
        /// Property-name strings passed to SetPropertyField as change-notification keys; each must
        /// match the property it names.
        /// </summary>
        public static readonly string ResourcePickerModelProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.ResourcePickerModel);
        public static readonly string MatrixProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.Matrix);
        public static readonly string RiverGraphProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.RiverGraph);
        public static readonly string DisplayDimensionsProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.DisplayDimensions);
        public static readonly string AnimatedProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.Animated);
        public static readonly string PairPercentagesProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.PairPercentages);
        public static readonly string GenericViewModel2DProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.GenericViewModel2D);
        public static readonly string GenericViewModel3DProperty = ExpressionUtility.GetPropertyName((VersionComparisonSection s) => s.GenericViewModel3D);

        /// <summary>
        /// XML names shared by OnSave and InitializeFromXml; renaming any of them stops saved
        /// settings from being read back.
        /// </summary>
        private const string c_strSettings = "settings";
		private const string c_strDisplayDimensions = "display-dimensions";
		private const string c_strResourceProvider = "resource-provider";

        //----------------------------------------------------------------------
        public VersionComparisonSection (ResourceManager resourceManager, VersifiedResourceManager resourceManagerVersified, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, KeyLinkManager keyLinkManager, ResourceLists resourceLists, ResourceListProviderManager managerResourceLists, ResourceListServices servicesResourceLists)
        {
            if (resourceManager == null)
                throw new ArgumentNullException("resourceManager");
            if (libraryCatalog == null)
                throw new ArgumentNullException("libraryCatalog");
            if (libraryIndex == null)
                throw new ArgumentNullException("libraryIndex");
            if (keyLinkManager == null)
                throw new ArgumentNullException("keyLinkManager");
            if (resourceLists == null)
                throw new ArgumentNullException("resourceLists");

            m_resourceManager = resourceManager;
            m_resourceManagerVersified = resourceManagerVersified;
            m_libraryCatalog = libraryCatalog;
            m_libraryIndex = libraryIndex;
            m_keyLinkManager = keyLinkManager;
            m_resourceLists = resourceLists;
            m_managerResourceLists = managerResourceLists;
            m_servicesResourceLists = servicesResourceLists;

            // Default provider is the top Bibles list, so DoWork and OnSave have a provider before
            // any saved or picked one is set.
            m_provider = ResourceListTopProvider.CreateTopBiblesProvider(OurResources.ResourceListTopProviderBiblesTitle, m_keyLinkManager, m_resourceLists);

            // Both bitmap models are created here, so they are non-null unless replaced through
            // their public setters.
            m_displayDimensions = DisplayDimensions.TwoD;
            m_modelWithBitmapVectorDifference2D = new GenericViewModelWithBitmap();
            m_modelWithBitmapVectorDifference3D = new GenericViewModelWithBitmap();

            ListUtility.CreateReadOnlyCollection<LanguageName>();
        }

        //----------------------------------------------------------------------
        public override string Name
        {
            get
            {
                return "VersionComparison";
            }
        }

        //----------------------------------------------------------------------
        public override string Title
        {
            get
            {
                return OurResources.GuidePanelVersionComparisonSectionTitle;
            }
        }

        //----------------------------------------------------------------------
        public override string Description
        {
            get
            {
                return OurResources.GuidePanelVersionComparisonSectionDescription;
            }
        }

        //----------------------------------------------------------------------
        public override string SortTitle
        {
            get
            {
                return OurResources.GuidePanelVersionComparisonSectionTitle;
            }
        }

        //----------------------------------------------------------------------
        public override GuideKeyKind Kind
        {
            get
            {
                // The key kind ties this section to Bible reference keys, which Reference relies
                // on when it casts Key.
                return GuideKeyKind.BibleReferenceGuideKey;
            }
        }

        //----------------------------------------------------------------------
        public BibleReference Reference
        {
            get
            {
                // Throws if Key is not a BibleReferenceGuideKey; DoWork reads this on the UI
                // thread before leaving it.
                return ((BibleReferenceGuideKey)Key).Reference;
            }
        }

        //----------------------------------------------------------------------
        public override int Version
        {
            get
            {
                return 1;
            }
        }

        //----------------------------------------------------------------------
        public override bool HasSettings
        {
            get
            {
                return true;
            }
        }

		//----------------------------------------------------------------------
		public ResourcePickerViewModel ResourcePickerModel
		{
			get
			{
				VerifyAccess( );

				return m_modelResourcePicker;
			}
			private set
			{
				SetPropertyField( ResourcePickerModelProperty, value, ref m_modelResourcePicker );
			}
		}

		//----------------------------------------------------------------------
		public bool Animated
		{
			get
			{
				VerifyAccess( );

				return m_bAnimated;
			}
			set
			{
				// Unlike DisplayDimensions, changing this does not trigger a refresh.
				SetPropertyField( AnimatedProperty, value, ref m_bAnimated );
			}
		}

		//----------------------------------------------------------------------
		public DistanceMatrix<VectorResourceTipLabel> Matrix
		{
			get
			{
				VerifyAccess( );

				return m_matrix;
			}
			private set
			{
				VerifyAccess( );

				SetPropertyField( MatrixProperty, value, ref m_matrix );
			}
		}

		//----------------------------------------------------------------------
        public List<TupleStruct<double, int>> PairPercentages
        {
            get
            {
                VerifyAccess();

                return m_listtuplePairPercentages;
            }
            private set
            {
                SetPropertyField(PairPercentagesProperty, value, ref m_listtuplePairPercentages);
            }
        }

        //----------------------------------------------------------------------
        public RiverGraphViewModel RiverGraph
        {
            get
            {
                VerifyAccess();

                return m_modelRiverGraph;
            }
            private set
            {
                SetPropertyField(RiverGraphProperty, value, ref m_modelRiverGraph);
            }
        }

        //----------------------------------------------------------------------
        public GenericViewModelWithBitmap GenericViewModel2D
        {
            get
            {
                VerifyAccess();

                return m_modelWithBitmapVectorDifference2D;
            }
            set
            {
                SetPropertyField(GenericViewModel2DProperty, value, ref m_modelWithBitmapVectorDifference2D);
            }
        }

        //----------------------------------------------------------------------
        public GenericViewModelWithBitmap GenericViewModel3D
        {
            get
            {
                VerifyAccess();

                return m_modelWithBitmapVectorDifference3D;
            }
            set
            {
                SetPropertyField(GenericViewModel3DProperty, value, ref m_modelWithBitmapVectorDifference3D);
            }
        }

		//----------------------------------------------------------------------
		public DisplayDimensions DisplayDimensions
		{
			get
			{
				VerifyAccess();

				return m_displayDimensions;
			}
			set
			{
				// A refresh runs only when the value actually changed and a key is set, so
				// assigning the current value, or any value with no key, does nothing further.
				if (SetPropertyField(DisplayDimensionsProperty, value, ref m_displayDimensions) &&
					Key != null)
				{
					BehaviorUtility.TryExecute(RefreshBehavior);
				}
			}
		}

        //----------------------------------------------------------------------
        protected override void InitializeFromKey(GuideKey key)
        {
        }

        //----------------------------------------------------------------------
        protected override void InitializeFromXml(XmlReader reader)
        {
            // XElement.ReadFrom needs the reader on an element, so the cast throws if the first
            // node read is not one; missing attributes leave the constructor defaults.
            if (reader.Read())
            {
                XElement element = (XElement)XElement.ReadFrom(reader);

                XElement settings = element.Element(c_strSettings);

                if (settings != null)
                {
                    string strDisplayDimensions = (string)settings.Attribute(c_strDisplayDimensions);
					if (strDisplayDimensions != null)
						DisplayDimensions = EnumUtility.Parse<DisplayDimensions>(strDisplayDimensions);

					string strResourceProvider = (string)settings.Attribute(c_strResourceProvider);
					if (strResourceProvider != null)
					{
						// The saved string is what m_provider.Save() wrote; if Load returns null,
						// the default top Bibles provider stays.
						ResourceListProvider provider = m_managerResourceLists.Load(m_servicesResourceLists, strResourceProvider);

						if (provider != null)
							SetResourceProvider(provider);
					}
                }
            }
        }

        //----------------------------------------------------------------------
        protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
        {
            // Settings are written only for the None and Settings options; any other option writes
            // nothing from this section.
            if (options == GuideSectionXmlOptions.None ||
                options == GuideSectionXmlOptions.Settings)
            {
                using (writer.WriteScopedElement(c_strSettings))
                {
					writer.WriteAttribute(c_strDisplayDimensions, Convert.ToString(DisplayDimensions));
					// This string is handed back to ResourceListProviderManager.Load when the
					// section is restored.
					writer.WriteAttribute(c_strResourceProvider, m_provider.Save());
                }
            }
        }

        //----------------------------------------------------------------------
        protected override GuideSection OnCopy()
        {
            // The copy shares the same managers and, through SetResourceProvider, the same
            // provider instance.
            VersionComparisonSection copy = new VersionComparisonSection(m_resourceManager, m_resourceManagerVersified, m_libraryCatalog, m_libraryIndex, m_keyLinkManager, m_resourceLists, m_managerResourceLists, m_servicesResourceLists);
            copy.DisplayDimensions = DisplayDimensions;
			copy.SetResourceProvider(m_provider);

            return copy;
        }

        //----------------------------------------------------------------------
        protected override void Clear()
        {
			// Only the matrix and river graph are reset; PairPercentages and the bitmap models
			// keep their values.
			Matrix = null;
            RiverGraph = null;
        }

        //----------------------------------------------------------------------
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            // The section is passed explicitly to the static iterator, so everything it touches is
            // reached through that parameter.
            return DoWork(this);
        }

        //----------------------------------------------------------------------
        protected override String GetCommerceId()
        {
            return "{D9EB1A61-E0DA-425F-9A0B-C459B6A0143D}";
        }

		//----------------------------------------------------------------------
		protected override void OnSettingsOpen()
		{
			// OnSettingsClose disposes and nulls the picker, so each settings session builds a
			// fresh one here.
			if (ResourcePickerModel == null)
			{
				ResourcePickerModel = new ResourcePickerViewModel(m_libraryCatalog, m_resourceManagerVersified, Parent.WorkGroup);
				ResourcePickerModel.SetDataType(CommonDataTypes.Bible);
				
				// Must follow the picker assignment so the section's current provider is pushed
				// into the new picker.
				SetResourceProvider(m_provider);
				
				// Subscribed after the initial selection is pushed, so later picks update
				// m_provider.
				ResourcePickerModel.PropertyChanged += ResourcePicker_PropertyChanged;

				// The token is kept so OnSettingsClose can cancel the listing before the picker it
				// writes to is disposed.
				DispatcherAsyncWorker.Start(Parent.WorkGroup, UpdateResourceListProviders(this), ref m_tokenUpdateResourceProviders);
			}

			// Snapshots taken at open; the scope below compares them with the values at exit.
			ResourceListProvider providerPrevious = m_provider;
			DisplayDimensions displayDimensionsPrevious = m_displayDimensions;

			//--------------------------------------------------------------
			//	When exiting settings, we need to refresh the guide if the 
			//	resource collection has changed.
			//--------------------------------------------------------------
			m_scopeRefreshSettings = Scope.Create
			(
				() =>
				{
					// With no key there is nothing to show yet, so no refresh is requested.
					if (Key != null &&
						(m_provider != providerPrevious ||
						 m_displayDimensions != displayDimensionsPrevious))
					{
						BehaviorUtility.TryExecute(RefreshBehavior);
					}
				}
			);
		}

		//----------------------------------------------------------------------
		protected override void OnSettingsClose()
		{
			if (ResourcePickerModel != null)
			{
				// A null pick leaves the previous provider in place.
				if (ResourcePickerModel.ResourceProvider != null)
					m_provider = ResourcePickerModel.ResourceProvider;

				// Cancelling first matters: UpdateResourceListProviders writes to
				// ResourcePickerModel after its thread switch, and that property is nulled just
				// below.
				AsyncWorkTokenUtility.Cancel(ref m_tokenUpdateResourceProviders);
				m_modelResourcePicker.Dispose();
				ResourcePickerModel = null;
			}

			// m_provider is updated above before this, so the change check made on exiting
			// settings compares against the newly picked provider.
			DisposableUtility.Dispose(ref m_scopeRefreshSettings);
		}

		//----------------------------------------------------------------------
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			// Export order is section heading, one paragraph of chart bitmaps, then the notes.
			List<RichTextElement> listElements = new List<RichTextElement>();

			listElements.AddRange(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
			{
				// Only the chart for the current display mode is exported; the 2D branch also
				// tolerates a null model.
				if (DisplayDimensions == DisplayDimensions.TwoD)
				{
					if (m_modelWithBitmapVectorDifference2D != null)
					{
						BitmapSource source = m_modelWithBitmapVectorDifference2D.GetBitmap();

						if (source != null)
						{
							Size sizeImage = new Size(source.Width, source.Height);
							// The image keeps its aspect ratio while being fitted to the page
							// size.
							SizeUtility.ScaleUniformToFit(ref sizeImage, pageSize);

							listElements.Add
							(
								new RichTextBitmap
								{
									Bitmap = source,
									Width = sizeImage.Width,
									Height = sizeImage.Height
								}
							);
						}
					}
				}
				else if (DisplayDimensions == DisplayDimensions.ThreeD)
				{
					BitmapSource source = m_modelWithBitmapVectorDifference3D.GetBitmap();

					if (source != null)
					{
						Size sizeImage = new Size(source.Width, source.Height);
						SizeUtility.ScaleUniformToFit(ref sizeImage, pageSize);

						listElements.Add
						(
							new RichTextBitmap
							{
								Bitmap = source,
								Width = sizeImage.Width,
								Height = sizeImage.Height
							}
						);
					}
				}

				// The river graph is added after the vector chart in either mode, when one exists.
				if (m_modelRiverGraph != null)
				{
					BitmapSource source = m_modelRiverGraph.GetBitmap();

					if (source != null)
					{
						Size sizeImage = new Size(source.Width, source.Height);
						SizeUtility.ScaleUniformToFit(ref sizeImage, pageSize);

						listElements.Add
						(
							new RichTextBitmap
							{
								Bitmap = source,
								Width = sizeImage.Width,
								Height = sizeImage.Height
							}
						);
					}
				}
			}

			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return listElements;
		}

		//----------------------------------------------------------------------
		private void ResourcePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of the picker's provider matters here, and a null provider is ignored.
			if (e.HasChanged(ResourcePickerViewModel.ResourceProviderProperty))
			{
				if (ResourcePickerModel.ResourceProvider != null)
					m_provider = ResourcePickerModel.ResourceProvider;
			}
		}

		//----------------------------------------------------------------------
		private void SetResourceProvider(ResourceListProvider provider)
		{
			// Stored even with no picker open, so providers restored from XML or copied are kept
			// until settings open.
			m_provider = provider;

			if (ResourcePickerModel != null)
				ResourcePickerModel.SetResourceProvider(provider);
		}

        //----------------------------------------------------------------------
        private static IEnumerable<AsyncAction> UpdateResourceListProviders(VersionComparisonSection section)
		{
			KeyLinkManager keyLinkManager = section.m_keyLinkManager;
			var resourceLists = section.m_resourceLists;
			var listProviders = new List<ResourceListProvider>();

			VersifiedResourceManager vrm = section.m_resourceManagerVersified;

			// Section fields are read before this switch; GetCollections then runs on the thread
			// pool.
			yield return AsyncActions.SwitchToThreadPool;

			var collections = vrm.GetCollections(CommonDataTypes.Bible, AsyncWorkItem.Current);

			yield return AsyncActions.SwitchToSyncContext;

			// The picker list is a separator, the top Bibles provider, then one entry per
			// collection, in that order.
			listProviders.Add(ResourceListProviderUtility.TopBiblesSeparator);
			listProviders.Add(ResourceListTopProvider.CreateTopBiblesProvider(OurResources.ResourceListTopProviderBiblesTitle, keyLinkManager, resourceLists));

			ResourceListProviderUtility.AppendCollections(listProviders, collections, section.m_libraryCatalog);

			// Runs on the sync context; the cancel in OnSettingsClose keeps this from running
			// after the picker is nulled.
			section.ResourcePickerModel.ResourceListProviders = listProviders.AsReadOnly();

		}

		//----------------------------------------------------------------------
		private static IEnumerable<AsyncAction> DoWork(VersionComparisonSection section)
		{
			// The StartWorking scope covers the whole run, including the early exit for no
			// resources.
			using (section.StartWorking())
			{
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				// Captured on the UI thread, so settings changed during the run do not affect it.
				var provider = section.m_provider;
				var reference = section.Reference;

				var resourceManager = section.m_resourceManager;

				yield return AsyncActions.SwitchToThreadPool;

				// Resources that fail to open are dropped, and enumeration stops early on
				// cancellation.
				ReadOnlyCollection<Resource> collResources = provider.GetSortedResourceIds(AsyncWorkItem.Current)
					.Select(str => resourceManager.OpenResource(str))
					.WhereNotNull()
					.UntilCanceled(AsyncWorkItem.Current)
					.ToList()
					.AsReadOnly();

				yield return AsyncActions.AllowCancel;

				// With no resources the previous river graph is kept, and HasContent reflects
				// whether one exists.
				if (collResources.Count == 0)
				{
					yield return AsyncActions.SwitchToSyncContext;

					section.HasContent = section.RiverGraph != null;

					yield break;
				}

				Culture culture = Culture.Current;

				// Returns null if cancelled during construction.
				RiverGraphViewModel riverGraph = CreateRiverGraph(collResources, reference, culture, AsyncWorkItem.Current);
				yield return AsyncActions.AllowCancel;

				var listSources = VectorDifferenceUtility.GetListSources(collResources, reference, culture, AsyncWorkItem.Current);
				yield return AsyncActions.AllowCancel;

				var listInfo = VectorDifferenceUtility.GetResourceInfo(libraryCatalog, collResources);
				yield return AsyncActions.AllowCancel;

				// Labels prefer the abbreviated title and fall back to the full title; the merge
				// below relies on listSources, listInfo and listTags sharing indices.
				var listTags = listInfo.Select(info => new VectorResourceTipLabel(!info.AbbreviatedTitle.IsNullOrEmpty() ? info.AbbreviatedTitle : info.Title, info.ResourceId))
					.ToList();
				yield return AsyncActions.AllowCancel;

				// Merges versions whose word counts match: for each later source j, every key of i
				// must have the same value in j (a key missing from j counts as 0), and j may hold
				// no key absent from i. E.g. i={a:2,b:1}, j={a:2,b:1} merge; j={a:2,b:1,c:1} does
				// not.
				for (int i = 0; i < listSources.Count - 1; i++)
				{
					IDictionary<string, int> dict = listSources[i];

					for (int j = i + 1; j < listSources.Count; j++)
					{
						var dictOtherSource = listSources[j];

						if (dict.All(kvp => dictOtherSource.GetValueOrDefault(kvp.Key) == kvp.Value))
						{
							if (dictOtherSource.Keys.All(dict.ContainsKey))
							{
								// All three parallel lists lose index j together, j's abbreviated
								// title is added to tag i, and --j makes the loop revisit the
								// element that shifted into slot j.
								listSources.RemoveAt(j);
								var resource = listInfo.ElementAt(j);
								listTags.ElementAt(i).ResourceInformation.Add(new VectorResourceTag(resource.AbbreviatedTitle, resource.ResourceId));
								listTags.RemoveAt(j);
								listInfo.RemoveAt(j);
								--j;
							}
						}

						// A cancellation point after every pair comparison.
						yield return AsyncActions.AllowCancel;
					}
				}

				// Both results use the merged sources, so identical versions count once.
				List<TupleStruct<double, int>> tuplePairPercentages = VectorDifferenceUtility.GetPairPercentages(listSources);

				DistanceMatrix<VectorResourceTipLabel> matrix = DistanceMatrix<VectorResourceTipLabel>.ComputeVectors(listTags, listSources);

				// Results are assigned on the sync context; HasContent depends only on the river
				// graph, which is null when cancelled.
				yield return AsyncActions.SwitchToSyncContext;

				section.PairPercentages = tuplePairPercentages;

                section.RiverGraph = riverGraph;

				section.Matrix = matrix;

				section.HasContent = section.RiverGraph != null;
            }
        }

        //----------------------------------------------------------------------
        private static RiverGraphViewModel CreateRiverGraph(ReadOnlyCollection<Resource> collResources, DataTypeReference reference, Culture culture, IWorkState state)
        {
            ReadOnlyCollection<DataTypeReference> listReferences;
            ReadOnlyCollection<ReadOnlyCollection<double>> listNormalized;
            VectorDifferenceUtility.GenerateVersionDifferences(reference, collResources, culture, state, out listReferences, out listNormalized);

            // Each normalized row gets an extra leading 0 value.
            listNormalized = listNormalized.Select(row => row.Prepend(0).ToList().AsReadOnly()).UntilCanceled(state).ToList().AsReadOnly();

            DataTypeReference prevReference = null;
            List<RiverGraphLabel> listLabel = new List<RiverGraphLabel>();
            int iCount = 0;
            int iVerseCount = 0;
            // True when the reference spans more than one chapter; labels then mark chapter
            // changes, otherwise they mark every fifth verse.
            bool flagBibleChapters = reference is BibleReference && ((BibleReference)reference).FirstChapter != ((BibleReference)reference).LastChapter;

            foreach (DataTypeReference currentReference in listReferences)
            {
                if (state.Canceled)
                {
                    return null;
                }


                var bibleReference = currentReference as BibleReference;

                // The first entry is always labelled; non-Bible references are labelled every
                // fifth entry.
                bool flag = (iCount == 0 || (bibleReference == null && iCount % 5 == 0));

                DataTypeReference dataTypeReferenceClone = currentReference;

                if (bibleReference != null)
                {
                    if (flagBibleChapters)
                    {
                        // Compared with the last labelled reference; since every chapter change is
                        // labelled, that reference tracks the current chapter, and the label shows
                        // the chapter.
                        flag = flag || (prevReference is BibleReference && ((BibleReference)prevReference).FirstChapter != bibleReference.FirstChapter);
                        if (flag)
                            dataTypeReferenceClone = bibleReference.FirstChapter;
                    }
                    else
                    {
                        // For the first verse, count its position by walking from the chapter's
                        // first verse: a start at verse 3 walks 1, 2, 3 and gives 3, so the
                        // following verse 5 gets the next label. The null check ends the walk if
                        // the chain runs out.
                        if (iVerseCount == 0)
                        {
                            iVerseCount = 1;

                            BibleReference verseCurrent = bibleReference.FirstVerse.FirstChapter.FirstVerse;
                            BibleReference verseLast = bibleReference.FirstVerse;

                            while (verseCurrent != verseLast && verseCurrent != null)
                            {
                                verseCurrent = verseCurrent.NextVerse;
                                ++iVerseCount;
                            }
                        }
                        else
                        {
                            ++iVerseCount;
                        }
                        flag = flag || (iVerseCount % 5 == 0);
                    }
                }

                // Unlabelled entries get an empty label so listLabel stays index-aligned with
                // listReferences; labels render relative to the previous labelled reference.
                listLabel.Add(flag ? new RiverGraphLabel(dataTypeReferenceClone.RenderCurrentCulture(DataTypeRenderStyle.ShortAbbreviation, prevReference)) : new RiverGraphLabel(String.Empty));

                iCount++;

                // prevReference advances only on labelled entries.
                if (flag)
                    prevReference = currentReference;
            }

            // Checked again because cancellation may arrive after the last loop iteration.
            if (state.Canceled)
            {
                return null;
            }

            return new RiverGraphViewModel(listLabel, listNormalized);
        }

        #region Fields

        private readonly ResourceLists m_resourceLists;
		private readonly ResourceListProviderManager m_managerResourceLists;
		private readonly ResourceListServices m_servicesResourceLists;

		private readonly LibraryCatalog m_libraryCatalog;
        private readonly ResourceManager m_resourceManager;
		private readonly VersifiedResourceManager m_resourceManagerVersified;
		private readonly LibraryIndex m_libraryIndex;
		private readonly KeyLinkManager m_keyLinkManager;

		/// <summary>
		/// Results published to the view by DoWork and reset by Clear.
		/// </summary>
		private DistanceMatrix<VectorResourceTipLabel> m_matrix;
        private RiverGraphViewModel m_modelRiverGraph;
        private GenericViewModelWithBitmap m_modelWithBitmapVectorDifference2D;
        private GenericViewModelWithBitmap m_modelWithBitmapVectorDifference3D;

        private List<TupleStruct<double, int>> m_listtuplePairPercentages;
		private DisplayDimensions m_displayDimensions;
		private bool m_bAnimated;

		/// <summary>
		/// Exists only between OnSettingsOpen and OnSettingsClose.
		/// </summary>
		private Scope m_scopeRefreshSettings;

		private AsyncWorkToken m_tokenUpdateResourceProviders;
		private ResourcePickerViewModel m_modelResourcePicker;

		/// <summary>
		/// The current provider: used by DoWork, saved by OnSave and updated from the picker.
		/// </summary>
		private ResourceListProvider m_provider;

		#endregion
	}
}
