/*
 * The statistics a measurement computes. Values combine as flags.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Each statistic has its own bit, from 0x1 up to 0x20000, so a request is the OR of the
    /// statistics wanted and HasFlag tests for one; None (0) asks for none.
    /// </summary>
    [Flags]
    public enum StatisticalParameters
    {
        None = 0,
        Count = 0x1,
        Sum = 0x2,
        SumSquare = 0x4,
        Mean = 0x8,
        StdDev = 0x10,
        Variance = 0x20,
        Min = 0x40,
        Max = 0x80,
        Range = 0x100,
        Skewness = 0x200,
        Kurtosis = 0x400,
        Percentile1 = 0x800,
        Percentile10 = 0x1000,
        Quartile25 = 0x2000,
        Quartile50 = 0x4000,
        Quartile75 = 0x8000,
        Percentile90 = 0x10000,
        Percentile99 = 0x20000,
    }
}
