/*
 * Represents a complex value as a mutable pair of doubles, Re and Im, with arithmetic, comparison,
 * magnitude and formatting. It converts implicitly from double, so real values enter complex sums
 * directly. Every operator builds a new value from the components. A real infinity or NaN
 * converted to Number carries the same value into Im as well.
 */
using System;
using System.Globalization;

namespace Zenlelio.Micro.Processing.Numerics
{
    [Serializable]
    public struct Number
    {
        public const double NaN = double.NaN;
        public const double NegativeInfinity = double.NegativeInfinity;
        public const double PositiveInfinity = double.PositiveInfinity;

        /// <summary>
        /// Public mutable fields; equality and hashing read them directly.
        /// </summary>
        public double Re;
        public double Im;

        #region Constructor
        public Number(double real, double imaginary)
        {
            this.Re = real;
            this.Im = imaginary;
        }
        /// <summary>
        /// A real infinity or NaN is copied into Im too. new Number(double.PositiveInfinity) has
        /// both parts infinite, so its Abs is infinite.
        /// </summary>
        public Number(double value)
        {
            this.Re = value;
            this.Im = (double.IsInfinity(value) | double.IsNaN(value)) ? value : 0;
        }
        #endregion

        #region Operator

        public static Number operator +(Number a, Number b)
        {
            return new Number(a.Re + b.Re, a.Im + b.Im);
        }

        public static Number operator +(Number a, double b)
        {
            return new Number(a.Re + b, a.Im);
        }

        public static Number operator +(double a, Number b)
        {
            return new Number(a + b.Re, b.Im);
        }

        public static Number operator -(Number a, Number b)
        {
            return new Number(a.Re - b.Re, a.Im - b.Im);
        }

        public static Number operator -(Number a, double b)
        {
            return new Number(a.Re - b, a.Im);
        }

        public static Number operator -(double a, Number b)
        {
            return new Number(a - b.Re, -b.Im);
        }

        public static Number operator -(Number a)
        {
            return new Number(-a.Re, -a.Im);
        }

        /// <summary>
        /// (a + bi)(c + di) = (ac - bd) + (ad + bc)i; for (1 + 2i)(3 + 4i) that gives -5 + 10i.
        /// </summary>
        public static Number operator *(Number a, Number b)
        {
            return new Number(a.Re * b.Re - a.Im * b.Im, a.Re * b.Im + a.Im * b.Re);
        }

        public static Number operator *(double a, Number b)
        {
            return new Number(a * b.Re, a * b.Im);
        }

        public static Number operator *(Number a, double b)
        {
            return new Number(a.Re * b, a.Im * b);
        }

        /// <summary>
        /// Multiplies by the conjugate of b and divides by |b|². For (1 + 2i)/(3 + 4i): t = 25, r =
        /// 11/25 = 0.44, i = 2/25 = 0.08. A zero divisor gives t = 0 and IEEE infinities or NaN,
        /// not an exception.
        /// </summary>
        public static Number operator /(Number a, Number b)
        {
            double t = b.Re * b.Re + b.Im * b.Im;
            double r = (a.Re * b.Re + a.Im * b.Im) / t;
            double i = (a.Im * b.Re - a.Re * b.Im) / t;
            return new Number(r, i);
        }

        /// <summary>
        /// Same formula with a zero imaginary numerator.
        /// </summary>
        public static Number operator /(double a, Number b)
        {
            double t = b.Re * b.Re + b.Im * b.Im;
            double r = (a * b.Re) / t;
            double i = (-a * b.Im) / t;
            return new Number(r, i);
        }

        public static Number operator /(Number a, double b)
        {
            return new Number(a.Re / b, a.Im / b);
        }

        /// <summary>
        /// Exact component comparison, so a value with a NaN part is never equal to itself.
        /// </summary>
        public static bool operator ==(Number a, Number b)
        {
            return (a.Re == b.Re && a.Im == b.Im);
        }

        public static bool operator !=(Number a, Number b)
        {
            return (a.Re != b.Re || a.Im != b.Im);
        }

        /// <summary>
        /// Same infinity and NaN rule as the one-argument constructor, so assigning 0.0 gives
        /// exactly (0, 0).
        /// </summary>
        public static implicit operator Number(double a)
        {
            double i = (double.IsInfinity(a) || double.IsNaN(a)) ? a : 0;
            return new Number(a, i);
        }
        #endregion

        #region Static Methods
        public static double Abs(Number a)
        {
            return Math.Sqrt(a.Re * a.Re + a.Im * a.Im);
        }

        /// <summary>
        /// A NaN input comes back unchanged, since NaN &lt; 0 is false.
        /// </summary>
        public static double Abs(double a)
        {
            return (a < 0) ? -a : a;
        }

        /// <summary>
        /// Returns the quadrance of a number
        /// http://mathworld.wolfram.com/Quadrance.html
        /// </summary>
        public static double Norm(Number a)
        {
            return a.Re * a.Re + a.Im * a.Im;
        }

        public static double Arg(Number a)
        {
            return Math.Atan2(a.Im, a.Re);
        }

        public static Number Conjugate(Number a)
        {
            return new Number(a.Re, -a.Im);
        }

        public static bool Equals(Number a, Number b)
        {
            return (a.Re == b.Re && a.Im == b.Im);
        }
        #endregion

        #region Instance Methods
        public double Abs()
        {
            return Math.Sqrt(Re * Re + Im * Im);
        }

        /// <summary>
        /// Returns the quadrance of a number
        /// http://mathworld.wolfram.com/Quadrance.html
        /// </summary>
        public double Norm()
        {
            return Re * Re + Im * Im;
        }

        public double Arg()
        {
            return Math.Atan2(Im, Re);
        }

        public Number Conjugate()
        {
            return new Number(Re, -Im);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Truncates each part to int before the XOR. Equal values hash alike, but values that
        /// differ only in their fraction, such as 1.2 and 1.7, share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ((int)(Re) ^ (int)(Im));
        }

        public override bool Equals(object other)
        {
            if (other is Number)
            {
                Number other2 = (Number)other;
                return (Re == other2.Re && Im == other2.Im);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Formats with g4 in the current UI culture, so at most four significant digits appear.
        /// (1.5, -2) gives "1.5 -2i", taking the sign from the number, and (1.5, 2) gives "1.5
        /// +2i". Negative zero compares equal to 0 and so prints as "0".
        /// </summary>
        public override string ToString()
        {
            if (Re == 0 && Im == 0)
            {
                return "0";
            }
            else if (Re != 0 && Im == 0)
            {
                return string.Format(CultureInfo.CurrentUICulture, "{0:g4}", Re);
            }
            else if (Re == 0 && Im != 0)
            {
                return string.Format(CultureInfo.CurrentUICulture, "{0:g4}i", Im);
            }
            else
            {
                return string.Format(CultureInfo.CurrentUICulture, Im >= 0 ? "{0:g4} +{1:g4}i" : "{0:g4} {1:g4}i", Re, Im);
            }
        }
        #endregion
    }
}
