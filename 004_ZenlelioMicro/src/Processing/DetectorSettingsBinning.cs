namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  public enum DetectorSettingsBinning
  {
    [XmlEnum("1x1")]
    Item1x1,

    [XmlEnum("2x2")]
    Item2x2,

    [XmlEnum("4x4")]
    Item4x4,

    [XmlEnum("8x8")]
    Item8x8,

    Other
  }
}
