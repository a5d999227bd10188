// Stand-in for the device host's laser line 2 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine2).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine2 : LaserLine
    {
        public AOTF1LaserLine2()
            : base(ComponentIds.AOTF1LaserLine2)
        {
        }

        public AOTF1LaserLine2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
