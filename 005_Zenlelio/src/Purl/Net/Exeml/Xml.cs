namespace Purl.Net.Exeml {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// The exeml namespace and the reading and text helpers that the exeml elements share.
    /// </summary>
    public static class Xml {

        /// <summary>The target namespace of the exeml schema.</summary>
        public const string Namespace = "http://purl.org/NET/exeml/1.0";

        /// <summary>True if the reader's next content is the start tag of the exeml element.</summary>
        public static bool IsExemlStartElement(this XmlReader reader, string localName) {
            if (reader == null) throw new ArgumentNullException("reader");
            return reader.IsStartElement(localName, Namespace);
        }

        /// <summary>True if the reader's next content is the end tag of the exeml element.</summary>
        public static bool IsExemlEndElement(this XmlReader reader, string localName) {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.MoveToContent();
            return reader.NodeType == XmlNodeType.EndElement && reader.LocalName == localName && reader.NamespaceURI == Namespace;
        }

        /// <exception cref="ExemlParseException">The next content is not the start tag of the exeml element.</exception>
        public static void CheckExemlStartElement(this XmlReader reader, string localName) {
            if (!reader.IsExemlStartElement(localName))
                throw ExemlParseException.UnexpectedContent(reader, Describe(reader), "<" + localName + ">");
        }

        /// <exception cref="ExemlParseException">The next content is not the end tag of the exeml element.</exception>
        public static void CheckExemlEndElement(this XmlReader reader, string localName) {
            if (!reader.IsExemlEndElement(localName))
                throw ExemlParseException.UnexpectedContent(reader, Describe(reader), "</" + localName + ">");
        }

        /// <summary>
        /// Reads a references element, the reader on its start tag, and leaves the reader after it.
        /// </summary>
        public static IList<Reference> ReadReferenceList(this XmlReader reader) {
            reader.CheckExemlStartElement("references");
            var references = new List<Reference>();
            if (reader.IsEmptyElement) {
                reader.Read();
                return references;
            }
            reader.Read();
            while (!reader.IsExemlEndElement("references")) {
                var reference = new Reference();
                reference.ReadXml(reader);
                references.Add(reference);
            }
            reader.ReadEndElement();
            return references;
        }

        /// <summary>Trims the text and collapses every run of whitespace into one space.</summary>
        public static string NormalizeSpace(this string value) {
            if (value == null) throw new ArgumentNullException("value");
            return WhiteSpace.Replace(value.Trim(), " ");
        }

        /// <summary>Parses a whitespace-separated list of xsd:double values ("1.5 2e3 INF").</summary>
        public static double[] ToDoubleList(this string value) {
            if (value == null) throw new ArgumentNullException("value");
            return value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(XmlConvert.ToDouble)
                        .ToArray();
        }

        /// <summary>Writes the values as a space-separated xsd:double list.</summary>
        public static string ToSpaceSeparatedString(this IEnumerable<double> values) {
            if (values == null) throw new ArgumentNullException("values");
            return string.Join(" ", values.Select(v => XmlConvert.ToString(v)));
        }

        /// <summary>A deep copy made by writing the element to XML and reading it back.</summary>
        public static T CreateDeepCopy<T>(this T element) where T : IXmlSerializableElement, new() {
            if (element == null) throw new ArgumentNullException("element");
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = XmlWriter.Create(text)) {
                element.WriteElement(writer);
            }
            var copy = new T();
            using (var reader = XmlReader.Create(new StringReader(text.ToString()))) {
                copy.ReadXml(reader);
            }
            return copy;
        }

        /// <summary>Gets the element as a whole XML document.</summary>
        public static string WriteDocument(this IXmlSerializableElement element) {
            if (element == null) throw new ArgumentNullException("element");
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true })) {
                writer.WriteStartDocument();
                element.WriteElement(writer);
                writer.WriteEndDocument();
            }
            return text.ToString();
        }

        /// <summary>Writes the element as a whole XML document into the file, replacing it.</summary>
        public static void WriteDocument(this IXmlSerializableElement element, FileInfo file) {
            if (element == null) throw new ArgumentNullException("element");
            if (file == null) throw new ArgumentNullException("file");
            var settings = new XmlWriterSettings { Indent = true };
            using (var writer = XmlWriter.Create(file.FullName, settings)) {
                writer.WriteStartDocument();
                element.WriteElement(writer);
                writer.WriteEndDocument();
            }
        }

        private static string Describe(XmlReader reader) {
            if (reader.EOF) return "end of document";
            switch (reader.NodeType) {
              case XmlNodeType.Element: return "<" + reader.Name + ">";
              case XmlNodeType.EndElement: return "</" + reader.Name + ">";
              default: return reader.NodeType.ToString();
            }
        }

        private static readonly Regex WhiteSpace = new Regex(@"\s+");
    }
}
