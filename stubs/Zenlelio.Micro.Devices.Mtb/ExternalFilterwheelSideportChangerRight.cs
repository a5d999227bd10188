// Stand-in for the device host's External Filterwheel Sideport Changer Right: a Changer at its own place in the microscope (ComponentIds.ExternalFilterwheelSideportChangerRight).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalFilterwheelSideportChangerRight : Changer
    {
        public ExternalFilterwheelSideportChangerRight()
            : base(ComponentIds.ExternalFilterwheelSideportChangerRight)
        {
        }

        public ExternalFilterwheelSideportChangerRight(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
