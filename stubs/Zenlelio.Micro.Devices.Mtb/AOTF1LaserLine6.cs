// Stand-in for the device host's laser line 6 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine6).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine6 : LaserLine
    {
        public AOTF1LaserLine6()
            : base(ComponentIds.AOTF1LaserLine6)
        {
        }

        public AOTF1LaserLine6(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
