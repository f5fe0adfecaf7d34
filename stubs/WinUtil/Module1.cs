// Stand-in for the native window-snapping library that 012 wraps: its global functions (allocation, construction,
// destruction and the four message handlers of CSnapWindow), as working C#.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WinUtil;

/// <summary>
/// The native functions of the window-snapping library.
/// </summary>
public static unsafe class Module1
{
	/// <summary>
	/// Allocates a block of unmanaged memory (operator new).
	/// </summary>
	public static void* @new(uint cb)
	{
		return Marshal.AllocHGlobal((int)cb).ToPointer();
	}

	/// <summary>
	/// Frees a block from <see cref="@new"/> (operator delete).
	/// </summary>
	public static void delete(void* p)
	{
		Marshal.FreeHGlobal(new IntPtr(p));
	}

	/// <summary>
	/// Constructs a CSnapWindow in allocated memory and returns it.
	/// </summary>
	public static CSnapWindow* fe(CSnapWindow* pThis)
	{
		*pThis = default(CSnapWindow);
		return pThis;
	}

	/// <summary>
	/// Destroys a CSnapWindow; its memory is freed with <see cref="delete"/>.
	/// </summary>
	public static void cy(CSnapWindow* pThis)
	{
		pThis->m_bActive = 0;
	}

	/// <summary>
	/// WM_SIZING: snaps the edges being dragged (wmszEdge, a WMSZ_ value) to the work area when they come near it.
	/// </summary>
	public static void fg(CSnapWindow* pThis, uint wmszEdge, tagRECT* prc)
	{
		if (pThis->m_bActive == 0)
			return;

		tagRECT rcWork = pThis->m_rcWork;
		if (wmszEdge == WMSZ_LEFT || wmszEdge == WMSZ_TOPLEFT || wmszEdge == WMSZ_BOTTOMLEFT)
		{
			if (IsNear(prc->left, rcWork.left))
				prc->left = rcWork.left;
		}
		if (wmszEdge == WMSZ_RIGHT || wmszEdge == WMSZ_TOPRIGHT || wmszEdge == WMSZ_BOTTOMRIGHT)
		{
			if (IsNear(prc->right, rcWork.right))
				prc->right = rcWork.right;
		}
		if (wmszEdge == WMSZ_TOP || wmszEdge == WMSZ_TOPLEFT || wmszEdge == WMSZ_TOPRIGHT)
		{
			if (IsNear(prc->top, rcWork.top))
				prc->top = rcWork.top;
		}
		if (wmszEdge == WMSZ_BOTTOM || wmszEdge == WMSZ_BOTTOMLEFT || wmszEdge == WMSZ_BOTTOMRIGHT)
		{
			if (IsNear(prc->bottom, rcWork.bottom))
				prc->bottom = rcWork.bottom;
		}
	}

	/// <summary>
	/// WM_MOVING: moves the rectangle, keeping its size, so that an edge near the work area's lies on it.
	/// </summary>
	public static void fh(CSnapWindow* pThis, tagRECT* prc)
	{
		if (pThis->m_bActive == 0)
			return;

		tagRECT rcWork = pThis->m_rcWork;
		int dx = 0;
		if (IsNear(prc->left, rcWork.left))
			dx = rcWork.left - prc->left;
		else if (IsNear(prc->right, rcWork.right))
			dx = rcWork.right - prc->right;

		int dy = 0;
		if (IsNear(prc->top, rcWork.top))
			dy = rcWork.top - prc->top;
		else if (IsNear(prc->bottom, rcWork.bottom))
			dy = rcWork.bottom - prc->bottom;

		prc->left += dx;
		prc->right += dx;
		prc->top += dy;
		prc->bottom += dy;
	}

	/// <summary>
	/// WM_ENTERSIZEMOVE: takes the work area of the window's screen.
	/// </summary>
	public static void fi(CSnapWindow* pThis, HWND__* hwnd)
	{
		System.Drawing.Rectangle workArea = Screen.FromHandle(new IntPtr(hwnd)).WorkingArea;
		pThis->m_rcWork.left = workArea.Left;
		pThis->m_rcWork.top = workArea.Top;
		pThis->m_rcWork.right = workArea.Right;
		pThis->m_rcWork.bottom = workArea.Bottom;
		pThis->m_bActive = 1;
	}

	/// <summary>
	/// WM_EXITSIZEMOVE: ends the move or size.
	/// </summary>
	public static void ff(CSnapWindow* pThis)
	{
		pThis->m_bActive = 0;
	}

	static bool IsNear(int nEdge, int nWorkEdge)
	{
		return Math.Abs(nEdge - nWorkEdge) <= c_nSnapDistance;
	}

	/// <summary>
	/// How near, in pixels, an edge must come to the work area's edge to snap to it.
	/// </summary>
	const int c_nSnapDistance = 10;

	const uint WMSZ_LEFT = 1;
	const uint WMSZ_RIGHT = 2;
	const uint WMSZ_TOP = 3;
	const uint WMSZ_TOPLEFT = 4;
	const uint WMSZ_TOPRIGHT = 5;
	const uint WMSZ_BOTTOM = 6;
	const uint WMSZ_BOTTOMLEFT = 7;
	const uint WMSZ_BOTTOMRIGHT = 8;
}
