// Stand-in for the native LSM image information block (96 bytes, allocated and constructed in place by 015 CZenLSMImporter); no native LSM reader fills it here.
namespace Zenlelio.Native.LSMImport
{
    internal unsafe struct CLSMImageInfo
    {
        /// <summary>
        /// Whether the image that was read is tiled, and whether it holds several positions.
        /// </summary>
        internal bool IsTiled;

        internal bool IsMultiPosition;

        private fixed byte rest[94];
    }
}
