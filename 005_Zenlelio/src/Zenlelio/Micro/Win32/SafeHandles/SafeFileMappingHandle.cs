using System;
using Microsoft.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32.SafeHandles
{
    /// <summary>
    /// Represents a wrapper class for a file mapping handle resource.
    /// </summary>
    public sealed class SafeFileMappingHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeFileMappingHandle"/> class.
        /// </summary>
        internal SafeFileMappingHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeFileMappingHandle"/> class.
        /// </summary>
        /// <param name="handle">
        /// An <see cref="System.IntPtr"/> object that represents the pre-existing handle to use.
        /// </param>
        /// <param name="ownsHandle">
        /// true to reliably let <see cref="System.Runtime.InteropServices.SafeHandle"/> release the handle during the finalization phase; 
        /// otherwise, false (not recommended).
        /// </param>
        internal SafeFileMappingHandle(IntPtr handle, bool ownsHandle)
            : base(ownsHandle)
        {
            // The mapping handle is owned only when ownsHandle is true; otherwise closing stays
            // with whoever created it.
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
            // Mapping handles are released with CloseHandle like file handles; views mapped from
            // this mapping are released separately through their own handle.
            return NativeMethods.CloseHandle(handle);
        }
    }
}
