/*
 * Holds the settings one storage arena needs when it starts: the requested size, the allocator
 * choice, the file-keeping mode, the folder and the arena number.
 */
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    internal class MmfStorageArenaInitializeOptions
    {
        public MmfStorageArenaInitializeOptions()
        {
        }

        /// <summary>
        /// Copies all five properties, so the copy's ArenaNo can then be changed without touching
        /// the source instance.
        /// </summary>
        public MmfStorageArenaInitializeOptions(MmfStorageArenaInitializeOptions other)
        {
            InitialSize = other.InitialSize;
            ModeOfAllocation = other.ModeOfAllocation;
            FilesMode = other.FilesMode;
            Folder = other.Folder;
            ArenaNo = other.ArenaNo;
        }

        public ulong InitialSize { get; set; }
        public MmfStorageManagerInitializeOptions.AllocatorMode ModeOfAllocation { get; set; }
        public MmfStorageManagerInitializeOptions.KeepFilesMode FilesMode { get; set; }
        public string Folder { get; set; }
        public int ArenaNo { get; set; }
    }
}
