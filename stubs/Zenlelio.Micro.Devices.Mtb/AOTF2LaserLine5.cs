// Stand-in for the device host's laser line 5 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine5).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine5 : LaserLine
    {
        public AOTF2LaserLine5()
            : base(ComponentIds.AOTF2LaserLine5)
        {
        }

        public AOTF2LaserLine5(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
