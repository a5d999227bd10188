using System.Xml;
using System.Xml.Serialization;

namespace Zenlelio.Micro;

/// <summary>
/// Implementing this interface has the advantage that one does not need
/// to derive from XmlSerializableFacility.
/// </summary>
public interface IXmlSerializableElement : IXmlSerializable
{
    /// <summary>
    /// This writes the object as a complete element, including its own start and end tags.
    /// </summary>
    void WriteElement(XmlWriter writer);
}
