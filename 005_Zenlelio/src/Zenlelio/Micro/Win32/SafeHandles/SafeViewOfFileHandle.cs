using System;
using Microsoft.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32.SafeHandles
{
    /// <summary>
    /// Represents a wrapper class for a view of file handle resource.
    /// </summary>
    public sealed class SafeViewOfFileHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeViewOfFileHandle"/> class.
        /// </summary>
        internal SafeViewOfFileHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeViewOfFileHandle"/> class.
        /// </summary>
        /// <param name="handle">
        /// An <see cref="System.IntPtr"/> object that represents the pre-existing handle to use.
        /// </param>
        /// <param name="ownsHandle">
        /// true to reliably let <see cref="System.Runtime.InteropServices.SafeHandle"/> release the handle during the finalization phase; 
        /// otherwise, false (not recommended).
        /// </param>
        internal SafeViewOfFileHandle(IntPtr handle, bool ownsHandle)
            : base(ownsHandle)
        {
            SetHandle(handle);
        }

        /// <summary>
        /// Releases all resources used by the handle.
        /// </summary>
        /// <returns>
        /// true if the handle is released successfully and none of the Win32 API native resources are leaked; 
        /// otherwise, false.
        /// </returns>
        protected override bool ReleaseHandle()
        {
            // A view is a base address, not a kernel handle, so it is released with
            // UnmapViewOfFile instead of CloseHandle.
            if (NativeMethods.UnmapViewOfFile(handle))
            {
                // Clearing the field after a successful unmap leaves no stale address in this
                // instance.
                handle = IntPtr.Zero;
                return true;
            }

            return false;
        }
    }
}
