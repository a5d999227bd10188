using System;
using System.Globalization;
using CyriTix;

namespace CyriTix
{
    /// <summary>
    /// Six bytes, laid out in field order Blue, Green, Red with 16 bits per channel.
    /// </summary>
    [Serializable()]
    public struct Bgr48Pixel
    {
        public const int Size = 6;

        public const int BitsPerPixel = 48;

        /// <summary>
        /// This is the maximum value for one component
        /// </summary>
        public const ushort MaxValue = UInt16.MaxValue;

        /// <summary>
        /// This is the minimum value for one component
        /// </summary>
        public const ushort MinValue = 0;

        /// This determines if the object is a visible color or not
        public const bool IsColor = true;

        /// <summary>
        ///  This is the intensity of the blue component
        /// </summary>
        public ushort Blue;

        /// <summary>
        ///  This is the intensity of the green component
        /// </summary>
        public ushort Green;

        /// <summary>
        ///  This is the intensity of the red component
        /// </summary>
        public ushort Red;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">A combined (ore common) pixel value for blue, green, red</param>
        public Bgr48Pixel(ushort value)
        {
            // Gives a gray pixel with all three channels equal.
            Blue = Red = Green = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blue">blue pixel value</param>
        /// <param name="green">green pixel value</param>
        /// <param name="red">red pixel value</param>
        public Bgr48Pixel(ushort blue, ushort green, ushort red)
        {
            Blue = blue;
            Red = red;
            Green = green;
        }

        /// <summary>
        ///  Red component value
        /// </summary>
        public ushort RedValue
        {
            get { return Red; }
        }

        /// <summary>
        ///  Green component value
        /// </summary>
        public ushort GreenValue
        {
            get { return Green; }
        }

        /// <summary>
        ///  Blue component value
        /// </summary>
        public ushort BlueValue
        {
            get { return Blue; }
        }

        /// <summary>
        /// equality
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool operator ==(Bgr48Pixel v1, Bgr48Pixel v2)
        {
            return (v1.Red == v2.Red && v1.Green == v2.Green && v1.Blue == v2.Blue);
        }

        /// <summary>
        /// inequality
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool operator !=(Bgr48Pixel v1, Bgr48Pixel v2)
        {
            // Equivalent to the negation of ==.
            return (v1.Red != v2.Red || v1.Green != v2.Green || !(v1.Blue == v2.Blue));
        }

        /// <summary>
        /// equality
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool Equals(Bgr48Pixel v1, Bgr48Pixel v2)
        {
            return (v1.Red == v2.Red && v1.Green == v2.Green && v1.Blue == v2.Blue);
        }

        /// <summary>
        /// Return a grayscale version of this pixel based on a simple addition of all primary colors.
        /// </summary>
        /// <returns></returns>
        public byte ToByte()
        {
            // The sum is computed as an int, so it cannot overflow; at most it is 3 × 65535. The
            // shift runs after the division, so 65535 in every channel gives 65535 and then 255.
            return (byte)((Blue + Green + Red) / 3 >> 8);
        }

        /// <summary>
        /// Return a grayscale version of this pixel based on a simple addition of all primary colors.
        /// </summary>
        /// <returns></returns>
        public ushort ToUInt16()
        {
            // This is an unweighted mean of the channels, not a luminance formula. Integer
            // division drops the fraction, so 1, 1, 2 gives 1.
            return (ushort)((Blue + Green + Red) / 3);
        }

        public Bgr24Pixel ToBgr24Pixel()
        {
            // Each channel keeps only its high byte; for example 0x12FF becomes 0x12.
            return new Bgr24Pixel((byte)(Blue >> 8), (byte)(Green >> 8), (byte)(Red >> 8));
        }

        public Gray8Pixel ToGray8Pixel()
        {
            // Use a simple addition of all primaries to define the gray value.
            return new Gray8Pixel((byte)((Blue + Green + Red) / 3 >> 8));
        }

        public Gray16Pixel ToGray16Pixel()
        {
            // Use a simple addition of all primaries to define the gray value.
            return new Gray16Pixel((ushort)((Blue + Green + Red) / 3));
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "R:{0} G:{1} B:{2}", Red, Green, Blue);
        }

        /// <summary>
        /// equality
        /// </summary>
        /// <param name="otherPixel"></param>
        /// <returns></returns>
        public override bool Equals(Object otherPixel)
        {
            if (otherPixel is Bgr48Pixel)
            {
                Bgr48Pixel p = (Bgr48Pixel)otherPixel;
                return Red == p.Red && Green == p.Green && Blue == p.Blue;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///  GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // FXCop - This formula is used to calculate the hash code: r xor g xor b
            return Red ^ Green ^ Blue;
        }
    }
}
