// Stand-in for the device host's shutter of laser 5 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter5).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter5 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter5()
            : base(ComponentIds.LaserShutter5)
        {
        }
    }
}
