/*
 * Builds a 32 x 32 float image from a wrapping ramp, decomposes it three levels with Daubechies-2
 * in XY and checks that the coefficients are not all zero. It then reconstructs with the same
 * wavelet, dimension and level count, and compares each pixel with the original to three decimal
 * places. Image writes one sub-block row-major; Pixels reads the single sub-block of an image back
 * the same way.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// A three-level Daubechies-2 decomposition through the wavelet function, reconstructed through its inverse
    /// function, gives the image back.
    /// </summary>
    public class WaveletRoundTripTests
    {
        private const int Size = 32;

        /// <summary>
        /// Values lie from 10 to 59 and wrap where 7x + 3y passes a multiple of 50: (7, 0) gives 49
        /// + 10 = 59, but (8, 0) gives 56 % 50 + 10 = 16.
        /// </summary>
        private static float Pixel(int x, int y) => (x * 7 + y * 3) % 50 + 10;

        private static ImageDocument Image(int size)
        {
            var image = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray32Float, new SubsetBounds(0, 0, size, size));
            var pixels = new float[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = Pixel(x, y);
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            image.SubBlocks.Add(block);
            image.RecalculateBounds();
            return image;
        }

        /// <summary>
        /// Single throws unless the image has exactly one sub-block; the buffer size comes from
        /// that block's bounds.
        /// </summary>
        private static float[] Pixels(ImageDocument image, out SubsetBounds bounds)
        {
            var block = image.SubBlocks.Single();
            bounds = block.Bounds;
            var pixels = new float[bounds.SizeX * bounds.SizeY];
            Marshal.Copy(block.BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            return pixels;
        }

        [Fact]
        public void AThreeLevelDecompositionReconstructsTheImage()
        {
            var input = Image(Size);
            var decomposed = new ImageDocument();
            using (var decomposition = new WaveletDecomposition { Input = input, Output = decomposed })
            {
                decomposition.Wavelet = Wavelet.Daubechies2;
                decomposition.Dimension = ProcessingDimensions.XY;
                // Three levels on 32 pixels halve the size to 16, 8 and then 4.
                decomposition.Levels = 3;
                decomposition.Execute();
                Assert.Null(decomposition.LastError);
            }
            var coefficients = Pixels(decomposed, out SubsetBounds cb);
            // Fails here if the decomposition wrote only zeros, before any reconstruction runs.
            Assert.Contains(coefficients, c => c != 0);

            var output = new ImageDocument();
            using (var reconstruction = new WaveletReconstruction { Input = decomposed, Output = output })
            {
                reconstruction.Wavelet = Wavelet.Daubechies2;
                reconstruction.Dimension = ProcessingDimensions.XY;
                // Same wavelet, dimension and levels as the decomposition, so the reconstruction
                // inverts that same transform.
                reconstruction.Levels = 3;
                reconstruction.Execute();
                Assert.Null(reconstruction.LastError);
            }
            var result = Pixels(output, out SubsetBounds rb);
            // The output must be back at 32 x 32 before pixels are compared by index y * Size + x.
            Assert.Equal(Size, rb.SizeX);
            Assert.Equal(Size, rb.SizeY);
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    Assert.Equal(Pixel(x, y), result[y * Size + x], 3);
        }
    }
}
