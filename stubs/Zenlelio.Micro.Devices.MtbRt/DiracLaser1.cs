// Stand-in for the device host's laser 1 of the real-time laser bench: a Laser at its own place in the microscope (ComponentIds.DiracLaser1).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class DiracLaser1 : Laser
    {
        public DiracLaser1()
            : base(ComponentIds.DiracLaser1)
        {
        }
    }
}
