namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// How the series of a chart are arranged: in one plot or split into sections (horizontal, vertical
    /// or square), with the values of the series interleaved or separated.
    /// </summary>
    public enum ChartPlottingArrangement
    {
        NoSplitInterleaved,
        NoSplitSeparated,
        SplitSeparatedHorizontal,
        SplitSeparatedVertical,
        SplitSeparatedSquare,
        SplitInterleavedHorizontal,
        SplitInterleavedVertical,
        SplitInterleavedSquare
    }
}
