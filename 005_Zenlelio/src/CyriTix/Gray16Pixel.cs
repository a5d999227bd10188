using System;
using System.Windows.Media;
using CyriTix;

namespace CyriTix
{
    [Serializable()]
    public struct Gray16Pixel
    {
        public static readonly PixelFormat PixelFormat = PixelFormats.Gray16;

        public const int Size = 2;

        /// This is the maximum value for one component
        public const ushort MaxValue = UInt16.MaxValue;

        /// This is the minimum value for one component
        public const ushort MinValue = 0;

        /// This property describes whether this pixel represents an RGB color
        public const bool IsColor = false;

        /// This is the gray intensity
        public ushort Value;

        /// constructor
        /// <param name="value">pixelvalue</param>
        public Gray16Pixel(ushort value)
        {
            Value = value;
        }

        /// equality
        public static bool operator ==(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value == w2.Value;
        }

        /// inequality
        public static bool operator !=(Gray16Pixel w1, Gray16Pixel w2)
        {
            return (!(w1.Value == w2.Value));
        }

        /// greater 
        public static bool operator >(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value > w2.Value;
        }

        /// greater equal
        public static bool operator >=(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value >= w2.Value;
        }

        /// less as 
        public static bool operator <(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value < w2.Value;
        }

        /// less equal 
        public static bool operator <=(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value <= w2.Value;
        }

        /// equality
        public static bool Equals(Gray16Pixel w1, Gray16Pixel w2)
        {
            return w1.Value == w2.Value;
        }

        /// for simplicity my pixels will always be shades of grey, 
        /// you may extend and/or change this
        public Bgr24Pixel ToBgr24Pixel()
        {
            // Keeps the high byte only, so 0x01FF becomes 1 and the low 8 bits are dropped.
            byte b = (byte)(Value >> 8);
            return new Bgr24Pixel(b, b, b);
        }

        public Bgr48Pixel ToBgr48Pixel()
        {
            return new Bgr48Pixel(Value);
        }

        /// for simplicity my pixels will always be shades of grey, 
        /// you may extend and/or change this
        public Gray8Pixel ToGray8Pixel()
        {
            byte g = (byte)(Value >> 8);
            return new Gray8Pixel(g);
        }

        /// for simplicity my pixels will always be shades of grey, 
        /// you may extend and/or change this
        public Gray32FloatPixel ToGray32FloatPixel()
        {
            // Keeps the value on the range 0..65535 that Gray32FloatPixel.ToGray16Pixel expects,
            // as Gray8Pixel keeps 0..255.
            return new Gray32FloatPixel(Value);
        }

        public override string ToString()
        {
            // This formats with the current culture.
            return string.Format("{0}", Value);
        }

        /// equality
        public override bool Equals(Object otherPixel)
        {
            if (otherPixel is Gray16Pixel)
            {
                return Value == ((Gray16Pixel)otherPixel).Value;
            }
            else if (otherPixel is UInt16)
            {
                return Value == (UInt16)otherPixel;
            }
            else
            {
                return false;
            }

        }

        /// GetHashCode
        public override int GetHashCode()
        {
            return Value;
        }
    }
}
