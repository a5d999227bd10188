using System;
using System.Globalization;

namespace CyriTix
{
    /// <summary>
    /// Defines a pixel with 64-bit structured floating point complex numbers with imaginary and real parts.
    /// </summary>
    /// \ingroup GrayPixelGroup
    [Serializable]
    public struct Gray64ComplexFloatPixel
    {
        #region constant fields

        /// <summary>
        /// The size of a Gray64ComplexFloatPixel in bytes
        /// </summary>
        public const int Size = 8;

        /// <summary>
        /// Defines how many bits per pixel are used.
        /// </summary>
        public const int BitsPerPixel = 64; 

        /// <summary>
        /// Defines the upper limit of a structured floating point pixel.
        /// </summary>
        public const float MaxValue = float.MaxValue;

        /// <summary>
        /// Defines the lower limit of a structured floating point pixel.
        /// </summary>
        public const float MinValue = float.MinValue;

        /// <summary>
        /// Defines whether this pixel type is a color pixel (False).
        /// </summary>
        public const bool IsColor = false;

        #endregion

        #region fields

        /// <summary>
        /// Defines the real part as floating point number.
        /// </summary>
        public float Real;

        /// <summary>
        /// Defines the imaginary part as floating point number.
        /// </summary>
        public float Imaginary;

        #endregion
        #region constructors

        /// <summary>
        /// Initializes an instance of a <see cref="Gray64ComplexFloatPixel"/> with
        /// the specified value.
        /// </summary>
        /// <param name="real">Value of the real part of the pixel.</param>
        public Gray64ComplexFloatPixel(float real)
        {
            this.Real = real;
            // Only the real part is given, so the imaginary part is set to zero and the pixel lies
            // on the real axis.
            this.Imaginary = 0;
        }

        /// <summary>
        /// Initializes an instance of a <see cref="Gray64ComplexFloatPixel"/> with
        /// the specified value.
        /// </summary>
        /// <param name="real">Value of the real part of the pixel.</param>
        /// <param name="imaginary">Value of the imaginary part of the pixel.</param>
        public Gray64ComplexFloatPixel(float real, float imaginary)
        {
            this.Real = real;
            this.Imaginary = imaginary;
        }
        #endregion

        #region properties

        /// <summary>
        /// Returns the value of the real part of the pixel.
        /// </summary>
        public float RealVal
        {
            get
            {
                return Real;
            }
        }

        /// <summary>
        /// Returns the value of the imaginary part of the pixel.
        /// </summary>
        public float ImaginaryVal
        {
            get
            {
                return this.Imaginary;
            }
        }
        #endregion

        #region public methods
        
        /// <summary>
        /// Tests whether two specified Gray64ComplexFloatPixel have equivalent values.
        /// </summary>
        /// <param name="pixel1">Pixel that is tested for equality. </param>
        /// <param name="pixel2">Pixel that is tested for equality. </param>
        /// <returns>True if pixels are equivalent; otherwise, false.</returns>
        public static bool operator ==(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            // Exact float comparison: NaN parts never compare equal, and 0.0 equals -0.0.
            return pixel1.Real == pixel2.Real && pixel1.Imaginary == pixel2.Imaginary;
        }

        /// <summary>
        /// Tests whether two specified Gray64ComplexFloatPixel have non-equivalent values.
        /// Overloads operator !=.
        /// </summary>
        /// <param name="pixel1">Pixel that is tested for inequality. </param>
        /// <param name="pixel2">Pixel that is tested for inequality. </param>
        /// <returns>True if pixels are non-equivalent; otherwise, false.</returns>
        public static bool operator !=(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            // Negation of == part by part, so a NaN in either part makes two pixels unequal, even
            // a pixel compared with itself.
            return pixel1.Real != pixel2.Real || pixel1.Imaginary != pixel2.Imaginary;
        }

        /// <summary>
        /// Tests whether two specified Gray64ComplexFloatPixel have equivalent values.
        /// </summary>
        /// <param name="pixel1">Pixel that is tested for equality. </param>
        /// <param name="pixel2">Pixel that is tested for equality. </param>
        /// <returns>True if pixels are equivalent; otherwise, false.</returns>
        public static bool Equals(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            return pixel1.Real == pixel2.Real && pixel1.Imaginary == pixel2.Imaginary;
        }

        /// <summary>
        /// Returns the pixel value of a Gray64ComplexFloatPixel addendum. Overloads the
        /// + operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel addendum. </param>
        /// <param name="pixel2">A Gray64ComplexFloatPixel addendum. </param>
        /// <returns> This returns the pixels summed. </returns>
        public static Gray64ComplexFloatPixel operator +(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            return new Gray64ComplexFloatPixel(pixel1.Real + pixel2.Real, pixel1.Imaginary + pixel2.Imaginary);
        }

        /// <summary>
        /// Returns the pixel difference of a specified pixel from a specified minuend
        /// pixel. Overloads the - operator.
        /// </summary>
        /// <param name="pixel1">The pixel from which pixel2 is subtracted. </param>
        /// <param name="pixel2">The pixel to subtract from pixel1. </param>
        /// <returns> This returns the pixels subtracted. </returns>
        public static Gray64ComplexFloatPixel operator -(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            return new Gray64ComplexFloatPixel(pixel1.Real - pixel2.Real, pixel1.Imaginary - pixel2.Imaginary);
        }

        /// <summary>
        /// Returns the pixel value of a specified multiplicand pixel times a specified
        /// multiplier pixel. Overloads the * operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel multiplicand.</param>
        /// <param name="pixel2">A Gray64ComplexFloatPixel multiplier.</param>
        /// <returns> This returns the pixels multiplied. </returns>
        public static Gray64ComplexFloatPixel operator *(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            // Complex product (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for example (1+2i)(3+4i) =
            // -5+10i.
            return new Gray64ComplexFloatPixel(pixel1.Real * pixel2.Real - pixel1.Imaginary * pixel2.Imaginary,
            pixel1.Real * pixel2.Imaginary + pixel1.Imaginary * pixel2.Real);
        }

        /// <summary>
        /// Returns the pixel quotient of a specified numerator pixel divided by a specified
        /// denominator pixel. Overloads the / operator.
        /// </summary>
        /// <param name="pixel1">The Gray64ComplexFloatPixel numerator.</param>
        /// <param name="pixel2">The Gray64ComplexFloatPixel denominator. </param>
        /// <returns> This returns the pixels divided.</returns>
        public static Gray64ComplexFloatPixel operator /(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            // Squared magnitude of the divisor; for example 3+4i gives 25. A zero divisor makes d
            // zero, and the parts become NaN or infinity instead of raising an exception.
            float d = pixel2.Real * pixel2.Real + pixel2.Imaginary * pixel2.Imaginary;
            // Multiplies the numerator by the conjugate of the divisor and divides by d; for
            // example (1+2i)/(3+4i) = (11+2i)/25 = 0.44+0.08i.
            return new Gray64ComplexFloatPixel((pixel1.Real * pixel2.Real + pixel1.Imaginary * pixel2.Imaginary) / d,
                (pixel1.Imaginary * pixel2.Real - pixel1.Real * pixel2.Imaginary) / d);
        }

        /// <summary>
        /// Returns the pixel value of a Gray64ComplexFloatPixel addendum plus a float addendum.
        /// Overloads the + operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel addendum. </param>
        /// <param name="pixel2">A float addendum. </param>
        /// <returns> This returns the pixels summed.</returns>
        public static Gray64ComplexFloatPixel operator +(Gray64ComplexFloatPixel pixel1, float pixel2)
        {
            // A float added to a pixel is treated as a real number, so only the real part changes.
            return new Gray64ComplexFloatPixel(pixel1.Real + pixel2, pixel1.Imaginary);
        }

        /// <summary>
        /// Returns the pixel minus a float subtrahend. Overloads the
        /// - operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel minuend. </param>
        /// <param name="pixel2">A float subtrahend. </param>
        /// <returns> This returns the pixels subtracted. </returns>
        public static Gray64ComplexFloatPixel operator -(Gray64ComplexFloatPixel pixel1, float pixel2)
        {
            return new Gray64ComplexFloatPixel(pixel1.Real - pixel2, pixel1.Imaginary);
        }

        /// <summary>
        /// Returns the pixel value of a Gray64ComplexFloatPixel multiplier times a float
        /// multiplier. Overloads the * operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel multiplicand.</param>
        /// <param name="pixel2">A float multiplier. </param>
        /// <returns> This returns the pixels multiplied. </returns>
        public static Gray64ComplexFloatPixel operator *(Gray64ComplexFloatPixel pixel1, float pixel2)
        {
            // Scaling by a real factor multiplies both parts, unlike the + and - float operators,
            // which change only the real part.
            return new Gray64ComplexFloatPixel(pixel1.Real * pixel2, pixel1.Imaginary * pixel2);
        }

        /// <summary>
        /// Returns the pixel quotient of a specified numerator pixel divided by a specified
        /// float denominator. Overloads the / operator.
        /// </summary>
        /// <param name="pixel1">A Gray64ComplexFloatPixel numerator.</param>
        /// <param name="pixel2">A float denominator. </param>
        /// <returns> This returns the pixels divided. </returns>
        public static Gray64ComplexFloatPixel operator /(Gray64ComplexFloatPixel pixel1, float pixel2)
        {
            // A zero divisor gives infinity or NaN in both parts; no exception is raised.
            return new Gray64ComplexFloatPixel(pixel1.Real / pixel2, pixel1.Imaginary / pixel2);
        }

        /// <summary>
        /// Returns the norm of a Gray64ComplexFloatPixel. 
        /// </summary>
        /// <returns> This returns the norm of the pixels. </returns>
        public float Norm()
        {
            // Squared magnitude without the square root, cheaper than Abs(); for example 3+4i
            // gives 25, and Abs() gives 5.
            return Real * Real + Imaginary * Imaginary;
        }

        /// <summary>
        /// Returns the magnitude of a Gray64ComplexFloatPixel. 
        /// </summary>
        /// <returns> This returns the magnitude of the pixel. </returns>
        public float Abs()
        {
            return (float)Math.Sqrt(Real * Real + Imaginary * Imaginary);
        }

        /// <summary>
        /// Returns the logarithmized magnitude of a Gray64ComplexFloatPixel. 
        /// </summary>
        /// <returns> This returns the logarithmized magnitude of the pixels. </returns>
        public float LogAbs()
        {
            // Adding 1 before the logarithm maps a zero magnitude to 0 instead of negative
            // infinity; for example magnitude 5 gives ln 6, about 1.79.
            return (float)Math.Log(1 + Abs());
        }

        /// <summary>
        /// Returns the phase of a Gray64ComplexFloatPixel. 
        /// </summary>
        /// <returns> This returns the phase of the pixels. </returns>
        public float Phase()
        {
            // Angle in radians in the range [-pi, pi], measured from the positive real axis.
            return (float)Math.Atan2(Imaginary, Real);
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a byte. 
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the pixel in the range from 0 to 255. </returns>
        public byte ToByte()
        {
            // The 0.04 factor maps log magnitudes from 0 to 25 onto 0 to 255; for example
            // magnitude 5 gives 1.79 * 10.2, about 18. A log magnitude above 25 goes past 255, and
            // the byte cast does not clamp it.
            return (byte)(LogAbs() * 0.04f * 255);
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Gray8Pixel. 
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the pixel in 
        /// the range from 0 to 255 represented by a Gray8Pixel. </returns>
        public Gray8Pixel ToGray8Pixel()
        {
            return new Gray8Pixel(ToByte());
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to an unsigned 16-bit value. 
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the pixel in the range 
        /// from 0 to 65535. </returns>
        public ushort ToUInt16()
        {
            // Same scaling as ToByte but onto 0 to 65535; for example magnitude 5 gives about 1.79
            // * 2621.4, which is 4697.
            return (ushort)(LogAbs() * 0.04f * 65535);
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Gray16Pixel. 
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the pixel in 
        /// the range from 0 to 65535 represented by a Gray16Pixel. </returns>
        public Gray16Pixel ToGray16Pixel()
        {
            return new Gray16Pixel(ToUInt16());
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Gray32FloatPixel. 
        /// </summary>
        /// <returns> This returns the real part of the pixel in a
        /// Gray32FloatPixel. </returns>
        public Gray32FloatPixel ToGray32FloatPixel()
        {
            // The imaginary part is dropped, unlike the byte and ushort conversions, which use the
            // log magnitude.
            return new Gray32FloatPixel(Real);
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Bgr24Pixel.
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the 
        /// Gray64ComplexFloatPixel in a Bgr24Pixel. </returns>
        public Bgr24Pixel ToBgr24Pixel()
        {
            // Same log magnitude scaling as ToByte.
            return new Bgr24Pixel((byte)(LogAbs() * 0.04f * 255));
        }
     
        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Bgra32Pixel.
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the 
        /// Gray64ComplexFloatPixel in a Bgra32Pixel. </returns>
        public Bgra32Pixel ToBgra32Pixel()
        {
            return new Bgra32Pixel((byte)(LogAbs() * 0.04f * 255));
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Bgr48Pixel.
        /// </summary>
        /// <returns> This returns the logarithmized computed magnitude of the 
        /// Gray64ComplexFloatPixel in a Bgr48Pixel. </returns>
        public Bgr48Pixel ToBgr48Pixel()
        {
            // Same log magnitude scaling as ToUInt16.
            return new Bgr48Pixel((ushort)(LogAbs() * 0.04f * 65535));
        }

        /// <summary>
        /// Converts a Gray64ComplexFloatPixel to a Bgr192ComplexFloatPixel.
        /// </summary>
        /// <returns> This returns the real and imaginary parts of the 
        /// Gray64ComplexFloatPixel in a Bgr192ComplexFloatPixel. </returns>
        public Bgr192ComplexFloatPixel ToComplexBGRPixel()
        {
            return new Bgr192ComplexFloatPixel(Real, Imaginary);
        }

        /// <summary>
        /// Returns the string representation of a Gray64ComplexFloatPixel.
        /// </summary>
        /// <returns>A string representation of the pixel.</returns>
        public override string ToString()
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            
            // Parts that are zero are left out, so 3+0i prints as "3", 0+2i as "2i" and 0+0i as
            // "0".
            if (Real == 0 && Imaginary == 0)
                return "0";
            if(Real != 0 && Imaginary == 0)
            {
                return string.Format(currentCulture, "{0:g4}", Real);
            }
            if(Real == 0 && Imaginary != 0)
            {
                return string.Format(currentCulture, "{0:g4}i", Imaginary);
            }
            // A negative imaginary part already carries its own minus sign, so " +" is added only
            // for values of zero or more; for example "1 +2i" and "1 -2i".
            return string.Format(currentCulture, Imaginary >= 0 ? "{0:g4} +{1:g4}i" : "{0:g4} {1:g4}i", Real, Imaginary);
        }
        
        /// <summary>
        /// Returns whether the object contains the same pixel value as this instance.
        /// </summary>
        /// <param name="other">The object to compare with this instance.</param>
        /// <returns>True if the pixel value are equal; otherwise, false.</returns>
        public override bool Equals(object other)
        {
            // Only a boxed pixel of this type can be equal; any other object, and null, returns
            // false.
            if (other is Gray64ComplexFloatPixel)
            {
                Gray64ComplexFloatPixel pixel = (Gray64ComplexFloatPixel)other;

                return (Real == pixel.Real && Imaginary == pixel.Imaginary);
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code</returns>
        public override int GetHashCode()
        {
            // The parts are truncated to integers before the XOR, so values that differ only in
            // their fractions share a hash code, and values such as 1+2i and 2+1i collide. Equal
            // pixels still hash alike.
            return (int)Real ^ (int)Imaginary;
        }
        #endregion
    }
}
