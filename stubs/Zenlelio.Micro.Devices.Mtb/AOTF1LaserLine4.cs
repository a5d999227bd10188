// Stand-in for the device host's laser line 4 of AOTF 1: a LaserLine at its own place in the microscope (ComponentIds.AOTF1LaserLine4).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1LaserLine4 : LaserLine
    {
        public AOTF1LaserLine4()
            : base(ComponentIds.AOTF1LaserLine4)
        {
        }

        public AOTF1LaserLine4(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
