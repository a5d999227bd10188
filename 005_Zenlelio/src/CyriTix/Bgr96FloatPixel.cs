using System;

namespace CyriTix
{

    /// <summary>
    /// Represents an structure of three basic 32-bit Float pixels (RGB) stored together as 96-bit Float pixel.
    /// </summary>
    [Serializable]
    public struct Bgr96FloatPixel
    {
        /// <summary>
        /// Represents the size, in bytes, required to store each structure.
        /// </summary>
        public const int Size = 12;

        /// <summary>
        /// Represents the size, in bits, required to store each structure.
        /// </summary>
        public const int BitsPerPixel = 96;

        /// <summary>
        /// Represents the maximum value for this structure.
        /// </summary>
        public const float MaxValue = 3.4028235E+38f;

        /// <summary>
        ///  Represents the minimum value for this structure.
        /// </summary>
        public const float MinValue = -3.4028235E+38f;

        /// <summary>
        /// Represents the color capacity of this structure.
        /// </summary>
        public const bool IsColor = true;

        /// <summary>
        /// Represents the Blue value of the first pixel of the Bgr96FloatPixel structure.
        /// </summary>
        public float Blue;

        /// <summary>
        /// Represents the Green value of the second pixel of the Bgr96FloatPixel structure.
        /// </summary>
        public float Green;

        /// <summary>
        /// Represents the Red value of the third pixel of the Bgr96FloatPixel structure.
        /// </summary>
        public float Red;

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr96FloatPixel">Bgr96FloatPixel</see> structure.
        /// </summary>
        /// <param name="pixelValue">The initial blue, green and red pixel value.</param>
        public Bgr96FloatPixel(float pixelValue)
        {
            // A single value fills all three channels, making the pixel grey. The complex
            // operators use it to broadcast a scalar reciprocal.
            this.Blue = this.Red = this.Green = pixelValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr96FloatPixel">Bgr96FloatPixel</see> structure.
        /// </summary>
        /// <param name="blue">The initial blue pixel value.</param>
        /// <param name="green">The initial green pixel value.</param>
        /// <param name="red">The initial red pixel value.</param>
        public Bgr96FloatPixel(float blue, float green, float red)
        {
            // The fields are assigned by name, so the order in which they are assigned has no
            // effect. The argument order is blue, green, red.
            this.Blue = blue;
            this.Red = red;
            this.Green = green;
        }

        /// <summary>
        /// Gets the red value of the red pixel.
        /// </summary>
        /// <value>The red pixel value.</value>
        public float RedValue
        {
            get
            {
                return this.Red;
            }
        }

        /// <summary>
        /// Gets the green value of the green pixel.
        /// </summary>
        /// <value>The green pixel value.</value>
        public float GreenValue
        {
            get
            {
                return this.Green;
            }
        }

        /// <summary>
        /// Gets the blue value of the blue pixel.
        /// </summary>
        /// <value>The blue pixel value.</value>
        public float BlueValue
        {
            get
            {
                return this.Blue;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr96FloatPixel is equal to the current Bgr96FloatPixel
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr96FloatPixel is equal to the current Bgr96FloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="value1">The first pixel to compare.</param>
        /// <param name="value2">The second pixel to compare.</param>
        public static bool operator ==(Bgr96FloatPixel value1, Bgr96FloatPixel value2)
        {
            // Fields are compared exactly with float equality, so a NaN channel makes the pixels
            // unequal, even a pixel compared with itself.
            return (
                (value1.Red == value2.Red) &&
                (value1.Green == value2.Green) &&
                (value1.Blue == value2.Blue));
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr96FloatPixel is not equal to the current Bgr96FloatPixel.
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr96FloatPixel is not equal to the current Bgr96FloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="value1">The first pixel to compare.</param>
        /// <param name="value2">The second pixel to compare.</param>
        public static bool operator !=(Bgr96FloatPixel value1, Bgr96FloatPixel value2)
        {

            // This is kept as the exact negation of == above, so a NaN channel makes != true.
            return (
                (value1.Red != value2.Red) ||
                (value1.Green != value2.Green) ||
                (value1.Blue != value2.Blue));
        }

        /// <summary>
        /// Returns a value indicating whether the two Bgr96FloatPixel structures are equal.
        /// </summary>
        /// <returns><b>true</b> if the two Bgr96FloatPixel structures are equal; otherwise, false.</returns>
        /// <param name="value1">The first pixel to compare.</param>
        /// <param name="value2">The second pixel to compare.</param>
        public static bool Equals(Bgr96FloatPixel value1, Bgr96FloatPixel value2)
        {
            // This matches operator == in every case.
            return (
                (value1.Red == value2.Red) &&
                (value1.Green == value2.Green) &&
                (value1.Blue == value2.Blue));
        }

        /// <summary>
        /// Adds two Bgr96FloatPixelpixels.
        /// </summary>
        /// <param name="a">first summand</param>
        /// <param name="b">second summand</param>
        /// <returns>sum</returns>
        public static Bgr96FloatPixel operator +(Bgr96FloatPixel a, Bgr96FloatPixel b)
        {
            // Addition works channel by channel with no clamping, because the values are floats.
            return new Bgr96FloatPixel(a.Blue + b.Blue, a.Green + b.Green, a.Red + b.Red);
        }

        /// <summary>
        /// Adds an Bgr96FloatPixelpixel with a scalar value
        /// </summary>
        /// <param name="a">Bgr96FloatPixelpixel value</param>
        /// <param name="b">float value</param>
        /// <returns>Bgr96FloatPixelpixel value </returns>
        public static Bgr96FloatPixel operator +(Bgr96FloatPixel a, float b)
        {
            // The scalar is added to every channel.
            return new Bgr96FloatPixel(a.Blue + b, a.Green + b, a.Red + b);
        }

        /// <summary>
        /// Adds an Bgr96FloatPixelpixel with a scalar value
        /// </summary>
        /// <param name="a">float value</param>
        /// <param name="b">Bgr96FloatPixelpixel value</param>       
        /// <returns>Bgr96FloatPixelpixel value</returns>
        public static Bgr96FloatPixel operator +(float a, Bgr96FloatPixel b)
        {
            // This delegates to the opposite operand order, so both orders always give the same
            // result.
            return b + a;
        }

        /// <summary>
        /// Subtracts two Bgr96FloatPixelpixels.
        /// </summary>
        /// <param name="a">minuend</param>
        /// <param name="b">subtrahend</param>
        /// <returns>result of subtraction</returns>
        public static Bgr96FloatPixel operator -(Bgr96FloatPixel a, Bgr96FloatPixel b)
        {
            // Subtraction works channel by channel, and results may be negative.
            return new Bgr96FloatPixel(a.Blue - b.Blue, a.Green - b.Green, a.Red - b.Red);
        }

        /// <summary>
        /// Subtracts a scalar value from an Bgr96FloatPixelpixel value
        /// </summary>
        /// <param name="a">Bgr96FloatPixelpixel value</param>
        /// <param name="b">float value </param>
        /// <returns>Bgr96FloatPixelpixel value</returns>
        public static Bgr96FloatPixel operator -(Bgr96FloatPixel a, float b)
        {
            // The scalar is subtracted from every channel.
            return new Bgr96FloatPixel(a.Blue - b, a.Green - b, a.Red - b);
        }

        /// <summary>
        /// Subtracts an Bgr96FloatPixelpixel value from a scalar value
        /// </summary>
        /// <param name="a">float value</param>
        /// <param name="b">Bgr96FloatPixelpixel value</param>
        /// <returns>Bgr96FloatPixelpixel value</returns>
        public static Bgr96FloatPixel operator -(float a, Bgr96FloatPixel b)
        {
            // The scalar is the minuend, so each channel becomes a minus that channel. For
            // example, 10 − (1, 2, 3) gives (9, 8, 7).
            return new Bgr96FloatPixel(a - b.Blue, a - b.Green, a - b.Red);
        }

        /// <summary>
        /// Multiplies two Bgr96FloatPixelpixels
        /// </summary>
        /// <param name="a">Multiplicand Bgr96FloatPixelpixels</param>
        /// <param name="b">Multiplier Bgr96FloatPixelpixels</param>
        /// <returns>Bgr96FloatPixelpixels value</returns>
        public static Bgr96FloatPixel operator *(Bgr96FloatPixel a, Bgr96FloatPixel b)
        {
            // This is the element-wise product of the channels, not any colour mixing.
            return new Bgr96FloatPixel(a.Blue * b.Blue, a.Green * b.Green, a.Red * b.Red);
        }

        /// <summary>
        /// Multiplies a Bgr96FloatPixelpixel value with a scalar value
        /// </summary>
        /// <param name="a">Multiplicand Bgr96FloatPixelpixels value</param>
        /// <param name="b">Multiplier float  value</param>
        /// <returns>Bgr96FloatPixelpixels value</returns>
        public static Bgr96FloatPixel operator *(Bgr96FloatPixel a, float b)
        {
            // Every channel is scaled by the same factor.
            return new Bgr96FloatPixel(a.Blue * b, a.Green * b, a.Red * b);
        }

        /// <summary>
        /// Multiplies a scalar value with an Bgr96FloatPixelpixel value
        /// </summary>
        /// <param name="a">Multiplicand, float value</param>
        /// <param name="b">Multiplier, Bgr96FloatPixelpixel  value</param>
        /// <returns>Bgr96FloatPixelpixel value</returns>
        public static Bgr96FloatPixel operator *(float a, Bgr96FloatPixel b)
        {
            // Multiplication is commutative, so this reuses the other operand order.
            return b * a;
        }

        /// <summary>
        /// Divides two Bgr96FloatPixelpixels
        /// </summary>
        /// <param name="a">Dividend Bgr96FloatPixelpixels</param>
        /// <param name="b">Divisor Bgr96FloatPixelpixels</param>
        /// <returns>result</returns>
        public static Bgr96FloatPixel operator /(Bgr96FloatPixel a, Bgr96FloatPixel b)
        {
            // Division works channel by channel. A zero divisor channel gives infinity or NaN in
            // that channel rather than throwing.
            return new Bgr96FloatPixel(a.Blue / b.Blue, a.Green / b.Green, a.Red / b.Red);
        }

        /// <summary>
        /// Divides an Bgr96FloatPixelpixels value by a scalar value
        /// </summary>
        /// <param name="a">Dividend Bgr96FloatPixelpixels value</param>
        /// <param name="b">Divisor, float value</param>
        /// <returns>Bgr96FloatPixelpixels value</returns>
        public static Bgr96FloatPixel operator /(Bgr96FloatPixel a, float b)
        {
            // Dividing by a zero scalar gives infinity or NaN in every channel rather than
            // throwing.
            return new Bgr96FloatPixel(a.Blue / b, a.Green / b, a.Red / b);
        }

        /// <summary>
        /// Divides a scalar value by an Bgr96FloatPixelpixel value
        /// </summary>
        /// <param name="a">Dividend, float value</param>
        /// <param name="b">Divisor, Bgr96FloatPixelpixels value</param>
        public static Bgr96FloatPixel operator /(float a, Bgr96FloatPixel b)
        {
            // Each channel becomes a divided by that channel. The complex division operators use
            // this to build reciprocals such as 1/b.
            return new Bgr96FloatPixel(a / b.Blue, a / b.Green, a / b.Red);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a byte, calculating the average value of the components of the normalized pixel
        /// </summary>
        public byte ToByte()
        {
            // Channels are averaged before rounding. For example, (100, 101, 102.4) averages to
            // about 101.13 and rounds to 101.
            float average = (Blue + Green + Red) / 3;
            // Adding 0.5 and then truncating rounds to the nearest value. Averages below −0.5
            // clamp to 0 and averages from 254.5 upward clamp to 255. A NaN average fails the
            // first comparison and becomes 255.
            return (byte)(average < 254.5f ? (average > -0.5f ? average + 0.5f : 0) : 255);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a unsigned short, calculating the average value of the components of the normalized pixel
        /// </summary>
        public UInt16 ToUInt16()
        {
            // The channels are averaged before rounding, as in ToByte.
            float average = (Blue + Green + Red) / 3;
            // This uses the same round-and-clamp rule as ToByte, but with 65535 as the upper
            // limit. A NaN average becomes 65535.
            return (UInt16)(average < 65534.5f ? (average > -0.5f ? average + 0.5f : 0) : 65535);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Gray8Pixel">Gray8Pixel</see>, calculating the average value of the components of the normalized pixel
        /// </summary>
        public Gray8Pixel ToGray8Pixel()
        {
            // This inherits ToByte's averaging, rounding and clamping.
            return new Gray8Pixel(this.ToByte());
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Gray16Pixel">Gray16Pixel</see>, calculating the average value of the components of the normalized pixel
        /// </summary>
        public Gray16Pixel ToGray16Pixel()
        {
            // This inherits ToUInt16's averaging, rounding and clamping.
            return new Gray16Pixel(this.ToUInt16());
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Gray32FloatPixel">Gray32FloatPixel</see> value. Averages all pixels
        /// </summary>
        public Gray32FloatPixel ToGray32FloatPixel()
        {
            // This is a plain average with no rounding or clamping, so any float range passes
            // through.
            return new Gray32FloatPixel((Blue + Green + Red) / 3);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Gray64ComplexFloatPixel">Gray64ComplexFloatPixel</see> value. Averages all pixels
        /// </summary>
        public Gray64ComplexFloatPixel ToComplexPixel()
        {
            // The average becomes the value passed to the single-argument Gray64ComplexFloatPixel
            // constructor.
            return new Gray64ComplexFloatPixel((Blue + Green + Red) / 3);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Bgr24Pixel">Bgr24Pixel</see>
        /// </summary>
        public Bgr24Pixel ToBgr24Pixel()
        {
            // Each channel is rounded and clamped on its own to the 0–255 range. For example,
            // 254.6 becomes 255 and −3 becomes 0. A NaN channel becomes 255.
            return new Bgr24Pixel((byte)(Blue < 254.5f ? (Blue > -0.5f ? Blue + 0.5f : 0) : 255),
                                   (byte)(Green < 254.5f ? (Green > -0.5f ? Green + 0.5f : 0) : 255),
                                   (byte)(Red < 254.5f ? Red > -0.5f ? Red + 0.5f : 0 : 255));
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Bgra32Pixel">Bgra32Pixel</see>
        /// </summary>
        public Bgra32Pixel ToBgra32Pixel()
        {
            // This uses the same per-channel rounding and clamping as ToBgr24Pixel, with alpha
            // always 255 so the pixel is opaque.
            return new Bgra32Pixel((byte)(Blue < 254.5f ? (Blue > -0.5f ? Blue + 0.5f : 0) : 255),
                                   (byte)(Green < 254.5f ? (Green > -0.5f ? Green + 0.5f : 0) : 255),
                                   (byte)(Red < 254.5f ? Red > -0.5f ? Red + 0.5f : 0 : 255),
                                   255);
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Bgr48Pixel">Bgr48Pixel</see> 
        /// </summary>
        public Bgr48Pixel ToBgr48Pixel()
        {
            // Each channel is rounded and clamped on its own to the 0–65535 range. A NaN channel
            // becomes 65535.
            return new Bgr48Pixel((ushort)(Blue < 65534.5f ? (Blue > -0.5f ? Blue + 0.5f : 0) : 65535),
                                   (ushort)(Green < 65534.5f ? (Green > -0.5f ? Green + 0.5f : 0) : 65535),
                                   (ushort)(Red < 65534.5f ? (Red > -0.5f ? Red + 0.5f : 0) : 65535));
        }

        /// <summary>
        /// Converts the current Bgr96FloatPixel value to a <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> value
        /// </summary>
        /// <returns>The complex pixel with the current values as real parts.</returns>
        public Bgr192ComplexFloatPixel ToComplexBGRPixel()
        {
            // The channels become real parts and the imaginary parts are zero, so Abs on the
            // result gives back the absolute channel values.
            return new Bgr192ComplexFloatPixel(Blue, Green, Red);
        }

        /// <summary>
        /// Converts the value of the current Bgr96FloatPixel object to its equivalent String representation.
        /// </summary>
        /// <returns>The String representation of the current Bgr96FloatPixel structure.</returns>
        public override string ToString()
        {
            // Output is in red, green, blue order with four significant digits, so the text can
            // hide small differences between values that compare unequal.
            return String.Format("R:{0:g4} G:{1:g4} B:{2:g4}", Red, Green, Blue);
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr96FloatPixel is equal to the current Bgr96FloatPixel
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr96FloatPixel is equal to the current Bgr96FloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="otherPixel">The pixels to compare.</param>
        public override bool Equals(object otherPixel)
        {
            // A boxed value of any other type, including null, is never equal.
            if (otherPixel is Bgr96FloatPixel)
            {
                Bgr96FloatPixel o = (Bgr96FloatPixel)otherPixel;
                // The same exact float comparison as operator == is used, so Equals and == agree.
                return ((Red == o.Red) &&
               (Green == o.Green) &&
               (Blue == o.Blue));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the hash code for the current Bgr96FloatPixel instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses truncated channel values, so pixels that are equal always share a
            // hash. Values that differ only in their fractions, such as 1.2 and 1.7, collide.
            return (int)Red ^ (int)Green ^ (int)Blue;
        }
    }
}
