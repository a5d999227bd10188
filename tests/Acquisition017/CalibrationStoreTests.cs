using System.IO;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;

namespace Tests.Acquisition017
{
    public class CalibrationStoreTests
    {
        // A calibration that a wizard adds is stored in its category and found again for the
        // device state it was made in (the lookup the TIRF, ApoTome and VivaTome wizards make
        // before they offer to calibrate), but not once that state differs.
        [Fact]
        public void AddedCalibrationIsFoundForTheStateItWasMadeInOnly()
        {
            var id = new ComponentId("CalibStoreTest.TestCam");
            var camera = new Device(id);
            camera.TargetParameterGroup.Merge(id, new Parameter("CameraOrientation", "Rotate90"));
            Microscope.Instance.Register(camera);

            var reference = new ShadingReference(id.Id, "Store test camera", true);
            reference.RefreshComponentIdAndPropertyListFromCurrent(false);
            Assert.True(CalibrationManager.Instance.AddCalibration(reference, true));
            try
            {
                Assert.True(File.Exists(reference.FileName));

                var sameState = new ParameterCollectionGroup();
                sameState.Merge(id, new Parameter("CameraOrientation", "Rotate90"));
                ShadingReference found = CalibrationManager.Instance.GetCalibrationFor<ShadingReference>(sameState);
                Assert.NotNull(found);
                Assert.Equal("Rotate90", found.GetComponentIdAndPropertyValue(id.Id + ":CameraOrientation"));

                var otherState = new ParameterCollectionGroup();
                otherState.Merge(id, new Parameter("CameraOrientation", "Rotate180"));
                Assert.Null(CalibrationManager.Instance.GetCalibrationFor<ShadingReference>(otherState));
            }
            finally
            {
                File.Delete(reference.FileName);
            }
        }
    }
}
