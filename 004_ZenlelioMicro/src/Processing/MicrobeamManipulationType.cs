namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  [Flags]
  public enum MicrobeamManipulationType
  {
    FRAP = 1,
    FLIP = 2,
    InverseFRAP = 4,
    Photoablation = 8,
    Photoactivation = 16,
    Uncaging = 32,
    OpticalTrapping = 64,
    Other = 128
  }
}
