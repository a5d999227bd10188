// Stand-in for the device host's External Filterwheel: a Changer at its own place in the microscope (new ComponentId("MTBExternalFilterwheel")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalFilterwheel : Changer
    {
        public ExternalFilterwheel()
            : base(new ComponentId("MTBExternalFilterwheel"))
        {
        }

        public ExternalFilterwheel(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
