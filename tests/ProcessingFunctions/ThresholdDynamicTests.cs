using System;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The dynamic threshold tests each pixel's difference to its smoothed neighbourhood (smoothed
    /// minus original), kept at the input's range and, for float data, with its sign.
    /// </summary>
    public class ThresholdDynamicTests
    {
        private const int Width = 32, Height = 24;

        // A bright 10 x 8 square at (10, 8) on a darker background; the binary result.
        private static byte[] Segment(PixelType pixelType, float[] pixels, double threshold)
        {
            var input = new ImageDocument();
            input.Initialize(pixelType, Width, Height);
            using (var accessor = input.CreateAccessor())
                Assert.True(pixelType == PixelType.Gray16
                    ? accessor.CopyPixelsFromArray(Array.ConvertAll(pixels, v => (short)v), pixelType)
                    : pixelType == PixelType.Bgr24
                    ? accessor.CopyPixelsFromArray(Grey(pixels), pixelType)
                    : accessor.CopyPixelsFromArray(pixels, pixelType));
            var output = new ImageDocument();
            var function = new ThresholdDynamic { Input = input, Output = output, KernelSize = 5, CreateBinary = true, Threshold = threshold };
            function.Execute();
            Assert.Null(function.LastError);
            var result = new byte[Width * Height];
            Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), result, 0, result.Length);
            return result;
        }

        // Blue, green and red all of a pixel's grey value.
        private static byte[] Grey(float[] pixels)
        {
            var bgr = new byte[3 * pixels.Length];
            for (int i = 0; i < bgr.Length; i++)
                bgr[i] = (byte)pixels[i / 3];
            return bgr;
        }

        private static float[] Square(float inside, float outside)
        {
            var pixels = new float[Width * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    pixels[y * Width + x] = x >= 10 && x < 20 && y >= 8 && y < 16 ? inside : outside;
            return pixels;
        }

        [Fact]
        public void SixteenBitPixelsAtLeastAsBrightAsTheirNeighbourhoodAreKept()
        {
            byte[] kept = Segment(PixelType.Gray16, Square(2000, 500), 0);
            Assert.Equal(255, kept[12 * Width + 10]);   // the square's rim, brighter than around it
            Assert.Equal(255, kept[12 * Width + 15]);   // its flat inside
            Assert.Equal(255, kept[2 * Width + 2]);     // the flat background
            Assert.Equal(0, kept[12 * Width + 9]);      // the background next to the square
        }

        [Fact]
        public void ANegativeThresholdKeepsOnlyFloatPixelsBrighterThanTheirNeighbourhood()
        {
            byte[] kept = Segment(PixelType.Gray32Float, Square(2000, 500), -100);
            Assert.Equal(255, kept[12 * Width + 10]);
            Assert.Equal(0, kept[12 * Width + 15]);
            Assert.Equal(0, kept[2 * Width + 2]);
            Assert.Equal(0, kept[12 * Width + 9]);
        }

        [Fact]
        public void AColourImageIsSegmentedLikeItsGreyValues()
        {
            byte[] kept = Segment(PixelType.Bgr24, Square(200, 50), 0);
            Assert.Equal(255, kept[12 * Width + 10]);
            Assert.Equal(255, kept[12 * Width + 15]);
            Assert.Equal(255, kept[2 * Width + 2]);
            Assert.Equal(0, kept[12 * Width + 9]);
        }
    }
}
