/*
 * Runs TraceRegions2d.SplitBinary and SplitBinary1 on one-row images and counts the regions traced
 * into a Regions2d. The Gray8 rows come from a helper of another test class. The float rows are
 * written straight into image memory by Gray32FloatRow.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Analyzing.Regions;

namespace Tests.Analyzing
{
    /// <summary>
    /// Binary region tracing (TraceRegions2d.SplitBinary / SplitBinary1) of small plain rows.
    /// </summary>
    public class BinaryTracingTests
    {
        private static unsafe Image2d Gray32FloatRow(params float[] values)
        {
            var image = new Image2d(values.Length, 1, PixelType.Gray32Float);
            image.BeginAccess();
            // dataLines is a table of row pointers; the only row of a one-row image is entry 0,
            // read as floats because the pixel type is Gray32Float.
            float* line = (float*)((byte**)image.Data.dataLines)[0];
            for (int x = 0; x < values.Length; x++)
            {
                line[x] = values[x];
            }
            image.EndAccess();
            return image;
        }

        [Fact]
        public void SplitBinaryFindsTwoSinglePixelRegionsInAnOddWidthRow()
        {
            var regs = new Regions2d(string.Empty, 0);

            // With the range 128 to 255, the middle pixel 0 falls outside it, so the row splits
            // into two one-pixel regions.
            TraceRegions2d.SplitBinary(ImageArithmeticPrimitiveTests.Gray(PixelType.Gray8, 255, 0, 255), regs, 128, 255);

            Assert.Equal(2, regs.Count);
        }

        [Fact]
        public void SplitBinary1TracesAThreeChannelRowThatIsInsideAllRanges()
        {
            var regs = new Regions2d(string.Empty, 0);

            TraceRegions2d.SplitBinary1(ImageArithmeticPrimitiveTests.Gray(PixelType.Gray8, 255, 255), ImageArithmeticPrimitiveTests.Gray(PixelType.Gray8, 255, 255),
                ImageArithmeticPrimitiveTests.Gray(PixelType.Gray8, 255, 255), regs,
                128, 128, 128, 255, 255, 255, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);

            Assert.Equal(1, regs.Count);
        }

        [Fact]
        public void SplitBinary1KeepsFractionalThresholdsOfFloatChannels()
        {
            var regs = new Regions2d(string.Empty, 0);

            // Only the first channel alternates: 0.75 lies inside 0.5 to 1.0 and 0.25 does not, so
            // pixels 0 and 2 each form a region, and this holds only if the thresholds stay
            // fractional.
            TraceRegions2d.SplitBinary1(Gray32FloatRow(0.75f, 0.25f, 0.75f, 0.25f), Gray32FloatRow(0.75f, 0.75f, 0.75f, 0.75f),
                Gray32FloatRow(0.75f, 0.75f, 0.75f, 0.75f), regs,
                0.5, 0.5, 0.5, 1.0, 1.0, 1.0, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);

            Assert.Equal(2, regs.Count);
        }
    }
}
