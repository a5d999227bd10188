using System.ComponentModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A <see cref="FreezableObservableCollection{T}"/> of bindable objects: freezing the collection
    /// freezes the events of its items too, and the property changes of the items are raised as
    /// <see cref="CollectionItemPropertyChanged"/>.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class FreezableBindableObjectCollection<T> : FreezableObservableCollection<T>
        where T : BindableObject
    {
        /// <summary>
        /// Raised when a property of an item has changed; the sender is the item.
        /// </summary>
        public event PropertyChangedEventHandler CollectionItemPropertyChanged;

        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            foreach (T item in this.Items)
            {
                if (item != null)
                {
                    item.FreezeEvents(freeze);
                }
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.Listen(item, true);
        }

        protected override void SetItem(int index, T item)
        {
            this.Listen(this[index], false);
            base.SetItem(index, item);
            this.Listen(item, true);
        }

        protected override void RemoveItem(int index)
        {
            this.Listen(this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this.Items)
            {
                this.Listen(item, false);
            }

            base.ClearItems();
        }

        private void Listen(T item, bool listen)
        {
            if (item == null)
            {
                return;
            }

            if (listen)
            {
                item.PropertyChanged += this.OnItemPropertyChanged;
            }
            else
            {
                item.PropertyChanged -= this.OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.AreEventsFrozen)
            {
                this.CollectionItemPropertyChanged?.Invoke(sender, e);
            }
        }
    }
}
