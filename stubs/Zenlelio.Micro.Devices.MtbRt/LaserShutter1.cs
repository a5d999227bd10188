// Stand-in for the device host's shutter of laser 1 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter1).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter1 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter1()
            : base(ComponentIds.LaserShutter1)
        {
        }
    }
}
