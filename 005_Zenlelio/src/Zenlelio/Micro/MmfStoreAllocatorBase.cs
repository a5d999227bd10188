using System;
using System.Threading;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Base implementation for memory-store memory allocator, providing most of the required infrastructure for
    /// derived classes (e.g. protecting against concurrent access scenarios).
    /// </summary>
    internal abstract class MmfStoreAllocatorBase
    {
        #region Fields

        /// <summary>
        /// Stored as long so Interlocked.Add can update it; 0 means not initialized.
        /// </summary>
        private long totalSize;
        /// <summary>
        /// Updated only with Interlocked, so concurrent reserve and free calls keep the total
        /// consistent without a lock.
        /// </summary>
        private long totalAllocated;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// The total size of the memory mapped file in bytes.
        /// This is set when Initialize is called.
        /// </summary>
        protected ulong TotalSizeInBytes
        {
            get
            {
                ThrowIfNotInitialized();
                // totalSize is set in InitializeCore and can be assumed to be non-negative.
                return (ulong)this.totalSize;
            }
        }

        /// <summary>
        /// The amount of memory currently allocated in bytes.
        /// </summary>
        protected ulong TotalAllocatedInBytes
        {
            get
            {
                ThrowIfNotInitialized();
                // totalAllocated only tracks allocated bytes and can be assumed to be non-negative.
                return (ulong)this.totalAllocated;
            }
        }

        #endregion // Properties

        #region Protected Methods

        /// <summary>
        /// Initializes the base-level allocator (this method itself is no virtual method itself!)
        /// </summary>
        protected void InitializeCore(ulong totalsize)
        {
            ThrowIfInitialized();
            // cast is safe because value is expected to be non-negative and smaller than long.MaxValue
            this.totalSize = (long)totalsize;
        }

        /// <summary>
        /// Adds the given amount of bytes to the allocation statistics.
        /// </summary>
        /// <param name="size">The number of bytes that were allocated.</param>
        /// <remarks>
        /// This logic is called internally by derived classes. It's main
        /// purpose is to track the number of allocated bytes even in the case
        /// of concurrent requests to the allocator.
        /// </remarks>
        protected void AddTotalAllocated(ulong size)
        {
            // The size must be at most long.MaxValue, or the cast turns it negative.
            Interlocked.Add(ref totalAllocated, (long)size);
        }

        /// <summary>
        /// Subtracts the given amount of bytes to the allocation statistics.
        /// </summary>
        /// <param name="size">The number of bytes that were freed.</param>
        /// <remarks>
        /// This logic is called internally by derived classes. It's main
        /// purpose is to track the number of allocated bytes even in the case
        /// of concurrent requests to the allocator.
        /// </remarks>
        protected void SubtractTotalAllocated(ulong size)
        {
            Interlocked.Add(ref totalAllocated, -(long)size);
        }

        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> if no call to
        /// <see cref="InitializeCore"/> was previously made.
        /// </summary>
        protected void ThrowIfNotInitialized()
        {
            // 0 means not initialized, so InitializeCore(0) leaves the allocator uninitialized.
            if (totalSize == 0)
            {
                throw new InvalidOperationException("Allocator is not initialized.");
            }
        }

        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> if a call to
        /// <see cref="InitializeCore"/> was previously made, because is not allowed
        /// in that context.
        /// </summary>
        protected void ThrowIfInitialized()
        {
            // Checks the same field as ThrowIfNotInitialized; after initialization totalSize is
            // never reset.
            if (totalSize > 0)
            {
                throw new InvalidOperationException("Allocator is already initialized.");
            }
        }

        #endregion // Protected Methods
    }
}
