namespace Zenlelio.Micro.ImageJPlugin
{
    /// <summary>
    /// describes which imageJ file format is preferered
    /// </summary>
    public enum ImagejPreferredFormat
    {
        /// <summary>automatic</summary>
        Automatic = 0,

        /// <summary>Use czi format</summary>
        Czi = 1,

        /// <summary>Use OmeTiff format</summary>
        OmeTiff = 2,

        /// <summary>use Tiff format</summary>
        Tiff = 3,

        /// <summary>use Tiff, write DisplaySetting in Header</summary>
        TiffWithDisplayMapping = 4
    }
}
