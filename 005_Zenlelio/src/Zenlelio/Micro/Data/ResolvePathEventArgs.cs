using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Event arguments for the event used to resolve the values requested by a data context 
    /// based on a path.
    /// </summary>
    public class ResolvePathEventArgs : EventArgs
    {
        /// <summary>
        /// The value to resolve is set later through Value by the event handler.
        /// </summary>
        public ResolvePathEventArgs(object root, string path)
        {
            Root = root;
            Path = path;
        }

        /// <summary>
        /// Gets or sets the value requested by a data context based on a path.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the data context object. 
        /// </summary>
        public object Root { get; private set; }

        /// <summary>
        /// Gets the path pointing to the data value. 
        /// </summary>
        public string Path { get; private set; }
    }
}
