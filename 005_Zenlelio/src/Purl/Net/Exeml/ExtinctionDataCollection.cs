namespace Purl.Net.Exeml {
    using System.Xml.Serialization;

    /// <summary>
    /// Data series of an extinction spectrum; its values are written as an absorbance element
    /// that carries the absorbance type.
    /// </summary>
    [XmlRoot(ElementName = "data", Namespace = Xml.Namespace, IsNullable = false)]
    public class ExtinctionDataCollection : SpectrumDataCollection {

        public ExtinctionDataCollection() {
        }

        protected ExtinctionDataCollection(ExtinctionDataCollection other) : base(other) {
        }

        public override ExemlFreezable Clone() {
            return new ExtinctionDataCollection(this);
        }
    }
}
