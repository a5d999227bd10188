namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Where the images of a preview scan are kept: memory-mapped files for all sub-blocks, or only for the full-scale ones.
    /// </summary>
    public enum PreviewScanMemoryMode
    {
        MemoryMappedFilesForAllSubBlocks,
        MemoryMappedFilesForFullScaledSubBlocks
    }
}
