// Stand-in for the device host's Optovar changer: a Changer at its own place in the microscope (ComponentIds.OptovarChanger).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Optovar : Changer
    {
        public Optovar()
            : base(ComponentIds.OptovarChanger)
        {
        }

        public Optovar(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
