/*
 * Hands out power-of-two blocks of at least 4 KB from a region rounded down to a power of two,
 * using a buddy scheme with one sorted set of free offsets per block size. Initialize creates the
 * sets and puts the whole region into the largest one. Reserve takes the lowest free offset of the
 * needed size, splitting a larger block through TrickleDown when none is free. Free puts the block
 * back and merges it with its buddy as far up as possible. The sets are guarded by lockObj, while
 * the byte statistics in the base class use interlocked updates; Initialize must run before
 * Reserve or Free.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro
{
    internal class MmfStoreBuddyAllocator : MmfStoreAllocatorBase, IMmfStoreAllocationTable
    {
        #region Fields and Constants
        /// <summary>
        /// Bucket 0 holds 2^12-byte blocks, so requests smaller than that still take a whole
        /// bucket-0 block.
        /// </summary>
        private const int MinimumBucketSizeExponent = 12;      // The minimum bucket size (in bytes) is 4 KB.
        private readonly object lockObj = new object();
        #endregion

        /// <summary>
        /// Sorted ascending from 2^0 to 2^63 so that Array.BinarySearch finds the exact or
        /// neighbouring power for IntLog2 and FloorPowerOfTwo.
        /// </summary>
        private static readonly ulong[] PowersOfTwo = new ulong[]
        {
            1UL, 2UL, 4UL, 8UL, 16UL, 32UL, 64UL, 128UL, 256UL, 512UL, 1024UL, 2048UL, 4096UL, 8192UL, 16384UL,
            32768UL, 65536, 131072UL, 262144UL, 524288UL, 1048576UL, 2097152UL, 4194304UL, 8388608UL, 16777216UL,
            33554432UL, 67108864UL, 134217728UL, 268435456UL, 536870912UL, 1073741824UL, 2147483648UL, 4294967296UL,
            8589934592UL, 17179869184UL, 34359738368UL, 68719476736UL, 137438953472UL, 274877906944UL, 549755813888UL,
            1099511627776UL, 2199023255552UL, 4398046511104UL, 8796093022208UL, 17592186044416UL, 35184372088832UL,
            70368744177664UL, 140737488355328UL, 281474976710656UL, 562949953421312UL, 1125899906842624UL,
            2251799813685248UL, 4503599627370496UL, 9007199254740992UL, 18014398509481984UL, 36028797018963968UL,
            72057594037927936UL, 144115188075855872UL, 288230376151711744UL, 576460752303423488UL, 1152921504606846976UL,
            2305843009213693952UL, 4611686018427387904UL, 9223372036854775808UL
        };

        /// <inheritdoc/>
        public ulong TotalSize => TotalSizeInBytes;

        /// <inheritdoc/>
        public ulong TotalReserved => TotalAllocatedInBytes;

        /// <summary>
        /// The list of sorted sets, one for each bucket size, holding the offsets of the free blocks.
        /// </summary>
        /// <remarks>
        /// The set at index i holds free blocks of size 2^(<see cref="MinimumBucketSizeExponent"/> + i).
        /// The highest index holds blocks of the total size; initially it contains the single block at offset 0.
        /// </remarks>
        private List<SortedSet<ulong>> allocationsLists;

        #region Constructors
        public MmfStoreBuddyAllocator()
        {
        }
        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public void Initialize(ulong totalSize)
        {
            // The usable size is rounded down, e.g. 10,485,760 bytes becomes 8,388,608 (2^23), so
            // the top block is a power of two and every split halves evenly.
            ulong powerOfTwoSize = FloorPowerOfTwo(totalSize);

            InitializeCore(powerOfTwoSize);

            // Despite its name this is the highest bucket index: 2^23 gives 23 - 12 = 11, so 12
            // sets are created and index 11 holds the whole region.
            int minimumBucketIndex = CalculateBucketIndexForSize(powerOfTwoSize);

            allocationsLists = new List<SortedSet<ulong>>(minimumBucketIndex + 1);
            for (int idx = 0; idx <= minimumBucketIndex; idx++)
            {
                allocationsLists.Add(new SortedSet<ulong>());
            }

            // Initially, only one block of max size is available at offset 0
            // (entirety of the file). All other lists start empty and are
            // filled as required by subsequent allocations.
            allocationsLists[minimumBucketIndex].Add(0);
        }

        /// <inheritdoc/>
        public bool Reserve(ulong desiredSize, out ulong offset)
        {
            offset = 0;
            ThrowIfNotInitialized();

            // Rounds up, so 5000 bytes maps to bucket 1 (8 KB); a request larger than the region
            // gets an index past the last set and is refused.
            int bucketIndex = CalculateBucketIndexForSize(desiredSize);
            if (bucketIndex >= allocationsLists.Count)
            {
                return false;
            }

            lock (this.lockObj)
            {
                if (allocationsLists[bucketIndex].Count > 0)
                {
                    // SortedSet.First yields the lowest free offset, so allocations pack toward
                    // the start of the file.
                    var retrieved = allocationsLists[bucketIndex].First();
                    allocationsLists[bucketIndex].Remove(retrieved);
                    offset = retrieved;

                    // Only the requested bytes are counted, not the rounded block size; Free must
                    // be passed the same size so the counter returns to its former value.
                    AddTotalAllocated(desiredSize);
                    return true;
                }
                else
                {
                    // Searches upward for the smallest larger block that is free, which keeps
                    // splitting to a minimum.
                    var freeBucketIdx = FindEmptyBlock(bucketIndex + 1);
                    if (freeBucketIdx < 0)
                    {
                        return false;
                    }

                    var offs = TrickleDown(freeBucketIdx, bucketIndex);
                    offset = offs;

                    AddTotalAllocated(desiredSize);

                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the allocation  of the actual allocation size of the given requested size
        /// caused by rounding up to the base address granularity.
        /// </summary>
        /// <param name="size">The requested allocation size.</param>
        public ulong DetermineRealAllocationSize(ulong size)
        {
            // For any positive size the bucket size is already at least size, so this returns the
            // bucket size, e.g. 5000 gives 8192 and 100 gives 4096; 0 gives 0.
            ulong sizeOfUnits = GetSizeForBucketIndex(idx: CalculateBucketIndexForSize(size));
            return ((size + sizeOfUnits - 1) / sizeOfUnits) * sizeOfUnits;
        }

        /// <inheritdoc/>
        public void Free(ulong offset, ulong size)
        {
            ThrowIfNotInitialized();

            // The size must map to the bucket used at reservation, so the caller passes the
            // requested size again.
            var bucketIndex = CalculateBucketIndexForSize(size);

            lock (this.lockObj)
            {
                FreeBlockAndUnifyBuddies(bucketIndex, offset);

                SubtractTotalAllocated(size);
            }
        }       

        /// <summary>
        /// Walks up from the freed block's bucket. At each level the buddy is the same-sized
        /// neighbour whose block index differs in the lowest bit; if it is free, both merge at the
        /// lower offset and the walk goes one level up, otherwise the block is added at that level.
        /// E.g. freeing 4 KB at 4096 while 0 is free merges into an 8 KB block at 0, then 8192 is
        /// checked in bucket 1. At the top level the buddy offset equals the region size, which is
        /// never free, so the block is always added somewhere.
        /// </summary>
        private void FreeBlockAndUnifyBuddies(int bucketIdx, ulong offset)
        {
            for (var i = bucketIdx; i < allocationsLists.Count; i++)
            {
                var sizeInBytesOfBucket = GetSizeForBucketIndex(i);
                var indexInBucket = offset / sizeInBytesOfBucket;

                var buddyIndex = indexInBucket ^ 1;

                var buddyOffset = buddyIndex * sizeInBytesOfBucket;

                if (allocationsLists[i].Contains(buddyOffset))
                {
                    allocationsLists[i].Remove(buddyOffset);
                    offset = Math.Min(offset, buddyOffset);
                }
                else
                {
                    allocationsLists[i].Add(offset);
                    break;
                }
            }
        }

        /// <summary>
        /// Takes the lowest block of bucket freeBucketIdx and halves it down to endBucketIdx,
        /// freeing the upper half at each level and keeping the lower one. E.g. a 16 KB block at 0
        /// split to 4 KB adds 8192 to bucket 1 and 4096 to bucket 0, then returns 0.
        /// </summary>
        private ulong TrickleDown(int freeBucketIdx, int endBucketIdx)
        {
            var offset = allocationsLists[freeBucketIdx].First();
            allocationsLists[freeBucketIdx].Remove(offset);

            for (var j = freeBucketIdx - 1; j >= endBucketIdx; j--)
            {
                var sizeInBytesOfBucket = GetSizeForBucketIndex(j);
                allocationsLists[j].Add(offset + sizeInBytesOfBucket);
            }

            return offset;
        }

        #endregion

        #region Private Methods

        private static ulong GetSizeForBucketIndex(int idx)
            => (ulong)1U << (idx + MinimumBucketSizeExponent);

        /// <summary>
        /// Sizes up to 4096, including 0, give bucket 0; larger sizes give ceil(log2(size)) - 12.
        /// </summary>
        private static int CalculateBucketIndexForSize(ulong size)
        {
            var exponent = IntLog2(size);
            var bucketIndex = Math.Max(0, exponent - MinimumBucketSizeExponent);
            return bucketIndex;
        }

        private static int IntLog2(ulong value)
        {
            int valueIndex = Array.BinarySearch(PowersOfTwo, value);
            if (valueIndex >= 0)
            {
                return valueIndex;
            }
            else
            {
                // For a value that is not a power of two, BinarySearch returns the complement of
                // the next larger entry's index, so this yields the ceiling log2, e.g. 5000 gives
                // 13.
                return (-valueIndex) - 1;
            }
        }

        private static ulong FloorPowerOfTwo(ulong desiredValue)
        {
            int valueIndex = Array.BinarySearch(PowersOfTwo, desiredValue);
            if (valueIndex >= 0)
            {
                return desiredValue;
            }
            else
            {
                // The complement minus one is the index of the next smaller power, e.g. 10,485,760
                // gives insertion index 24 and floor index 23.
                int floorValueIndex = 0 - valueIndex - 2;
                return PowersOfTwo[floorValueIndex];
            }
        }

        private int FindEmptyBlock(int startBucketIdx)
        {
            for (var i = startBucketIdx; i < allocationsLists.Count; i++)
            {
                if (allocationsLists[i].Count > 0)
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion
    }
}
