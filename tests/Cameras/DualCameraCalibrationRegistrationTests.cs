using Point = System.Windows.Point;
using Xunit;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Cameras
{
    public class DualCameraCalibrationRegistrationTests
    {
        // The dual camera wizard stores its rigid registration (an affine matrix: rows x, y, z; the
        // last column the translation) in the calibration; the camera corrects its frames with the
        // calibration's Registration, which must map positions the same way.
        [Fact]
        public void RegistrationMapsPositionsAsTheWizardsMatrix()
        {
            var matrix = new Matrix(3, 4, true);
            matrix[0, 1] = 0.1;
            matrix[0, 3] = 5;
            matrix[1, 3] = -4;
            var items = new TransformableItemsCollection();
            items.AppendRegistration("0", matrix, new Vector(5, -4), new Vector(0, 0), new Vector(1, 1), 0);

            var calibration = new DualCameraCalibration("DualCameraTest.Slave", "Slave");
            calibration.TransformableItemsCollection = items;

            // x' = x + 0.1 y + 5, y' = y - 4
            Point moved = calibration.Registration.Transform(new Point(10, 20));
            Assert.Equal(17, moved.X, 6);
            Assert.Equal(16, moved.Y, 6);
        }
    }
}
