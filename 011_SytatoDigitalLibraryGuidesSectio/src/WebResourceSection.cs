/*
 * Fetches a page of results for a Bible reference from a configured web service, transforms the
 * XML with a downloaded XSLT, and turns the output into rich text for a guide section. OnStartWork
 * runs the DoWork iterator. DoWork reads the section's state on the calling context, does the
 * downloads, transform and reference rendering on the thread pool, and then switches back to store
 * the results. Each run requests c_nCount records starting at m_nStartIndex and appends them to
 * the XML kept in m_elemRichText, so FindMore grows the list page by page until the service's
 * total count is reached; Clear resets it. On export, the PowerPointSermons resource is rearranged
 * into three-column tables, while other resources are exported as stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using Sytato.DigitalLibrary.ViewModels;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Represents a section that will display resource articles from a number of
	/// web resources, for example PowerPoint sermons.
	/// </summary>
	[ObjectiveCVisible]
	public class WebResourceSection : GuideSection
	{
		/// <summary>
		/// Page size: it is sent as %COUNT% and added to m_nStartIndex after each run.
		/// </summary>
		private const int c_nCount = 5;
		/// <summary>
		/// Number of cells per table row when PowerPoint sermons are laid out for export.
		/// </summary>
		private const int c_nPowerPointsPerRow = 3;

		public static readonly string RichTextProperty =
			ExpressionUtility.GetPropertyName<WebResourceSection, ReadOnlyCollection<RichTextElement>>(s => s.RichText);

		private static readonly Logger Log = LogManager.GetLogger("WebResourceSection");

		private readonly IHttpWebRequestFactory m_webRequestFactory;
		private readonly ImageLoader m_imageLoader;
		private readonly string m_strName;
		private readonly string m_strUrlTemplate;
		private readonly Uri m_uriXslt;
		private readonly string m_strTitle;
		private readonly string m_strDescription;
		private readonly string m_strUsername;
		private readonly string m_strPassword;
		/// <summary>
		/// Offset of the next page to request; it is zero after Clear and in a new copy.
		/// </summary>
		private int m_nStartIndex;

		private ReadOnlyCollection<RichTextElement> m_collRichText;
		/// <summary>
		/// Every page fetched so far, held as one XML tree so each run can append to it and then
		/// deserialize the whole tree again.
		/// </summary>
		private XElement m_elemRichText;

		internal WebResourceSection(
			IHttpWebRequestFactory webRequestFactory,
			ImageLoader imageLoader,
			string strName,
			string strUrlTemplate,
			Uri uriXslt,
			string strTitle,
			string strDescription,
			string strUsername,
			string strPassword)
		{
			// Username and password are the only settings not checked here; credentials are
			// attached only when both are non-empty.
			if (webRequestFactory == null)
				throw new ArgumentNullException("webRequestFactory");
			if (imageLoader == null)
				throw new ArgumentNullException("imageLoader");
			if (strName == null)
				throw new ArgumentNullException("strName");
			if (strName.Length == 0)
				throw new ArgumentException("Value must not be empty.", "strName");
			if (strUrlTemplate == null)
				throw new ArgumentNullException("strUrlTemplate");
			if (strUrlTemplate.Length == 0)
				throw new ArgumentException("Value must not be empty.", "strUrlTemplate");
			if (uriXslt == null)
				throw new ArgumentNullException("uriXslt");
			if (strTitle == null)
				throw new ArgumentNullException("strTitle");
			if (strTitle.Length == 0)
				throw new ArgumentException("Value must not be empty.", "strTitle");
			if (strDescription == null)
				throw new ArgumentNullException("strDescription");
			if (strDescription.Length == 0)
				throw new ArgumentException("Value must not be empty.", "strDescription");

			m_webRequestFactory = webRequestFactory;
			m_imageLoader = imageLoader;
			m_strName = strName;
			m_strUrlTemplate = strUrlTemplate;
			m_uriXslt = uriXslt;
			m_strTitle = strTitle;
			m_strDescription = strDescription;
			m_strUsername = strUsername;
			m_strPassword = strPassword;
		}

		/// <summary>
		/// Retrieves the name of the web resource this section uses.
		/// </summary>
		public
		override string Name
		{
			get { return m_strName; }
		}

		/// <summary>
		/// Retrieves the section's template location.
		/// </summary>
		public
		override string TemplateName
		{
			get { return "WebResource"; }
		}

		/// <summary>
		/// Retrieves the section's title.
		/// </summary>
		public
		override string Title
		{
			get { return m_strTitle; }
		}

		/// <summary>
		/// Retrieves the section's description.
		/// </summary>
		public
		override string Description
		{
			get { return m_strDescription; }
		}

		/// <summary>
		/// Retrieves the title that should be used for sorting.
		/// </summary>
		public
		override string SortTitle
		{
			get { return m_strTitle; }
		}

		/// <summary>
		/// Retrieves if notes are accepted.
		/// </summary>
		public
		override bool AcceptsNotes
		{
			get { return false; }
		}

		/// <summary>
		/// Retrieves the kind of footnote this is for storing annotations on disk.
		/// </summary>
		public
		override GuideKeyKind Kind
		{
			get { return GuideKeyKind.BibleDensity; }
		}

		/// <summary>
		/// Represents the internal version which can be used to acknowledge old content.
		/// </summary>
		public
		override int Version
		{
			get { return 1; }
		}

		public ReadOnlyCollection<RichTextElement> RichText
		{
			get
			{
				VerifyAccess();
				return m_collRichText;
			}
			private set
			{
				VerifyAccess();
				SetPropertyField(RichTextProperty, value, ref m_collRichText);
			}
		}

		protected override GuideSection OnCopy()
		{
			// Copies configuration only, so the copy starts with no results and a start index of
			// zero.
			return new WebResourceSection(
				m_webRequestFactory,
				m_imageLoader,
				m_strName,
				m_strUrlTemplate,
				m_uriXslt,
				m_strTitle,
				m_strDescription,
				m_strUsername,
				m_strPassword);
		}

		protected
		override void Clear()
		{
			// Resets paging and drops the accumulated XML so the next run starts again from the
			// first page.
			m_nStartIndex = 0;
			CanContinue = false;
			RichText = null;
			m_elemRichText = null;
		}

		protected
		override void FindMore()
		{
			// Does nothing once a previous run found that no further records remain.
			if (CanContinue)
				StartContinuationWork(Parent.WorkGroup);
		}

		protected
		override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}
		
		private static
		IEnumerable<AsyncAction> DoWork(WebResourceSection section)
		{
			using (var scope = section.StartWorking())
			{
				Uri uriXslt = section.m_uriXslt;
				string strUrlTemplate = section.m_strUrlTemplate;
				string strUsername = section.m_strUsername;
				string strPassword = section.m_strPassword;
				// The mutable state, start index and stored XML, is read here, before the switch
				// to the thread pool.
				int nStartIndex = section.m_nStartIndex;

				var reference = ((BibleReferenceGuideKey)section.Key).Reference;
				var webRequestFactory = section.m_webRequestFactory;

				XElement elemRichText = null;
				// Reading the stored tree into a new XElement gives the background steps their own
				// copy to append to; the field is only replaced after switching back.
				if (section.m_elemRichText != null)
				{
					using (var reader = section.m_elemRichText.CreateReader())
					{
						reader.MoveToContent();
						elemRichText = (XElement) XNode.ReadFrom(reader);
					}
				}
				yield return AsyncActions.SwitchToThreadPool;

				// If the reference yields no OSIS string there is nothing to query, so the run
				// ends without touching the section.
				string strOsis = reference.GetOsisString();
				if (StringUtility.IsNullOrEmpty(strOsis))
					yield break;

				// Example: with a start index of 10, %START% becomes "10" and %COUNT% becomes "5";
				// every substituted value is URL-encoded.
				string strUrl = strUrlTemplate
					.Replace("%QUERY%", UrlEncoding.Encode(strOsis))
					.Replace("%COUNT%", UrlEncoding.Encode(c_nCount.ToString(CultureInfo.InvariantCulture)))
					.Replace("%START%", UrlEncoding.Encode(nStartIndex.ToString(CultureInfo.InvariantCulture)))
					.Replace("%LANGUAGE%", UrlEncoding.Encode(Culture.Current.LanguageName.ToString()));

				Log.Info("Connecting to '{0}'.", strUrl);
				WebRequest webRequest = WebRequest.Create(strUrl);
				if (!String.IsNullOrEmpty(strUsername) &&
				    !String.IsNullOrEmpty(strPassword))
				{
					webRequest.Credentials = new NetworkCredential(strUsername, strPassword);
				}

				// Both requests are set up before either response is waited on.
				var webResponseAction = AsyncActions.WaitForWebResponse(webRequest);

				Log.Info("Downloading XSLT from '{0}'.", uriXslt);
				var webRequestXslt = section.m_webRequestFactory.CreateHttpWebRequest(uriXslt);
				var webResponseXsltAction = AsyncActions.WaitForWebResponse(webRequestXslt);

				yield return webResponseAction;
				yield return webResponseXsltAction;

				// A null document ends the run before any section field is written.
				var docRecords = LoadXmlDocument(strUrl, webResponseAction);
				if (docRecords == null)
					yield break;

				yield return AsyncActions.AllowCancel;

				var docTransform = LoadXmlDocument(uriXslt.AbsoluteUri, webResponseXsltAction);
				if (docTransform == null)
					yield break;

				yield return AsyncActions.AllowCancel;

				var strbuilderOutput = new StringBuilder();
				try
				{
					// Transform failures are logged and empty the output, so the length check
					// below ends the run.
					var trans = new System.Xml.Xsl.XslCompiledTransform();
					trans.Load(docTransform);
					using (var writer = XmlWriter.Create(strbuilderOutput))
						trans.Transform(docRecords, writer);
				}
				catch (InvalidOperationException ioe)
				{
					ApplicationUtility.LogException(ioe, "InvalidOperationException transforming {0} with {1}", strUrl, uriXslt.AbsoluteUri);
					Log.Warn("InvalidOperationException transforming {0} with {1}: {2}",
						strUrl, uriXslt.AbsoluteUri, ioe.Message);
					strbuilderOutput.Length = 0;
				}
				catch (System.Xml.Xsl.XsltException xe)
				{
					String strTypeName = xe.GetType().Name;
					ApplicationUtility.LogException(xe, "{0} transforming {1} with {2}", strTypeName, strUrl, uriXslt.AbsoluteUri);
					Log.Warn("{0} transforming {1} with {2}: {3}",
						strTypeName, strUrl, uriXslt.AbsoluteUri, xe.Message);
					strbuilderOutput.Length = 0;
				}

				string strOutput = strbuilderOutput.ToString();
				if (strOutput.Length == 0)
					yield break;

				yield return AsyncActions.AllowCancel;

				//
				// Run through the datatypes
				//
				var xOutput = XElement.Parse(strOutput);
				// The first child element of the output's root holds the section content; the root
				// itself carries the total-count attribute read later.
				var xSection = xOutput.Elements().First();

				var fi = CommonDataTypes.Bible.CurrentCultureFormatInfo;
				// ToList snapshots the matches because ReplaceWith changes the tree while it is
				// being walked.
				foreach (XElement element in xSection.Descendants("BibleReference").ToList())
				{
					string strReference = (string) element.Attribute("Reference");

					if (!String.IsNullOrEmpty(strReference))
					{
						// Splits on any Unicode dash punctuation; a range whose two halves are the
						// same text, such as "Gen 1:1-Gen 1:1", collapses to a single reference.
						var rgstr = Regex.Split(strReference, @"\p{Pd}");

						if (rgstr.Length == 2 &&
						    rgstr[0] == rgstr[1])
						{
							strReference = rgstr[0];
						}

						ParsedReferenceCollection collParsedReferences = fi.ParseReferences(strReference);

						XElement elemCaption;
						// Parses scoring below 80 keep the original text as a plain Run; the rest
						// are rendered as abbreviated reference rich text and spliced in as XML.
						if (collParsedReferences.Score < 80)
						{
							elemCaption = new XElement("Run", strReference);
						}
						else
						{
							elemCaption = XElement.Parse(DigitalLibraryRichText.Serializer
							                             .WriteRichTextToXml(fi.RenderRichTextReferences(collParsedReferences.Select(x => x.Reference), DataTypeRenderStyle.Abbreviated)));
						}

						element.ReplaceWith(elemCaption);
					}
				}

				// The first page becomes the accumulated tree; later pages append their children
				// to the copy made before the switch.
				if (elemRichText == null)
					elemRichText = xSection;
				else
					elemRichText.Add(xSection.Elements());

				//
				// How many messages are there that we can grab next time
				//
				string strTotalCount = (string) xOutput.Attribute("total-count");
				int nTotalCount;
				// NumberStyles.None accepts digits only. If the attribute is missing or
				// unparsable, everything gathered is replaced by a no-results paragraph and
				// nTotalCount stays 0, so CanContinue ends up false.
				if (!int.TryParse(strTotalCount, NumberStyles.None, CultureInfo.InvariantCulture, out nTotalCount))
				{
					elemRichText = new XElement("Paragraph", OurResources.WebResourcesNoResults);
				}

				// Wrapping the content in a Section element lets the child-node reader deserialize
				// the accumulated content as that element's children.
				XElement elemTempSection = new XElement("Section", elemRichText);
				IEnumerable<RichTextElement> collRichText;
				using (var reader = elemTempSection.CreateReader())
				{
					reader.MoveToContent();
					collRichText = DigitalLibraryRichText.Serializer.ReadRichTextFromXmlChildNodes(reader);
				}

				var collSerializedRichText = new List<RichTextElement>();
				foreach (RichTextElement element in collRichText)
				{
					// Non-media elements pass through unchanged.
					var elementMedia = element as RichTextUriMedia;
					if (elementMedia == null)
					{
						collSerializedRichText.Add(element);
						continue;
					}

					// Each media element is downloaded and replaced by a bitmap sized from the
					// image; a media element whose image comes back null is left out.
					BitmapSource imageSource = GetBitmapSource(webRequestFactory, elementMedia.Uri);
					if (imageSource != null)
					{
						collSerializedRichText.Add(
							new RichTextBitmap
							{
								Bitmap = imageSource,
								Width = imageSource.Width,
								Height = imageSource.Height
							});
					}
				}

				// Section fields and RichText are written only after returning to the sync
				// context.
				yield return AsyncActions.SwitchToSyncContext;

				section.m_elemRichText = elemRichText;
				section.RichText = collSerializedRichText.AsReadOnly();

				// Example: with 12 total records, runs starting at 0, 5 and 10 leave the index at
				// 5, 10 and 15, so CanContinue is true, true, then false.
				section.m_nStartIndex += c_nCount;
				section.CanContinue = (section.m_nStartIndex < nTotalCount);
				// HasContent is taken from the deserialized elements, before media elements
				// without images are dropped.
				section.HasContent = collRichText.Any();
			}
		}

		protected
		override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var result = new List<RichTextElement>(GetWebResourceExportHeader());
			// Only the resource named PowerPointSermons is rearranged into tables; the others
			// follow the heading as stored.
			if (m_strName != "PowerPointSermons")
			{
                result.AddRange(m_collRichText);
			}
			else
			{
                result.AddRange(ParsePowerPointSermonsResource());
			}

			return result;
		}

		private IEnumerable<RichTextElement> GetWebResourceExportHeader()
		{
			return GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle);
		}

		/// <summary>
		/// Rewrites the stored rich text into tables: each paragraph becomes a table, and each
		/// interlinear run becomes a cell holding a section, with c_nPowerPointsPerRow cells per
		/// row. level counts open elements, while tableLevel and cellLevel record the level at
		/// which the current table or cell was opened, so the matching end element can be
		/// recognized. End elements are generic, so the ends added here close the inserted cells,
		/// sections and rows, and the original end follows them.
		/// </summary>
		private IEnumerable<RichTextElement> ParsePowerPointSermonsResource()
		{
			var result = new List<RichTextElement>();
			var processing = new Queue<RichTextElement>(m_collRichText);
            // Cells placed in the currently open row; zero means no row is open.
            int currentRow = 0;

            // Number of elements looked ahead at to detect the title-only pattern.
            const int EKindSectionCount = 4;

            int level = 0, tableLevel = -1, cellLevel = -1;
			while (processing.Any())
			{
				var element = processing.Dequeue();
                // Start elements are counted here and then also handled by the replacement code
                // below.
                if (element.IsStart)
                {
                    level++;
                }
				else if (element.IsEnd)
				{
					// At this point the end belongs to the run that opened the current cell.
					if (level == cellLevel)
					{
						result.Add(new RichTextEndElement()); // end cell
						cellLevel = -1;

                        // The row is full after three cells, so the next cell opens a new row.
                        if (currentRow == c_nPowerPointsPerRow)
						{
							result.Add(new RichTextEndElement()); // end row
							currentRow = 0;
						}
					}
					else if (level == tableLevel)
					{
                        // Example: five sermons leave two cells in the second row, so one empty
                        // cell is added before the row and table close.
                        if (currentRow != 0)
					    {
							for (; currentRow < c_nPowerPointsPerRow; currentRow++)
							{
								result.Add(new RichTextTableCell());
								result.Add(new RichTextEndElement()); // end cell
							}
							result.Add(new RichTextEndElement()); // end row
						}

						tableLevel = -1;
					}

					level--;
                    result.Add(element);
                    continue;
                }

				// Replace paragraphs with tables
				var xParagraph = element as RichTextParagraph;
				if (xParagraph != null)
				{
					result.Add(new RichTextTable()); // start a table

					// Remembered so the paragraph's end element can be matched to this table and
					// any partial row closed.
					tableLevel = level;
				}
				else
				{
					var elementRun = element as RichTextInterlinearRun;
					if (elementRun != null)
					{
						// If it has just one element pretend it doesn't have any; the text run the sermon has in it
						// is the title, and the title is already displayed as the result heading.
						if (processing.Count >= EKindSectionCount &&
                            processing.ElementAt(0) is RichTextInterlinearLine &&
						    processing.ElementAt(1) is RichTextRun &&
						    processing.ElementAt(2) is RichTextEndElement &&
                            processing.ElementAt(3) is RichTextEndElement)
						{
						    // Undoes this run's level increment, because its own end element is
						    // among the four elements removed.
						    level--;
                            processing.Dequeue();
						    processing.Dequeue();
                            processing.Dequeue();
                            processing.Dequeue();
						}
						else
						{
							// A row is opened only for the first cell; it stays open until three
							// cells fill it or the table ends.
							if (currentRow == 0)
							{
								result.Add(new RichTextTableRow()); // start a row
							}

							result.Add(new RichTextTableCell()); // start a cell
							result.Add(new RichTextSection()); // and a section within the cell

							// Recorded so the run's end element is recognized as the end of this
							// cell.
							cellLevel = level;
							currentRow++;
						}
					}
					else
					{
						var xLine = element as RichTextInterlinearLine;
						if (xLine != null)
						{
							// Insert a paragraph element because tables don't have room for big interlinear lines
							result.Add(new RichTextParagraph());
						}
					    else
					    {
					        // Everything else, including the runs inside cells, is copied
					        // unchanged.
					        result.Add(element);
					    }
					}
				}
			}

			return result;
		}

		private static
		BitmapSource GetBitmapSource(IHttpWebRequestFactory webRequestFactory, Uri uri)
		{
			// The whole response is copied into a memory stream before the bitmap is decoded from
			// it.
			var request = webRequestFactory.CreateHttpWebRequest(uri);
			return HttpWebRequestUtility.ReadResponseStream(request,
				stream =>
				{
					using (var stream2 = StreamUtility.CopyToMemoryStream(stream))
					{
						return BitmapSourceUtility.CreateFromStream(stream2);
					}
				});
		}

		private
		static XmlDocument LoadXmlDocument(string strUrl,
			AsyncMethodAsyncAction<WebResponse> responseAction)
		{
			Log.Info("Loading response from '{0}'.", strUrl);
			// Parse errors are logged and produce null, which DoWork treats as the end of the run.
			return HttpWebRequestUtility.ReadResponseStream(responseAction,
				stream =>
				{
					try
					{
						using (var reader = XmlReader.Create(stream))
						{
							var doc = new XmlDocument();
							doc.Load(reader);
							return doc;
						}
					}
					catch (XmlException xe)
					{
						ApplicationUtility.LogException(xe, "XML parsing error reading '{0}'.", strUrl);
						Log.Error("XML parsing error '{0}' reading '{1}'.", xe.Message, strUrl);
						return null;
					}
				});
		}
	}
}
