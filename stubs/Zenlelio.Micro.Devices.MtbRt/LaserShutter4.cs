// Stand-in for the device host's shutter of laser 4 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter4).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter4 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter4()
            : base(ComponentIds.LaserShutter4)
        {
        }
    }
}
