/*
 * Relays a property change from one object to another. When the watched source raises
 * PropertyChanged for the watched name, the owner's RaisePropertyChanged is called with the
 * notified name. A source that does not implement INotifyPropertyChanged is never subscribed, so
 * the bridge then does nothing.
 */
using System.ComponentModel;

using Zenlelio.Micro.Base;

namespace Zenlelio.Micro.Core
{
    public class DataSourceBindingBridge
    {
        private string watchedPropertyName;
        private string notifiedPropertyName;
        private INotifyPropertyChanged watchedDataSource;
        private BindableObject owner;

        public DataSourceBindingBridge(BindableObject owner, object watchedDataSource, string watchedPropertyName, string notifiedPropertyName)
        {
            this.owner = owner;
            this.watchedPropertyName = watchedPropertyName;
            this.notifiedPropertyName = notifiedPropertyName;
            this.watchedDataSource = watchedDataSource as INotifyPropertyChanged;

            if (this.watchedDataSource != null)
            {
                this.watchedDataSource.PropertyChanged += new PropertyChangedEventHandler(propertyChanged);
            }
        }

        private void propertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Names are compared exactly, so an event with a null or empty PropertyName does not
            // match a non-empty watched name.
            if (args.PropertyName == watchedPropertyName &&
                owner != null)
            {
                owner.RaisePropertyChanged(this.notifiedPropertyName);
            }
        }
    }
}
