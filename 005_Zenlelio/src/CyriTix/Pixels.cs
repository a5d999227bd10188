    namespace CyriTix
    {
        using System;
        using System.Windows.Media.Imaging;
using CyriTix.Primitives;
        using PixelFormat = System.Windows.Media.PixelFormat;
        using PixelFormats = System.Windows.Media.PixelFormats;

        /// <summary>
        /// Structure used to store data for 8 bits grayscale pixel.
        /// </summary>
        [Serializable]
        public struct Gray8Pixel
        {
            /// <summary>
            /// Pixel Size in bytes
            /// </summary>
            public const int Size = 1;

            /// <summary>
            /// Bits per Pixel
            /// </summary>
            public const int BitsPerPixel = 8;

            /// <summary>
            /// Max. value any channel in the pixel can hold
            /// </summary>
            public const byte MaxValue = byte.MaxValue;

            /// <summary>
            /// Min. value any channel in the pixel can hold
            /// </summary>
            public const byte MinValue = byte.MinValue;

            /// <summary>
            /// Tells us if the pixel is of color type or not.
            /// </summary>
            public const bool IsColor = false;

            /// <summary>
            /// The data encapsulated in the given object
            /// </summary>
            public byte Value;

            /// <summary>
            /// Initializes a new instance of the <see cref="Gray8Pixel"/> struct.
            /// </summary>
            /// <param name="value">The value.</param>
            public Gray8Pixel(byte value)
            {
                this.Value = value;
            }

            /// <summary>
            /// Tests for equality operator. 
            /// </summary>
            /// <param name="pixel1">Pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">Pixel 2 with bounds to be tested</param>
            /// <returns>
            /// true if two Gray8Pixels are the same. False otherwise.
            /// </returns>
            public static bool operator ==(Gray8Pixel pixel1, Gray8Pixel pixel2)
            {
                return pixel1.Value == pixel2.Value;
            }

            /// <summary>
            /// Tests for inequality operator. 
            /// </summary>
            /// <param name="pixel1">Pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">Pixel 2 with bounds to be tested</param>
            /// <returns>
            /// true if the Gray8Pixels are different returns true. False otherwise.
            /// </returns>
            public static bool operator !=(Gray8Pixel pixel1, Gray8Pixel pixel2)
            {
                return !(pixel1.Value == pixel2.Value);
            }

            /// <summary>
            /// Equality test.
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>
            /// Check for equality - True if equal, false otherwise.
            /// </returns>
            public static bool Equals(Gray8Pixel pixel1, Gray8Pixel pixel2)
            {
                return pixel1.Value == pixel2.Value;
            }

            /// <summary>
            /// Convert to Bgr24Pixel.
            /// </summary>
            /// <returns>
            /// Bgr24 pixel.
            /// </returns>
            public Bgr24Pixel ToBgr24Pixel()
            {
                return new Bgr24Pixel(this.Value, this.Value, this.Value);
            }

            /// <summary>
            /// Convert to Bgr48Pixel.
            /// </summary>
            /// <returns>
            /// Bgr48 pixel.
            /// </returns>
            public Bgr48Pixel ToBgr48Pixel()
            {
                // Shifting left by 8 maps 255 to 65280, not 65535, so full white does not become
                // the 16-bit maximum.
                ushort val = (ushort)(this.Value << 8);
                return new Bgr48Pixel(val, val, val);
            }

            /// <summary>
            /// Convert to Gray16Pixel.
            /// </summary>
            /// <returns>
            /// Gray16 pixel.
            /// </returns>
            public Gray16Pixel ToGray16Pixel()
            {
                return new Gray16Pixel((ushort)(this.Value << 8));
            }

            /// <summary>
            /// Convert to Gray32FloatPixel.
            /// </summary>
            /// <returns>
            /// Gray32 pixel.
            /// </returns>
            public Gray32FloatPixel ToGray32FloatPixel()
            {
                // Keeps the value on the range 0..255 that Gray32FloatPixel.ToByte expects.
                return new Gray32FloatPixel(this.Value);
            }

            /// <summary>
            /// This is the default ToString method.
            /// </summary>
            /// <returns>The value of the pixel</returns>
            public override string ToString()
            {
                return string.Format("{0}", this.Value);
            }

            /// <summary>
            /// Equality test.
            /// </summary>
            /// <param name="otherPixel">Other pixel with bounds to be tested</param>
            /// <returns>
            /// Check for equality - True if equal, false otherwise.
            /// </returns>
            public override bool Equals(object otherPixel)
            {
                if (otherPixel is Gray8Pixel)
                {
                    return this.Value == ((Gray8Pixel)otherPixel).Value;
                }
                else if (otherPixel is byte)
                {
                    // A boxed byte compares equal to this pixel, but a byte's own Equals does not
                    // compare equal to a Gray8Pixel, so equality is not symmetric.
                    return this.Value == (byte)otherPixel;
                }

                return false;
            }

            /// <summary>
            /// Hash code fot the pixel
            /// </summary>
            /// <returns>hash</returns>
            public override int GetHashCode()
            {
                return this.Value;
            }
        }

        /// <summary>
        /// Color structure
        /// </summary>  
        [Serializable]
        public struct Bgr24Pixel
        {
            /// <summary>
            /// Pixel Size in bytes
            /// </summary>
            public const int Size = 3;

            /// <summary>
            /// Pixel format used to create the BitmapSource
            /// </summary>
            public static readonly PixelFormat PixelFormat = PixelFormats.Bgr24;

            /// <summary>
            /// Bits per Pixel
            /// </summary>
            public const int BitsPerPixel = 24;

            /// <summary>
            /// Max. value any channel in the pixel can hold
            /// </summary>
            public const byte MaxValue = byte.MaxValue;

            /// <summary>
            /// Min. value any channel in the pixel can hold
            /// </summary>
            public const byte MinValue = byte.MinValue;

            /// <summary>
            /// Tells us if the pixel is of color type or not.
            /// </summary>
            public const bool IsColor = true;

            /// <summary>
            /// The Blue portion of the pixel
            /// </summary>
            public byte Blue;

            /// <summary>
            /// The Green portion of the pixel
            /// </summary>
            public byte Green;

            /// <summary>
            /// The Red portion of the pixel
            /// </summary>
            public byte Red;

            /// <summary>
            /// Initializes a new instance of the <see cref="Bgr24Pixel"/> struct.
            /// </summary>
            /// <param name="value">Value to use for all channels</param>
            public Bgr24Pixel(byte value)
            {
                // Sets every channel to the same value, so the result is gray.
                this.Blue = this.Red = this.Green = value;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Bgr24Pixel"/> struct.
            /// </summary>
            /// <param name="blue">The value for the blue channel</param>
            /// <param name="green">The value for the green channel</param>
            /// <param name="red">The value for the red channel</param>
            public Bgr24Pixel(byte blue, byte green, byte red)
            {
                this.Blue = blue;
                this.Red = red;
                this.Green = green;
            }

            /// <summary>
            /// Gets the red value.
            /// </summary>
            public byte RedValue
            {
                get
                {

                    return this.Red;
                }
            }

            /// <summary>
            /// Gets the green value.
            /// </summary>
            public byte GreenValue
            {
                get
                {
                    return this.Green;
                }
            }

            /// <summary>
            /// Gets the blue value.
            /// </summary>
            public byte BlueValue
            {
                get
                {
                    return this.Blue;
                }
            }

            /// <summary>
            /// Test for difference
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>Are the not equal</returns>
            public static bool operator !=(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
            {
                return pixel1.Red != pixel2.Red ||
                   pixel1.Green != pixel2.Green ||
                   pixel1.Blue != pixel2.Blue;
            }

            /// <summary>
            /// Test for equality
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>Are they equal or not</returns>
            public static bool operator ==(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
            {
                return pixel1.Red == pixel2.Red &&
                   pixel1.Green == pixel2.Green &&
                   pixel1.Blue == pixel2.Blue;
            }

            /// <summary>
            /// Equality test
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>
            /// Check for equality - True if equal, false otherwise.
            /// </returns>
            public static bool Equals(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
            {
                return pixel1.Red == pixel2.Red &&
                   pixel1.Green == pixel2.Green &&
                   pixel1.Blue == pixel2.Blue;
            }

            /// <summary>
            /// Convert to byte
            /// </summary>
            /// <returns>Byte data type</returns>
            public byte ToByte()
            {
                // Plain mean with truncation. The int sum, at most 765, cannot overflow. For
                // example, (10+11+12)/3 gives 11.
                return (byte)((Blue + Green + Red) / 3);
            }

            /// <summary>
            /// Convert to UInt16
            /// </summary>
            /// <returns>UInt16 data type</returns>
            public ushort ToUInt16()
            {
                // The 8-bit mean is moved to the high byte, so the maximum is 65280.
                return (ushort)(((Blue + Green + Red) / 3) << 8);
            }

            /// <summary>
            /// Convert to Gray8Pixel.
            /// </summary>
            /// <returns>
            /// Gray8 pixel.
            /// </returns>
            public Gray8Pixel ToGray8Pixel()
            {
                return new Gray8Pixel((byte)((Blue + Green + Red) / 3));
            }

            /// <summary>
            /// Convert to Gray16Pixel.
            /// </summary>
            /// <returns>
            /// Gray16 pixel.
            /// </returns>
            public Gray16Pixel ToGray16Pixel()
            {
                return new Gray16Pixel((ushort)(((Blue + Green + Red) / 3) << 8));
            }

            /// <summary>
            /// Convert to Bgr48Pixel.
            /// </summary>
            /// <returns>
            /// Bgr48 pixel.
            /// </returns>
            public Bgr48Pixel ToBgr48Pixel()
            {
                return new Bgr48Pixel((ushort)(Blue << 8), (ushort)(Green << 8), (ushort)(Red << 8));
            }

            /// <summary>
            /// Conversion to string.
            /// </summary>
            /// <returns>a comma seperated string of the channel values</returns>
            public override string ToString()
            {
                return string.Format("R:{0} G:{1} B:{2}", Red, Green, Blue);
            }

            /// <summary>
            /// Equality test
            /// </summary>
            /// <param name="obj">pixel to be tested with the this pixel</param>
            /// <returns>Returns true or false depending on equality</returns>
            public override bool Equals(object obj)
            {
                if (obj is Bgr24Pixel)
                {
                    var p = (Bgr24Pixel)obj;
                    return this.Red == p.Red && this.Green == p.Green && this.Blue == p.Blue;
                }

                return false;
            }

            /// <summary>
            /// Get hash code for the pixel
            /// </summary>
            /// <returns>hash code as int</returns>
            public override int GetHashCode()
            {
                // An XOR of the channels means permuted pixels such as (1,2,3) and (3,2,1)
                // collide. This is allowed for hashing, since equality still checks each channel.
                return Red ^ Green ^ Blue;
            }
        }

        /// <summary>
        /// Grayscale floating point pixel structure
        /// </summary>  
        [Serializable]
        public struct Gray32FloatPixel
        {
            /// <summary>
            /// Pixel Size in bytes
            /// </summary>
            public const int Size = 4;

            /// <summary>
            /// Bits per Pixel
            /// </summary>
            public const int BitsPerPixel = 32;

            /// <summary>
            /// Max. value any channel in the pixel can hold
            /// </summary>
            public const float MaxValue = float.MaxValue;

            /// <summary>
            /// Min. value any channel in the pixel can hold
            /// </summary>
            public const float MinValue = float.MinValue;

            /// <summary>
            /// Tells us if the pixel is of color type or not.
            /// </summary>
            public const bool IsColor = false;

            /// <summary>
            /// The value encapsulated in the given object
            /// </summary>
            public float Value;

            /// <summary>
            /// Initializes a new instance of the <see cref="Gray32FloatPixel"/> struct.
            /// </summary>
            /// <param name="value">Value of the pixel</param>
            public Gray32FloatPixel(float value)
            {
                this.Value = value;
            }

            /// <summary>
            /// Test for equality
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>Are they equal or not</returns>
            public static bool operator ==(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2)
            {
                return pixel1.Value == pixel2.Value;
            }

            /// <summary>
            /// Test for difference
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>Are the not equal or not</returns>
            public static bool operator !=(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2)
            {
                return !(pixel1.Value == pixel2.Value);
            }

            /// <summary>
            /// The equality the pixels
            /// </summary>
            /// <param name="pixel1">pixel 1 with bounds to be tested</param>
            /// <param name="pixel2">pixel 2 with bounds to be tested</param>
            /// <returns>
            /// Are the pixels equal or not
            /// </returns>
            public static bool Equals(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2)
            {
                return pixel1.Value == pixel2.Value;
            }

            /// <summary>
            /// Convert to byte
            /// </summary>
            /// <returns>byte data type</returns>
            public byte ToByte()
            {
                // Rounds half up and clamps to 0..255. For example, 12.5 gives 13, -3 gives 0 and
                // 300 gives 255. NaN fails the first test and gives 255.
                return (Value < 254.5) ? ((Value > -0.5) ? (byte)(Value + .5f) : (byte)0) : (byte)255;
            }

            /// <summary>
            /// Convert to UInt16
            /// </summary>
            /// <returns>UInt16 data type</returns>
            public ushort ToUInt16()
            {
                // The same rounding and clamping, over the range 0..65535.
                return (Value < 65534.5) ? ((Value > -0.5) ? (ushort)(Value + .5f) : (ushort)0) : (ushort)65535;
            }

            /// <summary>
            /// Convert to Gray8Pixel.
            /// </summary>
            /// <returns>
            /// Gray8 pixel.
            /// </returns>
            public Gray8Pixel ToGray8Pixel()
            {
                return new Gray8Pixel(this.ToByte());
            }

            /// <summary>
            /// Convert to Gray16Pixel.
            /// </summary>
            /// <returns>
            /// Gray16 pixel.
            /// </returns>
            public Gray16Pixel ToGray16Pixel()
            {
                return new Gray16Pixel(this.ToUInt16());
            }

            /// <summary>
            /// Convert to Gray64ComplexFloatPixel.
            /// </summary>
            /// <returns>
            /// Gray64Complex pixel.
            /// </returns>
            public Gray64ComplexFloatPixel ToGray64ComplexFloatPixel()
            {
                return new Gray64ComplexFloatPixel(Value);
            }

            /// <summary>
            /// Convert to Bgr24Pixel.
            /// </summary>
            /// <returns>
            /// Bgr24 pixel.
            /// </returns>
            public Bgr24Pixel ToBgr24Pixel()
            {
                return new Bgr24Pixel(this.ToByte());
            }

            /// <summary>
            /// Convert to Bgr48Pixel.
            /// </summary>
            /// <returns>
            /// Bgr48 pixel.
            /// </returns>
            public Bgr48Pixel ToBgr48Pixel()
            {
                return new Bgr48Pixel(this.ToUInt16());
            }

            /// <summary>
            /// Convert to Bgr192ComplexFloatPixel.
            /// </summary>
            /// <returns>
            /// Bgr192Complex pixel.
            /// </returns>
            public Bgr192ComplexFloatPixel ToBgr192ComplexFloatPixel()
            {
                return new Bgr192ComplexFloatPixel(Value);
            }

            /// <summary>
            /// This is the default conversion method
            /// </summary>
            /// <returns>pixel value</returns>
            public override string ToString()
            {
                return string.Format("{0:g4}", this.Value);
            }

            /// <summary>
            /// Equality test
            /// </summary>
            /// <param name="otherPixel">Other pixel with bounds to be tested</param>
            /// <returns>
            /// Check for equality - True if equal, false otherwise.
            /// </returns>
            public override bool Equals(object otherPixel)
            {
                if (otherPixel is Gray32FloatPixel)
                {
                    return Value == ((Gray32FloatPixel)otherPixel).Value;
                }
                else if (otherPixel is float)
                {
                    return Value == (float)otherPixel;
                }
                else if (otherPixel is double)
                {
                    // The float is widened to double, so a double that is not exactly
                    // representable as a float, such as 0.1, never compares equal.
                    return Value == (double)otherPixel;
                }
                 
                return false;
            }

            /// <summary>
            /// Get hash code for the pixel
            /// </summary>
            /// <returns>hash code as int</returns>
            public override int GetHashCode()
            {
                // Truncates toward zero, so values such as 1.2 and 1.7 share a hash. NaN and very
                // large values give an unspecified int.
                return (int)Value;
            }
        }
    }
