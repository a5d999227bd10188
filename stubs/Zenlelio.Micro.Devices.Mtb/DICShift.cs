// Stand-in for the device host's DICShift servo: a Servo at its own place in the microscope (new ComponentId("MTBDICShift")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DICShift : Servo
    {
        public DICShift()
            : base(new ComponentId("MTBDICShift"))
        {
        }

        public DICShift(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
