using System;

namespace CyriTix
{

    /// <summary>
    /// Represents an structure of three basic 64-bit complex Float pixels (RGB) stored together as 192-bit Float pixel.
    /// </summary>
    [Serializable()]
    public struct Bgr192ComplexFloatPixel
    {

        /// <summary>
        /// Represents the size, in bytes, of this structure.
        /// </summary>
        public const int Size = 24;

        /// <summary>
        /// Represents the size, in bits, required to store each structure.
        /// </summary>
        public const int BitsPerPixel = 192;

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
        /// Represents the real value of the first pixel of the Bgr192ComplexFloatPixel structure (Blue).
        /// </summary>
        public float RealBlue;

        /// <summary>
        /// Represents the imaginary value of the first pixel of the Bgr192ComplexFloatPixel structure (Blue).
        /// </summary>
        public float ImaginaryBlue;

        /// <summary>
        /// Represents the real value of the second pixel of the Bgr192ComplexFloatPixel structure (Green).
        /// </summary>
        public float RealGreen;

        /// <summary>
        /// Represents the imaginary value of the second pixel of the Bgr192ComplexFloatPixel structure (Green).
        /// </summary>
        public float ImaginaryGreen;

        /// <summary>
        /// Represents the real value of the third pixel of the Bgr192ComplexFloatPixel structure (Red).
        /// </summary>
        public float RealRed;

        /// <summary>
        /// Represents the imaginary value of the third pixel of the Bgr192ComplexFloatPixel structure (Red).
        /// </summary>
        public float ImaginaryRed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> structure.
        /// </summary>
        /// <param name="realPart">Initial float value of the real part of the pixel.</param>
        public Bgr192ComplexFloatPixel(float realPart)
        {
            // Only the real parts are set; the imaginary parts start at zero, so this builds a
            // grey, purely real pixel. The quotient operators use it with 1f to get the unit value
            // 1 + 0i on every channel.
            this.RealBlue = this.RealGreen = this.RealRed = realPart;
            this.ImaginaryBlue = this.ImaginaryGreen = this.ImaginaryRed = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> structure.
        /// </summary>
        /// <param name="realPart">Initial float value of the real part of the pixel.</param>
        /// <param name="imaginaryPart">Initial float value of the imaginary part of the pixel.</param>
        public Bgr192ComplexFloatPixel(float realPart, float imaginaryPart)
        {
            // The same complex value is copied into all three channels, so the result is grey
            // whatever the inputs are.
            this.RealBlue = this.RealGreen = this.RealRed = realPart;
            this.ImaginaryBlue = this.ImaginaryGreen = this.ImaginaryRed = imaginaryPart;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> structure.
        /// </summary>
        /// <param name="realBlue">Initial float value of the real part of the blue pixel.</param>
        /// <param name="imaginaryBlue">Initial float value of the imaginary part of the blue pixel</param>
        /// <param name="realGreen">Initial float value of the real part of the green pixel.</param>
        /// <param name="imaginaryGreen">Initial float value of the imaginary part of the green pixel.</param>
        /// <param name="realRed">Initial float value of the real part of the red pixel.</param>
        /// <param name="imaginaryRed">Initial float value of the imaginary part of the red pixel.</param>
        public Bgr192ComplexFloatPixel(float realBlue, float imaginaryBlue, float realGreen, float imaginaryGreen, float realRed, float imaginaryRed)
        {
            this.RealBlue = realBlue;
            this.ImaginaryBlue = imaginaryBlue;
            this.RealGreen = realGreen;
            this.ImaginaryGreen = imaginaryGreen;
            this.RealRed = realRed;
            this.ImaginaryRed = imaginaryRed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> structure.
        /// </summary>
        /// <param name="blueRealPart">Initial float value of the real part of the blue pixel.</param>
        /// <param name="greenRealPart">Initial float value of the real part of the green pixel.</param>
        /// <param name="redRealPart">Initial float value of the real part of the red pixel.</param>
        public Bgr192ComplexFloatPixel(float blueRealPart, float greenRealPart, float redRealPart)
        {
            // The imaginary parts are zeroed, which makes the pixel purely real.
            // Bgr96FloatPixel.ToComplexBGRPixel relies on this constructor to lift a real colour
            // pixel into the complex type.
            this.RealBlue = blueRealPart;
            this.ImaginaryBlue = 0;
            this.RealGreen = greenRealPart;
            this.ImaginaryGreen = 0;
            this.RealRed = redRealPart;
            this.ImaginaryRed = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bgr192ComplexFloatPixel">Bgr192ComplexFloatPixel</see> structure.
        /// </summary>
        /// <param name="blueComplex">Initial <see cref="Gray64ComplexFloatPixel">Gray64ComplexFloatPixel</see> value of the blue pixel.</param>
        /// <param name="greenComplex">Initial <see cref="Gray64ComplexFloatPixel">Gray64ComplexFloatPixel</see> value of the green pixel.</param>
        /// <param name="redComplex">Initial <see cref="Gray64ComplexFloatPixel">Gray64ComplexFloatPixel</see> value of the red pixel.</param>
        public Bgr192ComplexFloatPixel(Gray64ComplexFloatPixel blueComplex, Gray64ComplexFloatPixel greenComplex, Gray64ComplexFloatPixel redComplex)
        {
            // Each channel takes the real and imaginary parts of its own grey complex value, so
            // the operators below that work through Gray64ComplexFloatPixel can rebuild a colour
            // pixel from per-channel results.
            this.RealBlue = blueComplex.Real;
            this.ImaginaryBlue = blueComplex.Imaginary;
            this.RealGreen = greenComplex.Real;
            this.ImaginaryGreen = greenComplex.Imaginary;
            this.RealRed = redComplex.Real;
            this.ImaginaryRed = redComplex.Imaginary;
        }

        /// <summary>
        /// Gets the real value of the blue pixel.
        /// </summary>
        /// <value>The real value of the blue pixel.</value>
        public float RealBlueValue
        {
            get
            {
                return this.RealBlue;
            }
        }

        /// <summary>
        /// Gets the imaginary value of the blue pixel.
        /// </summary>
        /// <value>The imagnary value of the blue pixel.</value>
        public float ImaginaryBlueValue
        {
            get
            {
                return this.ImaginaryBlue;
            }
        }

        /// <summary>
        /// Gets the real value of the green pixel.
        /// </summary>
        /// <value>The real value of the green pixel.</value>
        public float RealGreenValue
        {
            get
            {
                return this.RealGreen;
            }
        }

        /// <summary>
        /// Gets the imaginary value of the green pixel.
        /// </summary>
        /// <value>The imaginary part of the green pixel.</value>
        public float ImaginaryGreenValue
        {
            get
            {
                return this.ImaginaryGreen;
            }
        }

        /// <summary>
        /// Gets the real value of the red pixel.
        /// </summary>
        /// <value>The real part of the red pixel.</value>
        public float RealRedValue
        {
            get
            {
                return this.RealRed;
            }
        }

        /// <summary>
        /// Gets the imaginary value of the red pixel.
        /// </summary>
        /// <value>The imaginary part of the red pixel.</value>
        public float ImaginaryRedValue
        {
            get
            {
                return this.ImaginaryRed;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr192ComplexFloatPixel is equal to the current Bgr192ComplexFloatPixel
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr192ComplexFloatPixel is equal to the current Bgr192ComplexFloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="pixel1">The first pixels to compare.</param>
        /// <param name="pixel2">The second pixels to compare.</param>
        public static bool operator ==(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
        {
            // Fields are compared exactly with float equality. A NaN in any part makes two pixels
            // unequal, even a pixel compared with itself. 0 and -0 compare equal.
            return (
                (pixel1.RealBlue == pixel2.RealBlue) &&
                (pixel1.ImaginaryBlue == pixel2.ImaginaryBlue) &&
                (pixel1.RealGreen == pixel2.RealGreen) &&
                (pixel1.ImaginaryGreen == pixel2.ImaginaryGreen) &&
                (pixel1.RealRed == pixel2.RealRed) &&
                (pixel1.ImaginaryRed == pixel2.ImaginaryRed));
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr192ComplexFloatPixel is not equal to the current Bgr192ComplexFloatPixel.
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr192ComplexFloatPixel is not equal to the current Bgr192ComplexFloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="pixel1">The first pixels to compare.</param>
        /// <param name="pixel2">The second pixels to compare.</param>
        public static bool operator !=(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
        {

            // This is kept as the exact negation of == above, so a NaN part makes != true. Any
            // field added to the struct has to be added to both operators, to Equals and to the
            // static Equals.
            return (
                (pixel1.RealBlue != pixel2.RealBlue) ||
                (pixel1.ImaginaryBlue != pixel2.ImaginaryBlue) ||
                (pixel1.RealGreen != pixel2.RealGreen) ||
                (pixel1.ImaginaryGreen != pixel2.ImaginaryGreen) ||
                (pixel1.RealRed != pixel2.RealRed) ||
                (pixel1.ImaginaryRed != pixel2.ImaginaryRed));
        }

        /// <summary>
        /// Adds two Bgr192ComplexFloatPixel structures, which number is as the sum of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.
        /// </summary>
        /// <returns>The sum of two Bgr192ComplexFloatPixel structures, which number is as the sum of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Complex addition works channel by channel. Channels never mix, and real parts add
            // only to real parts.
            return new Bgr192ComplexFloatPixel(a.RealBlue + b.RealBlue, a.ImaginaryBlue + b.ImaginaryBlue,
                a.RealGreen + b.RealGreen, a.ImaginaryGreen + b.ImaginaryGreen,
                a.RealRed + b.RealRed, a.ImaginaryRed + b.ImaginaryRed);
        }

        /// <summary>
        /// Adds a Bgr192ComplexFloatPixel with a Bgr96FloatPixelpixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of a Bgr192ComplexFloatPixel structure with a Bgr96FloatPixelpixel, which number is as the sum of the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
        {
            // The real pixel counts as a complex value with zero imaginary part, so only the real
            // parts change and the imaginary parts pass through untouched.
            return new Bgr192ComplexFloatPixel(a.RealBlue + b.Blue, a.ImaginaryBlue, a.RealGreen + b.Green, a.ImaginaryGreen, a.RealRed + b.Red, a.ImaginaryRed);
        }

        /// <summary>
        /// Adds a Bgr96FloatPixelpixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of a Bgr96FloatPixelpixel with a Bgr192ComplexFloatPixel structure, which number is as the sum of the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Addition is commutative, so this reuses the other operand order and keeps a single
            // definition of the arithmetic.
            return b + a;
        }

        /// <summary>
        /// Adds a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel structure, which number is as the sum of the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
        {
            // The single grey complex value is broadcast: it is added to each of the three
            // channels.
            return new Bgr192ComplexFloatPixel(a.RealBlue + b.Real, a.ImaginaryBlue + b.Imaginary,
                                                a.RealGreen + b.Real, a.ImaginaryGreen + b.Imaginary,
                                                a.RealRed + b.Real, a.ImaginaryRed + b.Imaginary);
        }

        /// <summary>
        /// Adds a Bgr192ComplexFloatPixel with a Gray64ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of a Bgr192ComplexFloatPixel structure with a Gray64ComplexFloatPixel, which number is as the sum of the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // This delegates to the opposite operand order, so both orders always give the same
            // result.
            return b + a;
        }

        /// <summary>
        /// Adds a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of an floating-point value to an Bgr192ComplexFloatPixel, which number is as the sum of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, float b)
        {
            // The scalar is treated as a real number, so it shifts only the real parts. For
            // example, (1+2i) + 3 gives 4+2i on each channel.
            return new Bgr192ComplexFloatPixel(a.RealBlue + b, a.ImaginaryBlue, a.RealGreen + b, a.ImaginaryGreen, a.RealRed + b, a.ImaginaryRed);
        }

        /// <summary>
        /// Adds a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The sum of an floating-point value to an Bgr192ComplexFloatPixel, which number is as the sum of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The floating-point first summand.</param>
        /// <param name="b">The second summand.</param>
        public static Bgr192ComplexFloatPixel operator +(float a, Bgr192ComplexFloatPixel b)
        {
            // This delegates to the opposite operand order, so scalar-first and pixel-first
            // addition agree.
            return b + a;
        }

        /// <summary>
        /// Subtracts two Bgr192ComplexFloatPixel structures, which number is as the difference of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.
        /// </summary>
        /// <returns>The difference of two Bgr192ComplexFloatPixel structures, which number is as the difference of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Complex subtraction works channel by channel on both the real and imaginary parts.
            return new Bgr192ComplexFloatPixel(a.RealBlue - b.RealBlue, a.ImaginaryBlue - b.ImaginaryBlue,
                a.RealGreen - b.RealGreen, a.ImaginaryGreen - b.ImaginaryGreen,
                a.RealRed - b.RealRed, a.ImaginaryRed - b.ImaginaryRed);
        }

        /// <summary>
        /// Subtracts a Bgr96FloatPixelpixel from a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of a Bgr192ComplexFloatPixel structure and a Bgr96FloatPixelpixel, which number is as the difference of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
        {
            // The subtrahend is real, so the imaginary parts of a are kept as they are.
            return new Bgr192ComplexFloatPixel(a.RealBlue - b.Blue, a.ImaginaryBlue, a.RealGreen - b.Green, a.ImaginaryGreen, a.RealRed - b.Red, a.ImaginaryRed);
        }

        /// <summary>
        /// Subtracts a Bgr192ComplexFloatPixel from a Bgr96FloatPixelpixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of a Bgr96FloatPixelpixel and a Bgr192ComplexFloatPixel structure, which number is as the difference of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // The minuend has no imaginary part, so the imaginary parts of the result are the
            // negated imaginary parts of b. For example, 5 - (1+2i) gives 4-2i.
            return new Bgr192ComplexFloatPixel(a.Blue - b.RealBlue, -b.ImaginaryBlue, a.Green - b.RealGreen, -b.ImaginaryGreen, a.Red - b.RealRed, -b.ImaginaryRed);
        }

        /// <summary>
        /// Subtracts a Gray64ComplexFloatPixel from a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of a Bgr192ComplexFloatPixel structure and a Gray64ComplexFloatPixel, which number is as the difference of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
        {
            // The grey complex value is subtracted from every channel in both parts.
            return new Bgr192ComplexFloatPixel(a.RealBlue - b.Real, a.ImaginaryBlue - b.Imaginary,
                                                a.RealGreen - b.Real, a.ImaginaryGreen - b.Imaginary,
                                                a.RealRed - b.Real, a.ImaginaryRed - b.Imaginary);
        }

        /// <summary>
        /// Subtracts a Bgr192ComplexFloatPixel from a Gray64ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of a Gray64ComplexFloatPixel and a Bgr192ComplexFloatPixel structure, which number is as the difference of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // The operand order is reversed relative to the operator above, so this cannot
            // delegate to it. Each channel becomes a minus that channel of b.
            return new Bgr192ComplexFloatPixel(a.Real - b.RealBlue, a.Imaginary - b.ImaginaryBlue, a.Real - b.RealGreen, a.Imaginary - b.ImaginaryGreen, a.Real - b.RealRed, a.Imaginary - b.ImaginaryRed);
        }

        /// <summary>
        /// Subtracts a floating-point value from an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of an Bgr192ComplexFloatPixel and a floating-point value, which number is as the difference of the real part of the pixel and the floating-point value</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, float b)
        {
            // The scalar is real and reduces only the real parts.
            return new Bgr192ComplexFloatPixel(a.RealBlue - b, a.ImaginaryBlue, a.RealGreen - b, a.ImaginaryGreen, a.RealRed - b, a.ImaginaryRed);
        }

        /// <summary>
        /// Subtracts an Bgr192ComplexFloatPixel from a floating-point value and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The difference of a floating-point value and an Bgr192ComplexFloatPixel, which number is as the difference of the floating-point value and the real and imaginary parts of the pixel</returns>
        /// <param name="a">The minuend.</param>
        /// <param name="b">The subtrahend.</param>
        public static Bgr192ComplexFloatPixel operator -(float a, Bgr192ComplexFloatPixel b)
        {
            // The real scalar minus a complex value negates the imaginary parts. For example, 3 -
            // (1+2i) gives 2-2i.
            return new Bgr192ComplexFloatPixel(a - b.RealBlue, -b.ImaginaryBlue, a - b.RealGreen, -b.ImaginaryGreen, a - b.RealRed, -b.ImaginaryRed);
        }

        /// <summary>
        /// Multiplies two Bgr192ComplexFloatPixel structures, which number is as the product of  the real and imaginary parts of the two Bgr192ComplexFloatPixel values.
        /// </summary>
        /// <returns>The product of two Bgr192ComplexFloatPixel structures, which number is as the product of  the real and imaginary parts of the two Bgr192ComplexFloatPixel values..</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // This is the full complex product per channel: (ar·br − ai·bi) + (ar·bi + ai·br)i.
            // For example, (1+2i)(3+4i) = (3−8) + (4+6)i = −5+10i.
            return new Bgr192ComplexFloatPixel((a.RealBlue * b.RealBlue) - (a.ImaginaryBlue * b.ImaginaryBlue), (a.RealBlue * b.ImaginaryBlue) + (a.ImaginaryBlue * b.RealBlue),
                 (a.RealGreen * b.RealGreen) - (a.ImaginaryGreen * b.ImaginaryGreen), (a.RealGreen * b.ImaginaryGreen) + (a.ImaginaryGreen * b.RealGreen),
                 (a.RealRed * b.RealRed) - (a.ImaginaryRed * b.ImaginaryRed), (a.RealRed * b.ImaginaryRed) + (a.ImaginaryRed * b.RealRed));
        }

        /// <summary>
        /// Multiplies a Bgr192ComplexFloatPixel with a Bgr96FloatPixelpixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product of a Bgr192ComplexFloatPixel structure with a Bgr96FloatPixelpixel, which number is as the product of  the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
        {
            // Each real channel scales both the real and the imaginary part of its matching
            // complex channel, which is complex multiplication by a value with zero imaginary
            // part.
            float red = b.Red;
            float green = b.Green;
            float blue = b.Blue;
            return new Bgr192ComplexFloatPixel(a.RealBlue * blue, a.ImaginaryBlue * blue, a.RealGreen * green, a.ImaginaryGreen * green, a.RealRed * red, a.ImaginaryRed * red);
        }

        /// <summary>
        /// Multiplies a Bgr96FloatPixelpixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product of a Bgr192ComplexFloatPixel structure with a Bgr96FloatPixelpixel, which number is as the product of  the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Multiplication here is commutative, so this reuses the other operand order.
            return b * a;
        }

        /// <summary>
        /// Multiplies a Bgr192ComplexFloatPixel with a Gray64ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product of a Bgr192ComplexFloatPixel structure with a Gray64ComplexFloatPixel, which number is as the product of  the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
        {
            // Each channel is wrapped as a grey complex value so that Gray64ComplexFloatPixel's
            // own multiplication does the arithmetic. The result is then reassembled in blue,
            // green, red order to match the constructor parameters.
            Gray64ComplexFloatPixel redComplex = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
            Gray64ComplexFloatPixel greenComplex = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
            Gray64ComplexFloatPixel blueComplex = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);

            return new Bgr192ComplexFloatPixel(blueComplex * b, greenComplex * b, redComplex * b);
        }

        /// <summary>
        /// Multiplies a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product of a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel structure, which number is as the product of  the real and imaginary parts of the two pixels.</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // This delegates to the opposite operand order, so both orders always give the same
            // result.
            return b * a;
        }

        /// <summary>
        /// Multiplies a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product an floating-point value to an Bgr192ComplexFloatPixel, which number is as the product of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, float b)
        {
            // This goes through Gray64ComplexFloatPixel times float, so the result follows that
            // type's scalar multiplication.
            Gray64ComplexFloatPixel redComplex = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
            Gray64ComplexFloatPixel greenComplex = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
            Gray64ComplexFloatPixel blueComplex = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);

            return new Bgr192ComplexFloatPixel(blueComplex * b, greenComplex * b, redComplex * b);
        }

        /// <summary>
        /// Multiplies a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The product an floating-point value to an Bgr192ComplexFloatPixel, which number is as the product of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The floating-point first factor.</param>
        /// <param name="b">The second factor.</param>
        public static Bgr192ComplexFloatPixel operator *(float a, Bgr192ComplexFloatPixel b)
        {
            // This delegates to the opposite operand order, so scalar-first and pixel-first
            // multiplication agree.
            return b * a;
        }

        /// <summary>
        /// Divides two Bgr192ComplexFloatPixel structures, which number is as the quotient of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.
        /// </summary>
        /// <returns>The quotient of two Bgr192ComplexFloatPixel structures, which number is as the quotient of the real and imaginary parts of the two Bgr192ComplexFloatPixel values.</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Each divisor channel's squared magnitude is the shared denominator. The numerator is
            // a times the conjugate of b, giving (ar·br + ai·bi) + (ai·br − ar·bi)i, all over
            // |b|². For example, (1+2i)/(3+4i) has |b|² = 25, so the result is (3+8)/25 +
            // (6−4)/25·i = 0.44 + 0.08i.
            float rbpower = ((b.RealBlue * b.RealBlue) + (b.ImaginaryBlue * b.ImaginaryBlue));
            float rgpower = ((b.RealGreen * b.RealGreen) + (b.ImaginaryGreen * b.ImaginaryGreen));
            float rrpower = ((b.RealRed * b.RealRed) + (b.ImaginaryRed * b.ImaginaryRed));
            // Float division does not throw. A divisor channel of 0+0i makes the denominator zero,
            // so that channel comes out as infinity or NaN while the other channels are
            // unaffected.
            return new Bgr192ComplexFloatPixel(((a.RealBlue * b.RealBlue) + (a.ImaginaryBlue * b.ImaginaryBlue)) / rbpower,
                ((a.ImaginaryBlue * b.RealBlue) - (a.RealBlue * b.ImaginaryBlue)) / rbpower,
                ((a.RealGreen * b.RealGreen) + (a.ImaginaryGreen * b.ImaginaryGreen)) / rgpower,
                ((a.ImaginaryGreen * b.RealGreen) - (a.RealGreen * b.ImaginaryGreen)) / rgpower,
                ((a.RealRed * b.RealRed) + (a.ImaginaryRed * b.ImaginaryRed)) / rrpower,
                ((a.ImaginaryRed * b.RealRed) - (a.RealRed * b.ImaginaryRed)) / rrpower);
        }

        /// <summary>
        /// Divides a Bgr192ComplexFloatPixel with a Bgr96FloatPixelpixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient of a Bgr192ComplexFloatPixel structure with a Bgr96FloatPixelpixel, which number is as the quotient of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
        {
            // Division is done as multiplication by per-channel reciprocals. A zero channel in b
            // gives an infinite reciprocal, and multiplying it by a zero part of a gives NaN.
            return a * new Bgr96FloatPixel(1 / b.Blue, 1 / b.Green, 1 / b.Red);
        }

        /// <summary>
        /// Divides a Bgr96FloatPixelpixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient of a Bgr192ComplexFloatPixel structure with a Bgr96FloatPixelpixel, which number is as the quotient of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // The reciprocal 1/b comes from dividing the unit pixel 1+0i. It is then scaled per
            // channel by the real pixel, giving a/b with a treated as a real value.
            return (new Bgr192ComplexFloatPixel(1f) / b) * a;
        }

        /// <summary>
        /// Divides a Bgr192ComplexFloatPixel with a Gray64ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient of a Bgr192ComplexFloatPixel structure with a Gray64ComplexFloatPixel, which number is as the quotient of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
        {
            // Each channel is divided by the same grey complex divisor through
            // Gray64ComplexFloatPixel's division, and the results are rebuilt in blue, green, red
            // order.
            Gray64ComplexFloatPixel redComplex = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
            Gray64ComplexFloatPixel greenComplex = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
            Gray64ComplexFloatPixel blueComplex = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);

            return new Bgr192ComplexFloatPixel(blueComplex / b, greenComplex / b, redComplex / b);
        }

        /// <summary>
        /// Divides a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient of a Gray64ComplexFloatPixel with a Bgr192ComplexFloatPixel structure, which number is as the quotient of the real and imaginary parts of the two values.</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
        {
            // Here the grey value is the dividend, so each channel of b becomes a separate complex
            // divisor and gets its own quotient.
            Gray64ComplexFloatPixel redComplex = new Gray64ComplexFloatPixel(b.RealRed, b.ImaginaryRed);
            Gray64ComplexFloatPixel greenComplex = new Gray64ComplexFloatPixel(b.RealGreen, b.ImaginaryGreen);
            Gray64ComplexFloatPixel blueComplex = new Gray64ComplexFloatPixel(b.RealBlue, b.ImaginaryBlue);

            return new Bgr192ComplexFloatPixel(a / blueComplex, a / greenComplex, a / redComplex);
        }

        /// <summary>
        /// Divides a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient an floating-point value to an Bgr192ComplexFloatPixel, which number is as the quotient of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, float b)
        {
            // Dividing by the scalar is done as multiplication by 1/b broadcast to all three
            // channels, so both the real and the imaginary parts are scaled. For example, (2+4i)/2
            // gives 1+2i.
            return a * new Bgr96FloatPixel(1 / b);
        }

        /// <summary>
        /// Divides a floating-point value to an Bgr192ComplexFloatPixel and returns the result as a Bgr192ComplexFloatPixel value.
        /// </summary>
        /// <returns>The quotient an floating-point value to an Bgr192ComplexFloatPixel, which number is as the quotient of the real and imaginary parts of the pixel and the floating-point value</returns>
        /// <param name="a">The floating-point dividend.</param>
        /// <param name="b">The divisor.</param>
        public static Bgr192ComplexFloatPixel operator /(float a, Bgr192ComplexFloatPixel b)
        {
            // The reciprocal of b is taken first and then scaled by the real scalar a. For
            // example, 2/(0+1i) = 2·(0−1i) = −2i.
            return (new Bgr192ComplexFloatPixel(1f) / b) * a;
        }

        /// <summary>
        /// Returns a value indicating whether the two Bgr192ComplexFloatPixel structures are equal.
        /// </summary>
        /// <returns><b>true</b> if the two Bgr192ComplexFloatPixel structures are equal; otherwise, false.</returns>
        /// <param name="pixel1">The first pixel to compare.</param>
        /// <param name="pixel2">The second pixel to compare.</param>
        public static bool Equals(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
        {
            // This gives exactly the same result as operator ==, including NaN never being equal
            // to anything.
            return (
                (pixel1.RealBlue == pixel2.RealBlue) &&
                (pixel1.ImaginaryBlue == pixel2.ImaginaryBlue) &&
                (pixel1.RealGreen == pixel2.RealGreen) &&
                (pixel1.ImaginaryGreen == pixel2.ImaginaryGreen) &&
                (pixel1.RealRed == pixel2.RealRed) &&
                (pixel1.ImaginaryRed == pixel2.ImaginaryRed));
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a byte, calculating the average value of the components of the normalized pixel, previously casted by a logarithmic function.
        /// </summary>
        public byte ToByte()
        {
            // Each channel is first reduced to log(1 + magnitude) by LogAbs, so 0+0i maps to 0.
            // The three log values are summed and scaled, and the float is then cast to byte with
            // no clamping here.
            Bgr96FloatPixel castedPixel = this.LogAbs();
            return (byte)(255f * ((castedPixel.Blue + castedPixel.Green + castedPixel.Red) / 3f) * 4.0E-2f);
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a <see cref="Gray8Pixel">Gray8Pixel</see>, calculating the average value of the components of the normalized pixel, previously casted by a logarithmic function.
        /// </summary>
        public Gray8Pixel ToGray8Pixel()
        {
            // This inherits ToByte's log scaling, so the grey level follows log magnitude rather
            // than the real parts.
            return new Gray8Pixel(this.ToByte());
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a unsigned short, calculating the average value of the components of the normalized pixel, previously casted by a logarithmic function.
        /// </summary>
        public ushort ToUInt16()
        {
            // This uses the same log-magnitude sum as ToByte, but with 65535 as the full scale
            // instead of 255, and the cast to ushort is not clamped here.
            Bgr96FloatPixel castedPixel = this.LogAbs();
            return (ushort)(UInt16.MaxValue * ((castedPixel.Blue + castedPixel.Green + castedPixel.Red) / 3f) * 4.0E-2f);
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a <see cref="Gray16Pixel">Gray16Pixel</see>, calculating the average value of the components of the normalized pixel, previously casted by a logarithmic function.
        /// </summary>
        public Gray16Pixel ToGray16Pixel()
        {
            // This inherits ToUInt16's log scaling.
            return new Gray16Pixel(this.ToUInt16());
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a <see cref="Gray32FloatPixel">Gray32FloatPixel</see>, averaging the real parts of all pixels.
        /// </summary>
        public Gray32FloatPixel ToGray32FloatPixel()
        {
            // Only the real parts are averaged, and the imaginary parts are discarded. For
            // example, real parts 3, 6 and 9 give 6.
            return new Gray32FloatPixel((this.RealBlue + this.RealGreen + this.RealRed) / 3f);
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a <see cref="Gray64ComplexFloatPixel">Gray64ComplexFloatPixel</see> value.
        /// </summary>
        public Gray64ComplexFloatPixel ToComplexPixel()
        {
            // The real and imaginary parts are averaged separately, so the result is the mean of
            // the three complex channels.
            return new Gray64ComplexFloatPixel((this.RealBlue + this.RealGreen + this.RealRed) / 3f, (this.ImaginaryBlue + this.ImaginaryGreen + this.ImaginaryRed) / 3f);
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a Bgr24Pixel. All of the pixels will be casted by a logarithmic function.
        /// </summary>
        public Bgr24Pixel ToBgr24Pixel()
        {
            // Each channel is mapped independently from its log magnitude and scaled before the
            // truncating cast to byte. This differs from Bgr96FloatPixel.ToBgr24Pixel, which
            // rounds and clamps.
            Bgr96FloatPixel castedPixel = this.LogAbs();
            return new Bgr24Pixel((byte)(castedPixel.Blue * 4.0E-2f * 255f), (byte)(castedPixel.Green * 4.0E-2f * 255f), (byte)(castedPixel.Red * 4.0E-2f * 255f));
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a Bgra32Pixel. All of the pixels will be casted by a logarithmic function.
        /// </summary>
        public Bgra32Pixel ToBgra32Pixel()
        {
            // The same per-channel log scaling as ToBgr24Pixel is used. Alpha is left to the
            // three-argument Bgra32Pixel constructor.
            Bgr96FloatPixel castedPixel = this.LogAbs();
            return new Bgra32Pixel((byte)(castedPixel.Blue * 4.0E-2f * 255f), (byte)(castedPixel.Green * 4.0E-2f * 255f), (byte)(castedPixel.Red * 4.0E-2f * 255f));
        }

        /// <summary>
        /// Converts the current Bgr192ComplexPixel value to a Bgr48Pixel. All of the pixels will be casted by a logarithmic function.
        /// </summary>
        public Bgr48Pixel ToBgr48Pixel()
        {
            // The same log scaling is used as for the 8-bit conversions, but with 65535 as the
            // full scale.
            Bgr96FloatPixel castedPixel = this.LogAbs();
            return new Bgr48Pixel((ushort)(castedPixel.Blue * 4.0E-2f * 65535f), (ushort)(castedPixel.Green * 4.0E-2f * 65535f), (ushort)(castedPixel.Red * 4.0E-2f * 65535f));
        }

        /// <summary>
        /// Normalizes the current complex pixel values without scaling.
        /// </summary>
        /// <returns>Normalized Bgr192ComplexFloatPixel</returns>
        public Bgr96FloatPixel Norm()
        {
            // This returns the squared magnitude |z|² per channel with no square root. For
            // example, 3+4i gives 25.
            return new Bgr96FloatPixel(
                (RealBlue * RealBlue) + (ImaginaryBlue * ImaginaryBlue),
                (RealGreen * RealGreen) + (ImaginaryGreen * ImaginaryGreen),
                (RealRed * RealRed) + (ImaginaryRed * ImaginaryRed));
        }

        /// <summary>
        /// Normalizes the current complex pixel values.
        /// </summary>
        /// <returns>Normalized Bgr192ComplexFloatPixel</returns>
        public Bgr96FloatPixel Abs()
        {
            // This returns the magnitude |z| per channel. Squaring happens in float before the
            // double square root, so parts above about 1.8E19 overflow to infinity. For example,
            // 3+4i gives 5.
            return new Bgr96FloatPixel(
                (float)Math.Sqrt(RealBlue * RealBlue + ImaginaryBlue * ImaginaryBlue),
                (float)Math.Sqrt(RealGreen * RealGreen + ImaginaryGreen * ImaginaryGreen),
                (float)Math.Sqrt(RealRed * RealRed + ImaginaryRed * ImaginaryRed));
        }

        /// <summary>
        /// Normalizes the current complex pixel values with a logarithmic scaling.
        /// </summary>
        /// <returns>Normalized Bgr192ComplexFloatPixel</returns>
        public Bgr96FloatPixel LogAbs()
        {
            // log(1 + |z|) is used so that a zero magnitude gives 0 rather than negative infinity,
            // and every result is at least 0. For example, |z| = 3+4i → 5 gives ln 6 ≈ 1.79.
            return new Bgr96FloatPixel(
                (float)Math.Log(1d + (Math.Sqrt(RealBlue * RealBlue + ImaginaryBlue * ImaginaryBlue))),
                (float)Math.Log(1d + (Math.Sqrt(RealGreen * RealGreen + ImaginaryGreen * ImaginaryGreen))),
                (float)Math.Log(1d + (Math.Sqrt(RealRed * RealRed + ImaginaryRed * ImaginaryRed))));
        }

        /// <summary>
        /// Calculates the current complex pixel value phase.
        /// </summary>
        /// <returns>Current Bgr192ComplexFloatPixel phase</returns>
        public Bgr96FloatPixel Phase()
        {
            // Atan2 takes the imaginary part first and returns a phase in the range −π to π per
            // channel. For example, 0+1i gives π/2, and 0+0i gives 0.
            return new Bgr96FloatPixel((float)Math.Atan2(ImaginaryBlue, RealBlue), (float)Math.Atan2(ImaginaryGreen, RealGreen), (float)Math.Atan2(ImaginaryRed, RealRed));
        }

        /// <summary>
        /// Converts the value of the current Bgr192ComplexFloatPixel object to its equivalent String representation.
        /// </summary>
        /// <returns>The String representation of the current Bgr192ComplexFloatPixel structure.</returns>
        public override string ToString()
        {
            // Each channel is formatted through Gray64ComplexFloatPixel so that the text matches
            // that type's complex formatting.
            Gray64ComplexFloatPixel blue;
            Gray64ComplexFloatPixel green;
            Gray64ComplexFloatPixel red;

            red = new Gray64ComplexFloatPixel(RealRed, ImaginaryRed);
            green = new Gray64ComplexFloatPixel(RealGreen, ImaginaryGreen);
            blue = new Gray64ComplexFloatPixel(RealBlue, ImaginaryBlue);

            // Output is in red, green, blue order, even though the fields are stored blue first.
            return "R:" + red.ToString() + " G:" + green.ToString() + " B:" + blue.ToString();
        }

        /// <summary>
        /// Returns a value indicating whether the specified Bgr192ComplexFloatPixel is equal to the current Bgr192ComplexFloatPixel
        /// </summary>
        /// <returns><b>true</b> if the specified Bgr192ComplexFloatPixel is equal to the current Bgr192ComplexFloatPixel; otherwise, <b>false</b>.</returns>
        /// <param name="otherPixel">The pixels to compare.</param>
        public override bool Equals(object otherPixel)
        {
            // A boxed value of any other type, including null, is never equal.
            if (otherPixel is Bgr192ComplexFloatPixel)
            {
                // The same exact float comparison as operator == is used, so Equals and == agree.
                return (RealBlue == ((Bgr192ComplexFloatPixel)otherPixel).RealBlue) &&
                (ImaginaryBlue == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryBlue) &&
                (RealGreen == ((Bgr192ComplexFloatPixel)otherPixel).RealGreen) &&
                (ImaginaryGreen == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryGreen) &&
                (RealRed == ((Bgr192ComplexFloatPixel)otherPixel).RealRed) &&
                (ImaginaryRed == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryRed);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the hash code for the current Bgr192ComplexFloatPixel instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Only the truncated real parts feed the hash. Pixels that are equal always share a
            // hash, but pixels that differ only in their imaginary parts or fractions collide.
            return (int)RealBlue ^ (int)RealGreen ^ (int)RealRed;
        }
    }
}
