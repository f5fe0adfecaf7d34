// Stand-in for the native window-snapping library that 012 wraps: the native snap object of one window, made and
// driven through the functions of Module1.

namespace WinUtil
{
	/// <summary>
	/// The snap state of one window while it is moved or sized: the work area of its screen, taken on entering.
	/// </summary>
	public struct CSnapWindow
	{
		/// <summary>
		/// Nonzero between entering and leaving a move or size.
		/// </summary>
		internal int m_bActive;

		/// <summary>
		/// The work area of the window's screen.
		/// </summary>
		internal tagRECT m_rcWork;
	}
}
