namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// How the caption of a chart axis is written; axes keep it as the name of the member.
    /// </summary>
    public enum ChartAxisCaptionLayout
    {
        /// <summary>
        /// Written along a horizontal line.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Written along a vertical line.
        /// </summary>
        Vertical
    }
}
