using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The histogram function cuts its bin count to the value range of an integer input for one
    /// run only: a later 16-bit input gets the configured resolution again.
    /// </summary>
    public class ImageHistogramTests
    {
        private const int Size = 8;

        private static ImageDocument Filled(PixelType pixelType, int bytesPerPixel)
        {
            var document = new ImageDocument();
            document.Initialize(pixelType, Size, Size);
            Marshal.Copy(new byte[Size * Size * bytesPerPixel], 0, document.SubBlocks[0].BeginImageDataAccess().GetPtr(), Size * Size * bytesPerPixel);
            return document;
        }

        [Fact]
        public void A16BitRunAfterAn8BitRunGetsTheFullBinCount()
        {
            using (var histogram = new ImageHistogram())
            {
                histogram.Input = Filled(PixelType.Gray8, 1);
                histogram.Execute();
                Assert.Null(histogram.LastError);
                Assert.Equal(256, histogram.Histogram[0].GetArray().Length);

                histogram.Input = Filled(PixelType.Gray16, 2);
                histogram.Execute();
                Assert.Null(histogram.LastError);
                Assert.Equal(65536, histogram.Histogram[0].GetArray().Length);
            }
        }
    }
}
