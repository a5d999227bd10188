/*
 * Three independent tests: an invert filter run over one 12-bit frame, an EDF filter started
 * without expected bounds, and a stitching filter whose memory cap is saved to storage and loaded
 * into a new instance.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras.Primitives;

namespace Tests.Acquisition
{
    /// <summary>
    /// Filters of the acquisition's processing graph: what they do to an acquired frame, and the
    /// settings they keep in the stored graph.
    /// </summary>
    public class ProcessingFilterTests
    {
        [Fact]
        public unsafe void A12BitFrameIsInvertedAgainstItsValidMaximum()
        {
            var image = new Image2d(4, 2, PixelType.Gray16);
            // GetDataLines gives one pointer per row; row 1, column 3 is set to 4095, the 12-bit
            // maximum.
            image.BeginAccess();
            ((ushort*)((IntPtr*)image.GetDataLines())[1])[3] = 4095;
            image.EndAccess();

            var filter = new InvertFilter("Invert") { IsActive = true, ValidBitDepth = 12 };
            filter.PrepareStart();
            filter.Start();
            // The stream declares 12 valid bits, matching ValidBitDepth.
            filter.AddProcessingItem(new CameraProcessingItem(new CameraImageStream(image, 12)));
            filter.PrepareStop();
            filter.Stop(false);

            // 4095 inverted against the 12-bit maximum 4095 gives 0.
            Assert.Equal(0, image.GetPixel(3, 1));
        }

        [Fact]
        public void AStartWithoutExpectedBoundsLeavesTheFilterStoppedSoTheBoundsCanBeSetAfter()
        {
            var filter = new EdfFilter("Edf");
            // Without ExpectedBounds, PrepareStart throws; the assignment after it shows bounds
            // can still be set.
            Assert.Throws<InvalidOperationException>(() => filter.PrepareStart());

            filter.ExpectedBounds = new SubsetBounds();
        }

        [Fact]
        public void TheStitchingMemoryCapIsReadBackFromTheStoredSettings()
        {
            var st = new XStorage("Filter");
            // MaxMemory 0.5 is written into the Filter element and read back by a fresh filter.
            new CompositeDispatchFilterStitching2("Stitching") { MaxMemory = 0.5 }.SaveToXml(st);

            var loaded = new CompositeDispatchFilterStitching2("Stitching");
            loaded.LoadFromXml(st);

            Assert.Equal(0.5, loaded.MaxMemory);
        }
    }
}
