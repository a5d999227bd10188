// Stand-in for CameraImageState of the native camera image primitives (absent assembly): how far a camera frame has come (data only, acquired by a camera).
namespace Zenlelio.Micro.Cameras.Primitives
{
    public enum CameraImageState
    {
        Data = 0,
        Acquired = 1,
    }
}
