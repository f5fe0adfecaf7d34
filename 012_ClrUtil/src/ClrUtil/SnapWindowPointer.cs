/*
 * Owns a raw pointer to a native WinUtil.CSnapWindow and releases it at most once. The public
 * Dispose calls Dispose(true), which hands the pointer to Module1.cy and then to Module1.delete
 * and then clears the field. A second Dispose therefore finds null and does nothing.
 * op_MemberSelection returns the stored pointer unchecked, so after disposal callers receive null.
 */
using System.Runtime.CompilerServices;
#pragma warning disable 1591

namespace ClrUtil
{
    internal class SnapWindowPointer : global::System.IDisposable
    {
        private unsafe global::WinUtil.CSnapWindow* _ptr;

        public unsafe SnapWindowPointer(global::WinUtil.CSnapWindow* pointer)
        {
            this._ptr = pointer;
        }
        
        private unsafe void Destroy()
        {
            global::WinUtil.CSnapWindow* pointer = this._ptr;
            if (pointer != null)
            {
                global::Module1.cy(pointer);
                global::Module1.delete(((void*)pointer));
            }
            // Clearing the field makes any later release call skip the native calls.
            this._ptr = null;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public static unsafe global::WinUtil.CSnapWindow* op_MemberSelection(global::ClrUtil.SnapWindowPointer wrapper)
        {
            return wrapper._ptr;
        }
        
        protected virtual unsafe void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // With disposing false nothing is released, so the native object is freed only through
            // an explicit Dispose.
            if (disposing)
            {
                global::WinUtil.CSnapWindow* pointer = this._ptr;
                if (pointer != null)
                {
                    global::Module1.cy(pointer);
                    global::Module1.delete(((void*)pointer));
                }
                this._ptr = null;
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
}
