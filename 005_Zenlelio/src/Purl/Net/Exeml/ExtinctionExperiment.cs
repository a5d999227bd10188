namespace Purl.Net.Exeml {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Experiment of an extinction spectrum: the shared experiment content only, no wavelength.
    /// </summary>
    [XmlRoot(ElementName = "experiment", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class ExtinctionExperiment : Experiment {

        public ExtinctionExperiment() {
        }

        public ExtinctionExperiment(Experiment experiment)
          : base(experiment) {
        }

        public override ExemlFreezable Clone() {
            return new ExtinctionExperiment(this);
        }
    }
}
