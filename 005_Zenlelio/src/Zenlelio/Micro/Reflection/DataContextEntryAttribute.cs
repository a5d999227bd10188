using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute class to mark a class as a plug-in component
    /// </summary>
    public sealed class DataContextEntryAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextEntryAttribute"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        public DataContextEntryAttribute(string key)
            : base(typeof(DataContextEntryAttribute), key)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextEntryAttribute"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="priority">The priority to create data context entries.</param>
        public DataContextEntryAttribute(string key, int priority)
            : base(typeof(DataContextEntryAttribute), key)
        {
            // The contract type is always DataContextEntryAttribute itself, so every entry
            // registers under that one contract and is told apart by its key. Priority stays 0
            // with the other constructors, and the internal one leaves Key empty.
            Priority = priority;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContextEntryAttribute"/> class.
        /// </summary>
        internal DataContextEntryAttribute()
            : base(typeof(DataContextEntryAttribute))
        {
        }

        /// <summary>
        /// Gets or sets the priority to create data context entries.
        /// </summary>
        public int Priority { get; private set; }
    }
}
