// Stand-in for WPF's System.Windows.Data.CollectionViewSource under Mono (runtime only): hands out the one default view of a collection (the application context selects its theme there).
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        private static readonly ConditionalWeakTable<object, CollectionView> views = new ConditionalWeakTable<object, CollectionView>();

        public static ICollectionView GetDefaultView(object source)
        {
            if (!(source is IEnumerable))
                return null;
            return views.GetValue(source, s => new CollectionView((IEnumerable)s));
        }
    }
}
