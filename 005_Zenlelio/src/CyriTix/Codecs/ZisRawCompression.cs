using Zenlelio.Micro.Diagnostics;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Names mirror OME contrast method tokens.
    /// </summary>
    internal enum OmeChannelContrastMethod
    {
        Brightfield,
        Phase,
        DIC,
        HoffmanModulation,
        ObliqueIllumination,
        PolarizedLight,
        Darkfield,
        Fluorescence,
        Other
    }

    /// <summary>
    /// Compression or raw data format of sub-block data.
    /// </summary>
    public enum ZisRawCompression
    {
        /// <summary>
        /// The numeric codes are stored in files, so existing values must never change; new members
        /// need unused numbers.
        /// </summary>
        Uncompressed = 0,
        JpgFile = 1,
        JpegXrFile = 4,
        CydaViaHRRawImage = 101,
        CydaViaHSRawImage = 102,
        CydaViaMR3RawImage = 104,
        CydaViaNGRawImage = 105,
        /// <summary>
        /// The Graph variants are each 400 above their base camera format, for example 101 and 501.
        /// </summary>
        CydaViaHRRawImageGraph = 501,
        CydaViaHSRawImageGraph = 502,
        CydaViaMR3RawImageGraph = 504,
        CydaViaNGRawImageGraph = 505,
        MilJpg = 111,
        VivaTomeRaw = 120,
        ApoTomeRaw = 121,
        BlackImage = 200,
        DualCameraProcessing = 222,
        BasicCameraProcessing = 1000,
        BasicCamerFilterGraphProcessing = 1001,
        // Raw camera frames whose decoder is the one their decoder parameters name (the test camera's frames).
        Flex = 1002,
        // The CydaVia cameras' raw frames (decoded by interpolation in place), as their graph decoders name them.
        InplaceInterpolationResCam = 1003,
        InplaceInterpolationCydaViaHsm = 1004,
        InplaceInterpolationOperamaMr3 = 1005,
        InplaceInterpolationCydaViaNg = 1006,
        // Names that callers of another version use
        CydaViaHr3 = 1007,
        RawRgb48 = 1008
    }
}
