namespace Zenlelio.Micro
{
    /// <summary>
    /// A handle key puts the offset in its low 48 bits and the arena id in the bits above them.
    /// </summary>
    internal static class MmfStorageConstants
    {
        /// <summary>
        /// The count of bits to mask for the offset.
        /// </summary>
        public const int BitCountForOffset = 48;

        /// <summary>
        /// The max. <see cref="MmfStoreHandle.ArenaId"/>.
        /// </summary>
        public const int MaxArenaId = 0xffff;

        /// <summary>
        /// The max. size in bytes of an mmf arena.
        /// </summary>
        public const ulong MaxArenaSize = 0x1000000000000;

        /// <summary>
        /// The min. size in bytes of an mmf arena.
        /// </summary>
        public const ulong MinArenaSize = 0x2000000;

        /// <summary>
        /// This mask is used to determine the offset in the
        /// key which comprises both offset and arena id.
        ///
        /// Calculate in this manner: (1UL to the power of 48) - 1
        /// </summary>
        public const ulong MaskForOffset = 281474976710655;
    }
}
