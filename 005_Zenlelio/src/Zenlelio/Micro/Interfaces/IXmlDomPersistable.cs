/*
 * Saves to and loads from one XmlElement within its XmlDocument.
 */
using System.Xml;

namespace Zenlelio.Micro.Interfaces;

public interface IXmlDomPersistable
{
	void SaveToXml(XmlDocument document, XmlElement element);

	void LoadFromXml(XmlDocument document, XmlElement element);
}
