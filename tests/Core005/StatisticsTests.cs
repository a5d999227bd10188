using System;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Core005
{
    /// <summary>
    /// Statistics of 16-bit gray data come from the sums of the pixels' powers.
    /// </summary>
    public class StatisticsTests
    {
        [Fact]
        public unsafe void Gray16ValuesCloseTogetherGiveTheirSkewnessAndKurtosis()
        {
            // 1000 and 1001 in turn: a symmetric two-valued distribution, skewness 0 and excess kurtosis -2.
            var pixels = new ushort[64];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (ushort)(1000 + i % 2);

            Statistics[] result;
            fixed (ushort* p = pixels)
                result = Statistics.CalculateFromImageData((IntPtr)p, pixels.Length * 2, PixelType.Gray16, StatisticsEvaluationMode.ComponentWise);

            Assert.Equal(0.0, result[0].Skewness, 6);
            Assert.Equal(-2.0, result[0].Kurtosis, 6);
        }
    }
}
