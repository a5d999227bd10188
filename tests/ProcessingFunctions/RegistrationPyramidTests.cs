using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The elastic registration's pyramid (RegistrationHelper.GetPyramid) decimates with a filter
    /// the pyramid can build, and gives the coarser levels with the original.
    /// </summary>
    public class RegistrationPyramidTests
    {
        private const int Size = 32;

        [Fact]
        public void ThePyramidOfA2dImageHoldsItsCoarserLevels()
        {
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size));
            var pixels = Enumerable.Range(0, Size * Size).Select(i => (byte)(i % 251)).ToArray();
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            var image = new ImageDocument();
            image.SubBlocks.Add(block);
            image.RecalculateBounds();

            var pyramid = RegistrationHelper.GetPyramid(image.CreateAccessor(), 3, ThirdProcessingDimension.None);

            // Coarsest first, the full resolution last.
            Assert.Equal(new[] { Size / 4, Size / 2, Size }, pyramid.Select(level => level.Bounds.SizeX).ToArray());
        }
    }
}
