using System.Collections.Generic;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The application's log of measured times: one entry a key, the last time measured for it.
    /// Records only while enabled (the timing log view switches it on).
    /// </summary>
    public class TimingLog
    {
        private readonly List<TimingLogEntry> items = new List<TimingLogEntry>();
        private readonly object syncObject = new object();

        private TimingLog()
        {
        }

        /// <summary>Gets the log of the application.</summary>
        public static TimingLog Instance { get; } = new TimingLog();

        /// <summary>Gets or sets whether times are recorded.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Gets a copy of the entries, in the order their keys were first measured.</summary>
        public IList<TimingLogEntry> Items
        {
            get
            {
                lock (syncObject)
                {
                    return items.ToArray();
                }
            }
        }

        /// <summary>
        /// Records the time measured for a key, replacing the entry of that key.
        /// </summary>
        public void SetAt(string key, string text, double milliseconds)
        {
            SetAt(key, text, milliseconds, null);
        }

        /// <summary>
        /// Records the time measured for a key in a category, replacing the entry of that key.
        /// </summary>
        public void SetAt(string key, string text, double milliseconds, string category)
        {
            if (!IsEnabled)
            {
                return;
            }

            var entry = new TimingLogEntry(key, text, milliseconds, category);
            lock (syncObject)
            {
                int index = items.FindIndex(item => item.Key == key);
                if (index >= 0)
                {
                    items[index] = entry;
                }
                else
                {
                    items.Add(entry);
                }
            }
        }

        /// <summary>Removes all entries.</summary>
        public void Clear()
        {
            lock (syncObject)
            {
                items.Clear();
            }
        }
    }
}
