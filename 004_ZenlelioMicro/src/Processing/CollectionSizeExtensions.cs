/*
 * AdaptListSize, which SplitScenesWithOutputs calls on its output list (absent): the list gets
 * exactly count entries, new ones null at the end, surplus ones removed from the end.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
    public static class CollectionSizeExtensions
    {
        public static void AdaptListSize<T>(this IList<T> list, int count) where T : class
        {
            while (list.Count < count)
            {
                list.Add(null);
            }

            while (list.Count > count)
            {
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
