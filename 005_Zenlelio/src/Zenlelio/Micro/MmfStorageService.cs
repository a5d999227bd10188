/*
 * Public entry point registered as IMmfStorageManagerService. Initialize picks an arena type from
 * the mode and wraps it in MmfStorageMultiArenaDecorator, and later calls forward to that wrapped
 * arena. Around those calls it can keep statistics and an allocation log, each switched on by a
 * boolean in AdditionalProperties. Initialize must succeed before the other methods are used;
 * after Shutdown, Free returns without doing anything.
 */
using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Path = System.IO.Path;

namespace Zenlelio.Micro
{
    [RegisterService(typeof(IMmfStorageManagerService))]
    public class MmfStorageService : IMmfStorageManagerService
    {
        private MmfStorageServiceAllocationLogger allocationLogger;
        private MmfStorageServiceStatistics statistics;

        /// <summary>
        /// Decorated arena built in Initialize; it is null until then.
        /// </summary>
        private IMmfStorageArena manager;
        private bool isShutdown;

        public MmfStorageService()
        {
            isShutdown = false;
        }

        public bool Initialized { get; private set; }

        /// <summary>
        /// Throws on a second call. The arena is initialized before manager and Initialized are
        /// set, so if the arena setup throws, the service stays uninitialized and Initialize can be
        /// called again.
        /// </summary>
        public void Initialize(MmfStorageManagerInitializeOptions options)
        {
            if (Initialized)
            {
                throw new InvalidOperationException("MmfStorageService is already initialized");
            }

            IMmfStorageArena mgr;

            switch (options.ModeOfOperation)
            {
                case MmfStorageManagerInitializeOptions.Mode.Normal:
                    // Each mode hands the decorator a factory, so the decorator constructs the
                    // arena instances itself.
                    mgr = new MmfStorageMultiArenaDecorator(() => new MmfStorageArenaPersistentMapping());
                    break;
                case MmfStorageManagerInitializeOptions.Mode.OnDemandMapping:
                    mgr = new MmfStorageMultiArenaDecorator(() => new MmfStorageArenaOnDemandMapping());
                    break;
                default:
                    throw new ArgumentException("Invalid 'ModeOfOperation'", nameof(options));
            }

            // The converted options never set ArenaNo, so it stays 0.
            var arenaInitOptions = MmfStorageArenaInitializeOptionsFromMmfStorageManagerInitializeOptions(options);

            mgr.Initialize(arenaInitOptions);
            manager = mgr;

            // Only a boxed true enables statistics; a missing key, false, or a value of another
            // type leaves them off.
            if (options.AdditionalProperties.TryGetValue("DoLiveItemStatistics", out var o)
                && o is bool b
                && b)
            {
                statistics = new MmfStorageServiceStatistics();
            }

            if (options.AdditionalProperties.TryGetValue("LogAllocations", out o)
                && o is bool b2
                && b2)
            {
                // The log file goes into the same folder as the arena files.
                var path = Path.Combine(options.Folder, "AllocationLog.txt");
                allocationLogger = new MmfStorageServiceAllocationLogger(path);
            }

            Initialized = true;
        }

        public MmfStoreHandle Allocate(ulong size)
        {
            var handle = manager.Allocate(size);

            if (statistics != null)
            {
                statistics.ChangeBytesAllocatedBy((long)size);
                // Statistics track both the requested size and the allocator's rounded size, so
                // the two totals show the rounding overhead.
                statistics.ChangeBytesRealAllocationSize((long)manager.DetermineRealAllocationSize(size));
                statistics.ChangeAllocationItemCountBy(+1);
            }

            allocationLogger?.LogAllocation(handle);

            return handle;
        }

        /// <summary>
        /// After Shutdown this returns at once and leaves the handle untouched. Otherwise the size
        /// is read before the arena frees the handle, and the caller's variable is finally set to
        /// MmfStoreHandle.Invalid.
        /// </summary>
        public void Free(ref MmfStoreHandle mmfStoreHandle)
        {
            if (isShutdown)
            {
                // If the memory manager is already shut down we don't need to do anything here
                return;
            }

            if (!mmfStoreHandle.IsValid)
            {
                throw new ArgumentException("The specified handle is invalid", nameof(mmfStoreHandle));
            }

            allocationLogger?.LogFree(mmfStoreHandle);

            var size = mmfStoreHandle.Size;

            manager.Free(mmfStoreHandle);

            if (statistics != null)
            {
                statistics.ChangeBytesAllocatedBy(-(long)size);
                // The rounded size is recomputed from the same requested size, so it matches what
                // Allocate added.
                statistics.ChangeBytesRealAllocationSize(-(long)manager.DetermineRealAllocationSize(size));
                statistics.ChangeAllocationItemCountBy(-1);
            }

            mmfStoreHandle = MmfStoreHandle.Invalid;
        }

        /// <summary>
        /// The lock is counted only after the arena call returns, so a lock that throws is not
        /// counted.
        /// </summary>
        public IntPtr Lock(ref MmfStoreHandle handle)
        {
            var ptr = manager.Lock(ref handle);
            statistics?.ChangeLockCountBy(+1);
            return ptr;
        }

        public void Unlock(ref MmfStoreHandle handle)
        {
            manager.Unlock(ref handle);
            statistics?.ChangeLockCountBy(-1);
        }

        public void Flush(MmfStoreHandle mmfStoreHandle)
        {
            manager.Flush(mmfStoreHandle);
        }

        /// <summary>
        /// Sets isShutdown before shutting the arena, so Free calls during or after shutdown return
        /// early; Initialized stays true.
        /// </summary>
        public void Shutdown()
        {
            isShutdown = true;
            manager?.Shutdown();
        }

        private static MmfStorageArenaInitializeOptions MmfStorageArenaInitializeOptionsFromMmfStorageManagerInitializeOptions(MmfStorageManagerInitializeOptions options)
        {
            var arenaInitOptions = new MmfStorageArenaInitializeOptions
            {
                InitialSize = options.InitialSize,
                ModeOfAllocation = options.ModeOfAllocation,
                FilesMode = options.FilesMode,
                Folder = options.Folder
            };
            return arenaInitOptions;
        }
    }
}
