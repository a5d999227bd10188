// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): enumerating the devices of a category; no DirectShow devices exist here.
using System;
using System.Collections;

namespace Zenlelio.Micro.Cameras.DShowNET.Device
{
    public static class DsDev
    {
        public static bool GetDevicesOfCat(Guid category, out ArrayList devices)
        {
            devices = new ArrayList();
            return false;
        }
    }
}
