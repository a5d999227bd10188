/*
 * Forwards PropertyChanged events to a handler held only through a weak reference, so a source
 * does not keep the handler alive. When the handler has been collected, the next event from a
 * source unsubscribes this listener from that source.
 */
namespace Zenlelio.Micro
{
    using System.ComponentModel;

    public class WeakPropertyChangedEventListener
    {
        System.WeakReference reference;
        
        public WeakPropertyChangedEventListener(IPropertyChangedHandler target)
        {
            this.reference = new System.WeakReference(target);
        }

        public void StartListening(System.ComponentModel.INotifyPropertyChanged source)
        {
            if (source != null)
            {
                // Removing first means repeated calls for one source leave exactly one
                // subscription.
                source.PropertyChanged -= this.OnPropertyChanged;
                source.PropertyChanged += this.OnPropertyChanged;
            }
        }

        public void StopListening(System.ComponentModel.INotifyPropertyChanged source)
        {
            if (source != null)
            {
                source.PropertyChanged -= this.OnPropertyChanged;
            }
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var target = (IPropertyChangedHandler)this.reference.Target;
            if (target != null)
            {
                target.OnObservedObjectPropertyChanged(sender, e);
            }
            else
            {
                // This detaches only the sender. Other sources still hold this listener until they
                // next raise an event.
                this.StopListening(sender as INotifyPropertyChanged);
            }
        }
    }
}
