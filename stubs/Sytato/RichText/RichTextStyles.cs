// Stand-in for the maker's rich text library (Sytato.RichText): the values that style rich text elements. Only what
// the guide sections (011) use.
using System;
using System.Globalization;

namespace Sytato.RichText
{
	/// <summary>
	/// The widths of the four sides of a frame (margin, padding, border).
	/// </summary>
	public struct RichTextFrameThickness : IEquatable<RichTextFrameThickness>
	{
		/// <summary>
		/// The same width on every side.
		/// </summary>
		public RichTextFrameThickness(double uniform)
			: this(uniform, uniform, uniform, uniform)
		{
		}

		public RichTextFrameThickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; }

		public double Top { get; }

		public double Right { get; }

		public double Bottom { get; }

		public bool Equals(RichTextFrameThickness other)
		{
			return Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
		}

		public override bool Equals(object obj)
		{
			return obj is RichTextFrameThickness other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Left.GetHashCode() ^ (Top.GetHashCode() * 3) ^ (Right.GetHashCode() * 7) ^ (Bottom.GetHashCode() * 11);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
		}

		public static bool operator ==(RichTextFrameThickness left, RichTextFrameThickness right) => left.Equals(right);
		public static bool operator !=(RichTextFrameThickness left, RichTextFrameThickness right) => !left.Equals(right);
	}

	/// <summary>
	/// The horizontal alignment of text in a block.
	/// </summary>
	public enum RichTextAlignment
	{
		Left,
		Right,
		Center,
		Justify,
	}

	/// <summary>
	/// The vertical alignment of content in a table cell.
	/// </summary>
	public enum RichTextVerticalAlignment
	{
		Top,
		Center,
		Bottom,
	}

	/// <summary>
	/// The direction in which text of a block flows; the values match those of WPF's FlowDirection, so one converts
	/// to the other with a cast.
	/// </summary>
	public enum RichTextFlowDirection
	{
		LeftToRight,
		RightToLeft,
	}

	/// <summary>
	/// How letters are capitalized.
	/// </summary>
	public enum RichTextFontCapitals
	{
		Normal,
		Uppercase,
	}
}
