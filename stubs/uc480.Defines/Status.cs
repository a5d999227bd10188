// Stand-in for the uc480 camera SDK's status codes (uc480.Defines.Status): what every call of the simulated camera returns.
namespace uc480.Defines
{
    public enum Status
    {
        Success = 0,
        NoSuccess,
        InvalidParameter,
        NotSupported,
        CameraNotOpen,
    }
}
