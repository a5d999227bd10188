namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Bit operations on integers.
    /// </summary>
    public static class Int32Extensions
    {
        /// <summary>
        /// The number of bits set in the value.
        /// </summary>
        public static int BitCount(this int value)
        {
            uint bits = unchecked((uint)value);
            int count = 0;
            while (bits != 0)
            {
                bits &= bits - 1;
                count++;
            }

            return count;
        }
    }
}
