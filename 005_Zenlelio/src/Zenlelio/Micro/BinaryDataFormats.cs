/*
 * Collects the format name strings used to label binary data as static readonly fields, so every
 * caller reads one shared value.
 */
using CyriTix;


namespace Zenlelio.Micro
{
    public static class BinaryDataFormats
    {
        public static readonly string Pixels = "Pixels";

        public static readonly string Analyzer2dResult = "Analyzer2dResult";

        /// <summary>
        /// These values are upper case, unlike the two names above.
        /// </summary>
        public static readonly string Binary = "BINARY";
        public static readonly string ZisRaw = "ZISRAW";
        public static readonly string Zip = "ZIP";
        public static readonly string Jpg = "JPG";
        public static readonly string Bmp = "BMP";
        public static readonly string Xml = "XML";
        public static readonly string Czi = "CZI";
    }
}
