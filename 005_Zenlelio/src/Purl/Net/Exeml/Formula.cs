/*
 * Holds one formula's content as exactly one of three forms (plain text, an XML element or base64
 * text) and moves it to and from a formula element. Every content write goes through SetContent,
 * which sets all three fields together so the other two become null. ContentType is kept apart and
 * falls back to text/plain. WriteXml picks the form to write in the order base64, XML, text.
 * ReadXml picks the form from the encoding attribute and from whether the first child node is an
 * element.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A formula element of an emitter: content of a MIME type (attribute type), held as text, as
    /// an XML element or as base64 binary data (attribute encoding="base64"). Exactly one of the
    /// three is set.
    /// </summary>
    [XmlRoot(ElementName = "formula", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class Formula : Element, IXmlSerializableElement {

        public const string DefaultContentType = "text/plain";

        public Formula() {
        }

        public Formula(string text)
          : this(DefaultContentType, text) {
        }

        /// <summary>
        /// Unlike the ContentType setter, the constructors keep a non-null type exactly as given,
        /// with no whitespace normalization; a null text becomes an empty string.
        /// </summary>
        public Formula(string type, string text) {
            this.contentType = type ?? DefaultContentType;
            this.textContent = text ?? string.Empty;
        }

        public Formula(string type, XElement content) {
            if (content == null) throw new ArgumentNullException("content");
            this.contentType = type ?? DefaultContentType;
            // new XElement(content) makes a deep copy, so the caller's element and this formula
            // share no nodes.
            this.xmlContent = new XElement(content);
        }

        public Formula(string type, byte[] binaryContent) {
            if (binaryContent == null) throw new ArgumentNullException("binaryContent");
            this.contentType = type ?? DefaultContentType;
            // The bytes are stored only as base64 text: for example, the bytes 1, 2, 3 are kept as
            // "AQID", and Decode turns that back into the bytes.
            this.base64Content = Convert.ToBase64String(binaryContent);
        }

        protected Formula(Formula other) {
            if (other == null) throw new ArgumentNullException("other");
            this.contentType = other.contentType;
            this.textContent = other.textContent;
            this.xmlContent = other.xmlContent == null ? null : new XElement(other.xmlContent);
            this.base64Content = other.base64Content;
        }

        /// <summary>Gets or sets the MIME type of the content, e.g. "image/png".</summary>
        public string ContentType {
            get { return this.contentType; }
            set {
                this.WritePreamble();
                // Null or blank input gives text/plain; other input is trimmed and has its
                // whitespace runs collapsed, so " text/plain " becomes "text/plain". Events fire
                // only when the normalized value differs.
                var type = string.IsNullOrWhiteSpace(value) ? DefaultContentType : value.NormalizeSpace();
                if (this.contentType != type) {
                    this.contentType = type;
                    this.OnPropertyChanged("ContentType");
                    this.WritePostscript();
                }
            }
        }

        /// <summary>Gets or sets the text content; setting it drops XML and binary content.</summary>
        public string TextContent {
            get { return this.textContent; }
            set { this.SetContent(value, null, null); }
        }

        /// <summary>Gets or sets the XML content; setting it drops text and binary content.</summary>
        public XElement XmlContent {
            get { return this.xmlContent; }
            set { this.SetContent(null, value, null); }
        }

        public string XmlContentAsString {
            get { return this.xmlContent == null ? null : this.xmlContent.ToString(); }
        }

        /// <summary>Gets the binary content as base64 text, or null.</summary>
        public string Base64BinaryContent {
            get { return this.base64Content; }
        }

        /// <summary>Sets binary content; drops text and XML content.</summary>
        public void SetBinaryContent(byte[] content) {
            if (content == null) throw new ArgumentNullException("content");
            this.SetContent(null, null, Convert.ToBase64String(content));
        }

        /// <summary>The binary content decoded, or null when the formula holds none.</summary>
        public byte[] Decode() {
            return this.base64Content == null ? null : Convert.FromBase64String(this.base64Content);
        }

        public void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("formula", Xml.Namespace);
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        public void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            // The type attribute is always written, even for the default type, and it must come
            // before any content below.
            writer.WriteAttributeString("type", this.ContentType);
            // When all three fields are null, as after TextContent is set to null, the element is
            // written with no content.
            if (this.base64Content != null) {
                writer.WriteAttributeString("encoding", "base64");
                writer.WriteString(this.base64Content);
            }
            else if (this.xmlContent != null) {
                this.xmlContent.WriteTo(writer);
            }
            else if (this.textContent != null) {
                writer.WriteString(this.textContent);
            }
        }

        /// <summary>Reads a formula element, the reader on its start tag, and leaves the reader after it.</summary>
        public void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.CheckExemlStartElement("formula");
            // A missing type attribute gives null, which the setter turns into text/plain. Both
            // attributes are read before Read moves off the start tag.
            this.ContentType = reader.GetAttribute("type");
            var isBase64 = reader.GetAttribute("encoding") == "base64";
            // An empty element always becomes empty text, even when encoding="base64" is set.
            if (reader.IsEmptyElement) {
                reader.Read();
                this.TextContent = string.Empty;
                return;
            }
            reader.Read();
            reader.MoveToContent();
            if (reader.NodeType == XmlNodeType.Element) {
                // XNode.ReadFrom consumes the whole child and leaves the reader after it. Only
                // this first child is kept; any further element makes the end-tag check below
                // throw.
                this.XmlContent = (XElement)XNode.ReadFrom(reader);
                reader.MoveToContent();
            }
            else {
                // ReadContentAsString collects text up to the next non-text node. Base64 text is
                // only trimmed here; it is first parsed in Decode, by Convert.FromBase64String.
                var text = reader.ReadContentAsString();
                if (isBase64) this.SetContent(null, null, text.Trim());
                else this.TextContent = text;
            }
            reader.CheckExemlEndElement("formula");
            reader.ReadEndElement();
        }

        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }

        public override ExemlFreezable Clone() {
            return new Formula(this);
        }

        /// <summary>
        /// The guard runs before any field changes. The change events for all three properties are
        /// raised even for fields that stay null.
        /// </summary>
        private void SetContent(string text, XElement xml, string base64) {
            this.WritePreamble();
            this.textContent = text;
            this.xmlContent = xml;
            this.base64Content = base64;
            this.OnPropertyChanged("TextContent");
            this.OnPropertyChanged("XmlContent");
            this.OnPropertyChanged("Base64BinaryContent");
            this.WritePostscript();
        }

        /// <summary>
        /// Text is the starting form, so a new formula holds empty text of type text/plain.
        /// </summary>
        private string contentType = DefaultContentType;
        private string textContent = string.Empty;
        private XElement xmlContent;
        private string base64Content;
    }
}
