// Stand-in for the device host's CondenserContrastChanger changer: a Changer at its own place in the microscope (ComponentIds.CondenserContrastChanger); its elements are contrast methods (ContrastConfiguration).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CondenserContrastChanger : Changer
    {
        public CondenserContrastChanger()
            : base(ComponentIds.CondenserContrastChanger)
        {
        }

        public CondenserContrastChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
