/*
 * Mirrors the local event log and its user-information list into two bound collections. A
 * dispatcher timer started in the constructor refreshes them once a second. Each tick takes
 * snapshots from LocalEventLog.Instance and edits the bound collections in place rather than
 * replacing them, so the view only redraws changed rows. RedirectTracer and ClearList act directly
 * on the shared log, and a clear shows up on the next tick.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    [DataContextEntry("LocalEventLogViewModel", 0)]
    public class LocalEventLogViewModel : BindableObject
    {
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private readonly ObservableCollection<UserInformation> userInformationItems = new ObservableCollection<UserInformation>();
        private readonly ObservableCollection<LocalEventLogEntry> items = new ObservableCollection<LocalEventLogEntry>();

        public LocalEventLogViewModel()
        {
            this.timer.Tick += this.OnTimerTick;
            this.timer.Interval = System.TimeSpan.FromMilliseconds(1000);
            this.timer.Start();
        }

        public ObservableCollection<LocalEventLogEntry> Items
        {
            get
            {
                return this.items;
            }
        }

        public ObservableCollection<UserInformation> UserInformationItems
        {
            get
            {
                return this.userInformationItems;
            }
        }

        public bool RedirectTracer
        {
            get
            {
                return LocalEventLog.Instance.RedirectTracer;
            }

            set
            {
                LocalEventLog.Instance.RedirectTracer = value;
                this.OnPropertyChanged("RedirectTracer");
            }
        }

        public bool CanClearList
        {
            get
            {
                return LocalEventLog.Instance.Items.Count > 0;
            }
        }

        public void ClearList()
        {
            LocalEventLog.Instance.ClearItems();
        }

        /// <summary>
        /// Syncs by position: slots that differ are overwritten, extra snapshot items are appended
        /// and surplus rows are removed from the end. For example, with 5 rows and a 3-item
        /// snapshot, rows 0 to 2 are compared, count becomes 2, and rows 4 then 3 are removed.
        /// </summary>
        private void OnTimerTick(object sender, System.EventArgs e)
        {
            var snapshot = LocalEventLog.Instance.CreateItemsSnapshot();
            int count = snapshot.Length;

            for (int i = 0; i < count; i++)
            {
                if (i >= this.items.Count)
                {
                    this.items.Add(snapshot[i]);
                }
                else if (this.items[i] != snapshot[i])
                {
                    this.items[i] = snapshot[i];
                }
            }

            // Removing from the last index downward keeps the remaining indexes valid and shifts
            // no items.
            count = this.items.Count - snapshot.Length;
            int index = this.items.Count - 1;

            for (; count > 0; count--)
            {
                this.items.RemoveAt(index--);
            }

            // The user-information list is synced the same way from its own snapshot.
            var userSnapshot = LocalEventLog.Instance.CreateUserInformationItemsSnapshot();
            count = userSnapshot.Length;

            for (int i = 0; i < count; i++)
            {
                if (i >= this.userInformationItems.Count)
                {
                    this.userInformationItems.Add(userSnapshot[i]);
                }
                else if (this.userInformationItems[i] != userSnapshot[i])
                {
                    this.userInformationItems[i] = userSnapshot[i];
                }
            }

            count = this.userInformationItems.Count - userSnapshot.Length;
            index = this.userInformationItems.Count - 1;

            for (; count > 0; count--)
            {
                this.userInformationItems.RemoveAt(index--);
            }
        }
    }
}
