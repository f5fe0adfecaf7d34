using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.RichText;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.RichText.Conversions;
using Sytato.RichText.Filters;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Represents a guide section.
	/// </summary>
	[ObjectiveCVisible]
	public sealed partial class CrossReferencesSection : GuideSection
	{
		/// <summary>
		/// Maximum number of reference links to generate.
		/// </summary>
		private const int c_nMaxItems = 5;

		/// <summary>
		/// Links element name.
		/// </summary>
		private const string c_strLinks = "links";

		/// <summary>
		/// Name of the <see cref="ResourceLinkCollection"/> property.
		/// </summary>
		public static readonly string ResourceLinkCollectionProperty = ExpressionUtility.GetPropertyName(
			(CrossReferencesSection s) => s.ResourceLinkCollection);

		/// <summary>
		/// Name of the <see cref="CrossReferencedVerses"/> property.
		/// </summary>
		public static readonly string CrossReferencedVersesProperty = ExpressionUtility.GetPropertyName(
			(CrossReferencesSection s) => s.CrossReferencedVerses);

		/// <summary>
		/// <see cref="RichTextToPlainTextSettings"/> used to convert verse text to plain text.
		/// </summary>
		private static readonly RichTextToPlainTextSettings s_richTextToPlainTextSettings = new RichTextToPlainTextSettings()
		{
			NewLinesAsSpaces = true
		};

		/// <summary>
		/// <see cref="ResourceRichTextSettings"/> used to read verse text.
		/// </summary>
		private static readonly ResourceRichTextSettings s_richTextSettings = new ResourceRichTextSettings()
		{
			ExcludeAlternateText = true,
			ExcludeLinks = true,
			ExcludeMilestones = true,
			LineBreak = new List<RichTextElement> { new RichTextRun() { Text = string.Empty } }.AsReadOnly()
		};

		/// <summary>
		/// Used to open resources.
		/// </summary>
		private readonly ResourceManager m_resourceManager;

		/// <summary>
		/// Used to query library catalog.
		/// </summary>
		private readonly LibraryCatalog m_libraryCatalog;

		/// <summary>
		/// Used to find possible links based on found key.
		/// </summary>
		private readonly KeyLinkManager m_keyLinkManager;

		/// <summary>
		/// Resource lists used to filter resources.
		/// </summary>
		private readonly ResourceLists m_resourceLists;

		/// <summary>
		/// The links in the collection, sorted by priority.
		/// </summary>
		private ResourceLinkCollection m_articleLinkCollection;

		/// <summary>
		/// Passage verses associated with the section.
		/// </summary>
		private ReadOnlyCollection<RichTextElement> m_verses;

		/// <summary>
		/// Expandable ranges.
		/// </summary>
		private ReadOnlyCollection<RatedRange> m_savedRanges;

		/// <summary>
		/// Initializes a new instance of the <see cref="CrossReferencesSection"/> class.
		/// </summary>
		public CrossReferencesSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager, ResourceLists resourceLists)
		{
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");

			if (libraryCatalog == null)
				throw new ArgumentNullException("libraryCatalog");

			if (keyLinkManager == null)
				throw new ArgumentNullException("keyLinkManager");

			if (resourceLists == null)
				throw new ArgumentNullException("resourceLists");

			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
			m_keyLinkManager = keyLinkManager;
			m_resourceLists = resourceLists;

			// Clear runs in the constructor so a new section starts with no links and an empty,
			// non-null verse list.
			Clear();
		}

		/// <summary>
		/// Gets the unique name of the section.
		/// </summary>
		public override string Name { get { return "CrossReferences"; } }

		/// <summary>
		/// Gets the display title of the section.
		/// </summary>
		public override string Title { get { return OurResources.CrossReferencesSectionTitle; } }

		/// <summary>
		/// Gets a description of the section.
		/// </summary>
		public override string Description { get { return OurResources.CrossReferencesSectionDescription; } }

		/// <summary>
		/// Gets the title to use for sorting.
		/// </summary>
		public override string SortTitle { get { return "Cross References"; } }

		/// <summary>
		/// Gets the kind of guide this section is supported on.
		/// </summary>
		public override GuideKeyKind Kind { get { return GuideKeyKind.Default; } }

		/// <summary>
		/// Gets the version of the guide section instance.
		/// </summary>
		public override Int32 Version { get { return 1; } }

		public ResourceLinkCollection ResourceLinkCollection
		{
			get { return m_articleLinkCollection; }
			private set
			{
				// The handler is removed from the old collection before replacing it, so a
				// discarded collection cannot still raise NeedsSaving on this section.
				if (m_articleLinkCollection != null)
					m_articleLinkCollection.PropertyChanged -= ResourceLinkCollection_PropertyChanged;

				SetPropertyField(ResourceLinkCollectionProperty, value, ref m_articleLinkCollection);

				if (m_articleLinkCollection != null)
					m_articleLinkCollection.PropertyChanged += ResourceLinkCollection_PropertyChanged;
			}
		}

		/// <summary>
		/// Gets the cross reference verses.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> CrossReferencedVerses
		{
			get { return m_verses; }
			private set
			{
				// The verses are raised through property change notification, so setting them is
				// restricted to the owning thread.
				VerifyAccess();
				SetPropertyField(CrossReferencedVersesProperty, value, ref m_verses);
			}
		}

		/// <summary>
		/// Loads the guide section's additional data from an XML element.
		/// </summary>
		/// <param name="reader">The XML reader.</param>
		protected override void InitializeFromXml(XmlReader reader)
		{
			if (reader.Read())
			{
				// The reader is positioned on the section content first, then the whole element is
				// read so the links child can be found.
				XElement xeSection = (XElement) XNode.ReadFrom(reader);
				XElement xeLinks = xeSection.Element(c_strLinks);

				// A section saved without links leaves m_savedRanges null instead of keeping
				// ranges from an earlier load.
				if (xeLinks != null)
					m_savedRanges = RatedRange.CreateFromXml(xeLinks);
				else
					m_savedRanges = null;
			}
		}

		/// <summary>
		/// Implements section copying.
		/// </summary>
		/// <returns>A copy of the section.</returns>
		protected override GuideSection OnCopy()
		{
			// The copy gets the same shared services but none of the loaded links, verses or saved
			// ranges.
			return new CrossReferencesSection(m_resourceManager, m_libraryCatalog, m_keyLinkManager, m_resourceLists);
		}

		/// <summary>
		/// Saves the guide section's additional data to an XML element.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		/// <param name="options">The content options.</param>
		protected override void OnSave(XmlWriter writer, GuideSectionXmlOptions options)
		{
			// Links are written only for the default content options; any other option leaves the
			// links element out.
			if (options != GuideSectionXmlOptions.None)
				return;

			//load failed or the section was never initialized 
			if (ResourceLinkCollection == null)
				return;

			// The links element name must match the one InitializeFromXml looks for, otherwise
			// saved ranges are not reloaded.
			using (writer.WriteScopedElement(c_strLinks))
				ResourceLinkCollection.SaveLinksToXml(writer);
		}

		/// <summary>
		/// Clears the data in the section, usually because the guide key has changed.
		/// </summary>
		protected override void Clear()
		{
			// Setting null through the property detaches the change handler from the old
			// collection.
			ResourceLinkCollection = null;
			CrossReferencedVerses = new List<RichTextElement>().AsReadOnly();
		}

		/// <summary>
		/// Gets the work to be performed when the guide key changes.
		/// </summary>
		/// <returns>A sequence of asynchronous actions.</returns>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			return false;
		}

		protected override bool OnSupportsKey(BibleReferenceGuideKey key)
		{
			// Only default-kind Bible reference keys are supported; word keys are never supported.
			return key.Kind == GuideKeyKind.Default;
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var richTextElementList = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			//Get the reference
			if (this.ResourceLinkCollection != null && this.ResourceLinkCollection.Items != null)
			{
				foreach (var articleLink in this.ResourceLinkCollection.Items)
				{
					//Create the group of cross-reference elements and let the scoped wrapper handle appropriate end elements
					using (RichTextUtility.AddScopedElement(richTextElementList, new RichTextParagraph
					{
						Margin = new RichTextFrameThickness(0, 2, 0, 0)
					}))
					{
						//Resource Link element
						//Create the title element
						using (RichTextUtility.AddScopedElement(richTextElementList, new RichTextResourceLink { ResourceId = articleLink.ResourceId, Position = articleLink.ResourcePosition.SaveToString() }))
						{
							richTextElementList.Add(new RichTextRun() { Text = articleLink.ResourceTitle });
						}
					}
				}

				{
					// A spaced empty paragraph separates the link titles from the verse previews.
					RichTextUtility.AddEmptyElement(richTextElementList, new RichTextParagraph
					{
						Margin = new RichTextFrameThickness(0, 8, 0, 0)
					});
					//Add the cross-referenced verses
					if (this.CrossReferencedVerses != null)
					{
						richTextElementList.AddRange(this.CrossReferencedVerses);
					}
				}
			}

			// Notes are exported even when there are no links.
			if (base.Notes != null)
			{
				// Attach notes to section
				richTextElementList.AddRange(GuideSectionExportUtility.CreateNotesSection(base.Notes));
			}

			return richTextElementList;
		}

		private void ResourceLinkCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to the collection's NeedsSaving marks the section dirty; other
			// property changes on the collection are ignored.
			if (NotifyPropertyChangedUtility.HasChanged(e, ResourceLinkCollection.NeedsSavingProperty))
				NeedsSaving = true;
		}

		private static void AddReference(IDictionary<BibleReference, int> dictReferenceCounts, BibleReference reference, BibleReference bibleReferenceGuideKey)
		{
			DataType dataType = bibleReferenceGuideKey.DataType;

			// A reference in another data type is converted to the guide key's type so equal
			// verses collapse into one dictionary key; when no conversion exists it becomes null
			// and is dropped.
			if (reference.DataType != dataType)
				reference = reference.DataType.CanConvertReferencesTo(dataType) ? (BibleReference) (DataTypeReference) DataTypeUtility.ConvertTo(reference, dataType).FirstOrDefault() : null;

			// References that lie wholly inside the guide's own passage are skipped, so the
			// passage never lists itself; a reference that only overlaps the passage is still
			// counted.
			if (reference == null || reference.FirstVerse >= bibleReferenceGuideKey.FirstVerse && reference.LastVerse <= bibleReferenceGuideKey.LastVerse)
				return;

			if (dictReferenceCounts.ContainsKey(reference))
				dictReferenceCounts[reference]++;
			else
				dictReferenceCounts.Add(reference, 1);
		}

		/// <summary>
		/// Sorts the bible references.
		/// </summary>
		/// <param name="refCount">The bible reference counts to sort.</param>
		/// <returns>A list of references sorted by priority (occurrence count and increasing verse order.)</returns>
		private static List<KeyValuePair<BibleReference, int>> Sort(Dictionary<BibleReference, int> refCount)
		{
			var sortedList = new List<KeyValuePair<BibleReference, int>>(refCount);
			sortedList.Sort((first, second) =>
			{
				// Higher counts come first (second compared to first); equal counts fall back to
				// ascending reference order, giving a stable priority order.
				int refComp = second.Value.CompareTo(first.Value);
				return refComp == 0 ? first.Key.CompareTo(second.Key) : refComp;
			});

			return sortedList;
		}

		/// <summary>
		/// Compiles a list of bible footnotes in the given resource.
		/// </summary>
		/// <param name="resource">The resource.</param>
		/// <param name="reference">The reference for which to look at footnotes.</param>
		/// <param name="state"><see cref="IWorkState"/> object to check for cancelation of operation.</param>
		/// <returns>Sequence of Bible references.</returns>
		private static IEnumerable<BibleReference> GetBibleFootnotes(Resource resource, DataTypeReference reference, IWorkState state)
		{
			if (reference == null || resource == null)
				return Enumerable.Empty<BibleReference>();

			// The footnotes are read from the milestone index that best matches the reference's
			// data type; without a usable match or conversion there is nothing to read, and an
			// empty sequence is returned.
			ResourceMilestoneIndex bestMatch = reference.DataType.FindBestMatch(resource.MilestoneIndexes, (idx) => idx.DataType);

			DataTypeReference bestFit = null;
			if (bestMatch != null)
			{
				if (reference.DataType == bestMatch.DataType)
					bestFit = reference;
				else if (reference.CanConvertTo(bestMatch.DataType))
					bestFit = reference.ConvertTo(bestMatch.DataType).FirstOrDefault();
			}

			if (bestFit == null)
				return Enumerable.Empty<BibleReference>();

			IEnumerable<RichTextElement> scopedSpans = ResourceUtility.CreateTextRangesFromReference(resource, bestFit).SelectMany((tr) => tr.GetRichTextContent(state));

			// Only crossref fields are kept, so the popup links found below are the resource's
			// cross-reference notes rather than other links in the text.
			RichTextIncludeFieldsFilter filter = new RichTextIncludeFieldsFilter { Fields = { "crossref" } };

			// Only popup links back into the same resource are followed; each target note is read
			// and its Bible references expanded to single verses.
			return from link in filter.Execute(scopedSpans).OfType<RichTextResourcePopupLink>()
				   where link.ResourceId == resource.ResourceId
				   let position = resource.LoadPosition(link.Position)
				   from bibleReference in position.DisplayArticle.TextRange.GetRichTextContent(state).OfType<RichTextReference>().SelectMany((linkReference) => ExpandBibleRanges(linkReference.Reference as BibleReference).ToList()).ToList()
				   select bibleReference;
		}

		/// <summary>
		/// Expands any bible ranges.
		/// </summary>
		private static IEnumerable<BibleReference> ExpandBibleRanges(BibleReference bibleReference)
		{
			var list = new List<BibleReference>();
			if (bibleReference == null)
				return list;

			BibleReferencePoint refPoint = bibleReference.FirstVerse;

			// Ranges are broken into single verses so that a citation of a range adds one count to
			// every verse it covers, e.g. a range of three verses yields three entries.
			list.Add(refPoint);

			// A single-verse reference returns after the first add and never calls NextVerse.
			if (bibleReference.FirstVerse != bibleReference.LastVerse)
			{
				refPoint = refPoint.NextVerse;

				while (refPoint <= bibleReference.LastVerse)
				{
					list.Add(refPoint);
					refPoint = refPoint.NextVerse;
				}
			}

			return list;
		}

		/// <summary>
		/// Creates the reference verse links.
		/// </summary>
		/// <param name="seqReferences">The sequence of references to link to.</param>
		/// <param name="keyLinkManager"><see cref="KeyLinkManager"/> used for getting associations between key and <see cref="ResourceResult"/>.</param>
		/// <param name="state"><see cref="IWorkState"/> object to check for cancelation of operation.</param>
		/// <returns>A list of <see cref="RichTextElement"/>s.</returns>
		private static List<RichTextElement> UpdateReferredVerses(IEnumerable<BibleReference> seqReferences, KeyLinkManager keyLinkManager, IWorkState state)
		{
			// Create the prioritized resource links
			return (from item in
						(from it in seqReferences.Take(c_nMaxItems)
						 select new
						 {
							 Reference = it,
							 MilestoneRange = keyLinkManager.GetPrimaryKeyLinkDestination(state, new KeyLinkQuery(it))
						 })
					where item.MilestoneRange != null && item.MilestoneRange.TextRange != null
					select CreateRichTextElement(item.Reference, item.MilestoneRange.TextRange, state)).SelectMany(x => x).ToList();
		}

		/// <summary>
		/// Creates a run of all reference links.
		/// </summary>
		private static IEnumerable<RichTextElement> CreateAllReferenceLinks(IList<KeyValuePair<BibleReference, int>> collReferenceCounts)
		{
			if (collReferenceCounts.Count <= 0)
				return ListUtility.AsReadOnly(new RichTextElement[0]);

			// Threshold is the count at the middle index of the list sorted by descending count,
			// so roughly the upper half of references is bolded; with counts 5,3,2,1 the index is
			// 2, the threshold is 2, and only the entries counted 5 and 3 become bold.
			int boldThreshhold = collReferenceCounts[collReferenceCounts.Count / 2].Value;
			BibleReference previousReference = null;

			var elements = new List<RichTextElement>
			{
				new RichTextParagraph()
			};

			// The display order is by reference rather than by priority, and previousReference is
			// captured and mutated inside the lambda, so this relies on SelectMany running each
			// item once, in order, when AddRange enumerates it.
			elements.AddRange(collReferenceCounts.OrderBy(item => item.Key).SelectMany(item =>
			{
				BibleReference bibleReference = item.Key;
				var list = new List<RichTextElement>();


				if (previousReference != null)
				{
					// References in the same book are joined with a comma and a book change starts
					// a semicolon group; the previous reference is also passed to the renderer so
					// it can shorten the text relative to it.
					if (previousReference.FirstBook == bibleReference.FirstBook)
						list.Add(new RichTextRun { Text = ", " });
					else
						list.Add(new RichTextRun { Text = "; " });
				}

				list.Add(new RichTextSpan { FontBold = item.Value > boldThreshhold });

				list.AddRange(item.Key.RenderRichTextCurrentCulture(DataTypeRenderStyle.ShortName, previousReference));

				list.Add(new RichTextEndElement());

				previousReference = item.Key;

				return list;
			}));



			elements.Add(new RichTextEndElement());

			return elements.AsReadOnly();
		}

		/// <summary>
		/// Creates rich text content for the reference.
		/// </summary>
		/// <param name="reference">The reference of the links.</param>
		/// <param name="textRange">The text of the link.</param>
		/// <param name="state"><see cref="IWorkState"/> object to check for cancelation of operation.</param>
		/// <returns>Given the reference and its content, a list of <see cref="RichTextElement"/>s.</returns>
		private static List<RichTextElement> CreateRichTextElement(DataTypeReference reference, ResourceTextRange textRange, IWorkState state)
		{
			// Only the bible field is kept so the preview holds verse text alone, flattened to one
			// line by the plain text settings.
			var f = new RichTextIncludeFieldsFilter { Fields = { "bible" } };

			string text = RichTextToPlainText.Convert(f.Execute(textRange.GetRichTextContent(s_richTextSettings, state)),
				state, s_richTextToPlainTextSettings);

			// The script detected from the text sets the paragraph direction and the run language,
			// so right-to-left scripts display correctly.
			TextScript textScript = UnicodeUtility.GetTextScriptCode(text);

			var p = new RichTextParagraph();
			if (UnicodeUtility.IsRightToLeft(textScript))
				p.FlowDirection = RichTextFlowDirection.RightToLeft;

			var list = new List<RichTextElement>();

			using (RichTextUtility.AddScopedElement(list, p))
			{
				list.AddRange(reference.RenderRichTextCurrentCulture(DataTypeRenderStyle.ShortName));

				list.Add(new RichTextRun
				{
					Text = " | " + text.Replace("\r\n", " ").Replace('\t', ' '),
					Language = UnicodeUtility.GetLanguages(textScript).FirstOrDefault()
				});
			}

			return list;
		}
	}
}
