using System.IO;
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

        // A stored black reference's image is read while another reader (a camera driver) holds
        // the file open for reading.
        [Fact]
        public void BlackReferenceImageIsReadWhileAnotherReaderHasTheFileOpen()
        {
            var document = new BlackReferenceDocument();
            string folder = Path.Combine(Path.GetTempPath(), document.DocumentType + ".Data");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "CalibrationImage.dat");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
            try
            {
                using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal(4, document.DataBlock.Length);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
