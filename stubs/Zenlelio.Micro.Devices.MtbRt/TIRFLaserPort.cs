// Stand-in for the device host's TIRF laser port of the real-time laser bench: a LaserPort at its own place in the microscope (ComponentIds.TIRFLaserPort).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class TIRFLaserPort : LaserPort
    {
        public TIRFLaserPort()
            : base(ComponentIds.TIRFLaserPort)
        {
        }

        public TIRFLaserPort(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
