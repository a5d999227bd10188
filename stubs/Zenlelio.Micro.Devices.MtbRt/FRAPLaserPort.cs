// Stand-in for the device host's FRAP laser port of the real-time laser bench: a LaserPort at its own place in the microscope (ComponentIds.FRAPLaserPort).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class FRAPLaserPort : LaserPort
    {
        public FRAPLaserPort()
            : base(ComponentIds.FRAPLaserPort)
        {
        }

        public FRAPLaserPort(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
