// Stand-in for the uc480 camera SDK's display modes: DiB keeps each frame in image memory for the caller to copy.
namespace uc480.Defines
{
    public enum DisplayMode
    {
        DiB = 0,
    }
}
