namespace Zenlelio.Micro
{
    /// <summary>
    /// The limits below which the application counts its free memory as low, and the folder of
    /// its swap files.
    /// </summary>
    public class MemoryManagerSetting
    {
        /// <summary>
        /// Gets or sets the free memory (bytes) below which memory is low: processing works in
        /// smaller pieces and releases data it holds.
        /// </summary>
        public long LowMemorySituationThreshold { get; set; } = 512L * 1024 * 1024;

        /// <summary>
        /// Gets or sets the free memory (bytes) below which memory is critically low.
        /// </summary>
        public long CriticalLowMemorySituationThreshold { get; set; } = 256L * 1024 * 1024;

        /// <summary>
        /// Gets or sets the folder of the swap files; empty for a folder in the temporary folder.
        /// </summary>
        public string SwapFolder { get; set; } = string.Empty;
    }
}
