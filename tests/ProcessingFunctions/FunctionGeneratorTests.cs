/*
 * Runs FunctionGenerator on an output document that already holds one 40 x 24 float block, then
 * checks every pixel. The generating function is called with a tile's bounds and returns a
 * primitive whose per-pixel function adds StartX and StartY to the tile-local x and y. The stored
 * value therefore equals x + 100 * y in whole-image coordinates, whatever tiling the generator
 * uses.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The function generator run as a function: it makes its executer itself and fills the whole
    /// output from a primitive made per tile.
    /// </summary>
    public class FunctionGeneratorTests
    {
        [Fact]
        public void TheOutputIsFilledFromTheGeneratingFunction()
        {
            const int width = 40, height = 24;
            var output = new ImageDocument();
            var block = new ImageSubBlock();
            // The output block is typed and sized before Execute, and the generator is given no
            // input document.
            block.Initialize(PixelType.Gray32Float, new SubsetBounds(0, 0, width, height));
            output.SubBlocks.Add(block);
            output.RecalculateBounds();

            using (var generator = new FunctionGenerator
            {
                Output = output,
                GeneratingFunction = bounds => new FunctionGeneratorPrimitive(generatingFunctionGray32Float: (x, y) => (x + bounds.StartX) + 100 * (y + bounds.StartY)),
            })
            {
                generator.Execute();
                Assert.Null(generator.LastError);
            }

            // Gray32Float takes four bytes per pixel. The raw bytes are copied out first and then
            // reinterpreted as floats by Buffer.BlockCopy.
            var bytes = new byte[width * height * 4];
            Marshal.Copy(output.SubBlocks.Single().BeginImageDataAccess().GetPtr(), bytes, 0, bytes.Length);
            var pixels = new float[width * height];
            Buffer.BlockCopy(bytes, 0, pixels, 0, bytes.Length);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Assert.Equal(x + 100 * y, pixels[y * width + x]);
        }
    }
}
