// Stand-in for the uc480 camera SDK's trigger modes: Continuous runs the capture freely, Software takes one frame per Freeze.
namespace uc480.Defines
{
    public enum TriggerMode
    {
        Continuous = 0,
        Software,
    }
}
