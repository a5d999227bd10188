namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/SPW/2010-06")]
  public enum NamingConvention
  {
    letter,
    number
  }
}
