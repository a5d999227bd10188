// Stand-in for CameraImageMetadata of the native camera image primitives (absent assembly): which camera took a frame, with which parameters, in live mode or not.
namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraImageMetadata
    {
        public string Name { get; set; }

        public string UniqueName { get; set; }

        public CameraParameterCollection AcquisitionParameters { get; set; }

        public bool IsLive { get; set; }
    }
}
