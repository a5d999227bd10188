// Stand-in for the device host's shutter of laser 6 of the real-time laser bench: a Shutter at its own place in the microscope (ComponentIds.LaserShutter6).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserShutter6 : Zenlelio.Micro.Devices.Mtb.Shutter
    {
        public LaserShutter6()
            : base(ComponentIds.LaserShutter6)
        {
        }
    }
}
