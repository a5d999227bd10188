/*
 * OME 2010-06 schema class for the StageLabel of an image: a name and the stage position X, Y and
 * Z, as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "StageLabel", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class StageLabel
    {
        private string nameField;
        private float xField;
        /// <summary>
        /// The XmlSerializer convention pairs each X/Y/Z value with a Specified flag: it is set
        /// when the attribute is read, and when false the attribute is not written.
        /// </summary>
        private bool xSpecifiedField;
        private float yField;
        private bool ySpecifiedField;
        private float zField;
        private bool zSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                // Name is a plain attribute; when it is null, the XmlSerializer omits it.
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float X
        {
            get
            {
                return this.xField;
            }
            set
            {
                this.xField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool XSpecified
        {
            // XmlIgnore keeps the flag itself out of the XML, while its value still controls
            // whether X is serialized.
            get
            {
                return this.xSpecifiedField;
            }
            set
            {
                this.xSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Y
        {
            // Y follows X: it is a float attribute, 0 until set, and written only when YSpecified
            // is true.
            get
            {
                return this.yField;
            }
            set
            {
                this.yField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool YSpecified
        {
            get
            {
                return this.ySpecifiedField;
            }
            set
            {
                this.ySpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Z
        {
            get
            {
                return this.zField;
            }
            set
            {
                this.zField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZSpecified
        {
            // ZSpecified has to be set by callers who build a StageLabel in code, or Z is left out
            // of the output.
            get
            {
                return this.zSpecifiedField;
            }
            set
            {
                this.zSpecifiedField = value;
            }
        }
    }
}
