// Stand-in for the device host's laser line 1 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine1).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine1 : LaserLine
    {
        public AOTF1LaserLine1()
            : base(ComponentIds.AOTF1LaserLine1)
        {
        }

        public AOTF1LaserLine1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
