// Stand-in for the uc480 camera SDK's entry of the list of attached cameras.
namespace uc480.Types
{
    public struct CameraInformation
    {
        public uint CameraID { get; set; }

        public uint DeviceID { get; set; }

        public string SerialNumber { get; set; }

        public string Model { get; set; }
    }
}
