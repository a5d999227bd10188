namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Color of the image border
    /// </summary>
    public enum BackgroundFillType
    {
        /// <summary>
        /// Image border black
        /// </summary>
        FillBlack,

        /// <summary>
        /// Image border white
        /// </summary>
        FillWhite
    };
}
