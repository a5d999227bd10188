// Stand-in for the device host's VivaTome optical sectioning unit (ComponentIds.VivaTome): a LightPathDevice that keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.VivaTome
{
    public class VivaTomeHardware : LightPathDevice
    {
        public VivaTomeHardware()
            : base(ComponentIds.VivaTome)
        {
        }

        public VivaTomeHardware(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
