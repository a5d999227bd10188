// PixelHelper
using System;
using System.Windows.Media;

namespace CyriTix
{
    /// <summary>
    /// Static extension helpers that describe each PixelType (storage size, value range, channel
    /// layout and component data type) and translate between PixelType and the WPF PixelFormats
    /// values.
    /// </summary>
    public static class PixelHelper
    {
        /// <summary>
        /// Bytes for one whole pixel, summed over all its channels; any enum value not listed falls
        /// to the default of 1.
        /// </summary>
        public static int GetBytesPerPixel(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 1;
                case PixelType.Gray16:
                    return 2;
                // Gray32Float and Gray32 share a case label and both take 4 bytes.
                case PixelType.Gray32Float:
                case PixelType.Gray32:
                    return 4;
                case PixelType.Bgr24:
                    return 3;
                case PixelType.Bgra32:
                    return 4;
                case PixelType.Bgr96Float:
                    return 12;
                case PixelType.Bgr48:
                    return 6;
                // Complex types store a real and an imaginary float for each channel, so
                // Gray64ComplexFloat is 2 × 4 bytes and Bgr192ComplexFloat is 6 × 4 bytes.
                case PixelType.Gray64ComplexFloat:
                    return 8;
                case PixelType.Bgr192ComplexFloat:
                    return 24;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Lowest value a component can hold; integer types start at 0.
        /// </summary>
        public static double GetMinValue(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 0.0;
                case PixelType.Gray16:
                    return 0.0;
                // float.MinValue is the most negative finite float, so float types span negative
                // values as well.
                case PixelType.Gray32Float:
                    return float.MinValue;
                case PixelType.Bgr24:
                    return 0.0;
                case PixelType.Bgra32:
                    return 0.0;
                case PixelType.Bgr48:
                    return 0.0;
                case PixelType.Bgr96Float:
                    return float.MinValue;
                case PixelType.Gray64ComplexFloat:
                    return float.MinValue;
                case PixelType.Bgr192ComplexFloat:
                    return float.MinValue;
                // Gray32 has no case of its own and lands here, giving 0.
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Highest value a component can hold under the type's full storage width, returned as a
        /// double.
        /// </summary>
        public static double GetMaxValue(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 255.0;
                case PixelType.Gray16:
                    return 65535.0;
                case PixelType.Gray32Float:
                    return float.MaxValue;
                // uint.MaxValue becomes 4294967295.0 when returned as a double.
                case PixelType.Gray32:
                    return uint.MaxValue;
                case PixelType.Bgr24:
                    return 255.0;
                case PixelType.Bgra32:
                    return 255.0;
                case PixelType.Bgr48:
                    return 65535.0;
                case PixelType.Bgr96Float:
                    return float.MaxValue;
                case PixelType.Gray64ComplexFloat:
                    return float.MaxValue;
                case PixelType.Bgr192ComplexFloat:
                    return float.MaxValue;
                default:
                    return 255.0;
            }
        }

        /// <summary>
        /// Narrows the range to the bits actually used when the caller passes a positive pixel bit
        /// count for an integer type; otherwise it returns the fixed maximum for the type.
        /// </summary>
        public static double GetMaxValue(this PixelType pixelType, int bitsPerPixel)
        {
            // Gray32 is not counted as an integer by GetIsInteger, so it always takes the fixed
            // uint.MaxValue path here.
            if (bitsPerPixel > 0 && GetIsInteger(pixelType))
            {
                // The per-channel bit count comes from integer division of bitsPerPixel by the
                // channel count. Example: Bgr48 with 36 bits gives 12 bits per channel and a
                // maximum of 4095. Bgr24 with 16 bits gives 16 / 3 = 5 bits and a maximum of 31.
                double maxValue = (1 << GetComponentBitCount(pixelType, bitsPerPixel)) - 1;
                return maxValue;
            }

            return GetMaxValue(pixelType);
        }

        /// <summary>
        /// Derived purely from the byte size, so Bgr24 gives 24 and Gray64ComplexFloat gives 64.
        /// </summary>
        public static int GetBitsPerPixel(this PixelType pixelType)
        {
            return GetBytesPerPixel(pixelType)*8;
        }

        /// <summary>
        /// A positive componentBitCount is multiplied by the channel count, so the result can be
        /// smaller than the storage size. Example: Bgr48 with 12 bits per channel gives 36 rather
        /// than 48. Zero or a negative count falls back to the full storage width.
        /// </summary>
        public static int GetBitsPerPixel(this PixelType pixelType, int componentBitCount)
        {
            if (componentBitCount > 0)
            {
                return componentBitCount*GetComponentCount(pixelType);
            }

            return GetBitsPerPixel(pixelType);
        }

        /// <summary>
        /// Maps a decoded WPF format to the PixelType used for its data. Formats not listed throw,
        /// so callers normally convert first to a format chosen by GetRequiredConversionFormat, all
        /// of whose results are handled here.
        /// </summary>
        public static PixelType GetPixelTypeFromPixelFormat(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormats.Gray8)
                return PixelType.Gray8;

            // Indexed8 is treated as single-byte gray data, without going through its palette.
            if (pixelFormat == PixelFormats.Indexed8)
                return PixelType.Gray8;

            if (pixelFormat == PixelFormats.Gray16)
                return PixelType.Gray16;

            if (pixelFormat == PixelFormats.Bgr24)
                return PixelType.Bgr24;

            // WPF's Rgb48 is reported as Bgr48.
            if (pixelFormat == PixelFormats.Rgb48)
                return PixelType.Bgr48;

            if (pixelFormat == PixelFormats.Gray32Float)
                return PixelType.Gray32Float;

            // Premultiplied Pbgra32 and straight Bgra32 both map to the same Bgra32 type.
            if (pixelFormat == PixelFormats.Pbgra32)
                return PixelType.Bgra32;

            if (pixelFormat == PixelFormats.Bgra32)
                return PixelType.Bgra32;

            // The message carries the unsupported format's name for diagnosis.
            throw new NotSupportedException("Convert " + pixelFormat.ToString());
        }

        /// <summary>
        /// Picks the format an image should be converted to before its pixels are read. The five
        /// directly supported formats pass through unchanged, others are widened or normalised, and
        /// anything unrecognised becomes Bgr24.
        /// </summary>
        public static PixelFormat GetRequiredConversionFormat(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormats.Gray8)
                return pixelFormat;

            if (pixelFormat == PixelFormats.Gray16)
                return pixelFormat;

            if (pixelFormat == PixelFormats.Bgr24)
                return pixelFormat;

            if (pixelFormat == PixelFormats.Rgb48)
                return pixelFormat;

            if (pixelFormat == PixelFormats.Gray32Float)
                return pixelFormat;

            // Indexed8 is expanded to three-byte colour here, although GetPixelTypeFromPixelFormat
            // accepts Indexed8 directly as Gray8.
            if (pixelFormat == PixelFormats.Indexed8)
                return PixelFormats.Bgr24;

            // Bgr32 drops its unused fourth byte by becoming Bgr24.
            if (pixelFormat == PixelFormats.Bgr32)
                return PixelFormats.Bgr24;

            // One-bit black-and-white images are widened to 8-bit gray.
            if (pixelFormat == PixelFormats.BlackWhite)
                return PixelFormats.Gray8;

            if (pixelFormat == PixelFormats.Bgra32)
                return PixelFormats.Bgra32;

            if (pixelFormat == PixelFormats.Pbgra32)
                return PixelFormats.Bgra32;

            // Any other format, such as other indexed or CMYK layouts, is converted to Bgr24.
            return PixelFormats.Bgr24;
        }

        /// <summary>
        /// Inverse of GetPixelTypeFromPixelFormat for the six types WPF can represent directly. For
        /// those, converting to a format and back gives the same PixelType, with Bgr48 going
        /// through Rgb48.
        /// </summary>
        public static PixelFormat GetPixelFormatFromPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return PixelFormats.Gray8;
                case PixelType.Gray16:
                    return PixelFormats.Gray16;
                case PixelType.Gray32Float:
                    return PixelFormats.Gray32Float;
                case PixelType.Bgr24:
                    return PixelFormats.Bgr24;
                case PixelType.Bgr48:
                    return PixelFormats.Rgb48;
                case PixelType.Bgra32:
                    return PixelFormats.Bgra32;
                // Gray32, Bgr96Float and both complex types have no WPF format and are reported as
                // Gray8.
                default:
                    return PixelFormats.Gray8;
            }
        }

        /// <summary>
        /// True for every multi-channel colour layout, including the alpha type and the complex
        /// colour type.
        /// </summary>
        public static bool GetIsColor(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                case PixelType.Bgra32:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for byte and ushort component types; Gray32 and all float types fall to false.
        /// </summary>
        public static bool GetIsInteger(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgra32:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the three single-channel real gray types count; Gray32 and Gray64ComplexFloat do
        /// not.
        /// </summary>
        public static bool IsScalar(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the two types whose components are pairs of real and imaginary floats.
        /// </summary>
        public static bool IsComplex(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat: 
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Number of stored values per pixel, the divisor and multiplier used by the bit-count
        /// overloads. Alpha counts as a channel, and each complex channel counts as two. Unlisted
        /// types, including Gray32, give 1.
        /// </summary>
        public static int GetComponentCount(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return 1;
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return 3;
                case PixelType.Bgra32:
                    return 4;
                // Real plus imaginary part of one gray value.
                case PixelType.Gray64ComplexFloat:
                    return 2;
                case PixelType.Bgr192ComplexFloat:
                    return 6;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Single-channel type with the same storage as one component, used when a pixel is split
        /// into separate channels. Complex types map to Gray32Float, which holds one real or
        /// imaginary part. Types not listed are returned unchanged.
        /// </summary>
        public static PixelType GetComponentPixelType(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return pixelType;
                case PixelType.Bgr24:
                    return PixelType.Gray8;
                case PixelType.Bgr48:
                    return PixelType.Gray16;
                case PixelType.Bgr96Float:
                    return PixelType.Gray32Float;
                case PixelType.Bgra32:
                    return PixelType.Gray8;
                case PixelType.Gray64ComplexFloat:
                    return PixelType.Gray32Float;
                case PixelType.Bgr192ComplexFloat:
                    return PixelType.Gray32Float;
            }
            return pixelType;
        }

        /// <summary>
        /// Number of distinct levels per component: 2^bits for the 8- and 16-bit integer types.
        /// Every float-based type, including the complex ones, shares the 16-bit figure of 65536.
        /// Unlisted types get 256.
        /// </summary>
        public static int GetComponentValueCount(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 256;
                case PixelType.Gray16:
                    return 65536;
                case PixelType.Gray32Float:
                    return 65536;
                case PixelType.Bgr24:
                    return 256;
                case PixelType.Bgr48:
                    return 65536;
                case PixelType.Bgr96Float:
                    return 65536;
                case PixelType.Bgra32:
                    return 256;
                case PixelType.Gray64ComplexFloat:
                    return 65536;
                case PixelType.Bgr192ComplexFloat:
                    return 65536;
            }
            return 256;
        }

        /// <summary>
        /// Storage bits for one component. Complex types give 32 because each real or imaginary
        /// part is a float. Unlisted types, including Gray32, get 8.
        /// </summary>
        public static int GetComponentBitCount(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 8;
                case PixelType.Gray16:
                    return 16;
                case PixelType.Gray32Float:
                    return 32;
                case PixelType.Bgr24:
                    return 8;
                case PixelType.Bgr48:
                    return 16;
                case PixelType.Bgr96Float:
                    return 32;
                case PixelType.Bgra32:
                    return 8;
                case PixelType.Gray64ComplexFloat:
                    return 32;
                case PixelType.Bgr192ComplexFloat:
                    return 32;
            }
            return 8;
        }

        /// <summary>
        /// A positive bitsPerPixel is divided evenly across the channels using integer division.
        /// Example: 64 bits of Gray64ComplexFloat gives 32 per part, and 16 bits of Bgr24 gives 5.
        /// Zero or a negative value falls back to the storage width.
        /// </summary>
        public static int GetComponentBitCount(this PixelType pixelType, int bitsPerPixel)
        {
            if (bitsPerPixel > 0)
            {
                return bitsPerPixel/GetComponentCount(pixelType);
            }

            return GetComponentBitCount(pixelType);
        }

        /// <summary>
        /// Promotes a gray type to the three-channel colour type with the same component storage.
        /// For Gray8, Gray16 and Gray32Float this undoes GetComponentPixelType. Gray32 and the
        /// colour types are returned unchanged.
        /// </summary>
        public static PixelType GetColorPixelType(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return PixelType.Bgr24;
                case PixelType.Gray16:
                    return PixelType.Bgr48;
                case PixelType.Gray32Float:
                    return PixelType.Bgr96Float;
                case PixelType.Gray64ComplexFloat:
                    return PixelType.Bgr192ComplexFloat;
            }
            return pixelType;
        }

        /// <summary>
        /// C# keyword name of the component element type, kept in step with GetComponentDataType.
        /// Every type not listed, including Gray32 and Bgra32, reports byte.
        /// </summary>
        public static string GetComponentDataTypeName(PixelType pixelType)
        {
          switch (pixelType)
          {
              case PixelType.Gray16:
              case PixelType.Bgr48:
                return "ushort";
              case PixelType.Gray32Float:
              case PixelType.Bgr96Float:
              case PixelType.Gray64ComplexFloat:
              case PixelType.Bgr192ComplexFloat:
                return "float";
              default:
                return "byte";
          }
        }

        /// <summary>
        /// Runtime Type of one component, matching the keyword chosen by GetComponentDataTypeName
        /// case for case, with byte as the default.
        /// </summary>
        public static Type GetComponentDataType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return typeof (UInt16);
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return typeof (Single);
                default:
                    return typeof (Byte);
            }
        }
    }
}
