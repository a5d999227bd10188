// Stand-in for the device host's camera adapter configuration: the adapter's own magnification.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CameraAdapterConfiguration : DeviceConfiguration
    {
        public CameraAdapterConfiguration()
        {
            Magnification = 1.0;
        }

        public double Magnification { get; set; }
    }
}
