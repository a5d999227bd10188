// Stand-in for the device host's intermediate tube contrast changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class IntermediateTubeContrastChanger : Changer
    {
        public IntermediateTubeContrastChanger()
        {
        }

        public IntermediateTubeContrastChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
