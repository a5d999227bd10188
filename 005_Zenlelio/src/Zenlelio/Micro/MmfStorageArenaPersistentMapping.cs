/*
 * Implements a storage arena that maps its whole file once at Initialize and keeps that one view
 * and its base address until Shutdown. Allocation uses the base-class allocator just as the
 * on-demand arena does. Locking still runs through LockUnlockHelper, with the callbacks this class
 * supplies in its constructor. Shutdown releases the acquired pointer, then disposes the view, the
 * mapping and the stream in that order.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    internal partial class MmfStorageArenaPersistentMapping : MmfStorageArenaBase, IMmfStorageArena
    {
        private static readonly object DummyPrivateObject = new object();
        private readonly LockUnlockHelper lockUnlockHelper;
        /// <summary>
        /// Start of the whole-file view; it is set once in CreateFileAndMapping and stays valid
        /// until Shutdown releases the pointer.
        /// </summary>
        private IntPtr baseAddress;
        private FileStream stream;
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor mmva;

        public MmfStorageArenaPersistentMapping()
        {
            lockUnlockHelper = new LockUnlockHelper
            {
                CreateObjectFunc = CreateStoreHandlePrivateDataObject,
                GetPointerFromObject = StoreHandlePrivateDataGetPointer,
                DestroyObjectFunc = StoreHandleDestroy
            };
        }

        /// <summary>
        /// InitializeBase runs first, and the allocator's total size becomes the file length.
        /// </summary>
        public void Initialize(MmfStorageArenaInitializeOptions options)
        {
            var size = InitializeBase(options);

            CreateFileAndMapping(
                Path.Combine(options.Folder, $"mmf{options.ArenaNo}.bin"),
                size,
                options.FilesMode,
                options.ArenaNo);
        }

        /// <summary>
        /// The handle keeps the requested size; a failed reserve returns Invalid instead of
        /// throwing.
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
            // The offset passes through MmfStoreUtilities.RemoveArenaIdFromOffset before it
            // reaches the allocator.
            AllocatorFree(MmfStoreUtilities.RemoveArenaIdFromOffset(mmfStoreHandle.Offset), mmfStoreHandle.Size);
        }

        public void Flush(MmfStoreHandle mmfStoreHandle)
        {
        }

        public ulong DetermineRealAllocationSize(ulong size)
        {
            return AllocatorDetermineRealAllocationSize(size);
        }

        public IntPtr Lock(ref MmfStoreHandle handle)
        {
            return lockUnlockHelper.Lock(ref handle);
        }

        public void Unlock(ref MmfStoreHandle handle)
        {
            lockUnlockHelper.Unlock(ref handle);
        }

        /// <summary>
        /// ReleasePointer balances the AcquirePointer made in CreateFileAndMapping, so it comes
        /// before the accessor is disposed; each field is nulled, so a repeated call does nothing.
        /// </summary>
        public void Shutdown()
        {
            if (mmva != null)
            {
                mmva.SafeMemoryMappedViewHandle.ReleasePointer();
                mmva.Dispose();
                mmva = null;
            }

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
        /// Uses the same DeleteOnClose rule as the on-demand arena. A single accessor over the full
        /// length is created, and its pointer is acquired so the base address stays fixed for the
        /// arena's life; unsafe is needed for the byte pointer.
        /// </summary>
        private unsafe void CreateFileAndMapping(string filename, ulong initialSize,
            MmfStorageManagerInitializeOptions.KeepFilesMode filesMode, int arenaNo)
        {
            var fileOptions = FileOptions.None;
            if (filesMode == MmfStorageManagerInitializeOptions.KeepFilesMode.None
                || (filesMode == MmfStorageManagerInitializeOptions.KeepFilesMode.First && arenaNo != 0))
            {
                fileOptions = FileOptions.DeleteOnClose;
            }

            var fileStream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, fileOptions);
            fileStream.SetLength((long)initialSize);

            var memoryMappedFile = MemoryMappedFile.CreateFromFile(
                fileStream,
                null,
                (long)initialSize,
                MemoryMappedFileAccess.ReadWrite,
                HandleInheritability.None,
                false);

            var mmv = memoryMappedFile.CreateViewAccessor();

            byte* ptr = null;
            // AcquirePointer adds a reference to the view handle that only the ReleasePointer in
            // Shutdown removes.
            mmv.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);

            baseAddress = new IntPtr(ptr);

            // The fields are assigned only after every step has succeeded.
            mmf = memoryMappedFile;
            stream = fileStream;
            mmva = mmv;
        }
    }
}
