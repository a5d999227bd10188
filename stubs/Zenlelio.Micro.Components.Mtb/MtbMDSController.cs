// Stand-in for the service's MTB MDS (AOTF modulation) controller component: it blanks the laser light of the AOTFs of the microscope stand-in.
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbMDSController : MtbComponent
    {
        public MtbMDSController(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// Blanks every AOTF of the stand at once, so no laser light passes.
        /// </summary>
        public void ForceBlanking()
        {
            foreach (AOTF aotf in Microscope.Instance.DeviceIds.Select(id => Microscope.Instance.GetDeviceById(id)).OfType<AOTF>())
            {
                aotf.IsBlanked = true;
                aotf.Apply();
            }
        }
    }
}
