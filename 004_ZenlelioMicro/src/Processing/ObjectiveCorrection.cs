namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  [GeneratedCode("xsd", "4.0.30319.1")]
  public enum ObjectiveCorrection
  {
    UV,
    PlanApo,
    PlanFluor,
    SuperFluor,
    VioletCorrected,
    Achro,
    Achromat,
    Fluor,
    Fl,
    Fluar,
    Neofluar,
    Fluotar,
    Apo,
    PlanNeofluar,
    Other
  }
}
