// Stand-in for the device host's laser 5 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser5).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser5 : Laser
    {
        public DiracLaser5()
            : base(ComponentIds.DiracLaser5)
        {
        }
    }
}
