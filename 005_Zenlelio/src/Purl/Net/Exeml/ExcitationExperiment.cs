/*
 * Adds the fixed emission wavelength of an excitation scan to the shared experiment data. WriteXml
 * emits an "emission-wavelength" element before the base content. ReadXml consumes the experiment
 * start tag and that element before passing the rest to the base reader.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "experiment", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class ExcitationExperiment : Experiment {

        public ExcitationExperiment() {
        }

        public ExcitationExperiment(Experiment experiment)
          : base(experiment) {
        }

        /// <summary>
        /// Only this constructor carries the wavelength over; building from a plain Experiment
        /// leaves it NaN.
        /// </summary>
        public ExcitationExperiment(ExcitationExperiment experiment)
          : base(experiment) {
            if (experiment == null) throw new ArgumentNullException("experiment");
            this.wavelengthField = experiment.wavelengthField;
        }

        public double EmissionWavelength {
            get { return this.wavelengthField; }
            set {
                this.WritePreamble();
                // Zero and negative values throw. NaN passes this test, which lets ReadXml store
                // an unreadable wavelength as NaN.
                if (value <= 0) throw new ArgumentOutOfRangeException("value", value, "Wavelengths must be positive.");
                // Change notification and postscript happen only when the value differs.
                if (this.wavelengthField != value) {
                    this.wavelengthField = value;
                    this.OnPropertyChanged("EmissionWavelength");
                    this.WritePostscript();
                }
            }
        }

        public override ExemlFreezable Clone() {
            return new ExcitationExperiment(this);
        }

        public override void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("emission-wavelength");
            writer.WriteValue(this.EmissionWavelength);
            writer.WriteEndElement();
            base.WriteXml(writer);
        }

        public override void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.CheckExemlStartElement("experiment");
            // An empty experiment element leaves the wavelength as it was.
            if (reader.IsEmptyElement) {
                reader.Read();
            }
            else {
                reader.Read();
                // The emission wavelength must be the first child.
                reader.CheckExemlStartElement("emission-wavelength");
                this.EmissionWavelength = ReadWavelengthElement(reader);
                // The reader is already past the start tag, so the base reader goes straight to
                // the remaining children and the end tag.
                base.ReadXml(reader);
            }
        }

        /// <summary>
        /// NaN means no wavelength has been set.
        /// </summary>
        double wavelengthField = Double.NaN;
    }
}
