// Stand-in for the device host's laser 3 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser3).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser3 : Laser
    {
        public DiracLaser3()
            : base(ComponentIds.DiracLaser3)
        {
        }
    }
}
