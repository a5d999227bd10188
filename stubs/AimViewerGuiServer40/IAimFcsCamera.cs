// Stand-in for the FCS camera interface of the AIM image viewer GUI COM server (AimViewerGuiServer40, not here): the camera image window.
namespace AimViewerGuiServer40
{
    public interface IAimFcsCamera
    {
        int CreateChildWindow(int parentWindowHandle);

        void ShowCameraImage(bool show);
    }
}
