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
        FillWhite,
        // Names the experiment factory sets: Color for colour-generating (transmitted light) channels, whose
        // background is bright (drawn as FillWhite); Value for fluorescence, filled with the lowest value (as FillBlack).
        Color,
        Value
    };
}
