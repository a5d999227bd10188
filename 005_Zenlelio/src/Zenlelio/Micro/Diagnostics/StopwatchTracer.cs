using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// A stopwatch that runs from its creation and reports its time as a number or as a message.
    /// </summary>
    public class StopwatchTracer : Stopwatch
    {
        public StopwatchTracer()
        {
            Start();
        }

        public double GetElapsedMilliseconds()
        {
            return Elapsed.TotalMilliseconds;
        }

        public double GetElapsedSeconds()
        {
            return Elapsed.TotalSeconds;
        }

        public double GetElapsedMillisecondsAndRestart()
        {
            double milliseconds = Elapsed.TotalMilliseconds;
            Restart();
            return milliseconds;
        }

        /// <summary>
        /// Stops the watch and returns "<paramref name="text"/>: n ms", with the time in whole milliseconds.
        /// </summary>
        public string StopMessage(string text)
        {
            return StopMessage(0, text);
        }

        /// <summary>
        /// Stops the watch and returns "<paramref name="text"/>: n ms", with <paramref name="decimals"/> decimals.
        /// </summary>
        public string StopMessage(int decimals, string text)
        {
            Stop();
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} ms", text, Elapsed.TotalMilliseconds.ToString("F" + decimals, CultureInfo.InvariantCulture));
        }
    }
}
