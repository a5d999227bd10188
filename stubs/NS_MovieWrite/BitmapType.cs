// Stand-in for the native movie writer's bitmap types (NS_MovieWrite, 029): the DIB layout in which a frame is filled.
namespace NS_MovieWrite
{
    internal enum BitmapType : byte
    {
        Undefined = 0,

        /// <summary>
        /// Three bytes a pixel, blue first.
        /// </summary>
        BGR24 = 1,

        /// <summary>
        /// Four bytes a pixel, blue first.
        /// </summary>
        BGRA32 = 2,
    }
}
