// Stand-in for the device host's DICAzimuth servo: a Servo at its own place in the microscope (new ComponentId("MTBDICAzimuth")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DICAzimuth : Servo
    {
        public DICAzimuth()
            : base(new ComponentId("MTBDICAzimuth"))
        {
        }

        public DICAzimuth(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
