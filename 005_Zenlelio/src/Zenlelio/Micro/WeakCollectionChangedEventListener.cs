/*
 * Forwards CollectionChanged events to a handler held only through a weak reference, so being
 * subscribed to a source does not keep the handler alive. After the handler is collected, the next
 * event from a source detaches this listener from that source.
 */
using System.Collections.Specialized;

namespace Zenlelio.Micro
{
    public class WeakCollectionChangedEventListener
    {
        System.WeakReference reference;

        public WeakCollectionChangedEventListener(ICollectionChangedHandler target)
        {
            this.reference = new System.WeakReference(target);
        }

        public void StartListening(System.Collections.Specialized.INotifyCollectionChanged source)
        {
            if (source != null)
            {
                // Removing before adding keeps a single subscription when StartListening is called
                // again for the same source.
                source.CollectionChanged -= OnCollectionChanged;
                source.CollectionChanged += OnCollectionChanged;
            }
        }

        public void StopListening(System.Collections.Specialized.INotifyCollectionChanged source)
        {
            if (source != null)
            {
                source.CollectionChanged -= OnCollectionChanged;
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var target = (ICollectionChangedHandler)this.reference.Target;
            if (target != null)
            {
                target.OnObservedObjectCollectionChanged(sender, e);
            }
            else
            {
                // Only the source that raised the event is detached; other sources stay subscribed
                // until they raise an event too.
                this.StopListening(sender as INotifyCollectionChanged);
            }
        }
    }
}
