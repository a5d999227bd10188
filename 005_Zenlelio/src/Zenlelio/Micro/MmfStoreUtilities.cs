using System;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Helper functions for <see cref="MemoryMappedFilesClient"/>.
    /// </summary>
    internal static class MmfStoreUtilities
    {
        #region Public Methods

        /// <summary>
        /// Prefetches virtual memory using <see cref="NativeMethods.PrefetchVirtualMemory"/> to warm up caches and
        /// prepare the virtual memory for use.
        /// </summary>
        public static void PrefetchVirtualMemory(IntPtr address, ulong size)
        {
            // The result is ignored; prefetching only speeds things up and may fail.
            int result = NativeMethods.PrefetchVirtualMemory(address, size);
            // ignore result, because it's only an optimization
            // and is expected to fail under some circumstances.
        }

        /// <summary>
        /// Unlocks virtual memory using <see cref="NativeMethods.VirtualUnlock"/> that was locked before.
        /// </summary>
        public static void Unlock(IntPtr address, ulong size)
        {
            // Fails when the memory was not locked; the flag is ignored.
            var resultFlag = NativeMethods.VirtualUnlock(address, new UIntPtr(size));
            // ignore if the memory was not locked or unlocking failed.
        }
		
        /// <summary>
        /// Stores an arena ID in the given handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="arenaId">The arena ID.</param>
        public static void EncodeArenaIdIntoHandle(ref MmfStoreHandle handle, int arenaId)
        {
            // Overwrites handle.Offset in place, which is why the handle is passed by ref.
            handle.Offset = EncodeArenaIdIntoOffset(handle.Offset, arenaId);
        }

        /// <summary>
        /// Stores an arena ID in the given offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="arenaId">The arena ID.</param>
        public static ulong EncodeArenaIdIntoOffset(ulong offset, int arenaId)
        {
            ThrowIfArenaIdIsInvalid(arenaId);
            ThrowIfPlainOffsetIsInvalid(offset);
            // The arena number goes in the top 16 bits and the offset in the low 48, e.g. arena 3
            // with offset 0x1000 gives 0x0003000000001000.
            return (offset | ((ulong)arenaId << 48));
        }

        /// <summary>
        /// Returns the arena ID from the given handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public static int ArenaIdFromHandle(in MmfStoreHandle handle)
        {
            return ArenaIdFromOffset(handle.Offset);
        }

        /// <summary>
        /// Returns the arena ID from the given offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public static int ArenaIdFromOffset(ulong offset)
        {
            // Keeps only the top 16 bits, so the result is always in 0..65535.
            return (int)(offset >> 48);
        }

        /// <summary>
        /// Returns an offset that contains no arena ID.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public static ulong RemoveArenaIdFromOffset(ulong offset)
        {
            // Keeps the low 48 bits, undoing EncodeArenaIdIntoOffset.
            return offset & 0xFFFFFFFFFFFF;
        }
        #endregion

        #region Private Methods

        private static void ThrowIfArenaIdIsInvalid(int arenaId)
        {
            // The arena number has to fit in the 16 bits above the offset.
            if ((arenaId < 0) || (arenaId > UInt16.MaxValue))
            {
                throw new ArgumentOutOfRangeException(nameof(arenaId), string.Format("The arena-id is invalid (is={0}, max={1}", arenaId, UInt16.MaxValue));
            }
        }

        private static void ThrowIfPlainOffsetIsInvalid(ulong offset)
        {
            // Any bit set in the top 16 bits would clash with the arena number.
            if ((offset & 0xffff000000000000) != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), $"The offset is invalid (is={string.Format("0x{0:X}", offset)}, mask={string.Format("0x{0:X}", 0xFFFFFFFFFFFF)}");
            }
        }
        
        #endregion
    }
}
