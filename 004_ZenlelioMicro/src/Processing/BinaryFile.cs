/*
 * OME 2010-06 schema class for a BinaryFile: file name, size, MIME type and its BinData or
 * External item, as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "BinaryFile", Namespace = "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
    internal partial class BinaryFile
    {
        /// <summary>
        /// Holds the one child element: the XML serializer writes it as BinData when it is an
        /// OMESchemaBinData and as External when it is an OMESchemaExternal, and reads either
        /// element back into this field.
        /// </summary>
        private object itemField;
        private string fileNameField;
        /// <summary>
        /// A long with no Specified companion, so the serializer writes the Size attribute every
        /// time, 0 included.
        /// </summary>
        private long sizeField;
        /// <summary>
        /// Like FileName, a null string leaves its attribute out of the XML.
        /// </summary>
        private string mIMETypeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BinData", typeof(OMESchemaBinData))]
        [System.Xml.Serialization.XmlElementAttribute("External", typeof(OMESchemaExternal))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                // Nothing here checks the type; only the two types named on Item map to an
                // element.
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                this.fileNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long Size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MIMEType
        {
            get
            {
                return this.mIMETypeField;
            }
            set
            {
                this.mIMETypeField = value;
            }
        }
    }
}
