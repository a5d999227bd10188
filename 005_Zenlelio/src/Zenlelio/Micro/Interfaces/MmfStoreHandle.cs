namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Identifies a chunk in memory, chunk might be backed by some type of storage e.g file
    /// </summary>
    public struct MmfStoreHandle
    {
        public ulong Offset; // offset of beginning of allocated memory in MemoryMappedFile instance
        public ulong Size;   // number of bytes the user is allowed to use

        public int LockCount;  // Locks on this resource
        /// <summary>
        /// Value-type struct: copies carry separate counters, so lock changes on a copy do not
        /// reach the original.
        /// </summary>
        public int InUnlockCounter; // Unlock counter used to indicate the resource is being unlocked

        // private data
        public object? PrivateData;

        public bool IsValid
        {
            // A handle is valid only if neither field is all bits set (ulong.MaxValue); a default
            // handle with both at 0 counts as valid.
            get { return Offset != unchecked((ulong)-1) && (Size != unchecked((ulong)-1)); }
        }

        /// <summary>
        /// Mutable static field, so any code can overwrite the shared invalid marker.
        /// </summary>
        public static MmfStoreHandle Invalid = new MmfStoreHandle() { Offset = unchecked((ulong)-1), Size = unchecked((ulong)-1) };


    }
}
