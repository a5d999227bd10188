namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  [Flags]
  public enum ExperimentType
  {
    FP = 1,
    FRET = 2,
    TimeLapse = 4,
    FourDPlus = 8,
    Screen = 16,
    Immunocytochemistry = 32,
    Immunofluorescence = 64,
    FISH = 128,
    Electrophysiology = 256,
    IonImaging = 512,
    Colocalization = 1024,
    PGIDocumentation = 2048,
    FluorescenceLifetime = 4096,
    SpectralImaging = 8192,
    Photobleaching = 16384,
    SPIM = 32768,
    Other = 65536
  }
}
