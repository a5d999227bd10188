using System.Runtime.InteropServices;
using Zenlelio.Micro.Reflection;

namespace CyriTix
{
    /// <summary>
    /// Pixel type of image data.
    /// </summary>
    [ScriptingAPI]
    [LocalizedEnum]
    [ComVisible(true)]
    public enum PixelType
    {
        Gray8 = 0,
        Gray16 = 1,
        Gray32Float = 2,
        Bgr24 = 3,
        Bgr48 = 4,
        Bgr96Float = 8,
        Bgra32 = 9,
        Gray64ComplexFloat = 10,
        Bgr192ComplexFloat = 11,
        /// <summary>32-bit unsigned integer grey.</summary>
        Gray32 = 12,
        /// <summary>No pixel type (not set).</summary>
        None = 13
    }
}
