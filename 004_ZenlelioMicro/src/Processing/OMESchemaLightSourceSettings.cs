/*
 * OME 2010-06 schema class for the LightSourceSettings of a channel: the light source ID,
 * attenuation and wavelength, as the pre-generated OME serializer (OMESerialization) reads and
 * writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "LightSourceSettings", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaLightSourceSettings : OMESchemaSettings
    {
        /// <summary>
        /// ID holds the light source's OME ID and is written as an attribute. The serializer leaves
        /// out a null string attribute instead of writing it empty.
        /// </summary>
        private string iDField;
        /// <summary>
        /// Attenuation reaches the output only when attenuationSpecifiedField is true. Otherwise
        /// the attribute is dropped, and on read the float keeps its default of 0.
        /// </summary>
        private float attenuationField;
        /// <summary>
        /// The serializer sets this flag to true when it reads an Attenuation attribute. A caller
        /// that writes a value must set it by hand.
        /// </summary>
        private bool attenuationSpecifiedField;
        private int wavelengthField;
        private bool wavelengthSpecifiedField;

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
        public float Attenuation
        {
            get
            {
                return this.attenuationField;
            }
            set
            {
                this.attenuationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AttenuationSpecified
        {
            get
            {
                return this.attenuationSpecifiedField;
            }
            // Setting Attenuation alone writes nothing: a caller assigning 0.5 must also set
            // AttenuationSpecified to true, or the attribute is omitted.
            set
            {
                this.attenuationSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Wavelength
        {
            get
            {
                return this.wavelengthField;
            }
            set
            {
                this.wavelengthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthSpecified
        {
            // Wavelength works the same way: Wavelength = 488 with WavelengthSpecified still false
            // produces no Wavelength attribute, and reading an element without one leaves 0 here
            // with the flag false.
            get
            {
                return this.wavelengthSpecifiedField;
            }
            set
            {
                this.wavelengthSpecifiedField = value;
            }
        }
    }
}
