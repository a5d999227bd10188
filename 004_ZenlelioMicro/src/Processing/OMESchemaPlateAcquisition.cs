/*
 * OME 2010-06 schema class for a PlateAcquisition: start and end time, maximum field count and the
 * well samples acquired, as the pre-generated OME serializer (OMESerialization) reads and writes
 * it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "PlateAcquisition", Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
    internal partial class OMESchemaPlateAcquisition
    {
        /// <summary>
        /// Each entry becomes a WellSampleRef element that refers to a well sample by ID. A null
        /// array writes none.
        /// </summary>
        private OMESchemaWellSampleRef[] wellSampleRefField;
        /// <summary>
        /// AnnotationRef elements are placed in the SA schema namespace, not this type's SPW
        /// namespace.
        /// </summary>
        private OMESchemaAnnotationRef[] annotationRefField;
        /// <summary>
        /// Description has no serialization attribute, so it becomes a child element. ID and Name
        /// are attributes and are left out when null.
        /// </summary>
        private string descriptionField;
        private string iDField;
        private string nameField;
        /// <summary>
        /// EndTime is written as an xs:dateTime attribute only while endTimeSpecifiedField is true.
        /// If it is never set, the field holds DateTime's default (DateTime.MinValue) rather than a
        /// real time.
        /// </summary>
        private System.DateTime endTimeField;
        /// <summary>
        /// The serializer sets this flag to true when it reads an EndTime attribute. A caller
        /// assigning EndTime must also set it, or the time is not written.
        /// </summary>
        private bool endTimeSpecifiedField;
        /// <summary>
        /// StartTime follows the same pattern with its own flag, so an acquisition can record a
        /// start without an end.
        /// </summary>
        private System.DateTime startTimeField;
        private bool startTimeSpecifiedField;
        /// <summary>
        /// MaximumFieldCount is written only when maximumFieldCountSpecifiedField is true. A count
        /// of 4 with the flag false produces no attribute.
        /// </summary>
        private int maximumFieldCountField;
        private bool maximumFieldCountSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WellSampleRef")]
        public OMESchemaWellSampleRef[] WellSampleRef
        {
            get
            {
                return this.wellSampleRefField;
            }
            set
            {
                this.wellSampleRefField = value;
            }
        }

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
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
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
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime EndTime
        {
            get
            {
                return this.endTimeField;
            }
            set
            {
                this.endTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EndTimeSpecified
        {
            get
            {
                return this.endTimeSpecifiedField;
            }
            set
            {
                // Reading a document sets this from whether EndTime was present. A caller should
                // check it before trusting EndTime, since an absent end time reads as
                // DateTime.MinValue.
                this.endTimeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime StartTime
        {
            get
            {
                return this.startTimeField;
            }
            set
            {
                this.startTimeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartTimeSpecified
        {
            get
            {
                return this.startTimeSpecifiedField;
            }
            set
            {
                // Clearing StartTimeSpecified keeps the stored StartTime but stops it from being
                // written.
                this.startTimeSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaximumFieldCount
        {
            get
            {
                return this.maximumFieldCountField;
            }
            set
            {
                this.maximumFieldCountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumFieldCountSpecified
        {
            get
            {
                return this.maximumFieldCountSpecifiedField;
            }
            set
            {
                // Nothing ties this flag to the value, so setting MaximumFieldCount back to 0
                // while the flag stays true writes MaximumFieldCount="0".
                this.maximumFieldCountSpecifiedField = value;
            }
        }
    }
}
