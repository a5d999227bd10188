// Stand-in for the uc480 camera SDK's pixel formats of image memory.
namespace uc480.Defines
{
    public enum ColorMode
    {
        Mono8 = 0,
        Mono12,
        Mono16,
        BGR8Packed,
        BGR10Packed,
    }
}
