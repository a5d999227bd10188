// Stand-in for the device host's External Filterwheel Sideport Changer Left: a Changer at its own place in the microscope (ComponentIds.ExternalFilterwheelSideportChangerLeft).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalFilterwheelSideportChangerLeft : Changer
    {
        public ExternalFilterwheelSideportChangerLeft()
            : base(ComponentIds.ExternalFilterwheelSideportChangerLeft)
        {
        }

        public ExternalFilterwheelSideportChangerLeft(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
