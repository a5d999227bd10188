// Added (absent from the first commit): thrown when the camera could not allocate the frame to hand an acquired image on in.
using System;

namespace Zenlelio.Micro.Cameras
{
    [Serializable]
    public class ImageTransferAllocationException : Exception
    {
        public ImageTransferAllocationException()
            : base("The camera could not allocate the frame to hand an acquired image on in")
        {
        }
    }
}
