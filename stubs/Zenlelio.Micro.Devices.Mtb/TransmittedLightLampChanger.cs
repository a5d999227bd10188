// Stand-in for the device host's transmitted light lamp changer: a changer whose elements are the transmitted light lamps.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightLampChanger : Changer
    {
        public TransmittedLightLampChanger()
        {
        }

        public TransmittedLightLampChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
