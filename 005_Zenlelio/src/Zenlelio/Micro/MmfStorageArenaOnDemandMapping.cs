/*
 * Implements a storage arena that keeps all of its allocations in one memory-mapped file but maps
 * a view of it only while a handle is locked. Initialize lets the base class choose the allocator
 * and clamp the size, then creates the file and the mapping. Allocate and Free only move offsets
 * in the allocator. Lock and Unlock go through LockUnlockHelper, which calls
 * CreateStoreHandlePrivateDataObject when a handle's lock count rises to 1 and StoreHandleDestroy
 * when it drops to 0, so a handle has a view only while its count is positive.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    internal partial class MmfStorageArenaOnDemandMapping : MmfStorageArenaBase, IMmfStorageArena
    {
        // View offsets passed to MapViewOfFile must be a multiple of the system allocation granularity
        private static readonly uint SystemPageAllocationGranularity = GetSystemPageAllocationGranularity();
        /// <summary>
        /// Wired in the constructor to this class's view callbacks; the lock count and the current
        /// view object live in fields of each handle.
        /// </summary>
        private readonly LockUnlockHelper lockUnlockHelper;
        private FileStream stream;
        /// <summary>
        /// Kept until Shutdown; every per-handle view is created from this mapping.
        /// </summary>
        private MemoryMappedFile mmf;

        public MmfStorageArenaOnDemandMapping()
        {
            lockUnlockHelper = new LockUnlockHelper
            {
                CreateObjectFunc = CreateStoreHandlePrivateDataObject,
                GetPointerFromObject = StoreHandlePrivateDataGetPointer,
                DestroyObjectFunc = StoreHandleDestroy
            };
        }

        /// <summary>
        /// InitializeBase must run first, because it creates the allocator and returns its total
        /// size, which becomes the file length. The file name depends only on ArenaNo, so arenas in
        /// the same folder need distinct numbers.
        /// </summary>
        public void Initialize(MmfStorageArenaInitializeOptions options)
        {
            var size = InitializeBase(options);

            CreateFileAndMmf(
                Path.Combine(options.Folder, $"mmf{options.ArenaNo}.bin"),
                size,
                options.FilesMode,
                options.ArenaNo);
        }

        /// <summary>
        /// Disposes the mapping before the stream it was built on and nulls both, so a second call
        /// does nothing.
        /// </summary>
        public void Shutdown()
        {
            if (mmf != null)
            {
                mmf.Dispose();
                mmf = null;
            }

            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        /// <summary>
        /// The handle stores the requested size, not the allocator's rounded size; when the
        /// allocator has no room, Invalid is returned instead of throwing.
        /// </summary>
        public MmfStoreHandle Allocate(ulong size)
        {
            if (AllocatorReserve(size, out var offset))
            {
                return new MmfStoreHandle
                {
                    Offset = offset,
                    Size = size
                };
            }

            return MmfStoreHandle.Invalid;
        }

        public void Free(MmfStoreHandle mmfStoreHandle)
        {
            // The offset passes through MmfStoreUtilities.RemoveArenaIdFromOffset before the
            // allocator sees it.
            AllocatorFree(MmfStoreUtilities.RemoveArenaIdFromOffset(mmfStoreHandle.Offset), mmfStoreHandle.Size);
        }

        public IntPtr Lock(ref MmfStoreHandle handle)
        {
            return lockUnlockHelper.Lock(ref handle);
        }

        public void Unlock(ref MmfStoreHandle handle)
        {
            lockUnlockHelper.Unlock(ref handle);
        }

        public void Flush(MmfStoreHandle mmfStoreHandle)
        {
        }

        public ulong DetermineRealAllocationSize(ulong size)
        {
            return AllocatorDetermineRealAllocationSize(size);
        }

        /// <summary>
        /// Runs once to fill the static field, using the allocation granularity that GetSystemInfo
        /// reports.
        /// </summary>
        private static uint GetSystemPageAllocationGranularity()
        {
            Win32.NativeMethods.GetSystemInfo(out var systemInfo);
            return (uint)systemInfo.dwAllocationGranularity;
        }

        /// <summary>
        /// The file gets DeleteOnClose when no files are kept, or when only the first is kept and
        /// this is not arena 0. OpenOrCreate followed by SetLength reuses an existing file but
        /// resizes it to exactly initialSize.
        /// </summary>
        private void CreateFileAndMmf(string filename, ulong initialSize, MmfStorageManagerInitializeOptions.KeepFilesMode filesMode, int arenaNo)
        {
            var fileOptions = FileOptions.None;
            if (filesMode == MmfStorageManagerInitializeOptions.KeepFilesMode.None
                || (filesMode == MmfStorageManagerInitializeOptions.KeepFilesMode.First && arenaNo != 0))
            {
                fileOptions = FileOptions.DeleteOnClose;
            }

            var fileStream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, fileOptions);
            fileStream.SetLength((long)initialSize);

            // Because leaveOpen is false, disposing the mapping also closes fileStream.
            var memoryMappedFile = MemoryMappedFile.CreateFromFile(
                fileStream,
                null,
                (long)initialSize,
                MemoryMappedFileAccess.ReadWrite,
                HandleInheritability.None,
                false);

            mmf = memoryMappedFile;
            stream = fileStream;
        }

        /// <summary>
        /// A view must start on a granularity boundary, so its start is rounded down and its length
        /// grows by the gap. For example, with 65536 granularity and a local offset of 200000, the
        /// view starts at 196608, the gap is 3392, and the view length is size + 3392. The gap is
        /// kept with the accessor.
        /// </summary>
        private object CreateStoreHandlePrivateDataObject(ulong offset, ulong size)
        {
            var offsetTmp = MmfStoreUtilities.RemoveArenaIdFromOffset(offset);

            var pagedAlignedOffset = offsetTmp / SystemPageAllocationGranularity * SystemPageAllocationGranularity;
            var alignSize = (uint)(offsetTmp - pagedAlignedOffset);

            var viewAccessor = mmf.CreateViewAccessor((long)pagedAlignedOffset, (long)size + alignSize, MemoryMappedFileAccess.ReadWrite);

            return new StoreHandlePrivateDataObject(viewAccessor, alignSize);
        }

        /// <summary>
        /// Returns the pointer that was stored when the object's view was created.
        /// </summary>
        private IntPtr StoreHandlePrivateDataGetPointer(object o, ulong offset)
        {
            return ((StoreHandlePrivateDataObject)o).Pointer;
        }

        private void StoreHandleDestroy(object o, ulong offset, ulong size)
        {
            ((StoreHandlePrivateDataObject)o).Destroy();
        }

        private partial class StoreHandlePrivateDataObject
        {
            private IntPtr ptr;
            private MemoryMappedViewAccessor viewAccessor;

            public IntPtr Pointer => ptr;

            /// <summary>
            /// Releases the view handle's acquired pointer before disposing the accessor, then
            /// clears both fields so the old pointer is not handed out again.
            /// </summary>
            public void Destroy()
            {
                viewAccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                viewAccessor.Dispose();
                viewAccessor = null;
                ptr = IntPtr.Zero;
            }
        }
    }
}
