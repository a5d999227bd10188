// Stand-in for the native movie writer's video description (NS_MovieWrite, 029): frame size in pixels and frame duration in 1/90000 s.
namespace NS_MovieWrite
{
    internal struct VideoBasicInfo
    {
        public int Width;
        public int Height;
        public int FrameDuration;
    }
}
