// Stand-in for the device host's laser line 4 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine4).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine4 : LaserLine
    {
        public AOTF2LaserLine4()
            : base(ComponentIds.AOTF2LaserLine4)
        {
        }

        public AOTF2LaserLine4(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
