// Stand-in for the uc480 camera SDK's camera description (serial number and id) of one opened camera.
namespace uc480.Types
{
    public struct CameraInfo
    {
        public string SerialNumber { get; set; }

        public string ID { get; set; }
    }
}
