// Stand-in for the device host's laser 6 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser6).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser6 : Laser
    {
        public DiracLaser6()
            : base(ComponentIds.DiracLaser6)
        {
        }
    }
}
