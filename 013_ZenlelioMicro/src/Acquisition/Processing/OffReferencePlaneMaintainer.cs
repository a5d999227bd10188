/*
 * Keeps processing items set aside per grid cell until a caller takes them out. Items are grouped
 * by RowCol in a concurrent dictionary, one list per cell, and a shared counter tracks the total
 * number held. TakeOut removes every cell accepted by a predicate, passes each cell's list to a
 * callback, and then lowers the counter. The proxy methods treat each proxy object as the
 * processing item itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class OffReferencePlaneMaintainer : IOffReferencePlaneDataMaintainer
    {
        /// <summary>
        /// Serializes the lookup-then-add in AddItem against removal in TakeOut. Without it, two
        /// adds to a new cell could create separate lists, or an add could go into a list that was
        /// already removed.
        /// </summary>
        readonly object lockObject = new object();

        readonly ConcurrentDictionary<RowCol, OffsiteProcessingItems> offsiteProcessingItems;
        long itemsHeldCounter;

        public OffReferencePlaneMaintainer()
        {
            offsiteProcessingItems = new ConcurrentDictionary<RowCol, OffsiteProcessingItems>();
        }

        public int GetNumberOfProcessingItemsHeld()
        {
            // The count is a long read atomically. Values above int.MaxValue are reported as
            // int.MaxValue.
            var count = Interlocked.Read(ref itemsHeldCounter);
            if (count >= int.MaxValue)
            {
                return int.MaxValue;
            }
            else
                return (int)count;
        }



        class OffsiteProcessingItems
        {
            private List<IProcessingItem> processingItems;

            public OffsiteProcessingItems() : this(null)
            {

            }

            public OffsiteProcessingItems (IProcessingItem processingItem)
            {
                this.processingItems = new List<IProcessingItem> ();
                if (processingItem != null)
                {
                    processingItems.Add (processingItem);
                }
            }

            public void AddItem (IProcessingItem o)
            {
                this.processingItems.Add (o);
            }

            public List<IProcessingItem> GetListOfProcessingItems ()
            {
                // The swap to null hands the list out exactly once; a second call returns null.
                // Removal happens first under the lock, so adds made after that go into a fresh
                // entry.
                return Interlocked.Exchange (ref this.processingItems, null);
            }
        }
        public void AddItem(int column, int row, IProcessingItem processingItem)
        {
            OffsiteProcessingItems poi;
            
            lock (lockObject)
            {
                if (offsiteProcessingItems.TryGetValue(new RowCol (row, column), out poi))
                {
                    poi.AddItem(processingItem);
                }
                else
                {
                    offsiteProcessingItems.TryAdd(new RowCol(row, column), new OffsiteProcessingItems(processingItem));
                }
            }
            // The increment happens outside the lock, so the count can briefly trail the items
            // actually stored.
            Interlocked.Increment(ref this.itemsHeldCounter);
        }

        public void TakeOut(Func<RowCol, bool> checkFunc, Action<RowCol, IEnumerable<IProcessingItem>> outputProcessingItems)
        {
            // Enumerating a ConcurrentDictionary does not throw when it is modified at the same
            // time. Cells added during the loop may or may not be visited.
            foreach (var poi in this.offsiteProcessingItems)
            {
                if (checkFunc(poi.Key))
                {
                    OffsiteProcessingItems removedProcessingItems;
                    lock (lockObject)
                    {
                        offsiteProcessingItems.TryRemove(poi.Key, out removedProcessingItems);
                    }

                    if (removedProcessingItems != null)
                    {
                        var list = removedProcessingItems.GetListOfProcessingItems();
                        // The count is read before the callback because the callback may consume
                        // or change the list. A null list counts as zero.
                        var count = list?.Count ?? 0;
                        outputProcessingItems(poi.Key, list);
                        if(count != 0)
                        {
                            Interlocked.Add(ref this.itemsHeldCounter, -count);
                        }

                    }
                }
            }
        }


        public void TakeOutProxy(Func<RowCol, bool> checkFunc, Action<RowCol, IEnumerable<object>> outputProcessingItems)
        {
            // This forwarding compiles because Action is contravariant and IEnumerable is
            // covariant. The callback therefore receives the IProcessingItem lists as object
            // sequences.
            TakeOut(checkFunc, outputProcessingItems);
        }

        public Imaging.SubsetBounds GetBoundsFromProxy (object o)
        {
            return ((IProcessingItem)o).Bounds;
        }

        public IProcessingItem ProxyToProcessingItem(object o)
        {
            return (IProcessingItem)o;
        }
    }
}
