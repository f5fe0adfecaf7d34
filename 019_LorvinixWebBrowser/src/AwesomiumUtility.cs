/*
 * Converts an Awesomium cursor kind into a WPF cursor, so the control can show the pointer the
 * page asks for. A single extension method does this with a switch. Several Awesomium kinds
 * collapse onto one WPF cursor, and any value not listed falls back to the arrow.
 */
namespace Lorvinix.WebBrowser
{
	using System.Windows.Input;
    using Awesomium.Mono;
    using CursorType = Awesomium.Mono.CursorType;

	/// <summary>
	/// Provides a custom set of extension methods.
	/// </summary>
	internal static class AwesomiumUtility
	{
		/// <summary>
		/// Matches on direction and purpose. For example, ColumnResize, EastResize, EastWestResize
		/// and WestResize all yield SizeWE, while every panning kind maps to its Scroll
		/// counterpart. Every branch returns a Cursors member.
		/// </summary>
		public static Cursor ToWindowsValue(this CursorType cursor)
		{
			switch (cursor)
			{
				case CursorType.ColumnResize: return Cursors.SizeWE;
				case CursorType.Cross: return Cursors.Cross;
				case CursorType.EastPanning: return Cursors.ScrollE;
				case CursorType.EastResize: return Cursors.SizeWE;
				case CursorType.EastWestResize: return Cursors.SizeWE;
				case CursorType.Hand: return Cursors.Hand;
				case CursorType.Help: return Cursors.Help;
				case CursorType.IBeam: return Cursors.IBeam;
				case CursorType.MiddlePanning: return Cursors.ScrollAll;
				case CursorType.Move: return Cursors.ScrollAll;
				case CursorType.NoDrop: return Cursors.No;
				// None maps to Cursors.None, which hides the pointer instead of falling back to
				// the arrow.
				case CursorType.None: return Cursors.None;
				case CursorType.NortheastPanning: return Cursors.ScrollNE;
				case CursorType.NortheastResize: return Cursors.SizeNESW;
				case CursorType.NortheastSouthwestResize: return Cursors.SizeNESW;
				case CursorType.NorthPanning: return Cursors.ScrollN;
				case CursorType.NorthResize: return Cursors.SizeNS;
				case CursorType.NorthSouthResize: return Cursors.SizeNS;
				case CursorType.NorthwestPanning: return Cursors.ScrollNW;
				case CursorType.NorthwestResize: return Cursors.SizeNWSE;
				case CursorType.NorthwestSoutheastResize: return Cursors.SizeNWSE;
				case CursorType.NotAllowed: return Cursors.No;
				case CursorType.Pointer: return Cursors.Arrow;
				case CursorType.Progress: return Cursors.Wait;
				case CursorType.RowResize: return Cursors.SizeNS;
				case CursorType.SoutheastPanning: return Cursors.ScrollSE;
				case CursorType.SoutheastResize: return Cursors.SizeNWSE;
				case CursorType.SouthPanning: return Cursors.ScrollS;
				case CursorType.SouthResize: return Cursors.SizeNS;
				case CursorType.SouthwestPanning: return Cursors.ScrollSW;
				case CursorType.SouthwestResize: return Cursors.SizeNESW;
				// VerticalText gets UpArrow, because this switch has no vertical I-beam to map it
				// to.
				case CursorType.VerticalText: return Cursors.UpArrow;
				case CursorType.Wait: return Cursors.Wait;
				case CursorType.WestPanning: return Cursors.ScrollW;
				case CursorType.WestResize: return Cursors.SizeWE;
				// Any kind not matched above gets Arrow, the same result as Pointer.
				default: return Cursors.Arrow;
			}
		}
	}
}
