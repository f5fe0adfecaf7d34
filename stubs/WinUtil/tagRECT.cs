// Stand-in for the native window-snapping library that 012 wraps: the Win32 RECT structure.

/// <summary>
/// A rectangle in screen coordinates, laid out as the Win32 RECT.
/// </summary>
public struct tagRECT
{
	/// <summary>
	/// The x-coordinate of the left edge.
	/// </summary>
	public int left;

	/// <summary>
	/// The y-coordinate of the top edge.
	/// </summary>
	public int top;

	/// <summary>
	/// The x-coordinate of the right edge.
	/// </summary>
	public int right;

	/// <summary>
	/// The y-coordinate of the bottom edge.
	/// </summary>
	public int bottom;
}
