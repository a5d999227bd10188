namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Settings used to open a movie writer. Width and height are in pixels.
    /// </summary>
    public class MovieWriterInitOptions
    {
        /// <summary>
        /// Gets or sets the video output width in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the video output height in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the frame duration to be written to the video.
        /// </summary>
        public int FrameDuration { get; set; }

        /// <summary>
        /// Gets or sets the name of the file that will be created as the output video.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the flag signalizing that, in case the specified file for must be overwritten.
        /// </summary>
        public bool OverwriteExistingFile { get; set; }
    }

    /// <summary>
    /// Adds a quality value for writers that accept one; its range is not checked here.
    /// </summary>
    public class MovieWriterInitOptionsQuality : MovieWriterInitOptions
    {
        /// <summary>
        /// Gets or sets the quality.
        /// </summary>
        public int Quality { get; set; }
    }
}
