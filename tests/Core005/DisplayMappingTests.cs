/*
 * Checks how DataMapping maps values through a low-to-high window, and that setting Contrast back
 * restores the window. It also checks that Histogrammer puts a constant float image into the
 * middle of its 256 bins.
 */
using System.Runtime.InteropServices;
using System.Windows;
using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// What the display settings show of a channel: its black and white points, and the histogram
    /// that the display settings draw.
    /// </summary>
    public class DisplayMappingTests
    {
        [Fact]
        public void NormalizedDataIsMappedThroughTheWindow()
        {
            // With the window from 0.25 to 0.75, the value 0.5 maps to (0.5-0.25)/0.5 = 0.5, and
            // 0.9 lies above the high point and maps to 1.0.
            var mapping = new DataMapping(0.25, 0.75, 1) { ComponentHighValue = 1 };

            Assert.Equal(0.5, mapping.GetNormalizedMappedValue(0.5), 6);
            Assert.Equal(1.0, mapping.GetNormalizedMappedValue(0.9), 6);
        }

        [Fact]
        public void TheContrastOfAWindowGivesTheSameWindowBack()
        {
            var mapping = new DataMapping(0.25, 0.75, 1);
            double contrast = mapping.Contrast;

            // Contrast goes to 0 and then back to its old value, and the window must come back as
            // 0.25 to 0.75.
            mapping.Contrast = 0;
            mapping.Contrast = contrast;

            Assert.Equal(0.25, mapping.Low, 6);
            Assert.Equal(0.75, mapping.High, 6);
        }

        [Fact]
        public void AFlatFloatImageIsCountedInTheMiddleBin()
        {
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray32Float, new SubsetBounds(0, 0, 4, 2));
            // The array covers the whole buffer, padding included, as Stride*2 bytes of floats, so
            // every pixel holds 5.
            var values = new float[block.Stride * 2 / sizeof(float)];
            for (int i = 0; i < values.Length; i++)
                values[i] = 5f;
            Marshal.Copy(values, 0, block.BeginImageDataAccess().GetPtr(), values.Length);
            var image = new ImageDocument();
            image.SubBlocks.Add(block);
            image.RecalculateBounds();

            ulong[] histogram = Histogrammer.CreateHistogram(image.CreateAccessor(), new Int32Rect(0, 0, 4, 2));

            Assert.Equal(256, histogram.Length);
            // All 8 pixels have the same value 5 and are counted in bin 128 of 256.
            Assert.Equal(8UL, histogram[128]);
        }
    }
}
