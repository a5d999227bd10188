// Stand-in for the device host's HXP 120 fluorescence lamp on the CAN bus: a Lamp at its own place in the microscope (ComponentIds.HXP120CAN).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class HXP120CAN : Lamp
    {
        public HXP120CAN()
            : base(ComponentIds.HXP120CAN)
        {
        }

        public HXP120CAN(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
