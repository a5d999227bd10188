// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): DirectShow checks. DirectShow is not available here, so the check answers false.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public static class DsUtils
    {
        public static bool IsCorrectDirectXVersion()
        {
            return false;
        }
    }
}
