/*
 * Keeps DataTableColumnView items in an observable collection keyed by ColumnName and sends every
 * insert, remove, clear and replace through a Dispatcher. On the stored dispatcher's thread, the
 * base mutation runs inside an upgraded writer lock, which is then downgraded. On any other
 * thread, the stored dispatcher is first replaced by that thread's current one. The call is then
 * sent again with Dispatcher.Invoke at DataBind priority, through InsertItemImpl or SetItemImpl.
 * Those two unpack an [index, item] array and re-enter the override.
 */
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Data.Views
{
    public class DataTableColumnsView : ObservableKeyedCollection<string, DataTableColumnView>
    {
        /// <summary>
        /// Captured in the constructor as the creating thread's dispatcher; CheckAccess on it
        /// decides whether a change runs directly or is sent again.
        /// </summary>
        private Dispatcher dispatcher;
        private ReaderWriterLock lock2;

        public DataTableColumnsView()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            lock2 = new ReaderWriterLock();
        }

        /// <summary>
        /// Keying by ColumnName is what lets lookups such as columns[name] in DataTableConfigView
        /// find a view by its column name.
        /// </summary>
        protected override string GetKeyForItem(DataTableColumnView item)
        {
            return item.ColumnName;
        }

        protected override void InsertItem(int index, DataTableColumnView item)
        {
            if (dispatcher.CheckAccess())
            {
                // An index past the end is dropped silently instead of throwing: with Count 3,
                // index 3 appends and index 4 does nothing.
                if (index > Count) return;
                // A timeout of -1 waits without limit; the returned cookie is what
                // DowngradeFromWriterLock needs to undo the upgrade.
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                // The finally block downgrades the lock even when the base insert throws.
                try
                {
                    base.InsertItem(index, item);
                }
                finally
                {
                    lock2.DowngradeFromWriterLock(ref cookie);
                }
            }
            else
            {
                object[] args = new object[] { index, item };
                // The stored dispatcher becomes the calling thread's own, so the Invoke below runs
                // on the calling thread and later changes are checked against it.
                if (dispatcher != Dispatcher.CurrentDispatcher)
                    dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { InsertItemImpl(args); }), args);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (dispatcher.CheckAccess())
            {
                // Removal at or past Count is ignored: with Count 3, index 3 returns without
                // change.
                if (index >= Count) return;
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                base.RemoveItem(index);
                lock2.DowngradeFromWriterLock(ref cookie);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                    dispatcher = Dispatcher.CurrentDispatcher;
                // RemoveItem runs again through Invoke and takes the first branch, because the
                // stored dispatcher now belongs to this thread.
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
                    dispatcher = Dispatcher.CurrentDispatcher;
                // Clear goes back through ClearItems, this time on the stored dispatcher's thread.
                dispatcher.Invoke(DispatcherPriority.DataBind, new
                    SendOrPostCallback(delegate { Clear(); }), null);
            }
        }

        protected override void SetItem(int index, DataTableColumnView item)
        {
            if (dispatcher.CheckAccess())
            {
                LockCookie cookie = lock2.UpgradeToWriterLock(-1);
                try
                {
                    base.SetItem(index, item);
                }
                finally
                {
                    lock2.DowngradeFromWriterLock(ref cookie);
                }
            }
            else
            {
                object[] args = new object[] { index, item };
                if (dispatcher != Dispatcher.CurrentDispatcher)
                    dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { SetItemImpl(args); }), args);
            }
        }

        /// <summary>
        /// Unpacks index and item from the array built in InsertItem and calls InsertItem again; if
        /// it is still off the dispatcher's thread, it sends itself again.
        /// </summary>
        private void InsertItemImpl(object[] e)
        {
            if (dispatcher.CheckAccess())
            {
                InsertItem((int)e[0], (DataTableColumnView)e[1]);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                    dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { InsertItemImpl(e); }));
            }
        }

        private void SetItemImpl(object[] e)
        {
            if (dispatcher.CheckAccess())
            {
                SetItem((int)e[0], (DataTableColumnView)e[1]);
            }
            else
            {
                if (dispatcher != Dispatcher.CurrentDispatcher)
                    dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.Invoke(DispatcherPriority.DataBind, new SendOrPostCallback(
                    delegate { SetItemImpl(e); }));
            }
        }
    }
}
