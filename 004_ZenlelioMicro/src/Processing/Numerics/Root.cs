/*
 * Finds a zero of a function between two points where the function has different signs, working on
 * Number values so that complex-valued functions can be used; real inputs are wrapped into Number.
 * Find keeps b as the best estimate and a as the opposite end, whose value differs in sign from
 * f(b). Each step tries an interpolation and falls back to bisection when the step is not
 * acceptable. The loop stops on an exact zero, when half the interval is within tolerance, or
 * after the iteration cap, and always returns b.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
    /// <summary>
    /// Computes the roots r that fulfill the equation f(r) = 0.
    /// </summary>
    public class Root
    {
        private FunctionDelegate function;
        /// <summary>
        /// Relative accuracy: the stopping tolerance is 2 * accuracy * max(|b|, 1).
        /// </summary>
        private double accuracy = 1.0E-16;
        /// <summary>
        /// The loop exits once the count exceeds this, after 501 evaluations beyond the two at the
        /// ends.
        /// </summary>
        private int maxIterations = 500;

        /// <summary>
        /// Initializes a new instance of the <see cref="Root"/> class.
        /// </summary>
        public Root()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Root"/> class.
        /// </summary>
        /// <param name="function">The function.</param>
        public Root(FunctionDelegate function)
        {
            this.function = function;
        }

        /// <summary>
        /// Function delegate
        /// </summary>
        /// <param name="x">function input value</param>
        /// <param name="par">additional parameter list for function</param>
        /// <returns>Returns 'Complex' value for input 'x'.</returns>
        public delegate Number FunctionDelegate(Number x, params object[] par);

        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        public FunctionDelegate Function
        {
            get
            {
                return function;
            }

            set
            {
                function = value;
            }
        }

        /// <summary>
        /// Gets or sets the required accuracy.
        /// </summary>
        public double Accuracy
        {
            get
            {
                return accuracy;
            }

            set
            {
                accuracy = value;
            }
        }

        /// <summary>
        /// Find a root using Brent's algorithm.
        /// </summary>
        /// <param name="start">start of search range</param>
        /// <param name="end">end of search range</param>
        /// <param name="par">additional parameter list for function</param>
        /// <returns>function root / zero</returns>
        public double Find(double start, double end, params object[] par)
        {
            // Only the real part of the root found is returned.
            return Find(new Number(start), new Number(end), par).Re;
        }

        /// <summary>
        /// Find a root for complex valued function using Brent's algorithm.
        /// </summary>
        /// <param name="start">start of search range</param>
        /// <param name="end">end of search range</param>
        /// <param name="par">additional parameter list for function</param>
        /// <returns>function root / zero</returns>
        public Number Find(Number start, Number end, params object[] par)
        {
            // Initialization.
            Number a = start;
            Number b = end;
            // c holds f(a) and d holds f(b); fa will hold f(e), where e is the previous b.
            Number c = function(start, par);
            Number d = function(end, par);

            // Throws before any iteration when IpMath.Sign gives the same result for both end
            // values.
            if (IpMath.Sign(c) == IpMath.Sign(d))
            {
                throw new ArgumentException("Function must change sign on the interval");
            }

            int iterations = 0;
            Number e = a;
            Number fa = c;
            Number del = b - e;
            Number minDel = del;
            // If f(end) is already zero, end is returned without iterating.
            while (d != 0.0)
            {
                // Ensure a root within bounds.
                if (IpMath.Sign(c) == IpMath.Sign(d))
                {
                    // e and fa hold the previous b and its value, so a takes them when the new b
                    // has the same sign as a.
                    a = e;
                    c = fa;
                    del = b - e;
                    minDel = del;
                }

                // Swap data for better convergence.
                if (c.Abs() < d.Abs())
                {
                    // Swaps a and b together with their values so b is the end with the smaller
                    // magnitude; afterwards e equals a, which selects the secant branch below.
                    e = b;
                    b = a;
                    a = e;
                    fa = d;
                    d = c;
                    c = fa;
                }

                // Convergence test.
                Number m = 0.5 * (a - b);
                // For Accuracy 1e-16 and b = 50, tol is 1e-14; the factor max(|b|, 1) keeps tol
                // from vanishing when b is near 0.
                double tol = 2.0 * Accuracy * Math.Max(b.Abs(), 1.0);
                if (m.Abs() <= tol || d == 0.0 || iterations > maxIterations)
                {
                    break;
                }

                // s stays 0 when bisection is chosen, so p also comes out 0 below.
                Number s = 0.0;
                if (minDel.Abs() < tol || fa.Abs() <= d.Abs())
                {
                    // Bounds decreasing too slowly, use bisection.
                    del = m;
                    minDel = m;
                }
                else
                {
                    // "Attempt inverse cubic interpolation".
                    s = d / fa;
                }

                Number p;
                Number q;
                Number r;
                if (a == e)
                {
                    // "Linear interpolation (secant method)".
                    p = 2.0 * m * s;
                    q = 1.0 - s;
                }
                else
                {
                    // "Inverse quadratic interpolation".
                    q = fa / c;
                    r = d / c;
                    p = s * (2.0 * m * q * (q - r) - (b - e) * (r - 1.0));
                    q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                }

                // Afterwards p has a non-negative real part, and the sign is carried in q.
                if (p.Re > 0.0)
                {
                    q = -q;
                } 
                else
                {
                    p = -p;
                }

                // Is interpolation acceptable.
                if (s != 0.0 && (2.0 * p).Re < (3.0 * m * q).Re - (tol * q).Abs() && p.Re < (0.5 * minDel * q).Abs())
                {    
                    // Interpolation was successful, adopt it.
                    minDel = del;
                    // The accepted step is p / q; the previous step moves into minDel for the next
                    // acceptance test.
                    del = p / q;
                }
                else
                {
                    // Otherwise bisect.
                    del = m;
                    minDel = m;
                }

                // Keep the current b and its value before b moves; they become e and fa for the
                // next iteration.
                e = b;
                fa = d;

                // Step at least tol.
                if (del.Abs() > tol)
                {
                    b += del;
                }
                else
                {
                    // A step smaller than tol is replaced by one of size tol, so b always changes.
                    b -= IpMath.Sign(b - a) * tol;
                }

                // Evaluate function at new approximation.
                d = function(b, par);
                iterations++;
            }

            // Returned even when the iteration cap ends the loop; no failure to converge is
            // signalled.
            return b;
        }
    }
}
