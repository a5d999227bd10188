namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Contains information about the progress of an export in process.
    /// </summary>
    internal struct ExportProgressInfo
    {
        /// <summary>
        /// Gets or sets the percentage of the export that is complete.
        /// </summary>
        public double PercentDone { get; set; }

        /// <summary>
        /// Gets or sets the number of images that have been processed so far.
        /// </summary>
        public int FramesProcessed { get; set; }

        /// <summary>
        /// Gets or sets the total number of images that need to be processed.
        /// </summary>
        public int TotalFrames { get; set; }
    }
}
