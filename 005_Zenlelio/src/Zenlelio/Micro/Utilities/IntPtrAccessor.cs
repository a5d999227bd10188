using System;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Utilities
{
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// A wrapper for memory blocks not allocated by managed memory allocation
    /// </summary>
    public sealed class IntPtrAccessor
        : ISupportsUnsafeAccess, IDisposable
    {
        private readonly IntPtr buffer;
        private readonly long size;
        private int accessCounter;

        public IntPtrAccessor(IntPtr buffer, long size)
        {
            // A zero or negative length is rejected, so ByteLength is always at least one byte.
            if (size <= 0L)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            this.buffer = buffer;
            this.size = size;
        }

        public IntPtr Buffer => this.buffer;

        public ulong ByteLength => (ulong) this.size;

        /// <summary>
        /// Gives the start of the block; every AcquirePointer must be paired with a ReleasePointer,
        /// or Dispose reports the counter as out of sync.
        /// </summary>
        public unsafe void AcquirePointer(ref byte* pointer)
        {
            Interlocked.Increment(ref this.accessCounter);
            pointer = (byte*)this.buffer;
        }

        public void ReleasePointer()
        {
            // Each release pairs with one acquire; an unmatched release drives the counter
            // negative, which Dispose also reports.
            Interlocked.Decrement(ref this.accessCounter);
        }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Only reports an unbalanced count; the memory is never freed here, so the caller
            // keeps ownership of the block.
            if (this.buffer != IntPtr.Zero && this.accessCounter != 0)
            {
                IssueTracker.UnexpectedValue("Begin/End access not in sync");
            }
        }
    }
}
