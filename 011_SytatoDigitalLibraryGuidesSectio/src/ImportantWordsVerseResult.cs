#region Imports

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Sytato.DataTypes;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.RichText.Filters;
using Sytato.RichText.Conversions;
using Sytato.Utility.Threading;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Controls;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A verse result with its important words highlighted
	/// </summary>
	[ObjectiveCVisible]
	public sealed class ImportantWordsVerseResult
	{
		/// <summary>
		/// Initialize a new instance of ImportantWordsVerseResult
		/// </summary>
		/// <param name="reference">A value that specifies the base reference for this search result.</param>
		/// <param name="resource">A value that specifies the subject of this search.</param>
		/// <param name="seqResults">A value that specifies the preview-segment query results for this search.</param>
		/// <param name="keyLinkManager">A value that specifies the currently active key-link manager for this search.</param>
		/// <param name="language">A value that specifies the current language</param>
		public ImportantWordsVerseResult(DataTypeReference reference, Resource resource, IEnumerable<PreviewSegment> seqResults, DigitalLibrary.KeyLinkManager keyLinkManager, LanguageName language)
		{
			if (reference == null) throw new ArgumentNullException("reference");
			if (resource == null) throw new ArgumentNullException("resource");
			if (seqResults == null) throw new ArgumentNullException("seqResults");
  
			// FindResource throws if either colour key is missing from the application resources.
			// The cast throws if the resource is not a Color.
			Color color1 = (Color)Application.Current.FindResource("SearchResultHitForegroundColor");
			Color color2 = (Color)Application.Current.FindResource("SearchResultHitBackgroundColor");
			
			Color32 crFg = Color32.FromArgb(color1.A, color1.R, color1.G, color1.B);
			Color32 crBg = Color32.FromArgb(color2.A, color2.R, color2.G, color2.B);
			
			m_reference = reference;
			m_language = language;

			//
			// Assume that the target is within the resource.
			var rmrTarget = keyLinkManager.GetPrimaryKeyLinkDestination(AsyncWorkItem.Current, new KeyLinkQuery(reference)
			{
				OverrideReference = reference,
				OverrideResourceIds = ListUtility.CreateReadOnlyCollection(resource.ResourceId),
			});

			//
			// If we got a result, then we can create a rich text abstract.
			if (rmrTarget != null && rmrTarget.Resource.ResourceId == resource.ResourceId)
			{
				//
				// Bounding
				var									trFirst  = rmrTarget.First.TextRange;
				var									trLast   = rmrTarget.Last .TextRange;
				// The bounds run from the start of the first destination range to the end of the
				// last one. The preview text is cut from this span.
				var									trBounds = trFirst.Union(trLast);

				int									nOffset  = trBounds.IndexedOffset;

				RichTextParagraph paragraph = new RichTextParagraph() { Margin = new RichTextFrameThickness(0), Padding = new RichTextFrameThickness(0) };

				var collElements = new List<RichTextElement>(new RichTextElement[] { paragraph });

				// Segments are taken in offset order so each gap can be measured from the end of
				// the previous segment. For example, bounds starting at 100 and a segment at 120
				// with length 5 give a lead run of 100 to 120, a hit run of 120 to 125, and the
				// next gap starts at 125.
				foreach (PreviewSegment location in seqResults.OrderBy(r => r.Offset))
				{
					// If a segment starts before nOffset, because it overlaps the previous one or
					// starts before the bounds, this length is negative.
					var									tr1		= resource.CreateTextRangeFromIndexedOffset(nOffset, (location.Offset - nOffset));
					var									tr2		= resource.CreateTextRangeFromIndexedOffset(location.Offset, location.Length);

					collElements.Add(new RichTextRun { Text = GetText(tr1) });
					// The link element opens a styled span, and the matching RichTextEndElement
					// below closes it. The hit text sits between them.
					collElements.Add(new RichTextResourceLink()
					{
						ResourceId			= resource.ResourceId,
						Reference			= m_reference,
						IsLink				= true,
						BackgroundColor = crBg,
						FontColor = crFg,
					});
					collElements.Add(new RichTextRun { Text = GetText(tr2) });
					collElements.Add(new RichTextEndElement());
					nOffset				= location.Offset + location.Length;
				}

				// Trailing text is added only when the bounds extend past the last hit. A hit that
				// ends at or past the bounds end adds nothing.
				if (trBounds.IndexedOffset + trBounds.IndexedLength > nOffset)
				{
					var								    tr					= resource.CreateTextRangeFromIndexedOffset(nOffset, (trBounds.IndexedOffset + trBounds.IndexedLength - nOffset));
					collElements.Add(new RichTextRun { Text = GetText(tr) });
				}

				// This closes the paragraph opened as the first element.
				collElements.Add(new RichTextEndElement());

				m_collRichText = collElements.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets the reference for this hit
		/// </summary>
		public DataTypeReference Reference
		{
			get { return m_reference; }
		}

		/// <summary>
		/// Gets the rich text for this hit
		/// </summary>
		public IEnumerable<RichTextElement> RichText
		{
			get { return m_collRichText; }
		}

		/// <summary>
		/// Gets the language
		/// </summary>
		public LanguageName Language
		{
			get { return m_language; }
		}

		#region Non-Public Methods

		/// <summary>
		/// Gets plain text from a resource text range
		/// </summary>
		/// <param name="tr">A value representing the text range to get rich text from</param>
		/// <returns>Returns Plain text</returns>
		private static string GetText(ResourceTextRange tr)
		{
			// Only bible fields are kept, the result is flattened to plain text, and runs of CR or
			// LF are removed entirely, not replaced with a space.
			return s_reNewline.Replace(RichTextToPlainText.Convert(s_filterBible.Execute(tr.GetRichTextContent(WorkState.ToDo))), string.Empty);
		}

		/// <summary>
		/// A regular expression used to fold newline characters.
		/// </summary>
		private static readonly Regex s_reNewline = new Regex(@"[\n\r]+", RegexOptions.ExplicitCapture);

		/// <summary>
		/// A filter used to filter out anything that isn't a |bible| wrapper anchor
		/// </summary>
		private static readonly RichTextIncludeFieldsFilter s_filterBible = new RichTextIncludeFieldsFilter { Fields = { "bible" } };

		#endregion

		#region Member variables

		private readonly LanguageName m_language;
		private readonly DataTypeReference m_reference;
		private readonly ReadOnlyCollection<RichTextElement> m_collRichText;

		#endregion
	}
}
