/*
 * OME 2010-06 schema class for an optical transfer function (OTF): pixel type, size, objective
 * settings, filter set and its binary file, as the pre-generated OME serializer (OMESerialization)
 * reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "OTF", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaOTF
    {
        /// <summary>
        /// ObjectiveSettings is written as a child element. A null reference simply writes no
        /// element.
        /// </summary>
        private OMESchemaObjectiveSettings objectiveSettingsField;
        private OMESchemaFilterSetRef filterSetRefField;
        /// <summary>
        /// BinaryFile is placed in the BinaryFile schema namespace, not the OME namespace of the
        /// OTF type.
        /// </summary>
        private BinaryFile binaryFileField;
        private string iDField;
        /// <summary>
        /// Type, OpticalAxisAveraged, SizeX and SizeY have no Specified flags here. An OTF built
        /// without setting them goes out with the enum's zero value, false, and 0.
        /// </summary>
        private OMESchemaPixelType typeField;
        private bool opticalAxisAveragedField;
        /// <summary>
        /// For example, an OTF whose sizes were never assigned serializes with SizeX="0" and
        /// SizeY="0" rather than leaving the attributes out.
        /// </summary>
        private int sizeXField;
        private int sizeYField;

        /// <remarks/>
        public OMESchemaObjectiveSettings ObjectiveSettings
        {
            get
            {
                return this.objectiveSettingsField;
            }
            set
            {
                this.objectiveSettingsField = value;
            }
        }

        /// <remarks/>
        public OMESchemaFilterSetRef FilterSetRef
        {
            get
            {
                return this.filterSetRefField;
            }
            set
            {
                this.filterSetRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
        public BinaryFile BinaryFile
        {
            get
            {
                return this.binaryFileField;
            }
            set
            {
                this.binaryFileField = value;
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
        public OMESchemaPixelType Type
        {
            // Type reuses the same pixel type enum as Pixels.Type, so both write the same member
            // names.
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OpticalAxisAveraged
        {
            get
            {
                return this.opticalAxisAveragedField;
            }
            set
            {
                this.opticalAxisAveragedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeX
        {
            get
            {
                return this.sizeXField;
            }
            set
            {
                this.sizeXField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeY
        {
            get
            {
                return this.sizeYField;
            }
            set
            {
                this.sizeYField = value;
            }
        }
    }
}
