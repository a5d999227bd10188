// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a filter graph's event queue.
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IMediaEventEx
    {
        int GetEvent(out DsEvCode eventCode, out int param1, out int param2, int timeout);

        int FreeEventParams(DsEvCode eventCode, int param1, int param2);

        int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData);
    }
}
