using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Event data of <see cref="IChartable.DataChanged"/>: what kind of change the chartable data
    /// went through.
    /// </summary>
    public class ChartableEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartableEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">The kind of change.</param>
        public ChartableEventArgs(ChartableEventType eventType)
        {
            this.EventType = eventType;
        }

        /// <summary>
        /// Gets the kind of change.
        /// </summary>
        public ChartableEventType EventType { get; private set; }
    }
}
