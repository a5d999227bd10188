// Added (absent from the first commit): thrown inside a camera's acquisition when the running task was cancelled; the camera's task loop catches it and ends the task without an error.
using System;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// The camera operation was aborted (its task was cancelled).
    /// </summary>
    [Serializable]
    public class CameraOperationAbortedException : Exception
    {
        public CameraOperationAbortedException()
            : base("The camera operation was aborted.")
        {
        }
    }
}
