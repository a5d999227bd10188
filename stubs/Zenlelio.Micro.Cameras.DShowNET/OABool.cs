// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the automation boolean of the video window.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public enum OABool
    {
        False = 0,
        True = -1,
    }
}
