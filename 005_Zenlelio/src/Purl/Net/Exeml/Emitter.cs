/*
 * Models one fluorescent emitter: a class string, its names and four optional sections (providers,
 * properties, formulae, references), with two-way XML serialization. Names and properties are
 * created eagerly; the other three collections are lazy, and they are written only when created
 * and non-empty. Edits inside names and properties bubble up through OnChildChanged. The first
 * name is tracked separately so DisplayName change notifications follow it. ReadXml resets the
 * object and then expects the sections in the same order that WriteXml produces.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "emitter", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class Emitter : Element, IXmlSerializableElement {

        /// <summary>
        /// The default class is the first entry of DefaultEmitterClasses.
        /// </summary>
        public Emitter()
          : this("other dye") {
        }

        public Emitter(string emitterClass)
          : this(emitterClass, null, null) {
        }

        /// <summary>
        /// Shared by the public constructors and Clone. The class is only lower-cased here, so
        /// "Xanthene Dye" becomes "xanthene dye". Given names and properties are cloned rather than
        /// shared, so the new emitter can be edited independently.
        /// </summary>
        private Emitter(string emitterClass, FreezableCollection<Name> names, PropertyCollection props) {
            if (emitterClass == null) throw new ArgumentNullException("emitterClass");
            this.classField = emitterClass.ToLowerInvariant();
            this.namesField = names == null ? this.CreateFreezableCollection<Name>() : names.Clone();
            this.propertiesField = props == null ? new PropertyCollection("properties") : (PropertyCollection)props.Clone();
            this.providersField = new Lazy<FreezableCollection<String>>(this.CreateFreezableCollection<String>);
            this.formulaeField = new Lazy<FreezableCollection<Formula>>(this.CreateFreezableCollection<Formula>);
            this.referencesField = new Lazy<FreezableCollection<Reference>>(this.CreateFreezableCollection<Reference>);
            // OnNamesChanged keeps firstName in step with Names[0]. The Changed subscriptions
            // forward edits inside names or properties as changes of this emitter.
            this.namesField.CollectionChanged += this.OnNamesChanged;
            this.namesField.Changed += this.OnChildChanged;
            this.propertiesField.Changed += this.OnChildChanged;
        }

      #region IEmitter Members

        /// <summary>
        /// These are suggestions only; the Class setter accepts any non-blank text.
        /// </summary>
        public static ReadOnlyCollection<string> DefaultEmitterClasses {
            get { return emitterClasses; }
        }

        public string Class {
            get { return this.classField; }
            set {
                this.WritePreamble();
                if (value == null) throw new ArgumentNullException("value");

                // The setter normalizes whitespace but does not lower-case, unlike the
                // constructor. Blank input also throws ArgumentNullException, which ReadXml relies
                // on.
                var tmp = value.NormalizeSpace();
                if (tmp.Length == 0) throw new ArgumentNullException("value");

                if (this.classField != tmp) {
                    this.classField = tmp;
                    this.OnPropertyChanged("Class");
                    // DisplayName depends on Class only while there are no names, so it is
                    // announced only then.
                    if (this.Names.Count == 0) this.OnPropertyChanged("DisplayName");
                    this.WritePostscript();
                }
            }
        }

        public string DisplayName {
            // With no names and class "other dye", this yields "Unnamed other dye".
            get { return this.Names.Count > 0 ? this.Names[0].Value : "Unnamed " + this.Class; }
        }

        public FreezableCollection<Name> Names {
            get { return this.namesField; }
        }

        public FreezableCollection<String> Providers {
            get { return this.providersField.Value; }
        }

        public PropertyCollection Properties {
            get { return this.propertiesField; }
        }

        public FreezableCollection<Formula> Formulae {
            get { return this.formulaeField.Value; }
        }

        public FreezableCollection<Reference> References {
            get { return this.referencesField.Value; }
        }

        /// <summary>
        /// Properties always exists, so no IsValueCreated test is needed here.
        /// </summary>
        private bool PropertiesSpecified {
            get { return this.propertiesField.Count > 0; }
        }

        /// <summary>
        /// Testing IsValueCreated first keeps a mere check from creating the lazy collection.
        /// </summary>
        private bool FormulaeSpecified {
            get { return this.formulaeField.IsValueCreated && this.formulaeField.Value.Count > 0; }
        }

        private bool ReferencesSpecified {
            get { return this.referencesField.IsValueCreated && this.referencesField.Value.Count > 0; }
        }

        private bool ProvidersSpecified {
            get { return this.providersField.IsValueCreated && this.providersField.Value.Count > 0; }
        }

        /// <summary>
        /// Each AddFormula overload goes through Formulae, which creates the lazy collection on
        /// first use.
        /// </summary>
        public void AddFormula(string type, XElement content) {
            this.Formulae.Add(new Formula(type, content));
        }

        public void AddFormula(string text) {
            this.Formulae.Add(new Formula(text));
        }

        public void AddFormula(string type, string text) {
            this.Formulae.Add(new Formula(type, text));
        }

        public void AddFormula(string type, byte[] binaryContent) {
            this.Formulae.Add(new Formula(type, binaryContent));
        }

        public void AddName(string trivialName) {
            this.Names.Add(new Name(trivialName));
        }

        public void AddName(string type, string value) {
            this.Names.Add(new Name(type, value));
        }

        /// <summary>
        /// Wraps WriteXml in a namespaced emitter element. WriteXml alone assumes its caller has
        /// already opened the element, as XmlSerializer does for IXmlSerializable.
        /// </summary>
        public void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("emitter", "http://purl.org/NET/exeml/1.0");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        public virtual void WriteXml(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");

            // The attribute must come before any child element is started.
            writer.WriteAttributeString("class", this.Class);

            // The names element is always written. With no names, a placeholder name equal to
            // DisplayName is emitted, so reading it back produces one name. Distinct drops
            // duplicates according to each item's equality.
            var names = this.Names.Count == 0 ? new[] { new Name("Unnamed " + this.Class) } : this.Names.Distinct();
            writer.WriteStartElement("names");
            foreach (var name in names) name.WriteElement(writer);
            writer.WriteEndElement();

            // Optional sections are written in the order providers, properties, formulae,
            // references, which is the order ReadXml scans.
            if (this.ProvidersSpecified) {
                writer.WriteStartElement("providers");
                foreach (var provider in this.Providers.Distinct()) writer.WriteElementString("provider", "http://purl.org/NET/exeml/1.0", provider);
                writer.WriteEndElement();
            }

            if (this.PropertiesSpecified) {
                this.Properties.WriteElement(writer);
            }

            if (this.FormulaeSpecified) {
                writer.WriteStartElement("formulae");
                foreach (var formula in this.Formulae.Distinct()) formula.WriteElement(writer);
                writer.WriteEndElement();
            }

            if (this.ReferencesSpecified) {
                writer.WriteStartElement("references");
                foreach (var reference in this.References.Distinct()) reference.WriteElement(writer);
                writer.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader) {
            this.WritePreamble();

            if (reader == null) throw new ArgumentNullException("reader");
            reader.CheckExemlStartElement("emitter");
            // Clearing first makes reading replace earlier content instead of appending to it.
            this.Reset();

            // A missing or blank class attribute makes the setter throw. The warning is traced and
            // the class stays "other dye" from Reset.
            try { 
                this.Class = reader.GetAttribute("class");
            }
            catch (ArgumentNullException) {
                Trace.TraceWarning("Missing or empty required attribute emitter/@class.");
            }

            if (reader.IsEmptyElement) {
                reader.Read();
                return;
            }

            reader.Read();
            // A names element is required as the first child.
            reader.CheckExemlStartElement("names");
            if (reader.IsEmptyElement) {
                reader.Read();
            }
            else {
                reader.Read();
                // Each Name reads its own element and advances the reader until the names end tag.
                while (!reader.IsExemlEndElement("names")) {
                    var name = new Name();
                    name.ReadXml(reader);
                    this.Names.Add(name);
                }
                reader.ReadEndElement();
            }

            // MoveToContent skips whitespace and comments between sections.
            reader.MoveToContent();
            string[] elementNames = { "providers", "properties", "formulae", "references" };
            // i advances whether or not a section matched, so each section is read at most once
            // and only in this order. For example, with formulae then properties, properties is
            // never read and is still unread when the end tag is checked.
            for (int i = 0; reader.IsStartElement() && i < elementNames.Length; i++) {
                if (reader.IsExemlStartElement(elementNames[i])) {
                    switch (elementNames[i]) {
                      case "providers": {
                            if (reader.IsEmptyElement) {
                                reader.Read();
                            }
                            else {
                                reader.Read();
                                while (!reader.IsExemlEndElement("providers")) {
                                    reader.CheckExemlStartElement("provider");
                                    // ReadElementContentAsString also moves past the provider's
                                    // end tag.
                                    this.Providers.Add(reader.ReadElementContentAsString());
                                }
                                reader.ReadEndElement();
                            }
                            break;
                        }
                      case "properties": {
                            this.Properties.ReadXml(reader);
                            break;
                        }
                      case "formulae": {
                            if (reader.IsEmptyElement) {
                                reader.Read();
                            } else {
                                reader.Read();
                                while (!reader.IsExemlEndElement("formulae")) {
                                    reader.CheckExemlStartElement("formula");
                                    var formula = new Formula();
                                    formula.ReadXml(reader);
                                    this.Formulae.Add(formula);
                                }
                                reader.ReadEndElement();
                            }
                            break;
                        }
                      case "references": {
                            // ReadReferenceList consumes the whole references element.
                            foreach (var reference in reader.ReadReferenceList()) this.References.Add(reference);
                            break;
                        }
                    }
                }
            }
            reader.CheckExemlEndElement("emitter");
            reader.ReadEndElement();
        }

        /// <summary>
        /// Returning null follows the IXmlSerializable convention.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }

      #endregion

        public override ExemlFreezable Clone() {
            // The private constructor clones names and properties but lower-cases the class, so
            // classField is copied back afterwards. A class set through the setter as "Xanthene
            // dye" keeps its case.
            var clone = new Emitter(this.Class, this.namesField, this.propertiesField);
            clone.classField = this.classField;
            // The cloned names never raised CollectionChanged, so this call attaches the
            // first-name handler and sets firstName for the clone.
            clone.OnNamesChanged(clone.namesField, null);
            // Providers are strings and are copied directly; formulae and references are cloned.
            // Only non-empty sources are copied, so empty lazy collections stay uncreated.
            if (this.ProvidersSpecified) foreach (var provider in this.Providers) clone.Providers.Add(provider);
            if (this.FormulaeSpecified) foreach (var formula in this.Formulae) clone.Formulae.Add((Formula)formula.Clone());
            if (this.ReferencesSpecified) foreach (var reference in this.References) clone.References.Add((Reference)reference.Clone());
            return clone;
        }

        /// <summary>
        /// Collections that were never created are not forced into existence just to freeze them;
        /// they are created frozen later. Created ones are frozen even when empty.
        /// </summary>
        protected override void FreezeCore() {
            base.FreezeCore();
            if (!this.Properties.IsFrozen) this.Properties.Freeze();
            if (!this.Names.IsFrozen) this.Names.Freeze();
            if (this.providersField.IsValueCreated && !this.Providers.IsFrozen) this.Providers.Freeze();
            if (this.formulaeField.IsValueCreated && !this.Formulae.IsFrozen) this.Formulae.Freeze();
            if (this.referencesField.IsValueCreated && !this.References.IsFrozen) this.References.Freeze();
        }

        /// <summary>
        /// Runs on every names change but acts only when Names[0] is a different item. For example,
        /// removing A from [A, B] moves the subscription from A to B and raises DisplayName, while
        /// appending C does not.
        /// </summary>
        private void OnNamesChanged(object sender, NotifyCollectionChangedEventArgs e) {
            var name = namesField.Count == 0 ? null : namesField[0];
            if (name != firstName) {
                if (firstName != null) firstName.PropertyChanged -= this.OnFirstNameChanged;
                firstName = name;
                if (firstName != null) firstName.PropertyChanged += this.OnFirstNameChanged;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Any property change of the current first name may alter DisplayName. A sender that is no
        /// longer the first name is unsubscribed.
        /// </summary>
        private void OnFirstNameChanged(object sender, PropertyChangedEventArgs args) {
            if (sender == this.firstName) {
                OnPropertyChanged("DisplayName");
            }
            else {
                var eventSource = sender as INotifyPropertyChanged;
                if (eventSource != null) eventSource.PropertyChanged -= OnFirstNameChanged;
            }
        }

        /// <summary>
        /// Clears only collections that exist and hold items, so lazy ones stay uncreated. The
        /// class is set directly to bypass the setter's blank check.
        /// </summary>
        private void Reset() {
            this.WritePreamble();
            this.classField = "other dye";
            this.Names.Clear();
            if (FormulaeSpecified) this.Formulae.Clear();
            if (PropertiesSpecified) this.Properties.Clear();
            if (ProvidersSpecified) this.Providers.Clear();
            if (ReferencesSpecified) this.References.Clear();
            this.WritePostscript();
        }

        string classField;

        readonly PropertyCollection propertiesField;
        readonly FreezableCollection<Name> namesField;
        /// <summary>
        /// The name whose PropertyChanged this emitter currently listens to, or null when there are
        /// no names.
        /// </summary>
        Name firstName;
        Lazy<FreezableCollection<String>> providersField;
        Lazy<FreezableCollection<Formula>> formulaeField;
        Lazy<FreezableCollection<Reference>> referencesField;

        /// <summary>
        /// Exposed through DefaultEmitterClasses. Its first entry equals the default class.
        /// </summary>
        private static readonly ReadOnlyCollection<string> emitterClasses = new ReadOnlyCollection<string>(new[] {
            "other dye"
            , "fluorescent protein"
            , "fluorescent microsphere"
            , "fluorescent nanocrystal"
            , "acridine dye"
            , "aminoketone dye"
            , "anthraquinone dye"
            , "azin dye"
            , "diarylmethane dye"
            , "diazo dye"
            , "indamine dye"
            , "indigoid dye"
            , "indophenol dye"
            , "methine dye"
            , "monoazo dye"
            , "nitro dye"
            , "nitroso dye"
            , "oxazine dye"
            , "phtalocyanine dye"
            , "porphyrine dye"
            , "quinoline dye"
            , "stilbene dye"
            , "thiazine dye"
            , "thiazole dye"
            , "triarylmethane dye"
            , "xanthene dye" });

    }
}
