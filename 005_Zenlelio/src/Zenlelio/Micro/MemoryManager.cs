using System.IO;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The memory policy of the application: when free memory counts as low, whether image data
    /// is held in memory mapped files only, and where swap files go.
    /// </summary>
    public static class MemoryManager
    {
        private static MemoryManagerSetting setting = new MemoryManagerSetting();

        /// <summary>
        /// Gets or sets the limits and the swap folder.
        /// </summary>
        public static MemoryManagerSetting Setting
        {
            get { return setting; }
            set { setting = value ?? new MemoryManagerSetting(); }
        }

        /// <summary>
        /// Gets the free memory (bytes) below which memory is low.
        /// </summary>
        public static long LowMemorySituationThreshold
        {
            get { return setting.LowMemorySituationThreshold; }
        }

        /// <summary>
        /// Gets the free memory (bytes) below which memory is critically low.
        /// </summary>
        public static long CriticalLowMemorySituationThreshold
        {
            get { return setting.CriticalLowMemorySituationThreshold; }
        }

        /// <summary>
        /// Gets whether the memory that can still be committed is below the low memory limit.
        /// </summary>
        public static bool IsMemoryLow
        {
            get { return MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory < LowMemorySituationThreshold; }
        }

        /// <summary>
        /// Gets or sets whether new image data is held in memory mapped files (swap files) only.
        /// </summary>
        public static bool UseMemoryMappedFilesOnly { get; set; }

        /// <summary>
        /// Gets the folder of the swap files, which is created when missing.
        /// </summary>
        public static string GetSwapFolder()
        {
            string folder = string.IsNullOrEmpty(setting.SwapFolder)
                ? Path.Combine(Path.GetTempPath(), "ZenSwap")
                : setting.SwapFolder;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Gets the folder of the swap file with the given number; all swap files share one
        /// folder.
        /// </summary>
        public static string GetSwapFolder(int uniqueId)
        {
            return GetSwapFolder();
        }
    }
}
