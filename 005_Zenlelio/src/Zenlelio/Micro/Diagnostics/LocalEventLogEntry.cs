using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// One entry of the local event log: its kind, its text with the parameters given for it, and
    /// when it was logged.
    /// </summary>
    public class LocalEventLogEntry
    {
        public LocalEventLogEntry(LocalEventType eventType, string text, object[] parameters)
        {
            this.EventType = eventType;
            this.Text = text;
            this.Parameters = parameters;
            this.Time = DateTime.Now;
        }

        public LocalEventType EventType { get; private set; }

        public string Text { get; private set; }

        public object[] Parameters { get; private set; }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
