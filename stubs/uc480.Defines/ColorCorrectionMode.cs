// Stand-in for the uc480 camera SDK's color correction modes.
namespace uc480.Defines
{
    public enum ColorCorrectionMode
    {
        Disable = 0,
        Enable = 1,
    }
}
