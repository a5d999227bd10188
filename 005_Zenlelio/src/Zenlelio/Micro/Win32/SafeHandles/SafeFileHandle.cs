using System;
using Microsoft.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32.SafeHandles
{
    /// <summary>
    /// Represents a wrapper class for a file handle resource.
    /// </summary>
    public sealed class SafeFileHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeFileHandle"/> class.
        /// </summary>
        /// <param name="preexistingHandle">
        /// An <see cref="System.IntPtr"/> object that represents the pre-existing handle to use.
        /// </param>
        /// <param name="ownsHandle">
        /// true to reliably let <see cref="System.Runtime.InteropServices.SafeHandle"/> release the handle during the finalization phase; 
        /// otherwise, false (not recommended).
        /// </param>
        public SafeFileHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            // Zero and -1 both count as invalid for this base class, so a handle passed here with
            // either value is never closed.
            SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeFileHandle"/> class.
        /// </summary>
        private SafeFileHandle()
            : base(true)
        {
        }
        
        /// <summary>
        /// Gets a <see cref="SafeFileHandle"/> object that represents an invalid handle value.
        /// </summary>
        /// <value><see cref="SafeFileHandle"/> object with the handle value -1</value>
        public static SafeFileHandle InvalidHandle
        {
            // Each read makes a new instance; since -1 is invalid for this base class,
            // ReleaseHandle is never run for it even with ownsHandle true.
            get { return new SafeFileHandle(new IntPtr(-1), true); }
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
            // Runs at most once, from Dispose or finalization, and only when the handle is valid
            // and owned.
            return NativeMethods.CloseHandle(handle);
        }
    }
}
