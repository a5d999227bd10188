/*
 * Receiver interface for collection change notifications from an observed object.
 */
using System.Collections.Specialized;

namespace Zenlelio.Micro
{
    public interface ICollectionChangedHandler
    {
        void OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);
    }
}
