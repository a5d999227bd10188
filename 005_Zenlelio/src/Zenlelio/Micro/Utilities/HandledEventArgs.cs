using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// In addition to the functionality of the <see cref="EventArgs{T}"/> class,
    /// allows the event handler to indicate that it has handled the event.
    /// </summary>
    public class HandledEventArgs<T> : EventArgs<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HandledEventArgs{T}"/> class.
        /// </summary>
        public HandledEventArgs()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HandledEventArgs{T}"/> class.
        /// </summary>
        public HandledEventArgs(T data)
            : base(data)
        { }

        /// <summary>
        /// Gets or sets a value indicating whether the event handler has handled the event.
        /// </summary>
        public bool Handled { get; set; }
    }
}
