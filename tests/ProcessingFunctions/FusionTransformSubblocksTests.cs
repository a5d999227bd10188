/*
 * Builds a two-tile Gray8 input with one tile per M index and runs FusionTransformSubblocks with
 * one matrix per tile. It then reads the private blenders array by reflection and checks each
 * tile's ValidDataBox. Tile 0 is 100 everywhere, while tile 1 has its first four columns at 0, so
 * tile 1's box must start at x = 4 and be 16 - 4 = 12 wide.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The first pass of the subblock fusion measures each tile's usable rectangle (pixels above the
    /// ROI threshold) and gives it to the tile's blender.
    /// </summary>
    public class FusionTransformSubblocksTests
    {
        [Fact]
        public void TheBlenderOfATileWithADarkBorderKeepsOnlyItsUsableRectangle()
        {
            const int w = 16, h = 12;
            var input = new ImageDocument();
            var items = new TransformableItemsCollection();
            for (int m = 0; m < 2; m++)
            {
                var block = new ImageSubBlock();
                // Both tiles cover the same XY rectangle and differ only in StartM, which is the
                // dimension passed below as RegisterDimension.
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, w, h) { StartM = m, SizeM = 1 });
                var data = new byte[w * h];
                // i % w is the column of index i in the row-major buffer, so columns 0-3 are 0 on
                // every row of tile 1.
                for (int i = 0; i < data.Length; i++) data[i] = (byte)(m == 1 && i % w < 4 ? 0 : 100);   // tile 1: dark columns 0-3
                Marshal.Copy(data, 0, block.BeginImageDataAccess().GetPtr(), data.Length);
                input.SubBlocks.Add(block);
                // One matrix is appended for each tile, all under key "0", so the collection holds
                // as many matrices as there are tiles.
                items.AppendMatrix("0", new Matrix(3, 4, true));
            }
            input.RecalculateBounds();

#pragma warning disable 618
            using (var fusion = new FusionTransformSubblocks { Input = input, Output = new ImageDocument(), TransformableItemsCollection = items, RegisterDimension = ImageDimension.M })
#pragma warning restore 618
            {
                fusion.Execute();
                Assert.Null(fusion.LastError);
                var blenders = (ArrayContainer<Blender>)fusion.GetType().GetField("blenders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fusion);
                // Tile 0 has no pixel at 0, so its usable rectangle starts at column 0.
                Assert.Equal(0, blenders.Items[0].ValidDataBox.X);
                Assert.Equal(4, blenders.Items[1].ValidDataBox.X);
                Assert.Equal(w - 4, blenders.Items[1].ValidDataBox.Width);
            }
        }
    }
}
