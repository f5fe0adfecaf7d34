/*
 * Forwards window messages to a native WinUtil.CSnapWindow that this class creates and owns
 * through a SnapWindowPointer. HandleMessage matches four message ids and passes the native
 * pointer to a different Module1 function for each one. Depending on the id, it also passes
 * wParam, lParam read as a tagRECT pointer, or hwnd. It returns true for those ids and false for
 * any other, and it never writes result. Disposing this object disposes the wrapper, which frees
 * the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Sytato.Native
{
    public class SnapWindowImpl
        : IDisposable
    {
        private readonly global::ClrUtil.SnapWindowPointer m_npSnapWindow;

        /// <summary>
        /// Creates the native snap object that the messages are passed to.
        /// </summary>
        public unsafe SnapWindowImpl()
        {
            // The raw block is sized to CSnapWindow, but the wrapper stores what Module1.fe
            // returns rather than pSnapWindow itself.
            global::WinUtil.CSnapWindow* pSnapWindow = (global::WinUtil.CSnapWindow*)global::Module1.@new((uint)sizeof(global::WinUtil.CSnapWindow));
            this.m_npSnapWindow = new global::ClrUtil.SnapWindowPointer(global::Module1.fe(pSnapWindow));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HandleMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref nint result, ref bool handled)
        {
            uint message = (uint)msg;

            // For ids 532 and 534, lParam is cast straight to a tagRECT pointer without any check,
            // so the caller must supply a valid pointer.
            switch (message)
            {
                case 532u:
                    global::Module1.fg(global::ClrUtil.SnapWindowPointer.op_MemberSelection(this.m_npSnapWindow), (uint)wParam.ToInt32(), (global::tagRECT*)lParam.ToPointer());
                    // The return value only says the id was recognised. handled separately reports
                    // whether the message was consumed: true for the two rect ids.
                    handled = true;
                    return true;
                case 534u:
                    global::Module1.fh(global::ClrUtil.SnapWindowPointer.op_MemberSelection(this.m_npSnapWindow), (global::tagRECT*)lParam.ToPointer());
                    handled = true;
                    return true;
                case 561u:
                    global::Module1.fi(global::ClrUtil.SnapWindowPointer.op_MemberSelection(this.m_npSnapWindow), (global::HWND__*)hwnd.ToPointer());
                    // The id is recognised, so the method returns true, but it is reported as not
                    // handled.
                    handled = false;
                    return true;
                case 562u:
                    global::Module1.ff(global::ClrUtil.SnapWindowPointer.op_MemberSelection(this.m_npSnapWindow));
                    handled = false;
                    return true;
            }

            return false;
        }
        
        public void Placeholder()
        {
        }
        
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Repeated Dispose calls are harmless because the wrapper clears its pointer after
                // the first release.
                this.m_npSnapWindow.Dispose();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
}
