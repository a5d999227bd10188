// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a video capture device (name and moniker).
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Cameras.DShowNET.Device
{
    public class DsDevice
    {
        public DsDevice(string name, IMoniker moniker)
        {
            this.Name = name;
            this.Mon = moniker;
        }

        public string Name { get; private set; }

        public IMoniker Mon { get; private set; }
    }
}
