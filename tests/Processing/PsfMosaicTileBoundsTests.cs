/*
 * Builds documents from sub-blocks that carry explicit channel and mosaic indices, then checks the
 * bounds that GetBoundsOfFirstMosaicTile returns for them.
 */
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// Convolution and GCV size their PSF margins, when they split a mosaic by sub-blocks, from the
    /// bounds of its first tile: all sub-blocks at the document's first M index.
    /// </summary>
    public class PsfMosaicTileBoundsTests
    {
        /// <summary>
        /// Each block is 10 × 8 pixels at column x, with one channel and one mosaic index. ValidC
        /// and ValidM are set so that those indices take effect.
        /// </summary>
        private static ImageSubBlock Block(int x, int c, int m)
        {
            var bounds = new SubsetBounds(x, 0, 10, 8) { StartC = c, SizeC = 1, StartM = m, SizeM = 1 };
            bounds.ValidC = true;
            bounds.ValidM = true;
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray16, bounds);
            return block;
        }

        [Fact]
        public void FirstTileIsTheUnionOfTheBlocksAtTheFirstMosaicIndex()
        {
            var document = new ImageDocument();
            document.SubBlocks.Add(Block(0, 0, 0));
            document.SubBlocks.Add(Block(0, 1, 0));
            document.SubBlocks.Add(Block(8, 0, 1));
            document.SubBlocks.Add(Block(8, 1, 1));
            document.RecalculateBounds();
            // Blocks at x 0 and x 8 overlap by 2 columns, so the document spans 18 columns while a
            // single tile spans 10.
            Assert.Equal(18, document.Bounds.SizeX);

            // Only the M = 0 blocks, channels 0 and 1 at x 0, form the first tile, giving 10 × 8
            // pixels with two channels.
            SubsetBounds tile = PSFAdaptationHelper.GetBoundsOfFirstMosaicTile(document);
            Assert.Equal(0, tile.StartX);
            Assert.Equal(10, tile.SizeX);
            Assert.Equal(8, tile.SizeY);
            Assert.Equal(2, tile.SizeC);
            Assert.Equal(0, tile.StartM);
        }

        [Fact]
        public void AnImageOfOneTileKeepsItsBounds()
        {
            var document = new ImageDocument();
            document.SubBlocks.Add(Block(4, 0, 0));
            document.RecalculateBounds();

            SubsetBounds tile = PSFAdaptationHelper.GetBoundsOfFirstMosaicTile(document);
            // With a single block at x = 4, the first tile is the whole image, including its
            // non-zero start.
            Assert.Equal(4, tile.StartX);
            Assert.Equal(10, tile.SizeX);
        }
    }
}
