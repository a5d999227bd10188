// Stand-in for the device host's laser line 2 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine2).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine2 : LaserLine
    {
        public AOTF2LaserLine2()
            : base(ComponentIds.AOTF2LaserLine2)
        {
        }

        public AOTF2LaserLine2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
