using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using DimensionOrder = Zenlelio.Micro.Acquisition.AcquisitionBlockDimensionTreeHelper.DimensionOrder;

namespace Tests.Acquisition017
{
    /// <summary>
    /// The acquisition tab's dimension order: the block's view model offers the nestings that the
    /// activated setups allow, and follows the setups when one of them is switched on or off.
    /// </summary>
    public class AcquisitionBlockDimensionOrderTests
    {
        [Fact]
        public void SwitchingATimeSeriesOnAndTheZStackOffKeepsTheChosenNestingWhereItStillFits()
        {
            var block = new AcquisitionBlock();
            var zStack = new ZStackSetup { IsActivated = true };
            var timeSeries = new TimeSeriesSetup();
            block.SubDimensionSetups.Add(zStack);
            block.SubDimensionSetups.Add(new MultiTrackSetup());
            block.SubDimensionSetups.Add(timeSeries);
            var viewModel = new AcquisitionBlockViewModel { ExperimentBlock = block };

            Assert.Equal(new List<DimensionOrder> { DimensionOrder.CZ, DimensionOrder.ZC }, viewModel.PossibleDimensionOrders);
            viewModel.SelectedDimensionOrder = DimensionOrder.ZC;
            Assert.Equal(DimensionOrder.ZC, AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(block));

            // The time series lies beside the chain: its activation reaches the view model through the block.
            timeSeries.IsActivated = true;
            Assert.Equal(new List<DimensionOrder> { DimensionOrder.TCZ, DimensionOrder.TZC }, viewModel.PossibleDimensionOrders);
            Assert.Equal(DimensionOrder.TZC, viewModel.SelectedDimensionOrder);
            Assert.Equal(DimensionOrder.TZC, AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(block));

            // The z-stack now hangs under the time series: switching it off still reaches the view model.
            zStack.IsActivated = false;
            Assert.Equal(DimensionOrder.TC, viewModel.PossibleDimensionOrders.Single());
            Assert.Equal(DimensionOrder.TC, viewModel.SelectedDimensionOrder);
            Assert.Equal(DimensionOrder.TC, AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(block));
        }
    }
}
