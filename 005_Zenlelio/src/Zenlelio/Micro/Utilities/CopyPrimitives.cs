using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Copying of memory blocks and of pixel values.
    /// </summary>
    public static unsafe class CopyPrimitives
    {
        /// <summary>
        /// Copies <paramref name="count"/> bytes from <paramref name="source"/> to <paramref name="destination"/>.
        /// </summary>
        public static void Copy(IntPtr source, IntPtr destination, long count)
        {
            Copy((byte*)source, (byte*)destination, count);
        }

        /// <summary>
        /// Copies <paramref name="count"/> bytes from <paramref name="source"/> to <paramref name="destination"/>.
        /// </summary>
        public static void Copy(byte* source, byte* destination, long count)
        {
            if (count <= 0)
            {
                return;
            }

            Buffer.MemoryCopy(source, destination, count, count);
        }

        /// <summary>
        /// Copies <paramref name="count"/> bytes; the caller has made sure that both blocks are
        /// accessible (see <see cref="ProbeMemory"/>).
        /// </summary>
        public static void SafeCopy(IntPtr source, IntPtr destination, int count)
        {
            Copy(source, destination, count);
        }

        /// <summary>
        /// Gets a copy of a value: arrays and cloneable objects are cloned, values are copied by
        /// boxing them anew.
        /// </summary>
        public static object Copy(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }

            if (value is ICloneable cloneable)
            {
                return cloneable.Clone();
            }

            return value;
        }

        /// <summary>
        /// Touches every page of a memory block (reading, or reading and writing back each first
        /// byte), so that it is committed before a copy runs.
        /// </summary>
        /// <returns>Whether the block could be touched.</returns>
        public static bool ProbeMemory(IntPtr address, int count, bool isWrite)
        {
            const int PageSize = 4096;
            if (address == IntPtr.Zero)
            {
                return false;
            }

            byte* start = (byte*)address;
            for (int offset = 0; offset < count; offset += PageSize)
            {
                byte value = start[offset];
                if (isWrite)
                {
                    start[offset] = value;
                }
            }

            return true;
        }
    }
}
