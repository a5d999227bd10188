namespace Zenlelio.Micro.Processing
{
  using System;
  using System.CodeDom.Compiler;
  using System.Xml.Serialization;

  [Serializable]
  [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2010-06")]
  [GeneratedCode("xsd", "4.0.30319.1")]
  public enum ChannelAcquisitionMode
  {
    WideField,
    LaserScanningConfocalMicroscopy,
    SpinningDiskConfocal,
    SlitScanConfocal,
    MultiPhotonMicroscopy,
    StructuredIllumination,
    SingleMoleculeImaging,
    TotalInternalReflection,
    FluorescenceLifetime,
    SpectralImaging,
    FluorescenceCorrelationSpectroscopy,
    NearFieldScanningOpticalMicroscopy,
    SecondHarmonicGenerationImaging,
    PALM,
    STORM,
    STED,
    TIRF,
    FSM,
    LCM,
    Other
  }
}
