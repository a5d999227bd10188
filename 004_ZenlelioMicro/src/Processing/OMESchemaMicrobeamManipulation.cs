/*
 * OME 2010-06 schema class for a MicrobeamManipulation: its type, the ROIs and light source
 * settings used and the experimenter, as the pre-generated OME serializer (OMESerialization) reads
 * and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "MicrobeamManipulation", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaMicrobeamManipulation
    {
        /// <summary>
        /// Each entry becomes one ROIRef element placed in the ROI schema namespace, not this
        /// type's OME namespace. A null array writes no elements.
        /// </summary>
        private OMESchemaROIRef[] rOIRefField;
        /// <summary>
        /// Each entry becomes a LightSourceSettings child element, and that entry's own Specified
        /// flags decide which attributes it carries.
        /// </summary>
        private OMESchemaLightSourceSettings[] lightSourceSettingsField;
        /// <summary>
        /// With no serialization attribute, this is written as a child element named after the
        /// property. A null reference writes no element.
        /// </summary>
        private OMESchemaExperimenterRef experimenterRefField;
        private string iDField;
        /// <summary>
        /// Type is written as an attribute holding the enum member's name, but only while
        /// typeSpecifiedField is true. Without the flag an unset Type is not written as the enum's
        /// zero value.
        /// </summary>
        private MicrobeamManipulationType typeField;
        private bool typeSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ROIRef", Namespace = "http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
        public OMESchemaROIRef[] ROIRef
        {
            get
            {
                return this.rOIRefField;
            }
            set
            {
                this.rOIRefField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LightSourceSettings")]
        public OMESchemaLightSourceSettings[] LightSourceSettings
        {
            get
            {
                return this.lightSourceSettingsField;
            }
            set
            {
                this.lightSourceSettingsField = value;
            }
        }

        /// <remarks/>
        public OMESchemaExperimenterRef ExperimenterRef
        {
            get
            {
                return this.experimenterRefField;
            }
            set
            {
                this.experimenterRefField = value;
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
        public MicrobeamManipulationType Type
        {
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified
        {
            // XmlIgnore keeps the flag itself out of the XML. The serializer reads it to decide
            // whether to write Type, and sets it when Type is present on read.
            get
            {
                return this.typeSpecifiedField;
            }
            set
            {
                this.typeSpecifiedField = value;
            }
        }
    }
}
