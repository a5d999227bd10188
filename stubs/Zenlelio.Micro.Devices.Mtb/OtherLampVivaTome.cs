// Stand-in for the device host's other lamp of the VivaTome: a LightPathDevice at its own place in the microscope (ComponentIds.OtherLampVivaTome).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class OtherLampVivaTome : LightPathDevice
    {
        public OtherLampVivaTome()
            : base(ComponentIds.OtherLampVivaTome)
        {
        }

        public OtherLampVivaTome(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
