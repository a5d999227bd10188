/*
 * Manages native buffers whose lifetime is bound to a managed object. UnicodeStringHandle copies a
 * managed string into unmanaged memory and hands the caller a raw pointer. That pointer stays
 * valid until the handle is disposed or finalized, and both paths free the memory.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Native;

namespace msclr
{
    namespace interop
    {
        class NativeBufferOwner : context_node_base, IDisposable
        {
            private unsafe sbyte* _ptr;

            ~NativeBufferOwner()
            {
                this.Dispose(false);
            }

            private unsafe void ReleaseBuffer()
            {
                NativeMethods.DeleteArray((void*)_ptr);
            }

            /// <summary>
            /// Both the dispose path and the finalize path pass _ptr to NativeMethods.DeleteArray.
            /// </summary>
            protected virtual unsafe void Dispose(bool disposing)
            {
                if (disposing)
                {
                    NativeMethods.DeleteArray((void*)_ptr);
                }
                else
                {
                    ReleaseBuffer();
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        // from String to wchar_t*
        class UnicodeStringHandle : context_node_base, IDisposable
        {
            private IntPtr _ip;

            /// <summary>
            /// Copies the string into unmanaged memory as null-terminated UTF-16 and writes its
            /// address into the caller's slot. A null string yields a zero pointer. The caller must
            /// not use the pointer after this handle is disposed.
            /// </summary>
            public unsafe UnicodeStringHandle(char** _to_object, String _from_object)
            {
                IntPtr _iP = Marshal.StringToHGlobalUni(_from_object);
                _ip = _iP;
                *_to_object = (char*)_ip.ToPointer();
            }

            ~UnicodeStringHandle()
            {
                this.Dispose(false);
            }

            // Frees the string buffer
            // Can be called an arbitrary number of times
            private void FreeString()
            {
                if (_ip != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_ip);
                    _ip = IntPtr.Zero;
                }
            }

            /// <summary>
            /// The buffer is unmanaged memory, so it is freed whether this runs from Dispose or
            /// from the finalizer. Because FreeString zeroes _ip, later calls do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                FreeString();
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }

    /// <summary>
    /// The two static strings differ only in being non-null versus null.
    /// </summary>
    struct _detail_class
    {
        public static String _safe_true = dummy_struct.dummy_string;
        public static String _safe_false = null;

        public struct dummy_struct
        {
            public static readonly String dummy_string = "";
        }
    }
}
