// Stand-in for the device host's AOTF 1: an AOTF at its own place in the microscope (ComponentIds.AOTF1).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF1 : AOTF
    {
        public AOTF1()
            : base(ComponentIds.AOTF1)
        {
        }

        public AOTF1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
