using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs()
        {
        }

        public EventArgs(T data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Gets the value of the event.
        /// </summary>
        public T Data { get; private set; }
    }
}
