/*
 * OME 2010-06 schema class for one BinData block of a binary file: its base64 content with
 * compression, byte order and length, as the pre-generated OME serializer (OMESerialization) reads
 * and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "BinData", Namespace = "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
    internal partial class OMESchemaBinData
    {
        private byte[] valueField;
        private BinDataCompression compressionField;
        private bool bigEndianField;
        private long lengthField;

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute(DataType = "base64Binary")]
        public byte[] Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BinDataCompression Compression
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

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BigEndian
        {
            get
            {
                return this.bigEndianField;
            }
            set
            {
                this.bigEndianField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long Length
        {
            get
            {
                return this.lengthField;
            }
            set
            {
                this.lengthField = value;
            }
        }
    }
}
