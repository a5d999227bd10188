// Stand-in for the device host's laser line 3 of AOTF 2: a LaserLine at its own place in the microscope (ComponentIds.AOTF2LaserLine3).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2LaserLine3 : LaserLine
    {
        public AOTF2LaserLine3()
            : base(ComponentIds.AOTF2LaserLine3)
        {
        }

        public AOTF2LaserLine3(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
