namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [GeneratedCode("xsd", "4.0.30319.1")]
  [XmlType(TypeName = "PixelType", Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  public enum OMESchemaPixelType
  {
    int8,
    int16,
    int32,
    uint8,
    uint16,
    uint32,
    @float,
    bit,
    @double,
    complex,

    [XmlEnum("double-complex")]
    doublecomplex,

    invalid
  }
}
