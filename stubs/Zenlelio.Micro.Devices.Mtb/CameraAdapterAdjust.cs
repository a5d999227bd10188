// Stand-in for the device host's motorized adjustment of a camera adapter (focus, x, y, phi): an axis.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CameraAdapterAdjust : Axis
    {
        public CameraAdapterAdjust()
        {
        }

        public CameraAdapterAdjust(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
