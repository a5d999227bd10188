// Added (absent from the first commit): thrown when the camera could not allocate the buffer to acquire frames into.
using System;

namespace Zenlelio.Micro.Cameras
{
    [Serializable]
    public class ImageAcquisitionAllocationException : Exception
    {
        public ImageAcquisitionAllocationException()
            : base("The camera could not allocate the buffer to acquire frames into")
        {
        }
    }
}
