// Stand-in for the device host's External Filterwheel2: a Changer at its own place in the microscope (new ComponentId("MTBExternalFilterwheel2")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExternalFilterwheel2 : Changer
    {
        public ExternalFilterwheel2()
            : base(new ComponentId("MTBExternalFilterwheel2"))
        {
        }

        public ExternalFilterwheel2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
