// Window snapping (012): a window dragged near the left edge of its screen's work area snaps onto it.
// Run: xvfb-run -a csharp -r:System.Windows.Forms.dll -r:012_ClrUtil/bin/Debug/net48/WinUtil.dll -r:012_ClrUtil/bin/Debug/net48/ClrUtil.dll examples/012-snap.cs
using System.Runtime.InteropServices;
using Sytato.Native;

// Plain ints: the csharp shell reads top-level const values as 0.
int WM_SIZING = 0x214, WM_MOVING = 0x216, WM_ENTERSIZEMOVE = 0x231, WM_EXITSIZEMOVE = 0x232, WMSZ_RIGHT = 2;
// The form is used only for its window handle. The handle picks the screen whose working area the
// rectangles below are placed in, and it is passed to every HandleMessage call.
var form = new System.Windows.Forms.Form();
var work = System.Windows.Forms.Screen.FromHandle(form.Handle).WorkingArea;
Console.WriteLine("work area: " + work);

var snap = new SnapWindowImpl();
IntPtr result = IntPtr.Zero;
bool handled = false;
// One unmanaged buffer the size of a RECT is reused as the lParam of every send, because WM_MOVING
// and WM_SIZING carry a pointer to the rectangle.
IntPtr rect = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(tagRECT)));
// Writes the rectangle into the buffer, lets the snapper handle the message, then reads the buffer
// back, so the printout shows any change the snapper made.
Action<string, int, int, tagRECT> send = (what, msg, wParam, rc) => {
	Marshal.StructureToPtr(rc, rect, false);
	snap.HandleMessage(form.Handle, msg, new IntPtr(wParam), rect, ref result, ref handled);
	var r = (tagRECT)Marshal.PtrToStructure(rect, typeof(tagRECT));
	Console.WriteLine("{0}: ({1},{2})-({3},{4}) -> ({5},{6})-({7},{8})", what, rc.left, rc.top, rc.right, rc.bottom, r.left, r.top, r.right, r.bottom);
};

// WM_ENTERSIZEMOVE opens the drag. The move sent before WM_EXITSIZEMOVE and the one sent after it
// are both 6 pixels from the left edge, so the two results can be compared.
bool entered = snap.HandleMessage(form.Handle, WM_ENTERSIZEMOVE, IntPtr.Zero, IntPtr.Zero, ref result, ref handled);
send("moving near the left edge", WM_MOVING, 0, new tagRECT { left = work.Left + 6, top = work.Top + 100, right = work.Left + 406, bottom = work.Top + 400 });
send("moving far from the edges", WM_MOVING, 0, new tagRECT { left = work.Left + 50, top = work.Top + 100, right = work.Left + 450, bottom = work.Top + 400 });
// WMSZ_RIGHT as wParam marks the right edge as the one being sized; here it sits 4 pixels inside
// the work area's right.
send("sizing the right edge near", WM_SIZING, WMSZ_RIGHT, new tagRECT { left = work.Left + 50, top = work.Top + 100, right = work.Right - 4, bottom = work.Top + 400 });
bool exited = snap.HandleMessage(form.Handle, WM_EXITSIZEMOVE, IntPtr.Zero, IntPtr.Zero, ref result, ref handled);
send("moving after the drag ended", WM_MOVING, 0, new tagRECT { left = work.Left + 6, top = work.Top + 100, right = work.Left + 406, bottom = work.Top + 400 });

// The buffer is freed only after the last send, since every send writes into it.
Marshal.FreeHGlobal(rect);
snap.Dispose();
