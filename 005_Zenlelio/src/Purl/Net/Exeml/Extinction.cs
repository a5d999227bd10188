/*
 * An extinction spectrum: a Spectrum whose experiment is an ExtinctionExperiment and whose data is
 * an ExtinctionDataCollection, written as an extinction element that wraps the base class's
 * content.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Spectrum of absorbance values, written under an extinction element.
    /// </summary>
    [XmlRoot(ElementName = "extinction", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class Extinction : Spectrum<ExtinctionExperiment, ExtinctionDataCollection> {

        public Extinction()
          : base() {
        }

        /// <summary>
        /// This is the copy constructor used by Clone; the base constructor copies the data and any
        /// experiment.
        /// </summary>
        private Extinction(Extinction extinction)
          : base(extinction) {
        }

        public override void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("extinction");
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public override ExemlFreezable Clone() {
            return new Extinction(this);
        }
    }
}
