/*
 * The smallest value of an array together with the index where it first occurs.
 */
using System;

namespace Zenlelio.Micro.Utilities
{
    public static class ArrayIndexExtensions
    {
        /// <summary>
        /// The smallest value; <paramref name="index"/> is its first position. An empty array throws.
        /// </summary>
        public static double Min(this double[] values, out int index)
        {
            if (values == null || values.Length == 0)
            {
                throw new InvalidOperationException("The array holds no values.");
            }

            index = 0;
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < values[index])
                {
                    index = i;
                }
            }

            return values[index];
        }
    }
}
