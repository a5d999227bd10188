// Stand-in for the device host's External Filterwheel Tube Top: a Changer at its own place in the microscope (ComponentIds.ExternalFilterwheelTubeTop).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalFilterwheelTubeTop : Changer
    {
        public ExternalFilterwheelTubeTop()
            : base(ComponentIds.ExternalFilterwheelTubeTop)
        {
        }

        public ExternalFilterwheelTubeTop(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
