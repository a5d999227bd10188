using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// KeyedCollection that raises CollectionChanged after each change, so handlers see the updated
    /// contents. While its events are frozen it raises none; unfreezing raises one Reset if the
    /// collection changed meanwhile.
    /// </summary>
    public abstract class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged, IFreezeEvents
    {
        private int freezeCount;
        private bool changedWhileFrozen;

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

        /// <summary>
        /// Freezes (true) or unfreezes (false) the change events; calls nest.
        /// </summary>
        public bool FreezeEvents(bool freeze)
        {
            if (freeze)
            {
                freezeCount++;
            }
            else if (freezeCount > 0 && --freezeCount == 0 && changedWhileFrozen)
            {
                changedWhileFrozen = false;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            return true;
        }

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            if (freezeCount > 0)
            {
                changedWhileFrozen = true;
            }
            else
            {
                CollectionChanged?.Invoke(this, e);
            }
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);

            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // Taken before removal, because the item can no longer be read by index afterwards.
            object item = base[index];
            base.RemoveItem(index);

            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            // Reset carries no items, as NotifyCollectionChangedEventArgs requires for that
            // action.
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void SetItem(int index, TItem item)
        {
            object prevValue = base[index];
            base.SetItem(index, item);

            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, prevValue, index));
        }
    }


}
