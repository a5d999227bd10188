namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Validation of camera parameters that the host adds to a camera's own: it runs before and
    /// after the camera validates a parameter set.
    /// </summary>
    public interface ICameraValidator
    {
        void PreValidate(CameraParameterCollection parameters);

        void PostValidate(CameraParameterCollection parameters);
    }
}
