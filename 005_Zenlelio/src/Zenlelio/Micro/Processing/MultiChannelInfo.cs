namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides information about multi-channel processing.
    /// </summary>
    public struct MultiChannelInfo
    {
        /// <summary>
        /// The function which has been applied on the multi-channel document.
        /// </summary>
        public ImageProcessingFunction Function;

        /// <summary>
        /// The channel number of the resulting processed document.
        /// </summary>
        public int ChannelNumber;

        /// <summary>
        /// The channel processing mode.
        /// </summary>
        public ChannelProcessingMode ProcessingMode;
    }
}
