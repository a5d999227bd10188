using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Measures elapsed time from its creation, or from Start: Stop gives the seconds since then,
    /// StopMessage a line with the text and the seconds per run.
    /// </summary>
    public class MeasTime
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public void Start()
        {
            this.stopwatch.Restart();
        }

        public double Stop()
        {
            this.stopwatch.Stop();
            return this.stopwatch.Elapsed.TotalSeconds;
        }

        public string StopMessage(int count, string text)
        {
            return this.FormatString(count, text, this.Stop());
        }

        public string FormatString(int count, string text, double seconds)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1:0.000} s", text, seconds / count).Trim();
        }
    }
}
