namespace CyriTix.ViewModels
{
    /// <summary>
    /// Snapshot of the histogram settings of one binning mode (linear or logarithmic binning):
    /// <see cref="ImageHistogramViewModel"/> keeps one per mode and swaps them when the mode changes.
    /// </summary>
    internal struct HistoValues
    {
        public int BinCount;

        public int BinSize;

        public int LowerTreshold;

        public int UpperThreshold;

        public bool IsSkipBlack;

        public bool IsSkipWhite;
    }
}
