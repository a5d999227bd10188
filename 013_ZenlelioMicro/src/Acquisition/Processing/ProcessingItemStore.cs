/*
 * Groups processing items into concurrent bags keyed by their starting S and M indices. Items are
 * added one at a time, counted per key, and taken out as a whole group once the group is complete.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Acquisition.Processing
{
    using JobSeries = ConcurrentBag<IProcessingItem>;

    internal class ProcessingItemStore
    {
        private ConcurrentDictionary<Key, JobSeries> store;

        public ProcessingItemStore()
        {
            this.store = new ConcurrentDictionary<Key, JobSeries>();
        }

        public void Add(IProcessingItem item)
        {
            // If an index is not valid in the item's bounds, -1 is used in its place, so all such
            // items share the same bucket for that index.
            var indexS = item.Bounds.ValidS ? item.Bounds.StartS : -1;
            var indexM = item.Bounds.ValidM ? item.Bounds.StartM : -1;
            Add(new Key(indexS, indexM), item);
        }

        public int GetTotalNumberOfItemsStored()
        {
            return this.store.Values.Sum(value => value.Count);
        }

        public IEnumerable<IProcessingItem> RemoveProcessingItems(int indexS, int indexM)
        {
            return GetProcessingItems(indexS, indexM);
        }

        public int GetTotalNumberOfItems(int indexS, int indexM)
        {
            JobSeries items;
            if (store.TryGetValue(new Key(indexS, indexM), out items))
                return items.Count;
            // -1 marks a key with no bag. A count comparison against any non-negative expected
            // total therefore fails until the first item arrives.
            return -1;
        }

        private void Add(Key key, IProcessingItem item)
        {
            // GetOrAdd makes sure concurrent adders for a new key end up sharing one bag.
            var stack = store.GetOrAdd(key, k => new JobSeries());
            stack.Add(item);
        }

        private IEnumerable<IProcessingItem> GetProcessingItems(int indexS, int indexM)
        {
            JobSeries items;
            // Removal takes the whole bag. Only one of several concurrent callers receives it; the
            // others get null.
            if (store.TryRemove(new Key(indexS, indexM), out items))
                return items;
            return null;
        }
    }
}
