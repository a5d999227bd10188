/*
 * A Stopwatch subclass that reports time as fractional milliseconds. It converts raw timer ticks
 * using Stopwatch.Frequency instead of relying on the whole-number ElapsedMilliseconds.
 */
using Zenlelio.Micro.Diagnostics;
using System.Diagnostics;

namespace Zenlelio.Micro.Hardware
{
    /// <summary>Extension of the original Stopwatch. Provides precise time (so quite a bit more complex than GetMilliSeconds())! Removed sample rate.</summary>
    public class TickStopWatch : Stopwatch
    {
        /// <returns>The actual Ticks of the timer.</returns>
        public static double TimeStampMs
        {
            // The current raw timestamp converted to milliseconds. Its origin is the timer's own,
            // so it only means something as the difference between two readings.
            get { return ((1.0 / Stopwatch.Frequency) * Stopwatch.GetTimestamp()) * 1000.0; }
        }

        /// <summary>Normalize ticks to milliseconds (have in mind that Stopwatch does not measure anymore samples like ci64InternalSystemPerformanceCount ;) !! )</summary>
        /// <returns>Amount of elapsed milliseconds, including the decimals that cannot be provided when only using GetMilliseconds(). A common user would call GetMilliseconds to rough for me .</returns>
        public double ElapsedMillisecondsEx
        {
            // Example: with a Frequency of 10000000 and 25000 elapsed ticks,
            // (1/10000000)*25000*1000 gives 2.5 ms.
            get { return ((1.0 / Stopwatch.Frequency) * this.ElapsedTicks) * 1000.0; }
        }

        /// <param name="timeStamp">Timestamp in ticks.</param>
        /// <returns>Shorthand way to normalize ticks to milliseconds.</returns>
        public static double GetMillisecondsEx(long timeStamp)
        {
            // Expects a tick count in Stopwatch.Frequency units, such as the difference between
            // two GetTimestamp values.
            return ((1.0 / Stopwatch.Frequency) * timeStamp) * 1000.0;
        }

        /// <summary>Simple convinence method to restart and resume timing wihtout directly informing the user of the response values of Stop/Start.</summary>
        public void ResetAndStart()
        {
            // Reset stops the timer and sets it to zero before Start, so timing always resumes
            // from zero.
            this.Reset();
            this.Start();
        }
    }
}
