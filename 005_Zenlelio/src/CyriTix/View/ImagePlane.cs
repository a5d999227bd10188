using Zenlelio.Micro.Reflection;

namespace CyriTix.View
{
    /// <summary>
    /// The used plane: XY, ZY, ZX
    /// </summary>
    [LocalizedEnum()]
    public enum ImagePlane
    {
        /// <summary>Image plane X-Y</summary>
        XY,
        /// <summary>Image plane X-Z</summary>
        XZ,
        /// <summary>Image plane Y-Z</summary>
        YZ
    }
}
