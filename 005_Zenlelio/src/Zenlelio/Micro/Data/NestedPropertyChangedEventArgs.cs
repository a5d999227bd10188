using System.ComponentModel;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Event data of a change to a property inside a group of properties (e.g. the "Legend" group
    /// of a chart).
    /// </summary>
    public class NestedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NestedPropertyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="propertyGroup">The group the changed property belongs to.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        public NestedPropertyChangedEventArgs(string propertyGroup, string propertyName)
            : base(propertyName)
        {
            this.PropertyGroup = propertyGroup;
        }

        /// <summary>
        /// Gets the group the changed property belongs to.
        /// </summary>
        public string PropertyGroup { get; private set; }
    }
}
