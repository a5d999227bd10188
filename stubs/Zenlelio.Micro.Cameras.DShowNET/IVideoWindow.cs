// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a filter graph's video window.
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IVideoWindow
    {
        int put_Visible(OABool visible);

        int put_WindowStyle(int style);

        int put_Owner(IntPtr owner);
    }
}
