// Added (absent from the first commit): the memory copy that the camera drivers call through NativeMethods, done in managed code.
using System;

namespace Zenlelio.Micro.Win32
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// Copies count bytes from source to destination (the areas must not overlap).
        /// </summary>
        public static unsafe void memcpy(IntPtr destination, IntPtr source, long count)
        {
            Buffer.MemoryCopy(source.ToPointer(), destination.ToPointer(), count, count);
        }
    }
}
