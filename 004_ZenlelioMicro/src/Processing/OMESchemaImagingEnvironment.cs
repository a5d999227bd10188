/*
 * OME 2010-06 schema class for the ImagingEnvironment of an image: temperature, air pressure,
 * humidity and CO2 percent, as the pre-generated OME serializer (OMESerialization) reads and
 * writes it.
 */
namespace Zenlelio.Micro.Processing
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ImagingEnvironment", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    internal partial class OMESchemaImagingEnvironment
    {
        /// <summary>
        /// Each float measurement is paired with a Specified flag: a float always holds a value,
        /// starting at 0, so the flag is what tells a real reading of 0 from no reading at all.
        /// </summary>
        private float temperatureField;
        /// <summary>
        /// While false, no Temperature attribute is written, whatever temperatureField holds.
        /// </summary>
        private bool temperatureSpecifiedField;
        private float airPressureField;
        private bool airPressureSpecifiedField;
        private float humidityField;
        private bool humiditySpecifiedField;
        /// <summary>
        /// Written as a plain float attribute; nothing here keeps the value within 0 to 100.
        /// </summary>
        private float cO2PercentField;
        private bool cO2PercentSpecifiedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Temperature
        {
            get
            {
                return this.temperatureField;
            }
            // Assigning a temperature does not set TemperatureSpecified; without that flag the
            // value is dropped on writing.
            set
            {
                this.temperatureField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TemperatureSpecified
        {
            // XmlIgnore keeps this flag out of the XML; when reading, the serializer sets it true
            // only if the Temperature attribute is present, so false after reading means the
            // attribute was absent.
            get
            {
                return this.temperatureSpecifiedField;
            }
            set
            {
                this.temperatureSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float AirPressure
        {
            get
            {
                return this.airPressureField;
            }
            // As with Temperature, this value is written only once AirPressureSpecified is true.
            set
            {
                this.airPressureField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AirPressureSpecified
        {
            get
            {
                return this.airPressureSpecifiedField;
            }
            set
            {
                this.airPressureSpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Humidity
        {
            get
            {
                return this.humidityField;
            }
            // As with Temperature, this value is written only once HumiditySpecified is true.
            set
            {
                this.humidityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HumiditySpecified
        {
            get
            {
                return this.humiditySpecifiedField;
            }
            set
            {
                this.humiditySpecifiedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float CO2Percent
        {
            get
            {
                return this.cO2PercentField;
            }
            // As with Temperature, this value is written only once CO2PercentSpecified is true.
            set
            {
                this.cO2PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CO2PercentSpecified
        {
            get
            {
                return this.cO2PercentSpecifiedField;
            }
            // Clearing a flag drops its attribute from the output but leaves the stored float
            // unchanged.
            set
            {
                this.cO2PercentSpecifiedField = value;
            }
        }
    }
}
