/*
 * Declares the internal OME channel acquisition modes and the public SegmentType, which names the
 * segment kinds of a ZISRAW file.
 */
namespace CyriTix.Codecs
{
    internal enum OmeChannelAcquisitionMode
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

    /// <summary>
    /// Type of a segment in a ZISRAW file.
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// The values are implicit, from FileHeader at zero to Unknown at seven, so inserting or
        /// reordering members renumbers those after.
        /// </summary>
        FileHeader,
        SubBlockDirectory,
        SubBlock,
        Metadata,
        AttachmentDirectory,
        Attachment,
        Deleted,
        Unknown
    }
}
