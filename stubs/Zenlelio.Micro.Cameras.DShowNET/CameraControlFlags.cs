// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): how a camera control is set.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public enum CameraControlFlags
    {
        None = 0,
        Auto = 1,
        Manual = 2,
    }
}
