// Stand-in for the device host's laser line 6 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine6).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine6 : LaserLine
    {
        public AOTF2LaserLine6()
            : base(ComponentIds.AOTF2LaserLine6)
        {
        }

        public AOTF2LaserLine6(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
