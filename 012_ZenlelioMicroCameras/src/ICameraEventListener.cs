// Added (absent from the first commit): the receiver of the events that a camera raises (CameraEvent hands them on).
namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Receiver of the events that a camera issues (image available, task finished, errors…).
    /// </summary>
    public interface ICameraEventListener
    {
        void OnCameraEvent(object sender, CameraEventArgs args);
    }
}
