using System.Xml.Serialization;
using System.Xml;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// Provides an ability for an object to determine how it's represented in an eXEM-L
    /// document.
    /// </summary>
    public interface IXmlSerializableElement : IXmlSerializable
    {
        /// <summary>
        /// Writes an element eXEML-compatible representation of this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        void WriteElement(XmlWriter writer);
    }
}
