using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// An <see cref="ObservableKeyedCollection{TKey, TItem}"/> whose key of an item is given by a
    /// function.
    /// </summary>
    public class SimpleObservableKeyedCollection<TKey, TItem> : ObservableKeyedCollection<TKey, TItem>
    {
        private readonly Func<TItem, TKey> getKey;

        public SimpleObservableKeyedCollection(Func<TItem, TKey> getKey)
        {
            this.getKey = getKey;
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return this.getKey(item);
        }
    }
}
