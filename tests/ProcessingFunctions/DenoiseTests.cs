/*
 * Builds a 64 × 64 Gray32Float image from a linear ramp plus seeded uniform noise, runs Denoise
 * with a Daubechies2 wavelet and compares the squared errors to the clean ramp before and after.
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
    /// Denoise with the real wavelet transform takes a noisy image closer to the clean one.
    /// </summary>
    public class DenoiseTests
    {
        private const int Size = 64;

        /// <summary>
        /// Ramp with slopes 20 in x and 10 in y; (2, 3) gives 1070.
        /// </summary>
        private static float Clean(int x, int y) => 1000 + 20 * x + 10 * y;

        [Fact]
        public void TheRealWaveletDenoisingBringsANoisyImageCloserToTheCleanOne()
        {
            // A fixed seed keeps the noise and the error sums repeatable.
            var random = new Random(7);
            var input = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray32Float, new SubsetBounds(0, 0, Size, Size));
            var noisy = new float[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    noisy[y * Size + x] = (float)(Clean(x, y) + random.Next(-100, 101));
            var bytes = new byte[noisy.Length * 4];
            Buffer.BlockCopy(noisy, 0, bytes, 0, bytes.Length);
            // Floats go into the block's memory as raw bytes, 4 per pixel.
            Marshal.Copy(bytes, 0, block.BeginImageDataAccess().GetPtr(), bytes.Length);
            input.SubBlocks.Add(block);
            // Bounds must be recalculated after adding the block.
            input.RecalculateBounds();
            var output = new ImageDocument();

            using (var denoise = new Denoise { Input = input, Output = output })
            {
                denoise.Method = Wavelet.Daubechies2;
                denoise.Execute();
                Assert.Null(denoise.LastError);
            }

            var result = output.SubBlocks.Single();
            Assert.Equal(PixelType.Gray32Float, result.PixelType);
            var outBytes = new byte[Size * Size * 4];
            Marshal.Copy(result.BeginImageDataAccess().GetPtr(), outBytes, 0, outBytes.Length);
            var denoised = new float[Size * Size];
            Buffer.BlockCopy(outBytes, 0, denoised, 0, outBytes.Length);
            double before = 0, after = 0;
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    before += Math.Pow(noisy[y * Size + x] - Clean(x, y), 2);
                    after += Math.Pow(denoised[y * Size + x] - Clean(x, y), 2);
                }
            // The denoised squared error must be under half the noisy one.
            Assert.True(after < before / 2, "error " + after + " of " + before);
        }
    }
}
