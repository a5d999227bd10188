// Stand-in for the uc480 camera SDK's list of attached cameras: no uc480 camera is attached to this machine, so the list is empty.
using uc480.Defines;
using uc480.Types;

namespace uc480.Info
{
    public static class Camera
    {
        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = new CameraInformation[0];
            return Status.Success;
        }
    }
}
