// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the filter graph event codes.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public enum DsEvCode
    {
        None = 0,
        Complete = 1,
        UserAbort = 2,
        ErrorAbort = 3,
    }
}
