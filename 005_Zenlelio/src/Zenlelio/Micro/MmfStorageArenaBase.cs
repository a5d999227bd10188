using System;
using System.Threading;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Shared base for arenas: picks the allocator, sizes the arena from free disk space and
    /// provides the per-handle lock and unlock logic.
    /// </summary>
    internal class MmfStorageArenaBase
    {
        // At least 5 GB should remain free for other processes (other arena/allocator or apps)
        // Otherwise the computer might become slow on creating or using memory-mapped files and/or
        // closing them might take a lot of time
        private const ulong MinimumFreeBytes = 5UL * 1024 * 1024 * 1024; // 5 GB

        private IMmfStoreAllocationTable allocator;

        protected IMmfStoreAllocationTable Allocator => allocator;

        protected ulong InitializeBase(MmfStorageArenaInitializeOptions options)
        {
            // Choose allocator
            switch (options.ModeOfAllocation)
            {
                case MmfStorageManagerInitializeOptions.AllocatorMode.Fat:
                    allocator = new MmfStoreFatAllocationTable();
                    break;
                case MmfStorageManagerInitializeOptions.AllocatorMode.Custom:
                    allocator = new MmfStoreCustomAllocationTable();
                    break;
                // Any allocator mode other than Fat or Custom falls back to the buddy allocator.
                default:
                    allocator = new MmfStoreBuddyAllocator();
                    break;
            }

            // Do actual allocation

            var actualSize = GetPossibleAllocationSize(
                options.Folder,
                options.InitialSize,
                GetFreeSpace);

            // We don't need the whole available space at startup

            allocator.Initialize(actualSize);

            // Returns the allocator's view of the size, which the caller uses as the backing file
            // length.
            return allocator.TotalSize;
        }

        protected bool AllocatorReserve(ulong desiredSize, out ulong offset)
        {
            return Allocator.Reserve(desiredSize, out offset);
        }

        protected void AllocatorFree(ulong offset, ulong size)
        {
            Allocator.Free(offset, size);
        }

        protected ulong AllocatorDetermineRealAllocationSize(ulong size)
        {
            return Allocator.DetermineRealAllocationSize(size);
        }

        /// <summary>
        /// Virtual so the free-space probe can be replaced; null means the query failed and makes
        /// initialization throw.
        /// </summary>
        protected virtual ulong? GetFreeSpace(string path)
        {
            if (!NativeMethods.GetDiskFreeSpaceEx(path, out var freeBytesAvailable, out _, out _))
            {
                return null;
            }

            return freeBytesAvailable;
        }

        private static ulong GetPossibleAllocationSize(string path, ulong desiredSize, Func<string, ulong?> getFreeSpaceHandler)
        {
            // A trailing separator is added so the free-space query is made for a directory path.
            if (!path.EndsWith("\\") && !path.EndsWith("/"))
            {
                path += "\\";
            }

            const ulong maxTotal = 256UL * 1024 * 1024 * 1024 * 1024; // 256 TB
            const ulong minTotal = 32UL * 1024 * 1024; // 32 mb

            // The requested size must be between 32 MB and 256 TB, inclusive, whatever the free
            // space is.
            if (desiredSize > maxTotal)
            {
                throw new InvalidOperationException($"Maximum arena size is 256TB (desired = {desiredSize} bytes)");
            }

            if (desiredSize < minTotal)
            {
                throw new InvalidOperationException($"Minimum arena size is 32MB (desired = {desiredSize} bytes)");
            }

            // Check if there is enough space on the disk

            var freeSpaceOnDisk = getFreeSpaceHandler(path);

            if (freeSpaceOnDisk == null)
            {
                throw new InvalidOperationException($"Failed to get free space on swap drive (path = {path})");
            }

            ulong? usable = freeSpaceOnDisk;

            // Keep 5 GB free and still leave at least 32 MB; with 5 GB + 10 MB free this throws,
            // with 5 GB + 100 MB free up to 100 MB is usable.
            if (usable < MinimumFreeBytes || (usable - MinimumFreeBytes) < minTotal)
            {
                throw new OutOfMemoryException(
                    $"Not enough free space on swap drive (remaining = {freeSpaceOnDisk} bytes)");
            }

            usable -= MinimumFreeBytes;

            // Get desired, at most total size

            return Math.Min(usable.Value, desiredSize);
        }

        /// <summary>
        /// Reference-counts Lock and Unlock per handle: the first Lock builds the mapping object,
        /// the last Unlock destroys it, and InUnlockCounter is a spin lock between clearing and
        /// reading PrivateData.
        /// </summary>
        internal class LockUnlockHelper
        {
            public Func<ulong, ulong, object> CreateObjectFunc { get; set; }
            public Func<object, ulong, IntPtr> GetPointerFromObject { get; set; }
            public Action<object, ulong, ulong> DestroyObjectFunc { get; set; }

            // Left in PrivateData by a failed window creation, so that Locks already waiting for
            // that window fail too instead of polling forever.
            private static readonly object CreateFailed = new object();

            public IntPtr Lock(ref MmfStoreHandle handle)
            {
                if (handle.LockCount < 0)
                {
                    throw new InvalidOperationException($"Lock called and LockCount was found negative ({handle.LockCount})");
                }

                // Check if first in parallel Lock()
                if (Interlocked.Increment(ref handle.LockCount) == 1)
                {
                    // Create window (a failure mark of an earlier creation is cleared first)
                    Volatile.Write(ref handle.PrivateData, null);
                    object windowTmp;
                    try
                    {
                        windowTmp = CreateObjectFunc(handle.Offset, handle.Size);
                    }
                    catch
                    {
                        Volatile.Write(ref handle.PrivateData, CreateFailed);
                        Interlocked.Decrement(ref handle.LockCount);
                        throw;
                    }

                    // Published with a volatile write so waiting threads see a complete object.
                    Volatile.Write(ref handle.PrivateData, windowTmp);

                    return GetPointerFromObject(windowTmp, handle.Offset);
                }

                // Wait until 'PrivateData' is not null
                while (true)
                {
                    // Another thread is creating the window; read 'PrivateData' inside the
                    // 'InUnlockCounter' section so that a parallel Unlock() cannot clear it meanwhile

                    SpinWaitEnter(ref handle.InUnlockCounter);

                    var windowTmp = Volatile.Read(ref handle.PrivateData);

                    // We can exit the SpinWaitExit section

                    SpinWaitExit(ref handle.InUnlockCounter);

                    if (windowTmp == CreateFailed)
                    {
                        Interlocked.Decrement(ref handle.LockCount);
                        throw new InvalidOperationException("The window of the storage could not be created.");
                    }

                    if (windowTmp != null)
                    {
                        return GetPointerFromObject(windowTmp, handle.Offset);
                    }

                    // PrivateData is still null while the first locker is creating the window, so
                    // the thread sleeps and polls again.
                    Thread.Sleep(1);
                }
            }

            public void Unlock(ref MmfStoreHandle handle)
            {
                if (handle.LockCount <= 0)
                {
                    throw new InvalidOperationException($"Unlock called and LockCount was found non-positive ({handle.LockCount})");
                }

                SpinWaitEnter(ref handle.InUnlockCounter);

                // Read under the spin lock so the value cleared below is the one this Unlock
                // destroys.
                var windowTmp = Thread.VolatileRead(ref handle.PrivateData);

                if (Interlocked.Decrement(ref handle.LockCount) == 0)
                {
                    // Cleared only if it is still the same object, then destroyed outside the spin
                    // lock to keep the critical section short.
                    Interlocked.CompareExchange(ref handle.PrivateData, null, windowTmp);

                    // We can exit the SpinWaitExit section

                    SpinWaitExit(ref handle.InUnlockCounter);

                    DestroyObjectFunc(windowTmp, handle.Offset, handle.Size);
                    return;
                }

                // We can exit the SpinWaitExit section

                SpinWaitExit(ref handle.InUnlockCounter);
            }

            private static void SpinWaitEnter(ref int lockint)
            {
                while (true)
                {
                    if (Interlocked.CompareExchange(ref lockint, 1, 0) == 0)
                    {
                        break;
                    }

                    // Busy-waits one iteration between tries; both sections guarded by this lock
                    // are short.
                    Thread.SpinWait(1);
                }
            }

            private static void SpinWaitExit(ref int lockint)
            {
                Volatile.Write(ref lockint, 0);
            }
        }
    }
}
