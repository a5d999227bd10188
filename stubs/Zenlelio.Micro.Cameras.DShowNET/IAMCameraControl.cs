// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): a capture device's camera controls (exposure...).
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty property, out int minimum, out int maximum, out int step, out int defaultValue, out CameraControlFlags flags);

        int Set(CameraControlProperty property, int value, CameraControlFlags flags);

        int Get(CameraControlProperty property, out int value, out CameraControlFlags flags);
    }
}
