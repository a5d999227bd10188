using System;
using System.Runtime.InteropServices;
using System.Threading;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities
{
	/// <summary>
	/// Class to help handling the pointer of a SafeBuffer normally only for image data handling.
	/// </summary>
	/// <remarks>This will also guard agains failed handling of a iDisposable object.</remarks>
	public sealed class SafeBufferAccessor : ISupportsUnsafeAccess, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Create the by using a given SafeBuffer instance. It will not Dispose the given SafeBuffer when calling the Dispose of this instance
        /// because other instances can still use this SafeBuffer.
		/// </summary>
		/// <param name="buffer">with which the AccessWrapper is constructed</param>
		public SafeBufferAccessor(SafeBuffer buffer)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			this.buffer = buffer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holded SafeBuffer
        /// </summary>
        public SafeBuffer Buffer
        {
            get { return buffer; }
        }

        /// <summary>
        /// Gets the length of the buffer in bytes.
        /// </summary>
        public ulong ByteLength { get { return buffer.ByteLength; } }
		#endregion

        /// <summary>
        /// Every AcquirePointer must be paired with a ReleasePointer, or Dispose reports the
        /// counter as out of sync.
        /// </summary>
        public unsafe void AcquirePointer(ref byte* ptr)
        {
            Interlocked.Increment(ref accessCounter);
            buffer.AcquirePointer(ref ptr);
        }
        public void ReleasePointer()
        {
            Interlocked.Decrement(ref accessCounter);
            buffer.ReleasePointer();
        }


		#region IDisposable Members
		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Only reports an imbalance; it does not release pointers. After this call the Buffer
			// property returns null.
			if (buffer != null && accessCounter != 0) 
				IssueTracker.UnexpectedValue("Access counter not in sync");	
			buffer = null;
		}
		#endregion

		#region Data

		private int accessCounter = 0;
		private SafeBuffer buffer;

        #endregion
    } // SafeBufferAccessor
} // Zenlelio.Micro.Utilities
