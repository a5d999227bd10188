using System;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Post Registration Event
    /// </summary>
    public class NamedObjectEventArgs : EventArgs
    {
        /// <summary>
        /// The name of service passed at creation.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedObjectEventArgs"/> class.
        /// </summary>
        /// <param name="name">The name of the service which has been registered.</param>
        internal NamedObjectEventArgs(string name)
        {
            // Handlers give their result through ObjectInstance.
            Name = name;
        }

        /// <summary>
        /// The object created or found.
        /// Must be set in event handlers.
        /// If <see langword="null"/> at end of registration nothing happens.
        /// </summary>
        public object? ObjectInstance { get; set; }
    }
}
