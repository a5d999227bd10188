using System.Linq;
using CyriTix;
using CyriTix.View;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Time stitching merges input channels that share a name into one output channel, one frame
    /// for each time point.
    /// </summary>
    public class TimeStitchingTests
    {
        [Fact]
        public void ChannelsWithTheSameNameAreMergedIntoOneOutputChannel()
        {
            // Channel A is recorded at T 0 as channel 0 and at T 1 as channel 2; B at both.
            var input = new ImageDocument();
            var recorded = new[] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 2, 1 } };
            foreach (var ct in recorded)
            {
                var block = new ImageSubBlock();
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 8, 8) { StartC = ct[0], SizeC = 1, StartT = ct[1], SizeT = 1 });
                input.SubBlocks.Add(block);
            }
            foreach (var name in new[] { "A", "B", "A" })
            {
                input.Metadata.DisplaySetting.Channels.Add(new ChannelSetting { Name = name });
            }
            input.RecalculateBounds();
            var output = new ImageDocument();

            using (var stitching = new TimeStitching { Input = input, Output = output })
            {
                stitching.Execute();
                Assert.Null(stitching.LastError);
            }

            var frames = output.SubBlocks.Select(b => new[] { b.Bounds.StartC, b.Bounds.StartT }).OrderBy(f => f[0]).ThenBy(f => f[1]);
            Assert.Equal(new[] { new[] { 0, 0 }, new[] { 0, 1 }, new[] { 1, 0 }, new[] { 1, 1 } }, frames);
        }
    }
}
