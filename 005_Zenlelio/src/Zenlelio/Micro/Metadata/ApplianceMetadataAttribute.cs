using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Marks a metadata store as the data of an appliance, stored as the element of the given
    /// name within the data of the appliance ("TopographyData").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplianceMetadataAttribute : Attribute
    {
        public ApplianceMetadataAttribute(string elementName)
        {
            this.ElementName = elementName;
        }

        /// <summary>
        /// Gets the name of the element of the data.
        /// </summary>
        public string ElementName { get; private set; }
    }
}
