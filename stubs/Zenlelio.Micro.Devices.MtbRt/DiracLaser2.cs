// Stand-in for the device host's laser 2 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser2).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser2 : Laser
    {
        public DiracLaser2()
            : base(ComponentIds.DiracLaser2)
        {
        }
    }
}
