// Stand-in for the device host's laser line 3 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine3).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine3 : LaserLine
    {
        public AOTF1LaserLine3()
            : base(ComponentIds.AOTF1LaserLine3)
        {
        }

        public AOTF1LaserLine3(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
