// Stand-in for the device host's ApoTome click-stop table: one entry per objective magnification.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeClickStopInfo : List<ApoTomeClickStopInfoElement>
    {
    }
}
