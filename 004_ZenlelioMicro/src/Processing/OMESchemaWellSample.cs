/*
 * OME 2010-06 schema class for a WellSample: position, time point, index and the image referenced,
 * as the pre-generated OME serializer (OMESerialization) reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "WellSample", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaWellSample
    {
        /// <summary>
        /// AnnotationRef elements are in the SA namespace, and the ImageRef element below is in the
        /// SPW namespace.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// ImageRef is a single optional element that holds only the ID of the image it refers to.
        /// A null value omits it.
        /// </summary>
        private OMESchemaImageRef imageRefField;
        private string iDField;
        /// <summary>
        /// PositionX and its Specified flag are separate fields. Under the XmlSerializer Specified
        /// convention, the flag alone decides whether the attribute is written. For example,
        /// PositionX set to 12.5f with PositionXSpecified still false writes no PositionX
        /// attribute.
        /// </summary>
        private float positionXField;
        private bool positionXSpecifiedField;
        private float positionYField;
        private bool positionYSpecifiedField;
        /// <summary>
        /// Timepoint is written as an xs:dateTime attribute, but only while TimepointSpecified is
        /// true. A default DateTime left unflagged never reaches the XML.
        /// </summary>
        private System.DateTime timepointField;
        private bool timepointSpecifiedField;
        /// <summary>
        /// Index has no Specified flag, so it is always written and defaults to 0.
        /// </summary>
        private int indexField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef", Namespace = "http://www.openmicroscopy.org/Schemas/SA/2010-06")]
        public OMESchemaAnnotationRef[] AnnotationRef
        {
            get
            {
                return this.annotationRefField;
            }
            set
            {
                this.annotationRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
        public OMESchemaImageRef ImageRef
        {
            get
            {
                return this.imageRefField;
            }
            set
            {
                this.imageRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.iDField;
            }
            set
            {
                this.iDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PositionX
        {
            get
            {
                return this.positionXField;
            }
            set
            {
                // This setter does not touch PositionXSpecified, so code that sets a position must
                // also set the flag for it to be written.
                this.positionXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionXSpecified
        {
            get
            {
                // XmlIgnore keeps the flag itself out of the XML. The serializer links it to
                // PositionX only by its name ending in Specified.
                return this.positionXSpecifiedField;
            }
            set
            {
                this.positionXSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PositionY
        {
            get
            {
                return this.positionYField;
            }
            set
            {
                this.positionYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionYSpecified
        {
            get
            {
                return this.positionYSpecifiedField;
            }
            set
            {
                this.positionYSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Timepoint
        {
            get
            {
                return this.timepointField;
            }
            set
            {
                this.timepointField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimepointSpecified
        {
            get
            {
                // Renaming either Timepoint or TimepointSpecified would break that name-based
                // pairing, and the attribute would then always be written.
                return this.timepointSpecifiedField;
            }
            set
            {
                this.timepointSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Index
        {
            get
            {
                return this.indexField;
            }
            set
            {
                // Any Int32 is accepted, and no check ties Index to the sample's position in its
                // well's WellSample array.
                this.indexField = value;
            }
        }
    }
}
