using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenlelio.Micro
{
    /// <summary>
    /// KeyedCollection that raises CollectionChanged after each change, so handlers see the updated
    /// contents.
    /// </summary>
    public abstract class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged
    {
        protected ObservableKeyedCollection()
        {
        }

        /// <summary>
        /// Keys are compared with <paramref name="comparer"/>; the key lookup dictionary is created once the
        /// collection holds more than <paramref name="dictionaryCreationThreshold"/> items.
        /// </summary>
        protected ObservableKeyedCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold)
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // Taken before removal, because the item can no longer be read by index afterwards.
            object item = base[index];
            base.RemoveItem(index);

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            // Reset carries no items, as NotifyCollectionChangedEventArgs requires for that
            // action.
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void SetItem(int index, TItem item)
        {
            object prevValue = base[index];
            base.SetItem(index, item);

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, prevValue, index));
        }
    }


}
