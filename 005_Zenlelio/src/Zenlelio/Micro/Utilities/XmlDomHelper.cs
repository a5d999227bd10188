/*
 * Moves IXmlDomPersistable objects to and from XML by building or parsing an XmlDocument and
 * letting the object write itself into, or read itself from, a given element. Saving creates a
 * root element with the caller's name, lets the object fill it, attaches it and writes to a file
 * or a string. Loading reads text, parses it with XmlHelper.LoadFromText and hands the document
 * element to the object. Load failures are logged rather than thrown, and null objects are skipped
 * or yield empty output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities;

[SuppressMessage("Naming", "CA1709:Identifiers should be cased correctly")]
public static class XmlDomHelper
{
    /// <summary>
    /// StringWriter reports UTF-16 as its encoding, so XmlDocument.Save would otherwise declare
    /// utf-16. Overriding Encoding makes the written declaration say utf-8.
    /// </summary>
    private sealed class Utf8TextWriter : StringWriter
    {
        public Utf8TextWriter()
            : base()
        {
            // don't stream, just collect all content
        }

        public override Encoding Encoding => Encoding.UTF8;
    }

    private static readonly ILogger Log = new Logger(typeof(XmlDomHelper));

    public static void SaveToFile(IXmlDomPersistable? element, string rootElementName, string fileName)
    {
        // The writer creates or overwrites the file immediately, so a null element still leaves an
        // empty file.
        using var writer = new XmlTextWriter(fileName, Encoding.UTF8);
        
        writer.Formatting = Formatting.Indented;

        if (element != null)
        {
            var doc = new XmlDocument();
            var rootElement = doc.CreateElement(rootElementName);

            // The object fills the root before the root is attached as the document element.
            element.SaveToXml(doc, rootElement);
            doc.AppendChild(rootElement);
            doc.Save(writer);
        }
    }

    public static void LoadFromStream(IXmlDomPersistable element, string rootElementName, Stream stream)
    {
        string? xmlText = null;

        // Length needs a seekable stream. Under 4 bytes the content counts as empty or corrupt: a
        // warning goes to the local event log service if one is registered, and element stays
        // unchanged.
        if (stream.Length < 4)
        {
            // empty, bad or non-existing stream - fail silently
            ApplicationServiceProvider.Instance.TryGetService<ILocalEventLogService>()?.Add(LocalEventType.Warning,
                rootElementName + " stream was to short. Maybe file was corrupt.");
            return;
        }
        
        using (var reader = XmlReader.Create(stream))
        {
            try
            {
                reader.MoveToContent();
                // Takes the markup of the first content element. A parse error is only logged,
                // which leaves xmlText null so nothing is loaded.
                xmlText = reader.ReadOuterXml();
            }
            catch (Exception exc)
            {
                Log.ErrorFormat("LoadFromStream(): Exception: {0}", exc);
            }
        }

        if (xmlText != null)
        {
            InitializeFromXml(element, xmlText);
        }
    }

    public static void LoadFromFile(IXmlDomPersistable element, string rootElementName, string fileName)
    {
        if (File.Exists(fileName))
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                LoadFromStream(element, rootElementName, stream);
            }
        }
    }

    public static string GetXml(IXmlDomPersistable? element, string rootElementName)
    {
        if (element != null)
        {
            using (new TimingSection(typeof(XmlDomHelper), 2, "GetXml", "Xml"))
            {
                var doc = new XmlDocument();
                var rootElement = doc.CreateElement(rootElementName);

                element.SaveToXml(doc, rootElement);
                doc.AppendChild(rootElement);
                // No XML declaration is created, so the result is only the root element's markup.
                return doc.InnerXml;
            }
        }

        // A null element gives an empty string rather than an empty root element.
        return string.Empty;
    }

    public static void InitializeFromXml(IXmlDomPersistable element, string xmlText)
    {
        // A null element or empty text does nothing. Any exception from parsing, or from the
        // element's own LoadFromXml, is logged as a warning and swallowed, so the element may be
        // left partly loaded.
        if (element != null && !string.IsNullOrEmpty(xmlText))
        {
            try
            {
                using (new TimingSection(typeof(XmlDomHelper), 1, "InitFromXml", "Xml"))
                {
                    var doc = XmlHelper.LoadFromText(xmlText);
                    element.LoadFromXml(doc, doc.DocumentElement!);
                }
            }
            catch (Exception exception)
            {
                Log.WarnFormat("InitializeFromXml(): Exception: {0}", exception);
            }
        }
    }

    public static void LoadFromXml(IXmlDomPersistable? reference, XmlDocument document, XmlElement element, string elementName)
    {
        // The indexer returns the first child element with that name; when none exists, reference
        // is not touched.
        XmlElement? child = element[elementName];
        if (child != null)
        {
            LoadFromXml(reference, document, child);
        }
    }

    public static void LoadFromXElement(IXmlDomPersistable? reference, XElement element)
    {
        // Bridges LINQ to XML and the DOM by serializing the XElement to text and reparsing it.
        string xmlDoc = element.ToString();
        XmlDocument document = XmlHelper.LoadFromText(xmlDoc);
        LoadFromXml(reference, document, document.DocumentElement!);
    }

    public static XElement GetXElement(IXmlDomPersistable? reference, string name)
    {
        // A null reference makes GetXml return an empty string, which XElement.Parse rejects with
        // an XmlException.
        string xml = GetXml(reference, name);
        return XElement.Parse(xml);
    }

    public static void LoadFromXml(IXmlDomPersistable? reference, XmlDocument document, XmlElement element)
    {
        if (reference != null && element != null)
        {
            reference.LoadFromXml(document, element);
        }
    }

    public static void SaveToXml(IXmlDomPersistable? reference, XmlDocument document, XmlElement element, string elementName)
    {
        XmlElement? child = document.CreateElement(elementName);
        if (child != null)
        {
            // The child is appended even when reference is null, leaving an empty element named
            // elementName.
            SaveToXml(reference, document, child);
            element.AppendChild(child);
        }
    }

    public static void SaveToXml(IXmlDomPersistable? reference, XmlDocument document, XmlElement element)
    {
        if (reference != null)
        {
            reference.SaveToXml(document, element);
        }
    }

    /// <remarks>
    /// Formatted XmlDoucment seems to remove the BOM mark from the xml string!
    /// This is generally to know about, but in this case it is definitely undesired because the method is pretty useless without the encoding info.
    /// </remarks>
    public static string GetFormattedXml(IXmlDomPersistable? element, string rootElementName)
    {
        // Utf8TextWriter is a special version of the StringWriter class which always returns UTF8 as encoding.
        using var ms = new Utf8TextWriter();
        // Builds the plain XML, reparses it and saves it through the UTF-8 writer, which adds a
        // declaration stating utf-8.
        XmlDocument xmlDocument = XmlHelper.LoadFromText(XmlDomHelper.GetXml(element, rootElementName));
        xmlDocument.Save(ms);
        var result = ms.ToString();

        return result;
    }

    [SuppressMessage("Design", "CA1054:Uri parameters should not be strings")]
    public static string GetFormattedXml(string? xml)
    {
        // Utf8TextWriter is a special version of the StringWriter class which always returns UTF8 as encoding.
        using var ms = new Utf8TextWriter();
        XmlDocument xmlDocument = XmlHelper.LoadFromText(xml);
        xmlDocument.Save(ms);
        var result = ms.ToString();

        return result;
    }

    [SuppressMessage("Design", "CA1022:Avoid excessive complexity")]
    public static byte[] XmlToUtf8ByteArray(string xml)
    {
        // Encoding.UTF8.GetBytes writes no byte order mark, so the array holds only the encoded
        // text.
        return Encoding.UTF8.GetBytes(xml);
    }

    [SuppressMessage("Design", "CA1022:Avoid excessive complexity")]
    public static string XmlFromUtf8ByteArray(byte[] bytes)
    {
        var xml = Encoding.UTF8.GetString(bytes);
        var length = xml.Length;

        // Drops one trailing NUL character: for example, the bytes of "<a/>" followed by a zero
        // byte give "<a/>". Only the last character is checked.
        if (length > 0 && xml[length - 1] == '\0')
        {
            xml = xml[..(length - 1)];
        }

        return xml;
    }
}
