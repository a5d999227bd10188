// Stand-in for the device host's laser 4 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser4).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser4 : Laser
    {
        public DiracLaser4()
            : base(ComponentIds.DiracLaser4)
        {
        }
    }
}
