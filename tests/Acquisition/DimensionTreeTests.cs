using System.Linq;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// An experiment's acquisition order is the nesting of its block's dimension setups, rebuilt
    /// from a dimension order (letters C, T, Z, R, P) and read back from the tree.
    /// </summary>
    public class DimensionTreeTests
    {
        [Fact]
        public void AReorderedTreeChainsTheSetupsOfTheOrderAndReadsBackTheSameOrder()
        {
            var block = new AcquisitionBlock();
            var zStack = new ZStackSetup();
            var tracks = new MultiTrackSetup();
            var timeSeries = new TimeSeriesSetup();
            block.SubDimensionSetups.Add(zStack);
            block.SubDimensionSetups.Add(tracks);
            block.SubDimensionSetups.Add(timeSeries);

            AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(block, AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC);

            // T is the root, Z below it, C at the leaf; the setups are kept, not replaced.
            DimensionSetup root = block.SubDimensionSetups.First();
            Assert.Same(timeSeries, root);
            Assert.Same(zStack, Assert.Single(root.SubDimensionSetups));
            Assert.Same(tracks, Assert.Single(zStack.SubDimensionSetups));
            Assert.Equal(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC, AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(block));

            // Reordering to C alone leaves the other setups under the block, outside the chain.
            AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(block, AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);
            Assert.Same(tracks, block.SubDimensionSetups.First());
            Assert.Empty(tracks.SubDimensionSetups);
            Assert.Equal(3, block.SubDimensionSetups.Count);
            Assert.Equal(AcquisitionBlockDimensionTreeHelper.DimensionOrder.C, AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(block));
        }
    }
}
