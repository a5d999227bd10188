// Added (absent from the first commit): thrown when a camera driver reports (message).
using System;

namespace Zenlelio.Micro.Cameras
{
    [Serializable]
    public class CameraException : Exception
    {
        public CameraException(string message)
            : base(message)
        {
        }
    }
}
