// Stand-in for the device host's ApoTome depth information: the optical section thickness per wavelength, as the device last reported it.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeDepthInfo : List<ApoTomeDepthInfoElement>
    {
    }
}
