using System;
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Measures the time of a section of code, from its creation to <see cref="Stop"/> or <see cref="Dispose"/>,
    /// and writes it to the trace listeners as "owner id name [context]: n ms".
    /// </summary>
    public sealed class TimingSection : IDisposable
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly string text;
        private bool stopped;

        /// <summary>
        /// Ids of the sections that the framework itself measures.
        /// </summary>
        public enum Generic
        {
            Start = 1,
            Load = 2,
            Save = 3
        }

        /// <param name="owner">The measuring object, or its type.</param>
        /// <param name="id">The id of the section within its owner.</param>
        /// <param name="name">The name of the section (may be left out).</param>
        /// <param name="outputItem">A detail, e.g. the output category ("Imaging"), a second name, a <see cref="TimingClass"/> or the id of a document.</param>
        public TimingSection(object owner, object id, string name = null, object outputItem = null)
        {
            var ownerType = owner as Type ?? owner?.GetType();
            text = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}{3}", ownerType?.Name, id, name, outputItem == null ? string.Empty : " [" + outputItem + "]");
        }

        /// <summary>
        /// Gets the stopwatch that measures the section (started at creation).
        /// </summary>
        public Stopwatch Stopwatch => stopwatch;

        /// <summary>
        /// Gets the time measured so far.
        /// </summary>
        public TimeSpan Elapsed => stopwatch.Elapsed;

        /// <summary>
        /// Ends the measurement and writes it; later calls do nothing.
        /// </summary>
        public void Stop()
        {
            Stop(null);
        }

        /// <summary>
        /// Ends the measurement and writes it with a message about what was done; later calls do
        /// nothing.
        /// </summary>
        public void Stop(string message)
        {
            if (stopped)
            {
                return;
            }

            stopped = true;
            stopwatch.Stop();
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Timing: {0}: {1:0.###} ms{2}", text, stopwatch.Elapsed.TotalMilliseconds, string.IsNullOrEmpty(message) ? string.Empty : " " + message));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
