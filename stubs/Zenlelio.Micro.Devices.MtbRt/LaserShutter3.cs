// Stand-in for the device host's shutter of laser 3 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter3).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter3 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter3()
            : base(ComponentIds.LaserShutter3)
        {
        }
    }
}
