// Stand-in for WPF's System.Windows.Data.ListCollectionView under Mono (runtime only): the view over a list that the image analysis setting keeps for its region classes.
using System.Collections;

namespace System.Windows.Data
{
    public class ListCollectionView : CollectionView
    {
        public ListCollectionView(IList list)
            : base(list)
        {
        }
    }
}
