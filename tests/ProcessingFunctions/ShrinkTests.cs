/*
 * Runs one Shrink instance twice at scale 0.5 with a fresh output document for each run, and
 * checks that the second run still succeeds and halves a 40 x 20 image to 20 x 10.
 */
using System.Linq;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Shrink, the function behind reduced copies of an image, can be run again with its settings.
    /// </summary>
    public class ShrinkTests
    {
        /// <summary>
        /// Creates a Gray8 document of the given size with no pixel data written.
        /// </summary>
        private static ImageDocument Gray(int width, int height)
        {
            var document = new ImageDocument();
            document.Initialize(PixelType.Gray8, width, height);
            return document;
        }

        [Fact]
        public void TheSameShrinkRunsASecondTime()
        {
            using (var shrink = new Shrink { Input = Gray(40, 20), Output = new ImageDocument(), Scale = 0.5 })
            {
                shrink.Execute();
                Assert.Null(shrink.LastError);

                // A new output document before the second Execute means the sizes checked below
                // come from the second run alone.
                shrink.Output = new ImageDocument();
                shrink.Execute();

                Assert.Null(shrink.LastError);
                Assert.Equal(20, shrink.Output.Bounds.SizeX);
                Assert.Equal(10, shrink.Output.Bounds.SizeY);
            }
        }
    }
}
