using System.Collections.Generic;
using System.IO;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.VivaTome;

namespace Tests.Acquisition017
{
    public class VivaTomeQuickCalibrationTests
    {
        // Run resets every step of the quick calibration; the view model's tables have rows for the
        // first five steps only, so the later steps must not be looked up in them.
        [Fact]
        public void RunResetsTheStepsAndNotifiesOnlyTheRowsItShows()
        {
            var viewModel = new VivaTomeQuickCalibrationViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            viewModel.Run();

            Assert.Contains("StatusOfStep5", changed);
            Assert.Contains("MessageOfStep1", changed);
            Assert.Equal(VivaTomeQuickCalibrationStepCompletionStatus.Indeterminate, viewModel.StatusOfStep1);
            Assert.Equal(string.Empty, viewModel.MessageOfStep5);
        }

        // A stand without the VivaTome camera can't be calibrated: the failure names the
        // Initialization step, which the window then shows as failed.
        [Fact]
        public void InitializeWithoutTheVivaTomeCameraFailsAtInitialization()
        {
            var wrapper = new VivaTomeQuickCalibrationFunctionWrapper();
            var e = Assert.Throws<VivaTomeQuickCalibrationException>(() => wrapper.Initialize());
            Assert.Equal(VivaTomeQuickCalibrationStep.Initialization, e.CalibrationStep);
            Assert.Throws<System.InvalidOperationException>(() => wrapper.StartCalibration());
        }

        // The wizards and commands look the VivaTome up by its name ("VivaTome", the component
        // MTBVivaTome): a stand with it gets past that check (here to the light source it lacks).
        [Fact]
        public void TheWizardFindsTheVivaTomeByItsName()
        {
            Microscope.Instance.Register(new VivaTomeHardware());

            var result = new VivaTomeWizardDevices().Initialize();

            Assert.Equal("No VivaTome light source was found in the reflected light path", result.Message);
        }

        // The calibration the wizard stores is found again with its calibration image (and the
        // center line in its metadata) and the chart image, which the quick calibration reuses.
        [Fact]
        public void StoredCalibrationIsFoundWithItsImages()
        {
            var calibrationImage = Image(40, 30);
            calibrationImage.Metadata.Information.Processing.SIM.ElnerioCenterValue = 17;
            var chart = Image(80, 30);
            var calibration = new VivatomeCalibration { CalibrationImage = calibrationImage, FluorescentChartImage = chart };
            calibration.RefreshComponentIdAndPropertyListFromCurrent();
            Assert.True(CalibrationManager.Instance.AddCalibration(calibration));
            string file = calibration.FileName;
            try
            {
                using (VivatomeCalibration found = CalibrationManager.Instance.GetCalibrationFor<VivatomeCalibration>())
                {
                    Assert.Equal(file, found.FileName);
                    Assert.Equal(17, found.CalibrationImage.Metadata.Information.Processing.SIM.ElnerioCenterValue);
                    Assert.Equal(40, found.CalibrationImage.Bounds.SizeX);
                    Assert.Equal(80, found.FluorescentChartImage.Bounds.SizeX);
                }
            }
            finally
            {
                File.Delete(file);
                Directory.Delete(file + ".Data", true);
            }
        }

        private static ImageDocument Image(int width, int height)
        {
            var document = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, width, height));
            document.SubBlocks.Add(block);
            document.RecalculateBounds();
            return document;
        }
    }
}
