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
        None = 13,
        // Names that callers of another version use: pixel types no codec or primitive here supports
        Binary,
        Bit,
        Char,
        Color,
        Color192Float,
        Double,
        Gray10,
        Gray12,
        Gray16Alpha16,
        Gray32Alpha32,
        Gray32s,
        Gray64,
        Gray64Float,
        Gray8Alpha8,
        GrayComplex128,
        GrayFloat64,
        Int16,
        Int32,
        Int8,
        Integer,
        RGB12,
        Real64,
        Rgb192Unsigned,
        SReal,
        UInt32,
        UInt64,
        _16sSingleComponentGrayScale,
        _16sThreeComponentColor,
        c64f,
        na,
        s16,
        Gray32Complex,
        // Names that callers of another version use
        RGB24 = 48,
        Color48,
        BGR111110,
        BGR565,
        BGRA1111,
        BGR101010,
        Gray48,
    }
}
