using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;

namespace Tests.Devices
{
    public class CalibrationStateTests
    {
        // A shading reference records the camera state it was made in; a later one matches it
        // only while that state is unchanged (the check a calibration wizard makes before it
        // asks for a new calibration).
        [Fact]
        public void ShadingReferenceRecordsTheCameraStateAndMatchesOnlyTheSameState()
        {
            var id = new ComponentId("CalibTestCamera.TestCam");
            var camera = new Device(id);
            camera.TargetParameterGroup.Merge(id, new Parameter("CameraOrientation", "Rotate90"));
            Microscope.Instance.Register(camera);

            var first = new ShadingReference(id.Id, "Test camera", true);
            first.RefreshComponentIdAndPropertyListFromCurrent(false);
            var second = new ShadingReference(id.Id, "Test camera", true);
            second.RefreshComponentIdAndPropertyListFromCurrent(false);

            Assert.Equal("Rotate90", first.GetComponentIdAndPropertyValue(id.Id + ":CameraOrientation"));
            Assert.True(second.ComponentIdAndPropertyValuesListEquals(first));

            camera.TargetParameterGroup.Find(id, "CameraOrientation").SetValue("Rotate180");
            second.RefreshComponentIdAndPropertyListFromCurrent(false);

            Assert.False(second.ComponentIdAndPropertyValuesListEquals(first));
        }
    }
}
