namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OMERO/2010-06")]
  [GeneratedCode("xsd", "4.0.30319.1")]
  public enum ProfileSource
  {
    User,
    File
  }
}
