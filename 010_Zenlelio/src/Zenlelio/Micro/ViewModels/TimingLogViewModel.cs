/*
 * Mirrors TimingLog.Instance.Items into a bound collection once a second and exposes the log's
 * enable switch and its clear action. It reads the shared list directly rather than through a
 * snapshot. It syncs by position: slots that differ are overwritten, new entries are appended and
 * the surplus is trimmed from the end. Activate stops or restarts the polling timer, which the
 * constructor has already started.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    [DataContextEntry("TimingLogViewModel", 0)]
    public class TimingLogViewModel : BindableObject
    {
        private DispatcherTimer timer = new DispatcherTimer();
        private ObservableCollection<TimingLogEntry> items = new ObservableCollection<TimingLogEntry>();

        public TimingLogViewModel()
        {
            this.timer.Tick += this.OnTimerTick;
            this.timer.Interval = System.TimeSpan.FromMilliseconds(1000);
            this.timer.Start();
        }

        public ObservableCollection<TimingLogEntry> Items
        {
            get
            {
                return this.items;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return TimingLog.Instance.IsEnabled;
            }

            set
            {
                TimingLog.Instance.IsEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public void ClearList()
        {
            TimingLog.Instance.Clear();
        }

        public void Activate(bool active)
        {
            if (!active)
            {
                this.timer.Stop();
                return;
            }

            this.timer.Start();
        }

        private void OnTimerTick(object sender, System.EventArgs e)
        {
            var count = TimingLog.Instance.Items.Count;

            for (int i = 0; i < count; i++)
            {
                if (i >= this.items.Count)
                {
                    this.items.Add(TimingLog.Instance.Items[i]);
                }
                else if (this.items[i] != TimingLog.Instance.Items[i])
                {
                    this.items[i] = TimingLog.Instance.Items[i];
                }
            }

            // The shared count is read again after the loop, so entries added meanwhile are
            // included; a zero or negative difference removes nothing.
            count = this.items.Count - TimingLog.Instance.Items.Count;
            int index = this.items.Count - 1;
            for (; count > 0; count--)
            {
                this.items.RemoveAt(index--);
            }
        }
    }
}
