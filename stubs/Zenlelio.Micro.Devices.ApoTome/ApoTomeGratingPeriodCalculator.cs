// Stand-in for the device host's ApoTome grating calculator: the period of the projected grid in the camera image.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class ApoTomeGratingPeriodCalculator
    {
        /// <summary>
        /// The grid period in camera pixels: one grid period (1000 / lines per millimeter, in micrometers) magnified
        /// by the stand onto the camera, divided by the camera pixel size (micrometers); 0 without a pixel size.
        /// </summary>
        public static double GetGratingPeriod(double gridLinesPerMillimeter, double standMagnification, double cameraPixelSize)
        {
            if (gridLinesPerMillimeter <= 0 || cameraPixelSize <= 0)
            {
                return 0;
            }

            return (1000.0 / gridLinesPerMillimeter) * standMagnification / cameraPixelSize;
        }
    }
}
