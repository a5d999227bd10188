/*
 * Evaluates Bessel functions of the first kind: J0 and J1 are computed directly from fixed
 * polynomial approximations, and JN builds any higher order from them by recurrence. IpMath
 * gathers extension helpers for clipping to ranges and pixel limits, rounding, sign handling,
 * swapping, and square roots and exponentials of Number values. Several helpers rely on one
 * another: Round uses Sign(x, y), ClipByte(int) uses Clip, and Number's Sqrt uses Sign(double),
 * which treats zero as positive.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Numerics
{
    /// <summary>
    /// A Bessel function of the first kind.
    /// </summary>
    public static class Bessel
    {
        /// <summary>
        /// The Bessel function of the first kind and order zero (J0) evaluated at an argument x.
        /// 
        /// The function is approximated by rational functions which can be found in the Handbook of
        /// Mathematical Functions, p. 369.
        /// </summary>
        public static double J0(double x) 
        {
            // An argument of exactly zero returns 1 at once instead of going through the ratio of
            // polynomials.
            if (x == 0)
            {
                return 1;
            }

            double z, xx, y, result, result1, result2;

            // Below 8, the result is a ratio of two polynomials in y = x², so J0(−x) equals J0(x)
            // without any sign handling.
            if ((z = Math.Abs(x)) < 8.0)
            {
                y = x * x;
                result1 = 57568490574.0 + y * (-13362590354.0 + y * (651619640.7
                            + y * (-11214424.18 + y * (77392.33017 + y * (-184.9052456)))));
                result2 = 57568490411.0 + y * (1029532985.0 + y * (9494680.718
                            + y * (59272.64853 + y * (267.8532712 + y * 1.0))));

                result = result1 / result2;
            }
            else
            {
                // At 8 and above, the result uses xinverse = 8/z and its square: two short
                // polynomials are combined with the cosine and sine of z shifted by a constant,
                // and the sum is scaled by the square root of a constant over z.
                double xinverse = 8.0 / z;
                double ysq = xinverse * xinverse;
                xx = z - 0.785398164;
                result1 = 1.0 + ysq * (-0.1098628627e-2 + ysq * (0.2734510407e-4
                                       + ysq * (-0.2073370639e-5 + ysq * 0.2093887211e-6)));
                result2 = -0.1562499995e-1 + ysq * (0.1430488765e-3
                                       + ysq * (-0.6911147651e-5 + ysq * (0.7621095161e-6
                                       - ysq * 0.934935152e-7)));
                result = Math.Sqrt(0.636619772 / z) * (Math.Cos(xx) * result1 - xinverse * Math.Sin(xx) * result2);
            }
            return result;
        }

        /// <summary>
        /// The Bessel function of the first kind and order one (J1) evaluated at an argument x. 
        /// 
        /// The function is approximated by rational functions which can be found in the Handbook of
        /// Mathematical Functions, p. 369.
        /// </summary>
        public static double J1(double x)
        {
            // J1 is zero at zero, and this shortcut returns that value exactly.
            if (x == 0)
            {
                return 0;
            }

            double z, xx, y, result, result1, result2;
            if ((z = Math.Abs(x)) < 8.0)
            {
                y = x * x;
                // The extra factor x in the numerator makes this branch odd by itself, so a
                // negative x needs no sign fix here.
                result1 = x * (72362614232.0 + y * (-7895059235.0 + y * (242396853.1
                            + y * (-2972611.439 + y * (15704.48260 + y * (-30.16036606))))));
                result2 = 144725228442.0 + y * (2300535178.0 + y * (18583304.74
                            + y * (99447.43394 + y * (376.9991397 + y * 1.0))));
                result = result1 / result2;
            }
            else
            {
                double xinverse = 8 / z;
                double ysq = xinverse * xinverse;

                // This branch works on z = |x|, so the sign of a negative x has to be restored
                // below.
                xx = z - 2.356194491;
                result1 = 1.0 + ysq * (0.183105e-2 + ysq * (-0.3516396496e-4
                                       + ysq * (0.2457520174e-5 + ysq * (-0.240337019e-6))));
                result2 = 0.04687499995 + ysq * (-0.2002690873e-3
                                       + ysq * (0.8449199096e-5 + ysq * (-0.88228987e-6
                                       + ysq * 0.105787412e-6)));
                result = Math.Sqrt(0.636619772 / z) * (Math.Cos(xx) * result1 - xinverse * Math.Sin(xx) * result2);
                if (x < 0)
                {
                    result = -result;
                }
            }
            return result;
        }
        
        /// <summary>
        /// The Bessel function of the first kind and order two (J2) evaluated at an argument x.
        /// </summary>
        public static double J2(double x)
        {
            // The zero case here gives the same result JN would give for n = 2.
            if (x == 0)
            {
                return 0;
            }
            return JN(2, x);
        }

        /// <summary>
        /// The Bessel function of the first kind and order n (JN) evaluated at an argument x.
        /// 
        /// The function is calculated freshly for each argument value with no use of previous
        /// values. If multiple entries for the same x but different n are required, the code will
        /// be faster if the function values are stored (in an array) and reused.
        /// </summary>
        /// <param name="n">Any nonnegative integer</param>
        /// <param name="x">Any real number</param>
        public static double JN(int n, double x) 
        {

            // At x = 0, orders of 0 or less return 1 and higher orders return 0, matching J0(0) =
            // 1 and Jn(0) = 0.
            if (x == 0)
            {
                return (n <= 0 ? 1 : 0);
            }

            if (n == 0)
            {
                return J0(x);
            }
            if (n == 1)
            {
                return J1(x);
            }

            double bessj, xsq, jsum, bessj0, bessj1, sum, z, xinverse, tox, bessjm, bessjp;
            int m;

            z = Math.Abs(x);

            /// Generate bessj by either upward recurrence or Miller's algorithms.
            if (z > n)
            {   /// if z > n use upward recurrence
                // Each pass applies J(m+1) = m·(2/z)·J(m) − J(m−1), starting from J0(z) and J1(z),
                // so after n − 1 passes bessj1 holds J(n). Example for n = 3: the pass with m = 1
                // gives J2, and the pass with m = 2 gives J3.
                xinverse = 2.0 / z;
                bessj0 = J0(z);
                bessj1 = J1(z);
                for (m = 1; m < n; m++)
                {
                    bessjm = m * xinverse * bessj1 - bessj0;
                    bessj0 = bessj1;
                    bessj1 = bessjm;
                }
                bessj = bessj1;
            }
            else
            {   /// or use Miller's algorithm
                // The downward run starts at the even order m0 = 2·((n + ⌊√(40n)⌋)/2), with an
                // arbitrary seed of 1 and 0 above it. Example: n = 2 gives √80 → 8, so m0 =
                // 2·(10/2) = 10. The values it produces are correct only up to one common factor,
                // which is removed at the end.
                tox = 2.0 / z;
                bessjp = 1.0;

                /// calculate the starting value of m to be used in the recurrence.
                int m0 = 2 * ((n + (int)Math.Sqrt (40 * n)) / 2);

                /// initialise the running sum to zero.
                sum = 0.0;
                // jsum flips between 0 and 1 on each pass, so sum collects only the even-order
                // values J(m0−2), J(m0−4), …, J(0); the last of these is added at m = 1.
                jsum = 0.0;
                bessj = 0.0;
                bessj1 = 0.0;
                for (m = m0; m > 0; m--)
                {
                    // This is the same recurrence run backwards: J(m−1) = m·(2/z)·J(m) − J(m+1).
                    // After the shift, bessj1 holds J(m) and bessjp holds J(m−1).
                    bessjm = m * tox * bessjp - bessj1;
                    bessj1 = bessjp;
                    bessjp = bessjm;

                    /// scaling to prevent overflow
                    if (Math.Abs(bessjp) > 1.0E+10)
                    {
                        // All four running values are scaled by the same factor, so the final
                        // ratio bessj/sum stays the same while the values themselves stay finite.
                        bessjp *= 1.0E-10f;
                        bessj1 *= 1.0E-10f;
                        bessj = 1.0E-10f * bessj;
                        sum *= 1.0E-10f;
                    }
                    if (jsum == 1.0)
                    {
                        sum = sum + bessjp;
                    }
                    jsum = (jsum == 0 ? 1.0 : 0.0);
                    // On the pass where m equals n, bessj1 holds the unscaled J(n).
                    if (m == n)
                    {
                        bessj = bessj1;
                    }
                }
                // bessjp now holds the unscaled J0, so 2·sum − bessjp = J0 + 2(J2 + J4 + …). That
                // sum equals 1 for the true values, so dividing by it gives the correctly scaled
                // J(n).
                sum = 2.0 * sum - bessjp;
                bessj /= sum;
            }

            // Both branches computed J(n) at |x|; for a negative x, odd orders change sign,
            // because Jn(−x) = (−1)^n·Jn(x).
            if (x < 0 && n % 2 == 1)
            {
                return -bessj;
            }
            else
            {
                return bessj;
            }
        }

    }
    
    /// <summary>
    /// Some standard operations.
    /// </summary>
    public static partial class IpMath
    {

        /// <summary>
        /// Tests if a double is an integer.
        /// </summary>
        /// <param name="precision">Value needs to be within this value, to be interpreted as Integer </param>
        public static bool IsInteger(double value, double precision)
        {
            return value.Round(precision) == value.Nint();
        }

        /// <summary>
        /// Tests if a double is an integer.
        /// </summary>
        public static bool IsInteger(double value)
        {
            // This tests exactly, comparing the value with its truncated int value, so 3.0000001
            // is not treated as an integer.
            return value == (int)value;
        }

        /// <summary>
        /// Tests if a float is an integer.
        /// </summary>
        public static bool IsInteger(float value)
        {
            return value == (int)value;
        }

        /// <summary>
        /// Returns a values clipped to a maximum or minimum
        /// </summary>
        public static double Clip(this double value, double max, double min)
        {
            // The bounds come in the order maximum, then minimum. Example: 7.0.Clip(5, 0) gives 5.
            // A NaN fails the value < max test and so returns max.
            return value < max ? value > min ? value : min : max;
        }

        /// <summary>
        /// Returns a values clipped to a maximum or minimum
        /// </summary>
        public static float Clip(this float value, float max, float min)
        {
            return value < max ? value > min ? value : min : max;
        }

        /// <summary>
        /// Clip the value to [0, 1]
        /// </summary>
        public static float Clip0To1(this float value)
        {
            // A NaN fails the value < 1 test and returns 1.
            return value < 1 ? value > 0 ? value : 0 : 1;
        }

        /// <summary>
        /// Returns a values clipped to a maximum or minimum
        /// </summary>
        public static int Clip(this int value, int max, int min)
        {
            return value < max ? value > min ? value : min : max;
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 255 and a minimum of 0.
        /// </summary>
        public static byte ClipByte(this int value)
        {
            // Clips to 0–255 before the cast, so the cast never wraps; for example 300 becomes 255
            // and −4 becomes 0.
            return (byte)value.Clip(byte.MaxValue, byte.MinValue);
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 255 and a minimum of 0.
        /// </summary>
        public static byte ClipByte(this float value)
        {
            // Adding 0.5 before the truncating cast rounds to the nearest value. Example: 3.6
            // becomes 4.1 and then 4; −0.3 becomes 0.2 and then 0; anything at or above 254.5
            // becomes 255.
            return (byte)(value < byte.MaxValue - 0.5f
                 ? value > byte.MinValue - 0.5f
                       ? value + 0.5f
                       : byte.MinValue
                 : byte.MaxValue);
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 255 and a minimum of 0.
        /// </summary>
        public static byte ClipByte(this double value)
        {
            // Works like the float overload, but the thresholds and the rounding are computed in
            // double.
            return (byte)(value < byte.MaxValue - 0.5
                 ? value > byte.MinValue - 0.5
                       ? value + 0.5
                       : byte.MinValue
                 : byte.MaxValue);
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 65535 and a minimum of 0.
        /// </summary>
        public static ushort ClipWord(this int value)
        {
            // Clips to 0–65535 before the cast, so 70000 becomes 65535 and −1 becomes 0.
            return (ushort)value.Clip(UInt16.MaxValue, UInt16.MinValue);
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 65535 and a minimum of 0.
        /// </summary>
        public static ushort ClipWord(this float value)
        {
            // Rounds to the nearest value in the same way as ClipByte. Example: 65534.6 is not
            // below 65534.5, so it becomes 65535.
            return (ushort)(value < UInt16.MaxValue - 0.5f
                 ? value > UInt16.MinValue - 0.5f
                       ? value + 0.5f
                       : UInt16.MinValue
                 : UInt16.MaxValue);
        }

        /// <summary>
        /// Returns a values clipped to a maximum of 65535 and a minimum of 0.
        /// </summary>
        public static ushort ClipWord(this double value)
        {
            // The float thresholds widen to double, so these comparisons are done in double.
            return (ushort)(value < UInt16.MaxValue - 0.5f
                 ? value > UInt16.MinValue - 0.5f
                       ? value + 0.5f
                       : UInt16.MinValue
                 : UInt16.MaxValue);
        }


        /// <summary>
        /// Absolute value of a double.
        /// </summary>
        public static double Abs(this double value)
        {
            // −0.0 passes the >= 0 test and is returned unchanged; NaN is returned as NaN.
            return value >= 0 ? value : -value;
        }

        /// <summary>
        /// Absolute value of a float
        /// </summary>
        public static float Abs(this float value)
        {
            return value >= 0 ? value : -value;
        }

        /// <summary>
        /// Absolute value of an integer.
        /// </summary>
        public static int Abs(this int value)
        {
            return value >= 0 ? value : -value;
        }

        /// <summary>
        /// Returns nearest integer.
        /// </summary>
        public static int Nint(this double value)
        {
            // Rounds half away from zero: 2.5 → 3.0 → 3, −2.5 → −3.0 → −3, and −2.4 → −2.9 → −2,
            // because the cast truncates toward zero.
            return (int)(value >= 0.0 ? value + 0.5 : value - 0.5);
        }

        /// <summary>
        /// Returns nearest integer.
        /// </summary>
        public static int Nint(this float value)
        {
            // The 0.5 literal is a double, so the float value is widened and rounded in double.
            return (int)(value >= 0.0 ? value + 0.5 : value - 0.5);
        }

        /// <summary>
        /// Returns the double <paramref name="y" />, negated if <paramref name="x" /> is negative.
        /// </summary>
        public static double Sign(double x, double y)
        {
            // y keeps its own sign and is only negated when x is negative. Example: Sign(−1, −3) =
            // 3, while SignAbs(−1, −3) = −3.
            return (x < 0.0 ? (-y) : (+y));
        }

        /// <summary>
        /// Returns the double <paramref name="y" />, assigned the sign of <paramref name="x" />.
        /// </summary>
        public static double SignAbs(double x, double y)
        {
            // Uses the magnitude of y, so the result always takes the sign of x, and an x of zero
            // counts as positive.
            return (x < 0.0 ? (-Abs(y)) : Abs(y));
        }

        /// <summary>
        /// Returns +1.0 or -1.0 depending on the sign of the double <paramref name="value" />.
        /// </summary>
        public static double Sign(this double value)
        {
            return (value < 0.0 ? (-1.0) : (+1.0));
            // Attention: This handling of 0.0 as +1.0 is neccessary in difference to what is assumed to be the "C" standard.
        }

        public static Number Sign(this Number value)
        {
            return (value / value.Abs());
        }

        public static void Swap(ref double a, ref double b)
        {
            double temp = a;
            a = b;
            b = temp;
        }

        public static void Swap(ref float a, ref float b)
        {
            float temp = a;
            a = b;
            b = temp;
        }

        public static void Swap(ref int a, ref int b)
        {
            int temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Slides the values down: a gets b and b gets c. The old a is dropped, and c is passed by
        /// value, so the caller's variable is not changed.
        /// </summary>
        public static void Shift(ref double a, ref double b, double c)
        {
            a = b;
            b = c;
        }

        public static void Shift(ref double a, ref double b, ref double c, double d)
        {
            a = b;
            b = c;
            c = d;
        }


        /// <summary>
        /// Rounding of according to a precision value.
        /// </summary>
        public static double Round(this double value, double precision)
        {
            // Rounds to a multiple of precision, half away from zero. Example: 0.37 with precision
            // 0.1 gives 3.7, plus 0.5 gives 4.2, the long cast gives 4, and the result is 0.4,
            // subject to binary rounding of the product.
            double ExtendedValue = value / precision;
            ExtendedValue += Sign(ExtendedValue, 0.5);
            double RoundedValue = (long)ExtendedValue;
            return RoundedValue * precision;
        }

        /// <summary>
        /// Tell if two values are equal, but only within a certain tolerance.
        /// </summary>
        public static bool Compare(this double valueA, double valueB, double tolerance)
        {
            // The bound is inclusive, and the sign of tolerance is ignored, so a negative
            // tolerance works like its absolute value.
            return (valueA - valueB).Abs() <= tolerance.Abs();
        }



        /// <summary>
        /// Square root of a complex number.
        /// </summary>
        public static Number Sqrt(this Number value)
        {
            // The real part is √((x + Re)/2) and the imaginary part is √((x − Re)/2), with the
            // sign of Im; here x is value.Abs(). Because Sign(0) is +1, a negative real input
            // gives the positive imaginary root. Example: −4 + 0i gives x = 4, a real part of 0
            // and an imaginary part of +2.
            double x = value.Abs();
            return new Number(System.Math.Sqrt((x + value.Re) / 2), Sign(value.Im) * System.Math.Sqrt((x - value.Re) / 2));
        }

        /// <summary>
        /// Square root of a real number.
        /// </summary>
        public static Number Sqrt(this double value)
        {
            // A negative input gives a purely imaginary result, for example −9 → (0, 3). −0.0 is
            // not below 0.0, so it takes the real branch.
            double x = System.Math.Sqrt(value.Abs());
            if (!(value < 0.0))
            {
                return new Number(x, 0.0);
            }
            else
            {
                return new Number(0.0, x);
            }
        }

        /// <summary>
        /// Complex exponential
        /// </summary>
        public static Number Exp(this Number value)
        {
            // Computes e^Re·(cos Im + i·sin Im).
            double im = value.Im;
            double ex = System.Math.Exp(value.Re);
            return new Number(ex * System.Math.Cos(im), ex * System.Math.Sin(im));
        }

        /// <summary>
        /// Complex function exp(I*z)
        /// </summary>
        public static Number ExpI(this Number value)
        {
            // exp(i·z) has magnitude e^(−Im) and angle Re. Example: z = (0, 1) gives (e^(−1), 0).
            double xr = value.Re;
            double xi = value.Im;
            double ex = System.Math.Exp(-xi);
            return new Number(ex * System.Math.Cos(xr), ex * System.Math.Sin(xr));
        }

        /// <summary>
        /// Complex function exp(I*z)
        /// </summary>
        public static Number ExpI(this double value)
        {
            // For a real argument, the result lies on the unit circle: (cos v, sin v).
            return new Number(System.Math.Cos(value), System.Math.Sin(value));
        }

        /// <summary>
        /// Computes the total difference between the two conflicted elements (for histograms - proposals...).
        /// </summary>
        public static double Total(this ConflictingElement thisConflict)
        {
            // Both values are parsed with invariant formatting, and text that cannot be parsed
            // becomes NaN, so the result is NaN whenever either value is not a number.
            return Math.Abs(PropertyConverter.GetDoubleFromInvariantString(thisConflict.ConflictingValueA, double.NaN) - PropertyConverter.GetDoubleFromInvariantString(thisConflict.ConflictingValueB, double.NaN));
        }

    }

}
