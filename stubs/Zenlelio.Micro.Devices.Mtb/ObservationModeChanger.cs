// Stand-in for the device host's Observation Mode Changer: a Changer at its own place in the microscope (new ComponentId("MTBObservationModeChanger")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObservationModeChanger : Changer
    {
        public ObservationModeChanger()
            : base(new ComponentId("MTBObservationModeChanger"))
        {
        }

        public ObservationModeChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
