/*
 * Allocates arena space in whole 1 MB chunks, first-fit, with one bit per chunk. Reserve scans for
 * a free run under a read lock, then claims it in TryReserveCore, which rechecks the run under an
 * upgradeable read lock before writing; if another thread took part of the run, the scan repeats.
 * To skip scans that cannot succeed, it remembers the smallest size that last failed. Free resets
 * that value and bumps a generation counter, so a failure that overlaps a concurrent Free is not
 * recorded. Byte totals go through the base-class helpers.
 */
using System.Collections;
using System.Threading;

namespace Zenlelio.Micro
{
    internal class MmfStoreFatAllocationTable : MmfStoreAllocatorBase, IMmfStoreAllocationTable
    {
        private const ulong AllocationChunkSizeBytes = 1024 * 1024;
        private readonly ReaderWriterLockSlim tableLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Any request at or above this size fails at once; MaxValue means no failure is recorded.
        /// </summary>
        private ulong lastFailedAllocationSize = ulong.MaxValue;
        /// <summary>
        /// Bumped by every Free; Reserve records a failure only if no Free happened after its last
        /// scan began.
        /// </summary>
        private int freeGeneration;
        private BitArray table;
        private int totalChunksCount;

        public ulong TotalSize => TotalSizeInBytes;
        public ulong TotalReserved => TotalAllocatedInBytes;

        /// <summary>
        /// The chunk range is clamped to the table end. For example, offset 3 MB and size 2.5 MB
        /// give startChunk 3 and three chunks, so bits 3, 4 and 5 are cleared. Clearing the failure
        /// threshold lets every size be tried again.
        /// </summary>
        public void Free(ulong offset, ulong size)
        {
            ThrowIfNotInitialized();
            var startChunk = (int)(offset / AllocationChunkSizeBytes);
            var neededChunksCount = (int)((size + AllocationChunkSizeBytes - 1) / AllocationChunkSizeBytes);
            var endChunk = startChunk + neededChunksCount;

            if (endChunk > totalChunksCount)
            {
                endChunk = totalChunksCount;
            }

            tableLock.EnterWriteLock();
            try
            {
                lastFailedAllocationSize = ulong.MaxValue;
                ++freeGeneration;
                for (var i = startChunk; i < endChunk; ++i)
                {
                    table.Set(i, false);
                }
            }
            finally
            {
                tableLock.ExitWriteLock();
            }

            SubtractTotalAllocated(size);
        }

        /// <summary>
        /// Rounds up to whole chunks: 1 byte and 1 MB both give 1 MB, 1 MB + 1 byte gives 2 MB, and
        /// 0 gives 0.
        /// </summary>
        public ulong DetermineRealAllocationSize(ulong size)
        {
            return (size + AllocationChunkSizeBytes - 1) / AllocationChunkSizeBytes * AllocationChunkSizeBytes;
        }

        /// <summary>
        /// The chunk count rounds down, so a trailing partial megabyte of totalSize is never handed
        /// out; every bit starts false, meaning free.
        /// </summary>
        public void Initialize(ulong totalSize)
        {
            InitializeCore(totalSize);
            totalChunksCount = (int)(totalSize / AllocationChunkSizeBytes);
            table = new BitArray(totalChunksCount);
        }

        public bool Reserve(ulong desiredSize, out ulong offset)
        {
            ThrowIfNotInitialized();

            // A request larger than the whole table can never fit, and no failure threshold is
            // recorded for it.
            if (desiredSize > (ulong)totalChunksCount * AllocationChunkSizeBytes)
            {
                offset = 0;
                return false;
            }

            var neededChunksCount = (int)((desiredSize + AllocationChunkSizeBytes - 1) / AllocationChunkSizeBytes);

            var tryAgain = true;
            var scanGeneration = 0;
            while (tryAgain)
            {
                // A request not smaller than the recorded failure size returns false without
                // scanning.
                if (desiredSize >= lastFailedAllocationSize)
                {
                    offset = 0;
                    return false;
                }

                tryAgain = false;
                // The generation is read before the scan, so a Free that runs during the scan can
                // be detected below.
                scanGeneration = Volatile.Read(ref freeGeneration);
                var startChunk = GetAvailableSpaceStartChunk(neededChunksCount);
                if (startChunk >= 0)
                {
                    // Found a space of the right size, try to reserve it 

                    if (TryReserveCore(startChunk, neededChunksCount, desiredSize))
                    {
                        offset = (ulong)startChunk * AllocationChunkSizeBytes;
                        AddTotalAllocated(desiredSize);
                        return true;
                    }

                    // Another thread claimed part of the run between the scan and the reserve, so
                    // the loop scans again.
                    tryAgain = true;
                }
            }

            tableLock.EnterWriteLock();
            try
            {
                // The failure is recorded only if no Free happened since the last scan and it
                // lowers the threshold.
                if (scanGeneration == freeGeneration && desiredSize < lastFailedAllocationSize)
                {
                    lastFailedAllocationSize = desiredSize;
                }
            }
            finally
            {
                tableLock.ExitWriteLock();
            }

            offset = 0;
            return false;
        }

        private int GetAvailableSpaceStartChunk(int neededChunksCount)
        {
            tableLock.EnterReadLock();
            try
            {
                // A zero-byte request needs 0 chunks, so the bound uses 1 instead. For example, 10
                // chunks and a 3-chunk request give a last start of 7. A zero-byte request then
                // returns the first free chunk and sets no bits.
                var lastPossibleStartChunk = totalChunksCount - (neededChunksCount > 0 ? neededChunksCount : 1);
                for (var chunk = 0; chunk <= lastPossibleStartChunk; ++chunk)
                {
                    if (!table.Get(chunk))
                    {
                        var success = true;
                        for (var i = 1; i < neededChunksCount; ++i)
                        {
                            if (table.Get(chunk + i))
                            {
                                success = false;
                                // Jumps to the used chunk, so the loop's ++chunk resumes just past
                                // it.
                                chunk += i;
                                break;
                            }
                        }

                        if (success)
                        {
                            return chunk;
                        }
                    }
                }
            }
            finally
            {
                tableLock.ExitReadLock();
            }

            return -1;
        }

        private bool TryReserveCore(int startChunkIndex, int neededChunksCount, ulong desiredSize)
        {
            // Only one thread can hold the upgradeable lock, so claims are serialized while plain
            // readers keep scanning; the recheck catches runs taken since the scan.
            tableLock.EnterUpgradeableReadLock();
            try
            {
                for (var i = 0; i < neededChunksCount; ++i)
                {
                    if (table.Get(startChunkIndex + i))
                    {
                        return false;
                    }
                }

                // The write lock is taken only to set the bits; returning from inside the try
                // exits the write lock first, then the upgradeable lock.
                tableLock.EnterWriteLock();
                try
                {
                    for (var i = startChunkIndex; i < startChunkIndex + neededChunksCount; ++i)
                    {
                        table.Set(i, true);
                    }

                    return true;
                }
                finally
                {
                    tableLock.ExitWriteLock();
                }
            }
            finally
            {
                tableLock.ExitUpgradeableReadLock();
            }
        }
    }
}
