using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Int Enum with values to select linear or logarithmic scaling on coordinate axis in display.
    /// </summary>
    public enum ChartScaleType
    {
        /// <summary>
        /// Linearly scaled along axis.
        /// </summary>
        Linear,

        /// <summary>
        /// Delta of successive values of coordinate is steadily decreasing along axis.
        /// </summary>
        Logarithmic,
    }
}
