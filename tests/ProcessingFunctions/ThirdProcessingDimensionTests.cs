/*
 * Holds two tests: a generator executer run over a single 2D plane writes its generated constant
 * into every pixel, and the forward Fourier transform's Dimension choices leave out XYZ. Plane
 * builds one Size x Size Gray8 block at channel c from a per-pixel function, written row-major
 * through the block's data pointer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Callers that name a third processing dimension the processing cannot map (single planes, the
    /// channel dimension of colocalization, the 2D tiles of the generator) reach the dimension the
    /// code maps.
    /// </summary>
    public class ThirdProcessingDimensionTests
    {
        private const int Size = 8;

        /// <summary>
        /// Each pixel at (x, y) is pixel(x, y), stored at index y * Size + x; the block covers one
        /// channel starting at c.
        /// </summary>
        private static ImageSubBlock Plane(int c, Func<int, int, byte> pixel)
        {
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size) { StartC = c, SizeC = 1 });
            var pixels = new byte[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    pixels[y * Size + x] = pixel(x, y);
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            return block;
        }

        [Fact]
        public void TheGeneratorFillsEveryPixelOfA2dImage()
        {
            var output = new ImageDocument();
            output.SubBlocks.Add(Plane(0, (x, y) => 0));
            output.RecalculateBounds();

            // The first argument builds a primitive for the given bounds, here one that returns 7
            // for every Gray8 pixel; the second is an action that does nothing.
            using (var executer = new GeneratorExecuter(
                bounds => new FunctionGeneratorPrimitive(generatingFunctionGray8: (x, y) => 7), () => { }))
            {
                executer.Execute(output.CreateAccessor());
            }

            var pixels = new byte[Size * Size];
            Marshal.Copy(output.SubBlocks.Single().BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            // Checking all 64 bytes means a skipped row or column leaves a 0 and fails.
            Assert.All(pixels, p => Assert.Equal(7, p));
        }

        [Fact]
        public void TheForwardTransformOffersNoThirdDimensionChoicesWithoutAThirdDimension()
        {
            using (var fft = new FFTForward())
            {
                // The Dimension entry's value metadata holds the list of offered values.
                var items = (MetadataListItemCollection)fft.Metadata["Dimension"].ValueMetadata;
                // The type check runs first, so the cast is applied only to items that hold a
                // ProcessingDimensions value.
                Assert.DoesNotContain(items, i => i.Value is ProcessingDimensions && (ProcessingDimensions)i.Value == ProcessingDimensions.XYZ);
            }
        }
    }
}
