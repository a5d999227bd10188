/*
 * Declares internal OME enums for detector binning, pixel types, pixel dimension orders and schema
 * versions, most ending in an Other or Unknown member.
 */
namespace CyriTix.Codecs
{
    enum OMEDetectorSettingsBinning
    {
        Item1x1,
        Item2x2,
        Item4x4,
        Item8x8,
        Other
    }

    internal enum OmePixelType
    {
        int8,
        int16,
        int32,
        uint8,
        uint16,
        uint32,
        /// <summary>
        /// The @ prefix lets the C# keywords float and double serve as member names.
        /// </summary>
        @float,
        bit,
        @double,
        complex,
        doublecomplex
    }

    internal enum OmePixelsDimensionOrder
    {
        XYZCT,
        XYZTC,
        XYCTZ,
        XYCZT,
        XYTCZ,
        XYTZC
    }

    internal enum OmeSchemaVersion
    {
        Schema201106,
        Schema201006,
        Schema200809,
        SchemaUnknown
    }
}
