// Stand-in for the device host's CSU laser port of the real-time laser bench: a LaserPort at its own place in the microscope (ComponentIds.CSULaserPort).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class CSULaserPort : LaserPort
    {
        public CSULaserPort()
            : base(ComponentIds.CSULaserPort)
        {
        }

        public CSULaserPort(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
