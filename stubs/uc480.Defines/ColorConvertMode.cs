// Stand-in for the uc480 camera SDK's Bayer conversion modes.
namespace uc480.Defines
{
    public enum ColorConvertMode
    {
        Software3X3 = 0,
        Software5X5,
    }
}
