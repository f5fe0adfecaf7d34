// Stand-in for the maker's rich text library (Sytato.RichText): the elements that the guide sections (011) build and
// read. Scope elements (the default) are closed by a RichTextEndElement; runs, tabs and media are leaves.
using System;
using System.Collections.ObjectModel;
using Sytato.DataTypes;
using Sytato.Utility;

namespace Sytato.RichText
{
	/// <summary>
	/// The base of elements that carry character formatting (font family and size; null to inherit).
	/// </summary>
	public abstract class RichTextContent : RichTextElement
	{
		public string FontFamily { get; set; }

		public double? FontSize { get; set; }
	}

	/// <summary>
	/// The base of block elements (paragraphs, headings, cells...), which align their text.
	/// </summary>
	public abstract class RichTextBlock : RichTextContent
	{
		/// <summary>
		/// The alignment of the text; null to inherit.
		/// </summary>
		public RichTextAlignment? TextAlignment { get; set; }
	}

	/// <summary>
	/// A run of text with one formatting.
	/// </summary>
	public class RichTextRun : RichTextContent
	{
		public override bool IsStart => false;

		/// <summary>
		/// The text of the run.
		/// </summary>
		public string Text { get; set; }

		public bool FontBold { get; set; }

		public bool FontItalic { get; set; }

		/// <summary>
		/// The color of the text; null for the inherited color.
		/// </summary>
		public Color32? FontColor { get; set; }

		/// <summary>
		/// The color behind the text; null for none.
		/// </summary>
		public Color32? BackgroundColor { get; set; }

		/// <summary>
		/// The language of the text; null when unknown.
		/// </summary>
		public LanguageName? Language { get; set; }

		/// <summary>
		/// A tag that ties the run to data of its producer (e.g. word positions).
		/// </summary>
		public string Tag { get; set; }

		public override string ToString()
		{
			return Text ?? "";
		}
	}

	/// <summary>
	/// A tab.
	/// </summary>
	public class RichTextTab : RichTextElement
	{
		public override bool IsStart => false;
	}

	/// <summary>
	/// Media (an image) named by a URI.
	/// </summary>
	public class RichTextUriMedia : RichTextElement
	{
		public RichTextUriMedia(Uri uri)
		{
			Uri = uri;
		}

		public override bool IsStart => false;

		public Uri Uri { get; }
	}

	/// <summary>
	/// A span of inline content with common formatting.
	/// </summary>
	public class RichTextSpan : RichTextContent
	{
		public bool FontBold { get; set; }
	}

	/// <summary>
	/// A named field of the content (e.g. "bible", "crossref", "gloss"); the field filters keep or drop content by it.
	/// </summary>
	public class RichTextField : RichTextElement
	{
		public RichTextField(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// A paragraph.
	/// </summary>
	public class RichTextParagraph : RichTextBlock
	{
		public RichTextFlowDirection FlowDirection { get; set; }

		public RichTextFrameThickness? Margin { get; set; }

		public RichTextFrameThickness? Padding { get; set; }

		/// <summary>
		/// The indent of the first line.
		/// </summary>
		public double? TextIndent { get; set; }

		/// <summary>
		/// The color of the text; null for the inherited color (an alpha of 0 hides the text).
		/// </summary>
		public Color32? FontColor { get; set; }

		public Color32? BackgroundColor { get; set; }

		/// <summary>
		/// Keeps the paragraph on the page of the next block.
		/// </summary>
		public bool KeepWithNext { get; set; }
	}

	/// <summary>
	/// A heading.
	/// </summary>
	public class RichTextHeading : RichTextBlock
	{
		/// <summary>
		/// The level of the heading, 1 the highest.
		/// </summary>
		public int? Level { get; set; }

		public bool? FontBold { get; set; }

		public RichTextFontCapitals FontCapitals { get; set; }

		public Color32? BackgroundColor { get; set; }

		public RichTextFrameThickness? Margin { get; set; }

		public RichTextFrameThickness? Padding { get; set; }
	}

	/// <summary>
	/// A block quote.
	/// </summary>
	public class RichTextBlockQuote : RichTextBlock
	{
	}

	/// <summary>
	/// A section of blocks with common formatting.
	/// </summary>
	public class RichTextSection : RichTextBlock
	{
		public Color32? BackgroundColor { get; set; }
	}

	/// <summary>
	/// A table; holds rows.
	/// </summary>
	public class RichTextTable : RichTextElement
	{
	}

	/// <summary>
	/// A row of a table; holds cells.
	/// </summary>
	public class RichTextTableRow : RichTextElement
	{
		/// <summary>
		/// Keeps the row on one page.
		/// </summary>
		public bool? KeepRowsTogether { get; set; }
	}

	/// <summary>
	/// A cell of a table row; holds blocks.
	/// </summary>
	public class RichTextTableCell : RichTextBlock
	{
		public RichTextTableCell()
		{
			ColumnSpan = 1;
			RowSpan = 1;
		}

		public int ColumnSpan { get; set; }

		public int RowSpan { get; set; }

		public RichTextFrameThickness? Padding { get; set; }

		public RichTextFrameThickness? BorderThickness { get; set; }

		public RichTextVerticalAlignment VerticalAlignment { get; set; }
	}

	/// <summary>
	/// Content that stands for a reference (and links to it when <see cref="IsLink"/>).
	/// </summary>
	public class RichTextReference : RichTextElement
	{
		public DataTypeReference Reference { get; set; }

		public bool IsLink { get; set; }
	}

	/// <summary>
	/// Content that, when followed, shows more rich text.
	/// </summary>
	public class RichTextMoreLink : RichTextElement
	{
		/// <summary>
		/// The rich text shown when the link is followed.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> RichText { get; set; }
	}

	/// <summary>
	/// An interlinear run: its own content, then one or more <see cref="RichTextInterlinearLine"/>s shown beneath it
	/// (the first is the top line).
	/// </summary>
	public class RichTextInterlinearRun : RichTextElement
	{
	}

	/// <summary>
	/// A line of an interlinear run.
	/// </summary>
	public class RichTextInterlinearLine : RichTextElement
	{
	}
}
