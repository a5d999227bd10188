// Stand-in for the device host's AOTF 2: an AOTF at its own place in the microscope (ComponentIds.AOTF2).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AOTF2 : AOTF
    {
        public AOTF2()
            : base(ComponentIds.AOTF2)
        {
        }

        public AOTF2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
