/*
 * Builds a two-channel 8x8 Gray8 document and processes its channel number 1 with a copy function
 * through a multi-channel processor. The test checks that the processor reports no error and that
 * the first output document receives sub blocks.
 */
using System.Collections.Generic;
using CyriTix;
using CyriTix.View;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Core005
{
    /// <summary>
    /// A channel set to be processed runs its function and its result becomes a channel of the
    /// first output document.
    /// </summary>
    public class MultiChannelProcessorTests
    {
        [Fact]
        public void AProcessedChannelIsMergedIntoTheOutput()
        {
            var input = new ImageDocument();
            for (int c = 0; c < 2; c++)
            {
                var block = new ImageSubBlock();
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 8, 8) { StartC = c, SizeC = 1 });
                input.SubBlocks.Add(block);
                // Adds one channel setting per channel block, keeping the display settings in step
                // with the two channels.
                input.Metadata.DisplaySetting.Channels.Add(new ChannelSetting());
            }

            input.RecalculateBounds();
            var processor = new MultiChannelProcessor();
            processor.OutputImages.Add(new ImageDocument());
            processor.MultiChannelInfos = new List<MultiChannelInfo>
            {
                new MultiChannelInfo { Function = new CopyImage { Input = input }, ChannelNumber = 1, ProcessingMode = ChannelProcessingMode.ProcessChannel },
            };

            processor.Execute();

            Assert.Null(processor.LastError);
            Assert.NotEmpty(processor.OutputImages[0].SubBlocks);
            // Every block of the output must start at channel index 0.
            Assert.All(processor.OutputImages[0].SubBlocks, b => Assert.Equal(0, b.Bounds.StartC));
        }
    }
}
