/*
 * Base for spectral experiments. It holds a date, an operator and three lazily created sections:
 * spectrometer properties, sample properties and references. Subclasses write their own leading
 * element and then call the base WriteXml. On read they consume the start tag and that element
 * before calling the base ReadXml, which also copes with starting on the experiment tag itself.
 * Optional content is written only when set or non-empty and is read back in one fixed order.
 * Freezing reaches the created sections, and sections created later are frozen at creation.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Linq;

    public abstract class Experiment : Element, IXmlSerializableElement {

        private readonly Lazy<PropertyCollection> spectrometerField;
        private readonly Lazy<PropertyCollection> sampleField;
        private readonly Lazy<FreezableCollection<Reference>> referencesField;
        private DateTime dateField;
        private string operatorField;

        /// <summary>
        /// Lazy creation means an experiment that never touches these sections never allocates
        /// them.
        /// </summary>
        protected Experiment() {
            this.spectrometerField = new Lazy<PropertyCollection>(() => this.CreatePropertyCollection("spectrometer"));
            this.sampleField = new Lazy<PropertyCollection>(() => this.CreatePropertyCollection("sample"));
            this.referencesField = new Lazy<FreezableCollection<Reference>>(this.CreateFreezableCollection<Reference>);
        }

        /// <summary>
        /// Chaining this() sets up the lazy fields first. Only non-empty sections are deep-cloned,
        /// so empty ones stay uncreated in the copy.
        /// </summary>
        protected Experiment(Experiment exp) : this() {
            if (exp == null) throw new ArgumentNullException("exp");
            this.dateField = exp.dateField;
            this.operatorField = exp.operatorField;
            if (exp.SpectrometerSpecified) foreach (var prop in exp.Spectrometer) this.Spectrometer.Add((ExemlProperty)prop.Clone());
            if (exp.SampleSpecified) foreach (var prop in exp.Sample) this.Sample.Add((ExemlProperty)prop.Clone());
            if (exp.ReferencesSpecified) foreach (var prop in exp.References) this.References.Add((Reference)prop.Clone());
        }

        /// <summary>
        /// default(DateTime) stands for "no date", and WriteXml then omits the element.
        /// </summary>
        public DateTime Date {
            get { return this.dateField; }
            set {
                this.WritePreamble();
                if (this.dateField != value) {
                    this.dateField = value;
                    this.OnPropertyChanged("Date");
                    this.WritePostscript();
                }
            }
        }

        public string Operator {
            get { return this.operatorField; }
            set {
                this.WritePreamble();
                // Null stays null so the operator can be cleared; other text is
                // whitespace-normalized before comparing.
                var tmp = value == null ? null : value.NormalizeSpace();
                if (this.operatorField != tmp) {
                    this.operatorField = tmp;
                    this.OnPropertyChanged("Operator");
                    this.WritePostscript();
                }
            }
        }

        public PropertyCollection Spectrometer {
            get { return this.spectrometerField.Value; }
        }

        public PropertyCollection Sample {
            get { return this.sampleField.Value; }
        }

        public FreezableCollection<Reference> References {
            get { return this.referencesField.Value; }
        }

        /// <summary>
        /// IsValueCreated is tested first so the check does not create the section.
        /// </summary>
        private bool SpectrometerSpecified {
            get { return this.spectrometerField.IsValueCreated && this.spectrometerField.Value.Count != 0; }
        }

        private bool SampleSpecified {
            get { return this.sampleField.IsValueCreated && this.sampleField.Value.Count != 0; }
        }

        private bool ReferencesSpecified {
            get { return this.referencesField.IsValueCreated && this.referencesField.Value.Count != 0; }

        }

        public void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("experiment", "http://purl.org/NET/exeml/1.0");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        public virtual void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            // An unset date is omitted rather than written as the minimum DateTime.
            if (this.Date != default(DateTime)) {
                writer.WriteStartElement("date", "http://purl.org/NET/exeml/1.0");
                writer.WriteValue(this.Date);
                writer.WriteEndElement();
            }

            // Only a null operator is omitted.
            if (this.Operator != null) writer.WriteElementString("operator", "http://purl.org/NET/exeml/1.0", this.Operator);
            if (this.SpectrometerSpecified) this.Spectrometer.WriteElement(writer);
            if (this.SampleSpecified) this.Sample.WriteElement(writer);

            if (this.ReferencesSpecified) {
                writer.WriteStartElement("references");
                foreach (var reference in this.References.Distinct()) reference.WriteElement(writer);
                writer.WriteEndElement();
            }
        }

        public virtual void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            // This handles being called directly on the experiment start tag. When a subclass has
            // already read past it, the current node is a later child or the end tag, and this
            // block is skipped.
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "experiment") {
                if (reader.IsEmptyElement) {
                    reader.Read();
                    return;
                }
                else {
                    reader.Read();
                }
            }

            reader.MoveToContent();
            string[] elementNames = { "date", "operator", "spectrometer", "sample", "references" };
            // i always advances, so each element is accepted once and only in this order. An
            // element out of order stays unread when the end tag is checked.
            for (int i = 0; reader.IsStartElement() && i < elementNames.Length; i++) {
                if (reader.IsExemlStartElement(elementNames[i])) {
                    switch (elementNames[i]) {
                      case "date": 
                        // ReadElementContentAsDateTime throws if the content is not a valid
                        // xs:dateTime.
                        this.Date = reader.ReadElementContentAsDateTime();
                        break;
                      case "operator":
                        this.Operator = reader.ReadElementContentAsString();
                        break;
                      case "spectrometer":
                        this.Spectrometer.ReadXml(reader);
                        break;
                      case "sample":
                        this.Sample.ReadXml(reader);
                        break;
                      case "references":
                        foreach (var reference in reader.ReadReferenceList()) this.References.Add(reference);
                        break;
                    }
                }
            }
            reader.CheckExemlEndElement("experiment");
            reader.ReadEndElement();
        }

        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }

        /// <summary>
        /// Date and Operator go through their setters so change notifications fire. Only sections
        /// that exist and hold items are cleared.
        /// </summary>
        public virtual void Reset() {
            this.WritePreamble();
            this.Date = default(DateTime);
            this.Operator = null;
            if (this.SampleSpecified) this.Sample.Clear();
            if (this.SpectrometerSpecified) this.Spectrometer.Clear();
            if (this.ReferencesSpecified) this.References.Clear();
        }

        /// <summary>
        /// Reads and trims the element text, then parses it with invariant culture; the reader ends
        /// past the element. For example, " 532.5 " gives 532.5, "1e3" gives 1000, and "", "abc",
        /// "0" or "-1" give NaN instead of an exception.
        /// </summary>
        protected internal static double ReadWavelengthElement(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            var value = reader.ReadElementContentAsString().Trim();
            double wavelength;
            if (string.IsNullOrEmpty(value) || !Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out wavelength) || wavelength <= 0) wavelength = Double.NaN;
            return wavelength;
        }

        /// <summary>
        /// Sections not yet created are not forced into existence here.
        /// </summary>
        protected override void FreezeCore() {
            base.FreezeCore();
            if (this.spectrometerField.IsValueCreated) this.spectrometerField.Value.Freeze();
            if (this.sampleField.IsValueCreated) this.sampleField.Value.Freeze();
            if (this.referencesField.IsValueCreated) this.referencesField.Value.Freeze();
        }

        /// <summary>
        /// Before freezing, edits in the new section bubble up through OnChildChanged. Once the
        /// owner is frozen, a newly created section is frozen at once, so a frozen experiment
        /// cannot gain an editable section.
        /// </summary>
        private PropertyCollection CreatePropertyCollection(string name) {
            var pc = new PropertyCollection(name);
            if (!this.IsFrozen) {
                pc.Changed += this.OnChildChanged;
            }
            else {
                pc.Freeze();
            }
            return pc;
        }
    }
}
