/*
 * Tests sub-block collections in two roles. The first is removing an index range along one
 * dimension. The second is serving as input and output of a flat image copy, both in its
 * preparation step, reached through a subclass, and in a full run that must fill every output
 * block.
 */
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.Core005
{
    /// <summary>
    /// Removing an index range of one dimension from a collection of sub blocks.
    /// </summary>
    public class ImageSubBlockCollectionTests
    {
        [Fact]
        public void BlocksWithoutTheDimensionAreKeptWhenARangeIsRemoved()
        {
            var plain = new ImageSubBlock(PixelType.Gray8, 2, 2);
            var channel1 = new ImageSubBlock(PixelType.Gray8, 2, 2);
            // Only this block gets a C extent, starting at channel 1; the plain block gets no C
            // start or size here.
            channel1.Bounds.SetStart(ImageDimension.C, 1);
            channel1.Bounds.SetSize(ImageDimension.C, 1);
            var blocks = new ImageSubBlockCollection { plain, channel1 };

            // Removes one C index starting at 1, which covers channel1 only, so the plain block
            // must be the one left.
            blocks.RemoveItems(ImageDimension.C, 1, 1);

            Assert.Same(plain, Assert.Single(blocks));
        }

        private class PreparedCopy : CopyImageFlat
        {
            /// <summary>
            /// Exposes the protected preparation step, so it can run without executing the copy.
            /// </summary>
            public void Prepare() => this.PreExecuteOverride();
        }

        [Fact]
        public void OutputBlocksBeyondAShorterInputArePreparedWithoutAReference()
        {
            var copy = new PreparedCopy { DisableDataChecks = true };
            copy.Input = new ImageSubBlockCollection { new ImageSubBlock(PixelType.Gray8, 2, 2) };
            // Two output blocks face one input block: preparing must not fail for the output block
            // that has no input block to match.
            copy.Output = new ImageSubBlockCollection { new ImageSubBlock(PixelType.Gray8, 2, 2), new ImageSubBlock(PixelType.Gray8, 2, 2) };

            Assert.Null(Record.Exception(() => copy.Prepare()));
        }

        [Fact]
        public void CopyOfASubBlockCollectionFillsEveryOutputBlock()
        {
            var input = new ImageSubBlockCollection { new ImageSubBlock(PixelType.Gray8, 2, 2), new ImageSubBlock(PixelType.Gray8, 2, 2) };
            input[0].Fill(7f);
            input[1].Fill(7f);
            var output = new ImageSubBlockCollection { new ImageSubBlock(PixelType.Gray8, 2, 2), new ImageSubBlock(PixelType.Gray8, 2, 2) };
            var copy = new CopyImageFlat { Input = input, Output = output };

            copy.Execute();

            Assert.Same(output, copy.Output);
            var pixels = new System.IO.MemoryStream();
            output[0].WritePixelsToStream(pixels);
            output[1].WritePixelsToStream(pixels);
            // Two 2x2 Gray8 blocks give eight bytes, each 7 from the fill, written one block after
            // the other.
            Assert.Equal(new byte[] { 7, 7, 7, 7, 7, 7, 7, 7 }, pixels.ToArray());
        }
    }
}
