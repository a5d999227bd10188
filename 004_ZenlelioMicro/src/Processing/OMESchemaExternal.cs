/*
 * OME 2010-06 schema class for an External block of a binary file: the file referenced, its SHA1
 * and compression, as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "External", Namespace = "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
    internal partial class OMESchemaExternal
    {
        private string hrefField;
        private byte[] sHA1Field;
        private ExternalCompression compressionField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string href
        {
            get
            {
                return this.hrefField;
            }
            set
            {
                this.hrefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "hexBinary")]
        public byte[] SHA1
        {
            get
            {
                return this.sHA1Field;
            }
            set
            {
                this.sHA1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ExternalCompression Compression
        {
            get
            {
                return this.compressionField;
            }
            set
            {
                this.compressionField = value;
            }
        }
    }
}
