// Stand-in for the overload Enumerable.FirstOrDefault(source, defaultValue) of newer .NET versions (absent from .NET Framework 4.8): the first element, or the given value for an empty sequence.
using System.Collections.Generic;

namespace System.Linq
{
    public static class EnumerableDefaultValue
    {
        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            foreach (TSource item in source)
            {
                return item;
            }

            return defaultValue;
        }
    }
}
