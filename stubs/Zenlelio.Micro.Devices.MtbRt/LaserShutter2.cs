// Stand-in for the device host's shutter of laser 2 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter2).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter2 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter2()
            : base(ComponentIds.LaserShutter2)
        {
        }
    }
}
