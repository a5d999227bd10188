// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the camera control properties.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus,
    }
}
