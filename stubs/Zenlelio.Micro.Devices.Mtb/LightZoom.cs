// Stand-in for the device host's light zoom: a Zoom at its own place in the microscope (new ComponentId("MTBLightZoom")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LightZoom : Zoom
    {
        public LightZoom()
            : base(new ComponentId("MTBLightZoom"))
        {
        }

        public LightZoom(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
