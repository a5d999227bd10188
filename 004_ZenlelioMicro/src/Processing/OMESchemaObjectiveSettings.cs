/*
 * OME 2010-06 schema class for the ObjectiveSettings of an image: the objective ID, correction
 * collar, medium and refractive index, as the pre-generated OME serializer (OMESerialization)
 * reads and writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ObjectiveSettings", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaObjectiveSettings : OMESchemaSettings
    {
        /// <summary>
        /// SetFromMetadata fills this with the OME ID passed in, which links these settings to an
        /// objective.
        /// </summary>
        private string iDField;
        /// <summary>
        /// SetFromMetadata narrows the metadata's double to float here. A collar of 0.17 is stored
        /// as the nearest float value, and a NaN collar is not copied at all.
        /// </summary>
        private float correctionCollarField;
        /// <summary>
        /// The flag stays false when the metadata collar is NaN, so no CorrectionCollar attribute
        /// is written for it.
        /// </summary>
        private bool correctionCollarSpecifiedField;
        /// <summary>
        /// SetFromMetadata parses Medium from the metadata string ignoring case, so a string that
        /// differs from a member name only in case maps to that member. An empty or unmatched
        /// string leaves MediumSpecified false.
        /// </summary>
        private ObjectiveSettingsMedium mediumField;
        private bool mediumSpecifiedField;
        /// <summary>
        /// RefractiveIndex follows the collar's rule: a metadata value such as 1.518 is narrowed to
        /// float and flagged, while NaN leaves both field and flag untouched.
        /// </summary>
        private float refractiveIndexField;
        private bool refractiveIndexSpecifiedField;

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
        public float CorrectionCollar
        {
            get
            {
                return this.correctionCollarField;
            }
            set
            {
                this.correctionCollarField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CorrectionCollarSpecified
        {
            get
            {
                return this.correctionCollarSpecifiedField;
            }
            set
            {
                this.correctionCollarSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ObjectiveSettingsMedium Medium
        {
            get
            {
                return this.mediumField;
            }
            set
            {
                this.mediumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MediumSpecified
        {
            get
            {
                return this.mediumSpecifiedField;
            }
            set
            {
                this.mediumSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float RefractiveIndex
        {
            get
            {
                return this.refractiveIndexField;
            }
            set
            {
                this.refractiveIndexField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefractiveIndexSpecified
        {
            get
            {
                // SetFromMetadata only ever sets this to true. Calling it on an instance that
                // already holds a refractive index keeps the old value and flag when the new
                // metadata value is NaN.
                return this.refractiveIndexSpecifiedField;
            }
            set
            {
                this.refractiveIndexSpecifiedField = value;
            }
        }
    }
}
