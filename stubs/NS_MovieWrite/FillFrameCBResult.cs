// Stand-in for the native movie writer's answer of the fill-frame callback (NS_MovieWrite, 029): whether the buffer was filled.
namespace NS_MovieWrite
{
    internal struct FillFrameCBResult
    {
        /// <summary>
        /// 1 when the callback filled the buffer, 0 when it couldn't.
        /// </summary>
        public int Filled;
    }
}
