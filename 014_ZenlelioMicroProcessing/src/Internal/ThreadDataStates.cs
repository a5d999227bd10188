/*
 * Pools ThreadDataState holders in a singly linked free list, so data objects are reused instead
 * of being created again. GetItem pops the head of the list or creates a new holder when the list
 * is empty, and PutItem pushes a holder back. Every member locks on the instance, so one pool can
 * be shared across threads.
 */
using System;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Defines the states for a thread.
    /// </summary>
    /// <typeparam name="T">The common thread data state type.</typeparam>
    internal class ThreadDataStates<T> where T : IDisposable, new()
    {
        private ThreadDataState<T> freeList;

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <returns>The thread data state.</returns>
        public ThreadDataState<T> GetItem()
        {
            lock (this)
            {
                ThreadDataState<T> retval;
                // An empty list is not an error: a new holder with fresh data is created.
                if (freeList == null)
                {
                    retval = new ThreadDataState<T>();
                }
                else
                {
                    retval = freeList;
                    // Popping advances the head; the returned holder's Next still points into the
                    // list until PutItem overwrites it.
                    freeList = retval.Next;
                }

                return retval;
            }
        }

        /// <summary>
        /// Puts the item in the list.
        /// </summary>
        /// <param name="item">The thread data state.</param>
        public void PutItem(ThreadDataState<T> item)
        {
            lock (this)
            {
                // Pushing onto the head makes reuse last-in, first-out.
                item.Next = freeList;
                freeList = item;
            }
        }

        /// <summary>
        /// Gets the count states.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                int retval = 0;
                lock (this)
                {
                    ThreadDataState<T> current;

                    // Only holders currently in the free list are counted, not those handed out.
                    for (current = freeList; current != null; current = current.Next)
                    {
                        retval++;
                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Disposes the list.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                ThreadDataState<T> current;

                // Only the data of holders currently in the list is disposed, and the links are
                // left in place.
                for (current = freeList; current != null; current = current.Next)
                {
                    IDisposable disp = current.Data;
                    disp.Dispose();
                }
            }
        }
    }
}
