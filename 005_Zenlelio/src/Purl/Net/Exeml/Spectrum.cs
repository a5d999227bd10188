/*
 * A generic spectrum that holds an optional experiment and a data collection that is never null.
 * The spectrum listens to the Changed events of both children, so that a change inside either one
 * is reported through OnChildChanged. WriteXml writes the experiment before the data, and ReadXml
 * expects the same order. ReadXml first clears the spectrum with Reset, then reads the optional
 * experiment and the data. FreezeCore freezes both children when the spectrum is frozen.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A spectrum element: an optional experiment followed by the data points. Subclasses give the
    /// element name in WriteElement.
    /// </summary>
    public abstract class Spectrum<TExperiment, TData> : Element, ISpectrum
        where TExperiment : Experiment, new()
        where TData : SpectrumDataCollection, new() {

        protected Spectrum() {
            this.dataField = new TData();
            // The data field is readonly, so this subscription lasts for the spectrum's lifetime.
            this.dataField.Changed += this.OnChildChanged;
        }

        /// <summary>Copies the other spectrum's data and experiment.</summary>
        protected Spectrum(Spectrum<TExperiment, TData> other) {
            if (other == null) throw new ArgumentNullException("other");
            // The copy gets its own clones and its own subscriptions, not the source spectrum's
            // children.
            this.dataField = (TData)other.dataField.Clone();
            this.dataField.Changed += this.OnChildChanged;
            if (other.experimentField != null) {
                this.experimentField = (TExperiment)other.experimentField.Clone();
                this.experimentField.Changed += this.OnChildChanged;
            }
        }

        /// <summary>Gets or sets the experiment; null when the spectrum has none.</summary>
        public TExperiment Experiment {
            get { return this.experimentField; }
            set {
                this.WritePreamble();
                var old = this.experimentField;
                // Assigning the same instance returns before any event is raised.
                if (object.ReferenceEquals(old, value)) return;
                if (old != null && !old.IsFrozen) old.Changed -= this.OnChildChanged;
                // Frozen experiments are not subscribed to, since they never raise Changed.
                if (value != null && !value.IsFrozen) value.Changed += this.OnChildChanged;
                this.experimentField = value;
                this.OnPropertyChanged("Experiment");
                this.WritePostscript();
            }
        }

        Experiment ISpectrum.Experiment {
            get { return this.Experiment; }
        }

        /// <summary>Gets the data points; never null.</summary>
        public TData Data {
            get { return this.dataField; }
        }

        SpectrumDataCollection ISpectrum.Data {
            get { return this.dataField; }
        }

        /// <summary>Gives the spectrum an empty experiment if it has none.</summary>
        public void AddExperiment() {
            if (this.Experiment == null) this.Experiment = new TExperiment();
        }

        public abstract void WriteElement(XmlWriter writer);

        public virtual void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            if (this.experimentField != null) this.experimentField.WriteElement(writer);
            this.dataField.WriteElement(writer);
        }

        /// <summary>Reads the spectrum element, the reader on its start tag.</summary>
        public virtual void ReadXml(XmlReader reader) {
            if (reader == null) throw new ArgumentNullException("reader");
            // The guard runs before the reader moves, so a frozen spectrum fails without consuming
            // input.
            this.WritePreamble();
            reader.MoveToContent();
            this.Reset();
            if (reader.IsEmptyElement) {
                reader.Read();
                return;
            }
            // The element name is taken before Read moves on, so the end tag can be checked
            // against it whatever subclass is reading.
            var localName = reader.LocalName;
            reader.Read();
            // The experiment is optional; if the next element is not an experiment, the spectrum
            // keeps the null that Reset left.
            if (reader.IsExemlStartElement("experiment")) {
                var experiment = new TExperiment();
                experiment.ReadXml(reader);
                this.Experiment = experiment;
            }
            reader.MoveToContent();
            this.dataField.ReadXml(reader);
            reader.CheckExemlEndElement(localName);
            reader.ReadEndElement();
        }

        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }

        /// <summary>Drops the experiment and puts back the default data points.</summary>
        public virtual void Reset() {
            this.WritePreamble();
            this.Experiment = null;
            // The data collection cannot be replaced, so its contents are reset to the items of a
            // newly constructed TData.
            this.dataField.Reset(new TData().ToArray());
        }

        protected override void FreezeCore() {
            base.FreezeCore();
            // Each child is checked first, because a child may already be frozen or may be shared.
            if (!this.dataField.IsFrozen) this.dataField.Freeze();
            if (this.experimentField != null && !this.experimentField.IsFrozen) this.experimentField.Freeze();
        }

        private readonly TData dataField;
        private TExperiment experimentField;
    }
}
