/*
 * Calls SnapWindowImpl.HandleMessage directly with Win32 move and size messages, using rectangles
 * around the primary screen's work area. The window handle is always zero and no real window is
 * involved. The first test walks one move/size loop: enter, move near an edge, move far from it,
 * size near the bottom-right, exit, then move again. It checks that snapping happens only near the
 * work area's edges and only between enter and exit. The second test checks that any other message
 * is passed over without touching the result or the handled flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sytato.Native;
using Xunit;

namespace Native.Tests
{
	/// <summary>
	/// Unsafe because Send passes the address of a local tagRECT as lParam, which the handler
	/// changes in place.
	/// </summary>
	public unsafe class SnapWindowImplTests
	{
		/// <summary>
		/// Win32 message codes and the sizing-edge code (wParam of WM_SIZING) that the handler
		/// receives.
		/// </summary>
		const int WM_SIZING = 0x214;
		const int WM_MOVING = 0x216;
		const int WM_ENTERSIZEMOVE = 0x231;
		const int WM_EXITSIZEMOVE = 0x232;
		const int WMSZ_BOTTOMRIGHT = 8;

		[Fact]
		public void DragAndSizeSnapToTheWorkAreaOnlyNearItsEdges()
		{
			Rectangle work = Screen.PrimaryScreen.WorkingArea;
			using (var snap = new SnapWindowImpl())
			{
				// Entering the loop returns true but leaves handled false, so the message still
				// gets its default processing.
				Assert.Equal(new[] { true, false }, Send(snap, WM_ENTERSIZEMOVE, 0, null));

				// 7 px right of the left edge and 5 px above the top, close enough to be pulled
				// onto both edges; width and height stay 300 by 200.
				tagRECT near = Rect(work.Left + 7, work.Top - 5, 300, 200);
				Assert.Equal(new[] { true, true }, Send(snap, WM_MOVING, 0, &near));
				Assert.Equal(Rect(work.Left, work.Top, 300, 200), near);

				// 40 px in from both edges is outside the snapping range, so the rectangle comes
				// back unchanged.
				tagRECT far = Rect(work.Left + 40, work.Top + 40, 300, 200);
				Send(snap, WM_MOVING, 0, &far);
				Assert.Equal(Rect(work.Left + 40, work.Top + 40, 300, 200), far);

				// Right is 3 px short of the edge and bottom 6 px past it; both snap onto the
				// edges, and the left and top edges, which were not dragged, stay put.
				tagRECT sized = new tagRECT { left = work.Left + 40, top = work.Top + 40, right = work.Right - 3, bottom = work.Bottom + 6 };
				Assert.Equal(new[] { true, true }, Send(snap, WM_SIZING, WMSZ_BOTTOMRIGHT, &sized));
				Assert.Equal(new tagRECT { left = work.Left + 40, top = work.Top + 40, right = work.Right, bottom = work.Bottom }, sized);

				// After the exit message, the same 7 px offset that snapped before is left alone,
				// so snapping only works inside the loop.
				Assert.Equal(new[] { true, false }, Send(snap, WM_EXITSIZEMOVE, 0, null));
				tagRECT after = Rect(work.Left + 7, work.Top + 40, 300, 200);
				Send(snap, WM_MOVING, 0, &after);
				Assert.Equal(Rect(work.Left + 7, work.Top + 40, 300, 200), after);
			}
		}

		[Fact]
		public void OtherMessagesAreNotHandled()
		{
			using (var snap = new SnapWindowImpl())
			{
				// Starting values of 5 and true show that an unhandled message leaves both ref
				// arguments as they were.
				nint result = 5;
				bool handled = true;
				Assert.False(snap.HandleMessage(IntPtr.Zero, 0x0005, IntPtr.Zero, IntPtr.Zero, ref result, ref handled));
				Assert.Equal((nint)5, result);
				Assert.True(handled);
			}
		}

		/// <summary>
		/// Returns the method's result and the handled flag as one array so each assertion checks
		/// both; a null rect becomes a zero lParam.
		/// </summary>
		static bool[] Send(SnapWindowImpl snap, int msg, int wParam, tagRECT* rect)
		{
			nint result = 0;
			bool handled = false;
			bool ret = snap.HandleMessage(IntPtr.Zero, msg, new IntPtr(wParam), new IntPtr(rect), ref result, ref handled);
			return new[] { ret, handled };
		}

		/// <summary>
		/// Turns a width and height into the right and bottom edges that tagRECT stores.
		/// </summary>
		static tagRECT Rect(int left, int top, int width, int height)
		{
			return new tagRECT { left = left, top = top, right = left + width, bottom = top + height };
		}
	}
}
