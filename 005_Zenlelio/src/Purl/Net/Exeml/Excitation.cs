/*
 * Excitation spectrum that pairs ExcitationExperiment metadata with an EmissionDataCollection
 * through Spectrum. It writes itself inside an "excitation" element and clones through its private
 * copy constructor.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "excitation", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class Excitation : Spectrum<ExcitationExperiment, EmissionDataCollection> {

        public Excitation()
          : base() {
        }

        private Excitation(Excitation excitation)
          : base(excitation) {
        }

        public override void WriteElement(XmlWriter writer) {
            if (writer == null) throw new ArgumentNullException("writer");
            // No namespace is passed, so the element takes the default namespace in scope.
            writer.WriteStartElement("excitation");
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public override ExemlFreezable Clone() {
            return new Excitation(this);
        }
    }
}
