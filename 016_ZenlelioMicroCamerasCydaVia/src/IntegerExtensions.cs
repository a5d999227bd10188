/*
 * Adds bounds checks on an int used as an index. Each overload returns true only when the index is
 * non-negative, the array or collection is non-null, and the index is below its Length or Count.
 */
namespace Zenlelio.Micro.Cameras.CydaVia
{
    using System;
    using System.Collections;

    internal static class IntegerExtensions
    {
        public static bool IsValidIndexFor(this int i, Array array)
        {
            if (i < 0)
                return false;
            if (array == null)
                return false;
            if (i >= array.Length)
                return false;

            return true;
        }

        public static bool IsValidIndexFor(this int i, ICollection collection)
        {
            if (i < 0)
                return false;
            if (collection == null)
                return false;
            if (i >= collection.Count)
                return false;

            return true;
        }
    }
}
