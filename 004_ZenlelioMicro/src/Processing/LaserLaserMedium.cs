namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  public enum LaserLaserMedium
  {
    Cu,
    Ag,
    ArFl,
    ArCl,
    KrFl,
    KrCl,
    XeFl,
    XeCl,
    XeBr,
    N,
    Ar,
    Kr,
    Xe,
    HeNe,
    HeCd,
    CO,
    CO2,
    H2O,
    HFl,
    NdGlass,
    NdYAG,
    ErGlass,
    ErYAG,
    HoYLF,
    HoYAG,
    Ruby,
    TiSapphire,
    Alexandrite,
    Rhodamine6G,
    CoumarinC30,
    GaAs,
    GaAlAs,
    EMinus,
    Other
  }
}
