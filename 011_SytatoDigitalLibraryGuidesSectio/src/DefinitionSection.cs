/*
 * Finds a dictionary definition for a word key and shows it in a guide panel: the first key-link
 * destination becomes the main article excerpt, and further destinations become a list of links to
 * other dictionaries. Loading runs in DoWork as a sequence of AsyncActions. Catalog and text reads
 * happen on the thread pool, and every property assignment happens after switching back to the
 * sync context. The chosen resource collection in m_infoCollection is shared by the drop-down
 * selector callbacks, the query, XML save and load, and copying. CanContinue links the two loading
 * modes: a first pass shows a capped list and sets it when more links remain, and FindMore then
 * reruns DoWork to append the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DigitalLibrary.Controls;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.RichText.Filters;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Threading;
using Sytato.Utility.To;
using Sytato.Utility.ViewModels;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;
using Sytato.Utility.Xml;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// -------------------------------------------------------------------------------------------
	/// <summary>
	/// The section of a guide that finds and displays a definition
	/// </summary>
	/// -------------------------------------------------------------------------------------------
	[ObjectiveCVisible]
	public sealed class DefinitionSection : GuideSection
	{
		#region Constructors

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the DefinitionSection class.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public DefinitionSection(
			ResourceCollectionManager resourceCollectionManager,
			LibraryCatalog libraryCatalog,
			KeyLinkManager keyLinkManager
			)
		{
			// The dependencies are checked before the selector is built. The selector is handed
			// GetSelectedResources and SetCollection as callbacks, so the drop-down reads and
			// writes m_infoCollection through this section.
			resourceCollectionManager.VerifyNotNull("resourceCollectionManager");
			libraryCatalog.VerifyNotNull("libraryCatalog");
			keyLinkManager.VerifyNotNull("keyLinkManager");

			m_collectionSelector = new CollectionResourceListProviderSelectorViewModel(
				resourceCollectionManager,
				libraryCatalog,
				GetSelectedResources,
				SetCollection,
				OurResources.CollectionsSelectorAllResources);

			m_resourceCollectionManager = resourceCollectionManager;
			m_keyLinkManager = keyLinkManager;
			m_libraryCatalog = libraryCatalog;
		}

		#endregion

		#region Public Properties - Overridden from GuideSection

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets a unique name for the type of section.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override string Name
		{
			get { return "Definition"; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the title of this section.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override string Title
		{
			get { return OurResources.GuidePanelDefinitionSectionTitle; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the description of this section.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override string Description
		{
			get { return OurResources.GuidePanelDefinitionSectionDescription; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the title of this section for sorting.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override string SortTitle
		{
			get { return OurResources.GuidePanelDefinitionSectionTitle; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the guide key kind.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override GuideKeyKind Kind
		{
			// DoWork casts Key to WordGuideKey, so this section depends on being given word keys.
			get { return GuideKeyKind.Word; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the version.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override int Version
		{
			get { return 1; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets a value indicating whether this section has settings.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override bool HasSettings
		{
			// The settings UI is the collection selector; OnSettingsOpen and OnSettingsClose
			// refresh the content when the selection changes.
			get { return true; }
		}

		#endregion

		#region Public Properties

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the content of the article.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public IEnumerable<RichTextElement> RichTextContent
		{
			get
			{
				// Every accessor calls VerifyAccess. DoWork switches to the sync context before it
				// assigns any of these properties.
				VerifyAccess();
				return m_seqContent;
			}
			private set
			{
				VerifyAccess();
				// SetPropertyField stores the value and reports the change under the matching
				// static property name.
				SetPropertyField(RichTextContentProperty, value, ref m_seqContent);
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the title of the resource.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public string ResourceTitle
		{
			get
			{
				VerifyAccess();
				return m_strResourceTitle;
			}
			private set
			{
				VerifyAccess();
				SetPropertyField(ResourceTitleProperty, value, ref m_strResourceTitle);
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the resource milestone range.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public ResourceLink ResourceLink
		{
			get
			{
				VerifyAccess();
				return m_resourceLink;
			}
			private set
			{
				VerifyAccess();
				SetPropertyField(ResourceLinkProperty, value, ref m_resourceLink);
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets or sets a value indicating whether the article fits.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool ArticleFits
		{
			get
			{
				VerifyAccess();
				return m_bArticleFits;
			}
			private set
			{
				VerifyAccess();
				SetPropertyField(ArticleFitsProperty, value, ref m_bArticleFits);
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Gets a collection of references to other articles.
		/// </summary>
		// --------------------------------------------------------------------------
		public ResourceLinkCollection ResourceLinkCollection
		{
			get
			{
				VerifyAccess();
				return m_articleLinkCollection;
			}
			private set
			{
				VerifyAccess();
				SetPropertyField(ResourceLinkCollectionProperty, value, ref m_articleLinkCollection);
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the title of the selected collection.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public string SelectedCollectionTitle
		{
			get
			{
				VerifyAccess();
				// A null collection means all resources, so the fallback title is the same label
				// the selector and GetSelectedResources use for that case.
				return (m_infoCollection != null) ? m_infoCollection.Title : OurResources.CollectionsSelectorAllResources;
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the collection selector.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public CollectionResourceListProviderSelectorViewModel CollectionSelector
		{
			get
			{
				VerifyAccess();
				return m_collectionSelector;
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Gets the maximum number of articles that should appear in the
		/// definition section before scrolling is made available.
		/// </summary>
		// --------------------------------------------------------------------------
		public int SmallCollectionSize
		{
			// This caps how many extra links the first pass adds; DoWork sets CanContinue when
			// more are available than this.
			get { return c_nSmallCollectionSize; }
		}

		#endregion

		#region Public Overrides - Overridden from GuideSection

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Determines whether this section has the resources it requires.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog,
			ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
		{
			// Only the available resource types are checked; the section needs at least one
			// dictionary-type resource.
			return availableResourceTypes.Contains("text.monograph.dictionary");
		}

		#endregion

		#region Protected Methods - Overridden from GuideSection

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Export this <see cref="GuideSection"/> to a sequence of <see cref="RichTextElement"/>s.
		/// <seealso cref="GuideSection.ExportToRichText"/>
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			// The export is a heading, then one table row with two cells, then optional notes.
			// Each element is opened inside a using scope, and the nesting of those scopes
			// determines where each element closes.
			List<RichTextElement> listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			using (RichTextUtility.AddScopedElement(listElements, new RichTextTable()))
			using (RichTextUtility.AddScopedElement(listElements, new RichTextTableRow { KeepRowsTogether = true }))
			{
				// The left cell holds the main article: a paragraph linking the resource title to
				// the article position, followed by the excerpt.
				using (RichTextUtility.AddScopedElement(listElements, new RichTextTableCell
				{
					VerticalAlignment = RichTextVerticalAlignment.Top,
					Padding = new RichTextFrameThickness(8, 8, 8, 8)
				}))
				{
					// This reads ResourceLink and, further down, ResourceLinkCollection. Both are
					// set only after DoWork has found a destination, and both are null after
					// Clear.
					using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
					using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
					{
						ResourceId = ResourceLink.ResourceId,
						Position = ResourceLink.ArticlePosition.SaveToString()
					}))
						listElements.Add(new RichTextRun { Text = ResourceTitle });

					// The excerpt is wrapped in a new paragraph here, so the filter strips its
					// leading paragraph start and that start's matching end to avoid nesting one
					// paragraph directly inside another.
					RichTextStripStartAndMatchingEndFilter<RichTextParagraph> filter = new RichTextStripStartAndMatchingEndFilter<RichTextParagraph>();
					using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
						listElements.AddRange(filter.Execute(RichTextContent));
				}

				// The right cell has only a left border, which separates the list of other
				// dictionary entries from the main article.
				using (RichTextUtility.AddScopedElement(listElements, new RichTextTableCell
				{
					VerticalAlignment = RichTextVerticalAlignment.Top,
					Padding = new RichTextFrameThickness(8, 8, 8, 8),
					BorderThickness = new RichTextFrameThickness(0.5, 0, 0, 0)
				}))
				{
					// Each extra destination becomes its own paragraph, containing a link that
					// shows its formatted title.
					foreach (ResourceLink link in ResourceLinkCollection.Items)
					{
						using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
						using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
						{
							ResourceId = link.ResourceId,
							Position = link.ArticlePosition.SaveToString()
						}))
							listElements.Add(new RichTextRun { Text = link.ResourceTitle });
					}
				}
			}

			// Notes are appended after the table only when the section has them.
			if (Notes != null)
				listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return listElements;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Find more resources of the same type as the primary resource
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override void FindMore()
		{
			// FindMore reuses DoWork. It is offered when CanContinue is true, so DoWork runs in
			// load-all mode, keeping the current article and appending the remaining links.
			DispatcherAsyncWorker.Start(Parent.WorkGroup, DoWork(this));
		}
		#endregion

		#region Protected Methods - Overide for clone
		// --------------------------------------------------------------------------
		/// <summary>
		/// Initializes from key.
		/// </summary>
		/// <param name="key">The key.</param>
		// --------------------------------------------------------------------------
		protected override void InitializeFromKey(GuideKey key)
		{
			// Dropping the link list on a new key keeps links found for the previous word from
			// carrying over.
			ResourceLinkCollection = null;
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Initializes from XML.
		/// </summary>
		/// <param name="reader">The reader.</param>
		// --------------------------------------------------------------------------
		protected override void InitializeFromXml(XmlReader reader)
		{
			// This reads one node and parses it as the settings element. Only the
			// selected-collection child is used; saved links are not restored here.
			if (reader.Read())
			{
				XElement element = (XElement)XNode.ReadFrom(reader);
				// If the element is missing the result is null, and the collection is left
				// unchanged, which by default means all resources.
				string strSelectedCollection = element.Element(c_strSelectedCollection).IfNotNull(elemSelectedCollection => elemSelectedCollection.Value);
				if (strSelectedCollection != null)
					SetCollection(m_resourceCollectionManager.GetResourceCollection(strSelectedCollection, false));
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called when copying the section.
		/// </summary>
		/// <returns>The new copy of the section.</returns>
		// --------------------------------------------------------------------------
		protected override GuideSection OnCopy()
		{
			// A copy shares the services and the collection selection, but none of the loaded
			// content, which the copy loads again itself.
			return new DefinitionSection(m_resourceCollectionManager, m_libraryCatalog, m_keyLinkManager)
			{
				m_infoCollection = m_infoCollection,
			};
		}
		#endregion

		#region Private Event Handlers

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called when the setting dialog box is opened
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override void OnSettingsOpen()
		{
			// The collection at the moment the dialog opens is captured so it can be compared when
			// the scope is disposed in OnSettingsClose.
			ResourceCollectionInfo previousCollection = m_infoCollection;

			m_scopeCollectionSelectionActivation = Scope.Create(() =>
			{
				// Collections are compared by Name, with null standing for all resources. Going
				// from null to a named collection refreshes; reselecting a collection with the
				// same name does not. Nothing refreshes without a key.
				if (Key != null && m_infoCollection.IfNotNull(x => x.Name) != previousCollection.IfNotNull(x => x.Name))
					RefreshBehavior.TryExecute();
			});
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called when the setting dialog box is closed
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override void OnSettingsClose()
		{
			// Disposing the scope created in OnSettingsOpen is what runs its refresh check when
			// the dialog closes.
			DisposableUtility.Dispose(ref m_scopeCollectionSelectionActivation);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Called to save the settings for this section.
		/// </summary>
		/// <param name="writer">The writer to which to save the settings.</param>
		/// <param name="options">The options to pass to the function.</param>
		// --------------------------------------------------------------------------
		protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
		{
			// Links are written only for a plain save. Each link records its resource id, first
			// and last milestones, and starred flag in invariant culture.
			if (options == GuideSectionXmlOptions.None && ResourceLinkCollection != null)
			{
				using (XmlWriterUtility.WriteScopedElement(writer, c_strLinks))
				{
					foreach (ResourceLink refer in ResourceLinkCollection.Items)
					{
						XmlWriterUtility.WriteElement(writer, c_strLink,
							c_strResource, refer.Range.Resource.ResourceId,
							c_strStart, refer.Range.First.SaveToString(),
							c_strEnd, refer.Range.Last.SaveToString(),
							c_strRating, refer.IsStarred.ToString(CultureInfo.InvariantCulture));
					}
				}
			}

			// The selected collection is saved for plain and enhanced-view saves; with any other
			// option nothing is written. A null collection writes no element, which loads back as
			// all resources.
			if (options == GuideSectionXmlOptions.None || options == GuideSectionXmlOptions.EnhancedView)
			{
				if (m_infoCollection != null)
					XmlWriterUtility.WriteElement(writer, c_strSelectedCollection, m_infoCollection.Name);
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Clears this instance.
		/// </summary>
		// --------------------------------------------------------------------------
		protected override void Clear()
		{
			// Resetting CanContinue to false makes the next DoWork start a fresh first pass
			// instead of appending.
			ArticleFits = false;
			CanContinue = false;
			HasContent = false;
			ResourceTitle = null;
			ResourceLink = null;
			ResourceLinkCollection = null;
			RichTextContent = null;
		}

		/// <summary>
		/// Gets whether this instance supports the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>True if it supports; otherwise false.</returns>
		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// The regex matches strings made up entirely of one or more punctuation characters. So
			// "..." is rejected, "a." is accepted, and an empty word is accepted because + needs
			// at least one character.
			return (key.Word != null) && !s_rePunctuation.IsMatch(key.Word);
		}
		#endregion

		#region Private Methods

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called when we should start working.
		/// Populate the guide panel with new information based on the current context/key
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			// OnStartWork and FindMore share DoWork. Which mode runs is decided solely by
			// CanContinue at the moment DoWork starts.
			return DoWork(this);
		}

		/// <summary>
		/// Each yield hands control to the async worker. SwitchToThreadPool comes before catalog
		/// and text reads, SwitchToSyncContext before touching section properties, and AllowCancel
		/// marks points where the work may be cancelled.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(DefinitionSection section)
		{
			// The working scope spans the whole run, including the early exit when no destinations
			// are found.
			using (var _ = section.StartWorking())
			{
				//create list of existing
				bool bLoadAll = section.CanContinue;
				// A first pass starts a new link list. A continuation keeps the existing list and
				// adds to it.
				if (!bLoadAll)
				{
					section.ResourceLinkCollection = new ResourceLinkCollection();
				}
				string strWord = ((WordGuideKey)section.Key).Word;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				KeyLinkManager keyLinkManager = section.m_keyLinkManager;
				// The existing ranges, collection and main range are read on the sync context
				// before switching to the pool. They are later used to exclude entries that are
				// already shown.
				IList<ResourceMilestoneRange> listExisting = section.ResourceLinkCollection.Items.Select(link => link.Range).ToList();
				ResourceCollectionInfo infoCollection = section.m_infoCollection ?? ResourceCollectionInfo.AllResources;
				ResourceMilestoneRange rangeOriginal = section.ResourceLink.IfNotNull(x => x.Range);

				yield return AsyncActions.SwitchToThreadPool;

				var query = new KeyLinkQuery(strWord, Culture.Current.LanguageName)
				{
					ResultLimit = bLoadAll ? null : (int?)7
				};
				// The query is restricted to a collection only when a specific one is selected;
				// all resources needs no filter.
				if (infoCollection != ResourceCollectionInfo.AllResources)
				{
					query.ResourceLimit = new ResourceFilter
					{
						IncludeRules = new ResourceFilterRules
						{
							ResourceCollections = infoCollection.Enumerate()
						}
					};
				}

				yield return AsyncActions.AllowCancel;
				// This lookup runs synchronously on the pool thread, tied to the current work
				// item.
				ReadOnlyCollection<ResourceMilestoneRange> rgDestination = keyLinkManager.GetKeyLinkDestinations(AsyncWorkItem.Current, query);

				//return first destination
				yield return AsyncActions.AllowCancel;

				// The loop always breaks after one iteration, so it acts as an if. With no
				// destinations, the section keeps its cleared state and CanContinue is not
				// touched.
				while (rgDestination.Count > 0)
				{
					if (!bLoadAll)
					{
						// The first destination becomes the main article, and replacing
						// rangeOriginal makes sure it is excluded from the link list below.
						ResourceMilestoneRange range = rgDestination[0];
						rangeOriginal = range;
						ResourceInfo? info = libraryCatalog.GetResourceInfo(range.Resource.ResourceId,
							ResourceFieldSet.Title);
						// If the catalog has no info for the resource, the resource id is shown as
						// the title.
						string strTitle = info.HasValue ? info.Value.Title : range.Resource.ResourceId;
						// textRange starts at the first milestone, is moved 300 characters
						// forward, and is expanded to whole words. textRange2 covers the full
						// article from the first to the last milestone. If the capped range ends
						// first, the excerpt is cut and ArticleFits is false; otherwise the whole
						// article is used.
						ResourceTextRange textRange = range.First.TextRange.To(
							tr => (tr.Start).Union(tr.Start.Move(ResourceTextUnit.Character, c_nMaxCharacterCount)))
							.Expand(ResourceTextUnit.Word);
						ResourceTextRange textRange2 = range.First.TextRange.Union(range.Last.TextRange);

						bool bCut = textRange.End < textRange2.End;
						if (!bCut)
							textRange = textRange2;

						yield return AsyncActions.AllowCancel;
						ReadOnlyCollection<RichTextElement> richTextContent = textRange.GetRichTextContent(AsyncWorkItem.Current);
						yield return AsyncActions.AllowCancel;

						// The cleanup is materialized here, so the lazy trimming and font clearing
						// run on the pool thread rather than when the content is first enumerated
						// on the sync context.
						richTextContent = CleanText(richTextContent).ToList().AsReadOnly();

						yield return AsyncActions.SwitchToSyncContext;

						section.ResourceTitle = strTitle;
						section.RichTextContent = richTextContent;
						section.ArticleFits = !bCut;
						section.ResourceLink = ResourceLink.Create(range, strTitle);
						section.HasContent = true;
						yield return AsyncActions.SwitchToThreadPool;
					}
					// The remaining destinations exclude the main range and any range already
					// listed, and Except also drops duplicates. On a continuation, rangeOriginal
					// comes from the ResourceLink set by the earlier pass.
					var seqExisting = rgDestination.Except(rangeOriginal.Enumerate()).Where(range => !listExisting.Contains(range));
					var listExistingAvailable = seqExisting.ToList();

					// The cap is five on a first pass and effectively unlimited on a continuation.
					int cMax = (bLoadAll ? Int32.MaxValue : c_nSmallCollectionSize);
					foreach (ResourceMilestoneRange range in listExistingAvailable.Take(cMax))
					{
						// The display name prefers the abbreviated title, then a simulated
						// abbreviation of the full title, then the resource id. It is then
						// formatted together with the range as "{0} | {1}".
						ResourceInfo? info = libraryCatalog.GetResourceInfo(range.Resource.ResourceId, ResourceFieldSet.AbbreviatedTitle | ResourceFieldSet.Title);
						string strExtraTitle = range.Resource.ResourceId;
						if (info != null)
							strExtraTitle = info.Value.AbbreviatedTitle.NullIfEmpty() ?? info.Value.Title.SimulateAbbreviatedTitleIfNecessary();

						// Each link is added separately on the sync context, so the list fills in
						// as entries are resolved.
						yield return AsyncActions.SwitchToSyncContext;
						section.ResourceLinkCollection.Add(ResourceLink.Create(range, Culture.Current.Format(c_strExtraTitleFormat, strExtraTitle, range)));
						yield return AsyncActions.SwitchToThreadPool;
					}
					yield return AsyncActions.SwitchToSyncContext;
					// CanContinue is true only when more links are available than were shown. In
					// load-all mode cMax is Int32.MaxValue, so it ends false.
					section.CanContinue = listExistingAvailable.Count > cMax;

					break;
				}
			}
		}

		/// <summary>
		/// Cleans the text retrieved from the resource. This skips leading empty or hidden
		/// paragraphs and clears the font family and size.
		/// </summary>
		/// <param name="seqRichText">The original rich text that needs to be cleaned.</param>
		/// <returns>The cleaned rich text</returns>
		private static IEnumerable<RichTextElement> CleanText(IEnumerable<RichTextElement> seqRichText)
		{
			// Font family and size are cleared on the content elements themselves, so the
			// retrieved elements are changed in place rather than copied.
			foreach (RichTextElement element in TrimRichText(seqRichText))
			{
				RichTextContent content = element as RichTextContent;
				if (content != null)
				{
					content.FontFamily = null;
					content.FontSize = null;
				}
				yield return element;
			}
		}

		/// <summary>
		/// This skips leading paragraphs that are blank or hidden, then passes everything through
		/// once the first kept paragraph has closed. It returns a non-generic IEnumerable, and
		/// CleanText's typed foreach casts each item back to RichTextElement. bEnumParagraph is
		/// null outside a paragraph, false while the current paragraph is undecided, and true once
		/// it has been kept. listRichText buffers the current paragraph's elements until that
		/// decision is made.
		/// </summary>
		private static IEnumerable TrimRichText(IEnumerable<RichTextElement> text)
		{
			var listRichText = new List<RichTextElement>();
			bool? bEnumParagraph = default(bool?);
			int nParagraphDepth = 0;
			bool bProcessedParagraph = false;
			bool bIgnoreParagraph = false;
			foreach (RichTextElement element in text)
			{
				if (bProcessedParagraph)
				{
					yield return element;
					continue;
				}

				// The paragraph's own start is not counted in the depth, while starts nested
				// inside it are. So the depth going below zero marks the paragraph's own end: at
				// that point state resets, and if the paragraph was kept, pass-through mode
				// begins.
				if (element.IsEnd)
				{
					if (!bIgnoreParagraph && bEnumParagraph.HasValue && bEnumParagraph.Value)
						yield return element;
					nParagraphDepth--;
					if (nParagraphDepth < 0)
					{
						if (bEnumParagraph.HasValue && bEnumParagraph.Value)
							bProcessedParagraph = true;
						bIgnoreParagraph = false;
						nParagraphDepth = 0;
						bEnumParagraph = null;
						listRichText.Clear();
					}
					continue;
				}

				// Elements are buffered even before a paragraph has been decided, so that the
				// paragraph start and any earlier runs can be emitted together once text turns up.
				listRichText.Add(element);
				if (!bIgnoreParagraph && bEnumParagraph.HasValue)
				{
					if (bEnumParagraph.Value)
						yield return element;
					else
					{
						if (element.IsStart)
							nParagraphDepth++;

						var run = element as RichTextRun;
						if (run != null)
						{
							// Whitespace-only runs do not count as text. The first run with real
							// text marks the paragraph as kept and flushes the buffer, which
							// includes the paragraph start.
							if ((run.Text != null) && (run.Text.Trim().Length > 0))
							{
								bEnumParagraph = true;
								foreach (RichTextElement el in listRichText)
									yield return el;
							}
						}
					}
				}

				// A paragraph start makes the paragraph undecided. If its font color has an alpha
				// of 0, it is marked hidden, and none of its elements or its end are emitted.
				var paragraph = element as RichTextParagraph;
				if (paragraph != null)
				{
					bEnumParagraph = false;
					if (!bProcessedParagraph)
					{
						if (paragraph.FontColor != null)
						{
							if (paragraph.FontColor.Value.A == 0)
								bIgnoreParagraph = true;
						}
					}
				}
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called whenever we're looking for a collection to send to the drop down
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private ResourceListProvider GetSelectedResources()
		{
			// With no collection selected, the selector is given the all-resources provider, using
			// the same label as SelectedCollectionTitle.
			return m_infoCollection.IfNotNull(info => new ResourceListCollectionProvider(info, m_libraryCatalog))
				?? new ResourceListAllProvider(OurResources.CollectionsSelectorAllResources);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called when a collection is selected from the drop down
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private void SetCollection(ResourceCollectionInfo info)
		{
			m_infoCollection = info;
			// Only the title notification is raised here. Reloading the content for the new
			// collection happens when the settings scope is disposed.
			RaisePropertyChanged(SelectedCollectionTitleProperty);
		}
		#endregion

		#region Static data

		/// <summary>The name of the <see cref="RichTextContent"/> property</summary>
		public static readonly string RichTextContentProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, IEnumerable<RichTextElement>>(x => x.RichTextContent);
		/// <summary>The name of the <see cref="ResourceTitle"/> property</summary>
		public static readonly string ResourceTitleProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, string>(x => x.ResourceTitle);
		/// <summary>The name of the <see cref="ResourceLink"/> property</summary>
		public static readonly string ResourceLinkProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, ResourceLink>(x => x.ResourceLink);
		/// <summary>The name of the <see cref="ArticleFits"/> property</summary>
		public static readonly string ArticleFitsProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, bool>(x => x.ArticleFits);
		/// <summary>The name of the <see cref="ResourceLinkCollection"/> property</summary>
		public static readonly string ResourceLinkCollectionProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, ResourceLinkCollection>(x => x.ResourceLinkCollection);
		/// <summary>The name of the <see cref="SelectedCollectionTitle"/> property</summary>
		public static readonly string SelectedCollectionTitleProperty =
			ExpressionUtility.GetPropertyName<DefinitionSection, String>(x => x.SelectedCollectionTitle);

		/// <summary>
		/// The ^ and $ anchors make this match only whole strings made of Unicode punctuation.
		/// </summary>
		static readonly Regex s_rePunctuation = new Regex(@"^\p{P}+$");

		/// <summary>
		/// This is the number of characters the excerpt start is moved forward before being
		/// expanded to word boundaries.
		/// </summary>
		const int c_nMaxCharacterCount = 300;
		const int c_nSmallCollectionSize = 5;
		const string c_strLinks = "links";
		const string c_strLink = "link";
		const string c_strStart = "start";
		const string c_strEnd = "end";
		const string c_strSelectedCollection = "selected-collection";
		const string c_strResource = "resource";
		const string c_strRating = "rating";
		/// <summary>
		/// {0} is the resource's display name and {1} is the destination range, formatted with the
		/// current culture.
		/// </summary>
		private const string c_strExtraTitleFormat = "{0} | {1}";
		#endregion

		#region Data members
		/// <summary>
		/// These services are kept so that OnCopy can build an equivalent section and DoWork can
		/// query from the pool thread.
		/// </summary>
		private readonly ResourceCollectionManager m_resourceCollectionManager;
		private readonly KeyLinkManager m_keyLinkManager;
		private readonly LibraryCatalog m_libraryCatalog;

		private readonly CollectionResourceListProviderSelectorViewModel m_collectionSelector;
		private string m_strResourceTitle;
		private IEnumerable<RichTextElement> m_seqContent;
		private bool m_bArticleFits;
		private ResourceLink m_resourceLink;
		private ResourceLinkCollection m_articleLinkCollection;
		/// <summary>
		/// This holds a value only between OnSettingsOpen and OnSettingsClose.
		/// </summary>
		private Scope m_scopeCollectionSelectionActivation;
		/// <summary>
		/// Null means all resources. It is written by SetCollection and OnCopy, read by DoWork,
		/// persisted by OnSave and restored by InitializeFromXml.
		/// </summary>
		private ResourceCollectionInfo m_infoCollection;
		#endregion
	}
}
