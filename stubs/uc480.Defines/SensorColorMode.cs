// Stand-in for the uc480 camera SDK's sensor color kinds.
namespace uc480.Defines
{
    public enum SensorColorMode
    {
        Monochrome = 0,
        RGBBayer,
    }
}
