// Stand-in for the native window-snapping library that 012 wraps: the Win32 window handle type (a pointer to it is
// the handle).

/// <summary>
/// The opaque target of a window handle.
/// </summary>
public struct HWND__
{
	/// <summary>
	/// Unused.
	/// </summary>
	public int unused;
}
