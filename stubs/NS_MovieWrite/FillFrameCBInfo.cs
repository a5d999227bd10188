// Stand-in for the native movie writer's request to fill one frame (NS_MovieWrite, 029): the frame's size, DIB layout and buffer.
namespace NS_MovieWrite
{
    internal unsafe struct FillFrameCBInfo
    {
        public VideoBasicInfo VideoInfo;
        public BitmapType BitmapType;

        /// <summary>
        /// Bytes from one row to the next; rows are stored bottom-up, as in a DIB.
        /// </summary>
        public uint Pitch;

        /// <summary>
        /// Width to height of one pixel of the movie.
        /// </summary>
        public double PixelAspect;
        public void* Buffer;
    }
}
