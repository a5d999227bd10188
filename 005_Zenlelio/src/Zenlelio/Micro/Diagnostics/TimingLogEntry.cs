namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The last time measured for one key of the <see cref="TimingLog"/>.
    /// </summary>
    public class TimingLogEntry
    {
        public TimingLogEntry(string key, string text, double milliseconds, string category)
        {
            Key = key;
            Text = text;
            Milliseconds = milliseconds;
            Category = category;
        }

        /// <summary>Gets what was measured.</summary>
        public string Key { get; }

        /// <summary>Gets a detail of the measurement.</summary>
        public string Text { get; }

        /// <summary>Gets the time measured, in milliseconds.</summary>
        public double Milliseconds { get; }

        /// <summary>Gets the group of the measurement, or null.</summary>
        public string Category { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0} {1}: {2:0.###} ms", Key, Text, Milliseconds);
        }
    }
}
