/*
 * Writes an emission spectrum as XML and clones it. WriteElement wraps what WriteXml writes in an
 * emission element. Clone goes through the private copy constructor, which passes the work on to
 * the base class.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Spectrum whose experiment is an EmissionExperiment, written under an emission element.
    /// </summary>
    [XmlRoot(ElementName = "emission", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class Emission : Spectrum<EmissionExperiment, EmissionDataCollection> {

        public Emission()
          : base() {
        }

        private Emission(Emission emission)
          : base(emission) {
        }

        public override void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.WriteStartElement("emission");
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public override ExemlFreezable Clone() {
            // Building a new Emission here keeps the clone's concrete type rather than a plain
            // Spectrum.
            return new Emission(this);
        }
    }
}
