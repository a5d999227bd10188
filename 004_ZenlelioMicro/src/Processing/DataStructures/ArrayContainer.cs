/*
 * Array-backed list that grows in fixed steps when written past its end and tracks the highest
 * index written. The indexer and Add enlarge the storage by IncrementalExpansionSize until the
 * index fits, and Items and the implicit conversion trim the storage to the used length before
 * returning it.
 */
using System;

namespace Zenlelio.Micro.Processing.DataStructures
{
    /// <summary>
    /// Dynamically expanding array
    /// </summary>
    public class ArrayContainer<T>
    {
        // storage array
        private T[] values;

        // size of array expansion
        private int size = 50;

        // set to the last index where a valid item was added.
        private int lastIndex = -1;

        /// <summary>
        /// Initializes a new instance of the ArrayContainer class.
        /// </summary>
        public ArrayContainer()
        {
            // Initial capacity equals the growth step, 50 unless changed.
            values = new T[size];
        }

        /// <summary>
        /// set the size of the array expansion
        /// </summary>
        public int IncrementalExpansionSize
        {
            get
            {
                return this.size;
            }
            set
            {
                // Values below 1 become 1, so the growth loop in the indexer setter always
                // advances.
                this.size = Math.Max(1, value);
            }
        }

        /// <summary>
        /// Gets the next index.
        /// </summary>
        public int NextIndex
        {
            get
            {
                // lastIndex starts at -1, so an empty container's next index is 0.
                return this.lastIndex + 1;
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public T[] Items
        {
            get
            {
                // Trims the storage itself to lastIndex + 1, e.g. 50 slots with lastIndex 9 become
                // 10; an empty container yields a zero-length array, and later writes grow from
                // the trimmed length.
                if (values.Length - 1 > lastIndex)
                {
                    Array.Resize<T>(ref values, lastIndex + 1);
                }

                return this.values;
            }
        }

        /// <summary>
        /// indexer
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index >= values.Length)
                {
                    // An index past the storage returns the last slot instead of throwing; a
                    // negative index still throws.
                    return values[values.Length - 1];
                }

                return values[index];
            }

            set
            {
                // Example: with 50 slots and a step of 50, writing index 120 grows the storage to
                // 100, then 150.
                while (index >= values.Length)
                {
                    Array.Resize<T>(ref values, values.Length + size);
                }

                values[index] = value;
                // lastIndex only increases; skipped slots keep their default value.
                this.lastIndex = Math.Max(this.lastIndex, index);
            }
        }

        /// <summary>
        /// Performs an implicit conversion from ArrayContainer to array
        /// </summary>
        public static implicit operator T[](ArrayContainer<T> a)
        {
            return a.Items;
        }

        /// <summary>
        /// add method
        /// </summary>
        public void Add(T item)
        {
            // Appends right after the highest index written, past any gaps left by indexed writes.
            this[NextIndex] = item;
        }

        /// <summary>
        /// clear the dynamic array
        /// </summary>
        public void Clear()
        {
            // Capacity restarts at the current growth step.
            values = new T[size];
            lastIndex = -1;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public ArrayContainer<T> Clone()
        {
            var ac = new ArrayContainer<T>();
            // ICloneable items are added as clones and others as they are, walking every slot of
            // the storage including default ones beyond lastIndex.
            foreach (T item in values)
            {
                if (item is ICloneable)
                {
                    var val = item;
                    var item1 = val as ICloneable;
                    ac.Add((T)item1.Clone());
                }
                else
                {
                    ac.Add(item);
                }
            }

            // The step and lastIndex are copied after the loop, replacing the lastIndex built up
            // by the Add calls.
            ac.size = size;
            ac.lastIndex = lastIndex;

            return ac;
        }    
    }
}
