// Stand-in for the device host's laser line 5 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine5).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine5 : LaserLine
    {
        public AOTF1LaserLine5()
            : base(ComponentIds.AOTF1LaserLine5)
        {
        }

        public AOTF1LaserLine5(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
