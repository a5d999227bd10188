using System;
using System.Threading;
using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// The simple histogrammer counts each pixel into the bin whose range of values holds it.
    /// </summary>
    public class SimpleHistogrammerTests
    {
        [Fact]
        public unsafe void Gray8ValuesGoToTheBinOfTheirRange()
        {
            byte[] pixels = { 0, 3, 64, 255 };
            var bins = new[] { new float[64] };

            fixed (byte* p = pixels)
            {
                SimpleHistogrammer.Accumulate((IntPtr)p, pixels.Length, PixelType.Gray8, bins, CancellationToken.None);
            }

            // 64 bins of 4 values each: 0 and 3 in bin 0, 64 in bin 16, 255 in bin 63.
            Assert.Equal(2f, bins[0][0]);
            Assert.Equal(1f, bins[0][16]);
            Assert.Equal(1f, bins[0][63]);
        }
    }
}
