/*
 * Runs GaussianDerivative with its default settings on a 32 x 32 Gray16 image of constant 1000. It
 * checks that every output pixel, edge pixels included, lies within one of zero. A flat input has
 * no slope, so edge values read past the border that differed from 1000 would show up as larger
 * results along the edges.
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
    /// The Gaussian derivative reads past the image edge through its edge-replicating (Repeat) border.
    /// </summary>
    public class GaussianDerivativeBorderTests
    {
        private const int Size = 32;

        [Fact]
        public void TheDerivativeOfAFlatImageIsZeroUpToItsEdges()
        {
            var input = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray16, new SubsetBounds(0, 0, Size, Size));
            var pixels = Enumerable.Repeat((short)1000, Size * Size).ToArray();
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            input.SubBlocks.Add(block);
            input.RecalculateBounds();
            var output = new ImageDocument();

            using (var derivative = new GaussianDerivative { Input = input, Output = output })
            {
                derivative.Execute();
                Assert.Null(derivative.LastError);
            }

            var result = output.SubBlocks.Single();
            // The derivative keeps the input's Gray16 pixel type.
            Assert.Equal(PixelType.Gray16, result.PixelType);
            // The values are read as signed short, so a stored 65535 counts as -1 and passes the
            // <= 1 check. The failure message prints the value as ushort with its x and y.
            var values = new short[Size * Size];
            Marshal.Copy(result.BeginImageDataAccess().GetPtr(), values, 0, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                // A tiny negative result may be stored as -1 (65535).
                Assert.True(Math.Abs((int)values[i]) <= 1, "pixel " + (i % Size) + "," + (i / Size) + " is " + (ushort)values[i]);
            }
        }
    }
}
