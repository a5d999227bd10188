/*
 * Holds DataTableRowView items in an observable collection keyed by each view's DataRow. On the
 * stored dispatcher's thread, each insert, remove, clear or replace runs under an upgraded writer
 * lock. On any other thread, the dispatcher field is reset to the calling thread's and the change
 * is sent again with Invoke at DataBind priority.
 */
using System.Data;
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Keying by DataRow reference lets DataTableConfigView remove a view with rows.Remove(row)
    /// when a row is deleted.
    /// </summary>
    public class DataTableRowsView : ObservableKeyedCollection<DataRow, DataTableRowView>
    {
        private Dispatcher dispatcher;
        private ReaderWriterLock lock2;

        public DataTableRowsView()
        {
            // The dispatcher is that of the thread constructing the collection; later changes are
            // compared against it.
            dispatcher = Dispatcher.CurrentDispatcher;
            lock2 = new ReaderWriterLock();
        }

        protected override DataRow GetKeyForItem(DataTableRowView item)
        {
            return item.DataTableRow;
        }

        protected override void InsertItem(int index, DataTableRowView item)
        {
            if (dispatcher.CheckAccess())
            {
                // Positions past the end are skipped without an exception: with Count 5, index 5
                // appends and index 6 is dropped.
                if (index > Count)
                {
                    return;
                }

                // Writer lock with no timeout; the cookie must be handed back to
                // DowngradeFromWriterLock.
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                base.InsertItem(index, item);
                lock2.DowngradeFromWriterLock(ref cookie);
            }
            else
            {
                // Boxes index and item so the callback can pass them on to InsertItemImpl.
                object[] args = new object[] { index, item };
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                // Invoke is synchronous, so the caller waits. The state argument goes unused,
                // because the anonymous delegate uses the captured array.
                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { InsertItemImpl(args); }), args);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (dispatcher.CheckAccess())
            {
                // Removal at or past Count does nothing, for example index 2 with Count 2.
                if (index >= Count)
                {
                    return;
                }

                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                base.RemoveItem(index);
                lock2.DowngradeFromWriterLock(ref cookie);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                // The re-entered RemoveItem finds CheckAccess true, since the dispatcher field now
                // belongs to this thread.
                dispatcher.Invoke(DispatcherPriority.DataBind, new
                    SendOrPostCallback(delegate { RemoveItem(index); }), index);
            }
        }

        protected override void ClearItems()
        {
            if (dispatcher.CheckAccess())
            {
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                base.ClearItems();
                lock2.DowngradeFromWriterLock(ref cookie);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                // Clear calls back into ClearItems on the dispatcher's thread.
                dispatcher.Invoke(DispatcherPriority.DataBind, new
                    SendOrPostCallback(delegate { Clear(); }), null);
            }
        }

        protected override void SetItem(int index, DataTableRowView item)
        {
            if (dispatcher.CheckAccess())
            {
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                base.SetItem(index, item);
                lock2.DowngradeFromWriterLock(ref cookie);
            }
            else
            {
                object[] args = new object[] { index, item };
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { SetItemImpl(args); }), args);
            }
        }

        /// <summary>
        /// Expects the [int, DataTableRowView] layout built by InsertItem; the casts throw on
        /// anything else.
        /// </summary>
        private void InsertItemImpl(object[] e)
        {
            if (dispatcher.CheckAccess())
            {
                InsertItem((int)e[0], (DataTableRowView)e[1]);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { InsertItemImpl(e); }));
            }
        }

        /// <summary>
        /// Same unpack-and-retry as InsertItemImpl, ending in SetItem.
        /// </summary>
        private void SetItemImpl(object[] e)
        {
            if (dispatcher.CheckAccess())
            {
                SetItem((int)e[0], (DataTableRowView)e[1]);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                dispatcher.Invoke(
                    DispatcherPriority.DataBind, 
                    new SendOrPostCallback(delegate { SetItemImpl(e); }));
            }
        }
    }
}
