using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Core005
{
    /// <summary>
    /// A reflecting 3d border for a block well inside the valid data needs no extra planes, and
    /// keeps its own front and back depth whether or not the slice borders are modified too.
    /// </summary>
    public class FillBordersModifiedBorderTests
    {
        [Fact]
        public void TheSliceBordersAreModifiedWithoutLosingTheZBorders()
        {
            var border = new Image3dBorder(2, BorderMode.Reflect);
            var copied = new Int32Box(10, 10, 10, 5, 5, 5);
            var valid = new Int32Box(0, 0, 0, 30, 30, 30);

            Image3dBorder modified = FillBorders.GetModifiedBorder(border, copied, valid, false);

            Assert.Equal(2, modified.left);
            Assert.Equal(2, modified.front);
            Assert.Equal(2, modified.back);
        }
    }
}
