/*
 * Runs the raw noise, unsharp-mask and invert filters one frame at a time into a collecting sink,
 * checking that the noise and unsharp-mask filters hand the same frame object on and that
 * inversion changes the frame's pixels in place. RunThrough connects a filter to the sink, starts
 * the sink before the filter, and stops the filter before the sink. Each frame is a 4x2 Gray16
 * image filled with one value and declared as 12-bit.
 */
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Cameras.Primitives;

namespace Tests.Acquisition
{
    /// <summary>
    /// The raw camera filters of the acquisition's processing graph change each camera frame in
    /// place and hand it on to the next filter.
    /// </summary>
    public class RawCameraFilterTests
    {
        /// <summary>
        /// Records each item it receives, in arrival order.
        /// </summary>
        private sealed class CollectingSink : SinkProcessingFilterBase
        {
            public readonly List<IProcessingItem> Items = new List<IProcessingItem>();

            public CollectingSink()
                : base("Collect")
            {
            }

            protected override void SinkDataItem(IProcessingItem dataItem)
            {
                this.Items.Add(dataItem);
            }
        }

        /// <summary>
        /// Fills every pixel of a 4x2 Gray16 image with value and wraps it as a camera item with 12
        /// valid bits.
        /// </summary>
        private static unsafe CameraProcessingItem Gray16Frame(ushort value)
        {
            var image = new Image2d(4, 2, PixelType.Gray16);
            image.BeginAccess();
            // One pointer per row, indexed lines[y][x].
            ushort** lines = (ushort**)image.GetDataLines();
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 4; x++)
                    lines[y][x] = value;
            image.EndAccess();
            return new CameraProcessingItem(new CameraImageStream(image, 12));
        }

        /// <summary>
        /// Returns the sink's list: whatever the filter passed on during the run.
        /// </summary>
        private static List<IProcessingItem> RunThrough(TransformProcessingFilterBase filter, IProcessingItem item)
        {
            var sink = new CollectingSink();
            // Activated here, so callers need not set IsActive.
            filter.IsActive = true;
            filter.ConnectTo(sink);
            sink.PrepareStart();
            sink.Start();
            filter.PrepareStart();
            filter.Start();
            filter.AddProcessingItem(item);
            filter.PrepareStop();
            filter.Stop(false);
            sink.PrepareStop();
            sink.Stop(false);
            return sink.Items;
        }

        [Theory]
        [InlineData("noise")]
        [InlineData("unsharp")]
        public void AnActiveFilterHandsEachFrameOn(string kind)
        {
            TransformProcessingFilterBase filter = kind == "noise"
                ? (TransformProcessingFilterBase)new RawNoiseFilter("Noise")
                : new RawUnsharpMaskFilter("Unsharp");
            var frame = Gray16Frame(1000);

            // Same, not Equal: the item out must be the very item that went in.
            Assert.Same(frame, Assert.Single(RunThrough(filter, frame)));
        }

        [Fact]
        public void TwelveBitFramesAreInvertedAgainstTheirValidMaximum()
        {
            var frame = Gray16Frame(1000);

            RunThrough(new RawInvertFilter("Invert") { ValidBitDepth = 12 }, frame);

            // 1000 inverted against 4095 gives 3095, read from the frame passed in, so the change
            // was made in place.
            Assert.Equal(4095 - 1000, frame.Image.Image2d.GetPixel(3, 1));
        }
    }
}
