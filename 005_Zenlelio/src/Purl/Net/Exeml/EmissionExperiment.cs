/*
 * Adds an excitation wavelength to the shared experiment data. On write it emits an
 * "excitation-wavelength" element before the base content. On read it consumes the experiment
 * start tag and that element first, then hands the reader to the base class for the remaining
 * children.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;

    public class EmissionExperiment : Experiment {

        public EmissionExperiment() {
        }

        public EmissionExperiment(Experiment experiment)
          : base(experiment) {
        }

        /// <summary>
        /// Unlike the constructor that takes a plain Experiment, this one also copies the
        /// wavelength; the other leaves it NaN.
        /// </summary>
        public EmissionExperiment(EmissionExperiment experiment)
          : base(experiment) {
            if (experiment == null) throw new ArgumentNullException("experiment");
            this.wavelengthField = experiment.wavelengthField;
        }

        public double ExcitationWavelength {
            get { return this.wavelengthField; }
            set {
                this.WritePreamble();
                // Zero and negative values throw. NaN is not caught by this test, so an unparsable
                // wavelength read from XML is stored as NaN.
                if (value <= 0) throw new ArgumentOutOfRangeException("value", value, "Wavelengths must be positive.");
                // Notifications and the postscript run only on an actual change.
                if (this.wavelengthField != value) {
                    this.wavelengthField = value;
                    this.OnPropertyChanged("ExcitationWavelength");
                    this.WritePostscript();
                }
            }
        }

        public override ExemlFreezable Clone() {
            return new EmissionExperiment(this);
        }

        public override void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("excitation-wavelength");
            writer.WriteValue(this.ExcitationWavelength);
            writer.WriteEndElement();
            base.WriteXml(writer);
        }

        public override void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.CheckExemlStartElement("experiment");
            // An empty experiment element carries no wavelength, so the field keeps its current
            // value.
            if (reader.IsEmptyElement) {
                reader.Read();
            }
            else {
                reader.Read();
                reader.CheckExemlStartElement("excitation-wavelength");
                this.ExcitationWavelength = ReadWavelengthElement(reader);
                // The reader now sits past the wavelength element, not on the experiment start
                // tag, so the base reader skips its own start handling.
                base.ReadXml(reader);
            }
        }

        /// <summary>
        /// NaN marks a wavelength that was never set.
        /// </summary>
        double wavelengthField = Double.NaN;
    }
}
