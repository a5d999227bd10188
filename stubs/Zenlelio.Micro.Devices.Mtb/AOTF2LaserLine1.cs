// Stand-in for the device host's laser line 1 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine1).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine1 : LaserLine
    {
        public AOTF2LaserLine1()
            : base(ComponentIds.AOTF2LaserLine1)
        {
        }

        public AOTF2LaserLine1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
