/*
 * Adds two 8 x 8 Gray16 images of constant 1001 and 1 and checks that the output holds their plain
 * sum, 1002. Gray16 builds each image and registers one channel whose metadata declares 12
 * significant bits. This checks that the component selection on the way in passes 16-bit values
 * through unchanged, even when the declared bit depth is smaller than the storage type.
 */
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// A function reads 16-bit pixels as they are: the component extractor hands the pixel copy a
    /// mapping only to select the component, whose default window must not scale the values.
    /// </summary>
    public class Gray16FunctionInputTests
    {
        private const int Size = 8;

        private static ImageDocument Gray16(ushort value)
        {
            var document = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray16, new SubsetBounds(0, 0, Size, Size));
            var pixels = new short[Size * Size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (short)value;
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            document.SubBlocks.Add(block);
            document.RecalculateBounds();
            // Only ComponentBitCount is set. AssignIdForIndex(0) gives the channel its id for
            // index 0 before the channel is added to the document's list.
            var channel = new DimensionChannelMetadata { ComponentBitCount = 12 };
            channel.AssignIdForIndex(0);
            document.Metadata.Information.Image.Dimensions.Channels.Add(channel);
            return document;
        }

        [Fact]
        public void AdditionOfTwelveBitImagesGivesTheSumOfThePixelValues()
        {
            var output = new ImageDocument();
            using (var addition = new Addition { Input = Gray16(1001), Input2 = Gray16(1), Output = output })
            {
                // Clip is chosen as the normalization. The sum 1001 + 1 = 1002 lies well inside
                // the 16-bit range.
                addition.Normalization = NormalizeMode.Clip;
                addition.Execute();
                Assert.Null(addition.LastError);
            }

            var pixels = new short[Size * Size];
            Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            // The first and last pixels are compared through ushort, so the check does not depend
            // on sign.
            Assert.Equal(1002, (ushort)pixels[0]);
            Assert.Equal(1002, (ushort)pixels[pixels.Length - 1]);
        }
    }
}
