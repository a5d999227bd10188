/*
 * Manages free space in a file-sized region as a chain of variable-sized chunks kept in allChunks.
 * Each chunk records its size, whether it is free and the offset of the chunk before it, so
 * neighbours can be found in both directions. Free chunks are also indexed in 16 size bins.
 * Reserve searches the bins for a best fit under a read lock, then TryReserveCore rechecks and
 * splits the chunk under an upgradeable and a write lock, retrying if another caller got there
 * first. Free merges the released chunk with free neighbours. lastFailedAllocationSize and
 * freeGeneration let repeated oversized requests fail without a search until the next free.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Zenlelio.Micro
{
    /// <summary>
    /// An allocation table used to mange allocation of free space in
    /// the memory-mapped file used by the memory-store.
    /// </summary>
    internal class MmfStoreCustomAllocationTable : MmfStoreAllocatorBase, IMmfStoreAllocationTable
    {
        #region Fields and Constants

        /// <summary>
        /// Allocation optimization, chunks smaller than this value are rounded up to this size.
        /// </summary>
        private const ulong MinimumTrackedSize = 256;

        /// <summary>
        /// All chunks.
        /// </summary>
        private readonly Dictionary<ulong, ChunkData> allChunks = new Dictionary<ulong, ChunkData>(1000000);

        /// <summary>
        /// An array of <see cref="Dictionary{TKey,TValue}"/> containing all free chunks keyed with their offset and valued with their size.
        /// </summary>
        /// <remarks>
        /// The dictionaries are organized in such a way, that each dictionary is a bin containing chunks of a certain size range.
        /// </remarks>
        private readonly Dictionary<ulong, ulong>[] freeChunksBins = new Dictionary<ulong, ulong>[16];

        /// <summary>
        /// Smallest request size that has failed since the last free; ulong.MaxValue means none is
        /// known, and any request at least this large fails at once.
        /// </summary>
        private ulong lastFailedAllocationSize = ulong.MaxValue;
        /// <summary>
        /// Counts completed frees, so a failure seen before a free does not set the limit.
        /// </summary>
        private long freeGeneration;
        /// <summary>
        /// Guards allChunks, freeChunksBins and lastFailedAllocationSize; searches in
        /// FindBestFreeChunk may read in parallel, while changes take the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim tableLock = new ReaderWriterLockSlim();

        #endregion

        #region Constructors
        public MmfStoreCustomAllocationTable()
        {
            // Every bin must exist before Initialize or Free adds to it.
            for (var i = 0; i < 16; i++)
            {
                this.freeChunksBins[i] = new Dictionary<ulong, ulong>();
            }
        }
        #endregion

        #region Properties

        /// <inheritdoc/>
        public ulong TotalSize => TotalSizeInBytes;

        /// <inheritdoc/>
        public ulong TotalReserved => TotalAllocatedInBytes;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public void Initialize(ulong totalSize)
        {
            // The whole region starts as one free chunk at offset 0, e.g. 64 MB lands in bin 15.
            InitializeCore(totalSize);
            var binIndex = SizeToBinIndex(totalSize);
            var chunk = new ChunkData { Free = true, PreviousChunkOffset = 0, Size = totalSize };
            this.allChunks.Add(
                key: 0,
                value: chunk);
            this.freeChunksBins[binIndex].Add(
                key: 0,
                value: totalSize);
        }

        /// <inheritdoc/>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="MemoryMappedFilesClient"/> has already been disposed.
        /// </exception>
        public bool Reserve(ulong desiredSize, out ulong offset)
        {
            this.ThrowIfNotInitialized();
            var retry = true;
            long generation = 0;
            while (retry)
            {
                // speculative check without locking
                if (desiredSize >= this.lastFailedAllocationSize)
                {
                    offset = 0;
                    return false;
                }

                retry = false;
                // The generation is captured before each search, and the failure below is recorded
                // only if no Free completed in the meantime; otherwise a size that fits after that
                // free could be marked as failing.
                generation = Interlocked.Read(ref this.freeGeneration);

                // locking is done in FindBestFreeChunk because the match sometimes doesn't have to obtain a lock if the size fits perfectly
                if (this.FindBestFreeChunk(desiredSize, out var bestOffset, out var bestBinIndex))
                {
                    // FindBestFreeChunk has released its lock, so the chosen chunk may have been
                    // taken or changed. A false result here loops back for a new search, while a
                    // false search result ends the loop.
                    if (this.TryReserveCore(desiredSize, bestOffset, bestBinIndex))
                    {
                        offset = bestOffset;
                        // Counts the requested size even when TryReserveCore handed out the whole
                        // chunk.
                        AddTotalAllocated(desiredSize);
                        return true;
                    }
                    else
                    {
                        // try again
                        retry = true;
                    }
                }
            }

            // track last failed size in order to avoid repeated searches
            this.tableLock.EnterWriteLock();
            try
            {
                // Keeps the smallest failing size, so a later, larger failure does not raise the
                // limit.
                if (generation == Interlocked.Read(ref this.freeGeneration) && desiredSize < this.lastFailedAllocationSize)
                {
                    this.lastFailedAllocationSize = desiredSize;
                }
            }
            finally
            {
                this.tableLock.ExitWriteLock();
            }

            offset = 0;
            return false;
        }

        /// <inheritdoc/>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="MemoryMappedFilesClient"/> has already been disposed.
        /// </exception>
        public void Free(ulong offset, ulong size)
        {
            this.ThrowIfNotInitialized();
            this.tableLock.EnterWriteLock();
            try
            {
                // reset last failed size because after a free operation there is definitely enough space available again
                this.lastFailedAllocationSize = ulong.MaxValue;
                Interlocked.Increment(ref this.freeGeneration);

                // An unknown or already free offset is ignored. The return skips
                // SubtractTotalAllocated, but the failure limit and the generation have already
                // been reset.
                if (!this.allChunks.TryGetValue(offset, out var chunkData) || chunkData.Free)
                {
                    // probably a bug if you end up here!
                    return;
                }

                this.allChunks.Remove(offset);

                var previousChunkData = new ChunkData();
                var previousChunkIsFree = false;
                var previousChunkOffset = chunkData.PreviousChunkOffset;
                // The chunk at offset 0 has no predecessor, hence the offset check. A merged
                // neighbour leaves both its bin and allChunks; the surviving chunk is re-added
                // below with its new size and bin.
                if (offset > 0 && this.allChunks.TryGetValue(previousChunkOffset, out previousChunkData) && previousChunkData.Free)
                {
                    previousChunkIsFree = true;
                    var binIndex = SizeToBinIndex(size: previousChunkData.Size);
                    this.freeChunksBins[binIndex].Remove(previousChunkOffset);
                    this.allChunks.Remove(previousChunkOffset);
                }

                var nextChunkData = new ChunkData();
                var nextChunkIsExisting = false;
                var nextChunkIsFree = false;
                // The next chunk starts where the recorded chunk size ends, which can exceed size
                // when a small remainder was absorbed at reservation.
                var nextChunkOffset = offset + chunkData.Size;
                if (this.allChunks.TryGetValue(nextChunkOffset, out nextChunkData))
                {
                    nextChunkIsExisting = true;
                    if (nextChunkData.Free)
                    {
                        nextChunkIsFree = true;
                        var binIndex = SizeToBinIndex(size: nextChunkData.Size);
                        this.freeChunksBins[binIndex].Remove(nextChunkOffset);
                        this.allChunks.Remove(nextChunkOffset);
                    }
                }

                // Four cases, with free A at 0 (4096 bytes), used B at 4096 (4096 bytes) being
                // freed and free C at 8192. If A and C are free, A grows over B and C and the
                // chunk after C gets A as predecessor. If only A is free, A absorbs B and the used
                // next chunk is repointed to A. If only C is free, B absorbs C. If neither is
                // free, B is just marked free and the next chunk's link stays valid.
                if (previousChunkIsFree)
                {
                    if (nextChunkIsFree)
                    {
                        previousChunkData.Size += chunkData.Size + nextChunkData.Size;
                        this.UpdatePreviousChunkOffset(chunkOffset: (nextChunkOffset + nextChunkData.Size), newPreviousChunkOffset: previousChunkOffset);
                    }
                    else
                    {
                        previousChunkData.Size += chunkData.Size;
                        if (nextChunkIsExisting)
                        {
                            // ChunkData is a struct, so the changed copy is written back by
                            // removing and re-adding it.
                            this.allChunks.Remove(nextChunkOffset);
                            nextChunkData.PreviousChunkOffset = previousChunkOffset;
                            this.allChunks.Add(nextChunkOffset, nextChunkData);
                        }
                    }

                    var binIndex = SizeToBinIndex(size: previousChunkData.Size);
                    this.freeChunksBins[binIndex].Add(previousChunkOffset, previousChunkData.Size);
                    this.allChunks.Add(previousChunkOffset, previousChunkData);
                }
                else
                {
                    if (nextChunkIsFree)
                    {
                        chunkData.Size += nextChunkData.Size;
                        this.UpdatePreviousChunkOffset(chunkOffset: (nextChunkOffset + nextChunkData.Size), newPreviousChunkOffset: offset);
                    }

                    chunkData.Free = true;
                    var binIndex = SizeToBinIndex(size: chunkData.Size);
                    this.freeChunksBins[binIndex].Add(offset, chunkData.Size);
                    this.allChunks.Add(offset, chunkData);
                }
            }
            finally
            {
                this.tableLock.ExitWriteLock();
            }

            // Runs outside the lock because the base class updates the counter atomically.
            SubtractTotalAllocated(size);
        }
        
        /// <inheritdoc/>
        public ulong DetermineRealAllocationSize(ulong size) => size;
        #endregion

        #region Private Methods

        /// <summary>
        /// Size and PreviousChunkOffset link the chunks into one chain ordered by offset: the next
        /// chunk starts at offset + Size.
        /// </summary>
        private struct ChunkData
        {
            public ulong Size;
            public ulong PreviousChunkOffset;
            public bool Free;
        }

        /// <summary>
        /// Bin 0 takes sizes up to 1024 and bin 15 takes sizes above 16 MB. In between, bin k takes
        /// sizes above 2^(k+9) up to 2^(k+10), e.g. 1025 and 2048 go to bin 1, 6000 to bin 3 and
        /// exactly 16 MB to bin 14.
        /// </summary>
        private static int SizeToBinIndex(ulong size)
        {
            if (size > 16 * 1024 * 1024)
            {
                return 15;
            }

            if (size <= 1024)
            {
                return 0;
            }

            return 1 + ((int)Math.Ceiling(Math.Log(size, newBase: 2.0)) - 11);
        }

        /// <summary>
        /// Bins are scanned upward from the one for desiredSize, each under its own read lock. An
        /// exact size match returns at once; otherwise the smallest chunk of at least desiredSize
        /// in the first bin that has one wins. The desired bin can also hold smaller chunks, hence
        /// the size check, and bestDiff holds the best size so far, not a difference.
        /// </summary>
        private bool FindBestFreeChunk(ulong desiredSize, out ulong bestOffset, out int bestBinIndex)
        {
            var desiredBinIndex = SizeToBinIndex(size: desiredSize);
            var success = false;

            bestOffset = 0;
            bestBinIndex = 0;

            for (var binIndex = desiredBinIndex; binIndex < 16; binIndex++)
            {
                var bestDiff = ulong.MaxValue;

                this.tableLock.EnterReadLock();
                try
                {
                    foreach (var chunkInBin in this.freeChunksBins[binIndex])
                    {
                        if (chunkInBin.Value == desiredSize)
                        {
                            bestOffset = chunkInBin.Key;
                            bestBinIndex = binIndex;
                            return true;
                        }

                        if ((chunkInBin.Value >= desiredSize) && (chunkInBin.Value <= bestDiff))
                        {
                            bestDiff = chunkInBin.Value;
                            bestOffset = chunkInBin.Key;
                            bestBinIndex = binIndex;
                            success = true;
                        }
                    }
                }
                finally
                {
                    this.tableLock.ExitReadLock();
                }

                if (success)
                {
                    break;
                }
            }
            return success;
        }

        private bool TryReserveCore(ulong desiredSize, ulong bestOffset, int bestBinIndex)
        {
            // Only one thread can hold the upgradeable lock, so the recheck and the split cannot
            // interleave with another reservation, while plain readers continue until the write
            // lock is taken.
            this.tableLock.EnterUpgradeableReadLock();
            try
            {
                if (!this.freeChunksBins[bestBinIndex].TryGetValue(bestOffset, out var bestSize))
                {
                    // the chunk has been taken in the meantime by a concurrent caller
                    return false;
                }

                // Rechecks against the size recorded in the table now, not the one seen during the
                // search.
                if (bestSize < desiredSize)
                {
                    return false;
                }

                this.tableLock.EnterWriteLock();
                try
                {
                    // remove free chunk from table
                    this.freeChunksBins[bestBinIndex].Remove(bestOffset);
                    var bestChunkData = this.allChunks[bestOffset];
                    this.allChunks.Remove(bestOffset);

                    var chunkSize = desiredSize;
                    var newChunkSize = bestChunkData.Size - desiredSize;

                    // A remainder below 256 bytes is not tracked. A 10,000-byte chunk asked for
                    // 9,800 bytes is handed out whole, while a request for 4,000 bytes leaves a
                    // free 6,000-byte chunk at offset 4,000 in bin 3.
                    if (newChunkSize < MinimumTrackedSize)
                    {
                        chunkSize = bestChunkData.Size;
                        newChunkSize = 0;
                    }

                    var chunkData = new ChunkData { Free = false, PreviousChunkOffset = bestChunkData.PreviousChunkOffset, Size = chunkSize };

                    if (newChunkSize > 0)
                    {
                        // add remaining space as new free chunk
                        var newChunkOffset = bestOffset + desiredSize;
                        var newChunkData = new ChunkData { Free = true, PreviousChunkOffset = bestOffset, Size = newChunkSize };
                        var newBinIndex = SizeToBinIndex(newChunkSize);
                        this.freeChunksBins[newBinIndex].Add(newChunkOffset, newChunkSize);
                        this.allChunks.Add(newChunkOffset, newChunkData);

                        // The chunk after the original one now follows the remainder, so its
                        // predecessor link moves to newChunkOffset; when the remainder is
                        // absorbed, the old link to bestOffset stays valid.
                        var nextChunkOffset = bestOffset + bestChunkData.Size;
                        if (this.allChunks.TryGetValue(nextChunkOffset, out var nextChunkData))
                        {
                            this.allChunks.Remove(nextChunkOffset);
                            nextChunkData.PreviousChunkOffset = newChunkOffset;
                            this.allChunks.Add(nextChunkOffset, nextChunkData);
                        }
                    }

                    // add found space to the main dictionary to track the used chunk
                    this.allChunks.Add(bestOffset, chunkData);
                    
                    return true;
                }
                finally
                {
                    this.tableLock.ExitWriteLock();
                }
            }
            finally
            {
                this.tableLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Does nothing when no chunk starts at chunkOffset, as at the end of the region.
        /// </summary>
        private void UpdatePreviousChunkOffset(ulong chunkOffset, ulong newPreviousChunkOffset)
        {
            if (this.allChunks.TryGetValue(chunkOffset, out var chunkData))
            {
                this.allChunks.Remove(chunkOffset);
                chunkData.PreviousChunkOffset = newPreviousChunkOffset;
                this.allChunks.Add(chunkOffset, chunkData);
            }
        }

        #endregion
    }
}
