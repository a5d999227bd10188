using Xunit;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Tests.Acquisition017
{
    public class LiveCellScannerViewModelTests
    {
        // Choosing the load position moves the scanner stage there; the three stage choices
        // read the actual position, so only the chosen one reads true afterwards.
        [Fact]
        public void ChoosingAStagePositionMovesTheStage()
        {
            var viewModel = new LiveCellScannerViewModel();

            viewModel.IsInStageLoadPosition = true;

            Assert.True(viewModel.IsInStageLoadPosition);
            Assert.False(viewModel.IsInStagePrescanPosition);
            Assert.False(viewModel.IsInStageScanPosition);

            viewModel.IsInFocusTubelensChangePosition = true;

            Assert.True(viewModel.IsInFocusTubelensChangePosition);
            Assert.False(viewModel.IsInFocusScanPosition);
            Assert.True(viewModel.IsInStageLoadPosition);
        }

        // Only true switches: assigning false to the chosen option sends nothing, so the
        // sterilization LEDs stay on until IsSterilizationOff is chosen.
        [Fact]
        public void AssigningFalseDoesNotSwitchSterilization()
        {
            var viewModel = new LiveCellScannerViewModel();

            viewModel.IsSterilizationOn = true;
            viewModel.IsSterilizationOn = false;

            Assert.True(viewModel.IsSterilizationOn);
            Assert.False(viewModel.IsSterilizationOff);

            viewModel.IsSterilizationOff = true;

            Assert.False(viewModel.IsSterilizationOn);
            Assert.True(viewModel.IsSterilizationOff);
        }
    }
}
