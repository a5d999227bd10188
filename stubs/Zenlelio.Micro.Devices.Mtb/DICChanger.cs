// Stand-in for the device host's DICChanger changer: a Changer at its own place in the microscope (new ComponentId("MTBDICChanger")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DICChanger : Changer
    {
        public DICChanger()
            : base(new ComponentId("MTBDICChanger"))
        {
        }

        public DICChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
