/*
 * Holds the low, high and gamma parameters of a gray mapping and leaves building and invalidating
 * the lookup table itself to subclasses. Each setter acts only when the value really changes. On a
 * change it first calls the subclass's InvalidateTable, then raises change notifications for the
 * property and for "Values", and then marks the object modified. Match compares all three
 * parameters within a fixed tolerance. GetParameterForToeSlopeAdjustment solves par = ((par +
 * 1)^gamma − 1) / gamma^4 by fixed-point iteration.
 */
using System;
using System.Windows;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// Represents a linear gray transformation including a black and white point, a gamma, and inversion.
    /// </summary>
    public abstract class GrayTransformationTable : BindableObject
    {
        private double low;
        private double high;
        private double gamma;

        /// <summary>
        /// Defaults are low 0, high 1 and gamma 1.
        /// </summary>
        protected GrayTransformationTable() : this(0.0, 1.0, 1.0) { }

        /// <summary>
        /// Invalidates the gray mapping lookup table.
        /// </summary>
        protected abstract void InvalidateTable();

        /// <summary>
        /// The fields are stored directly, with no invalidation, notification or check that low is
        /// below high.
        /// </summary>
        protected GrayTransformationTable(double low, double high, double gamma)
        {
            this.low = low;
            this.high = high;
            this.gamma = gamma;
        }

        public double Low
        {
            get
            {
                return low;
            }
            set
            {
                // The comparison is exact, so assigning the current value raises no notifications
                // and leaves the table and the modified state untouched.
                if (low != value)
                {
                    low = value;
                    InvalidateTable();
                    OnPropertyChanged("Low");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        public double High
        {
            get
            {
                return high;
            }
            set
            {
                if (high != value)
                {
                    high = value;
                    InvalidateTable();
                    OnPropertyChanged("High");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        public double Gamma
        {
            get
            {
                return gamma;
            }
            set
            {
                if (gamma != value)
                {
                    gamma = value;
                    InvalidateTable();
                    OnPropertyChanged("Gamma");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Each parameter must lie within 0.00001 of the stored one; for example, gamma 1.000005
        /// matches a stored 1.0, but 1.00002 does not.
        /// </summary>
        public bool Match(double low, double high, double gamma)
        {
            return
                (Math.Abs(this.low - low) < 0.00001) &&
                (Math.Abs(this.high - high) < 0.00001) &&
                (Math.Abs(this.gamma - gamma) < 0.00001);
        }

        /// <summary>
        /// Determine the parameter for the toe slope gamma variation.
        /// </summary>
        /// <param name="gamma">The original gamma to analyze.</param>
        /// <returns></returns>
        protected double GetParameterForToeSlopeAdjustment(double gamma)
        {
            // These two gamma values are answered with fixed results and skip the iteration. The
            // match tolerance here is 0.0001.
            if (Math.Abs(gamma - 0.5) < 0.0001)
            {
                //  special case for gamma 0.5
                return 224.0;
            }
            if (Math.Abs(gamma - 0.45) < 0.0001)
            {
                //  special case for gamma 0.45
                return 287.806332841221;
            }
            double par = 224.0;

            const int maxIterCount = 200;
            const double convergenceFactor = 0.000001;

            double newPar = par;
            double aa = gamma * gamma;
            // The scale factor is 1/gamma^4. For gamma 0.5 it is 16, and the start value 224 is
            // already a fixed point: 16·(√225 − 1) = 16·14 = 224.
            double convFrac = 1.0 / (aa * aa);      // optimize convergence

            //  iterate until convergence
            for (int iterationCount = 0; iterationCount < maxIterCount; ++iterationCount)
            {
                par = newPar;
                //  new iteration step
                newPar = convFrac *
                    (Math.Pow(par + 1, gamma) - 1.0);
                //  test convergence
                if (Math.Abs(par - newPar) < convergenceFactor)
                {
                    // The loop stops once two successive iterates differ by less than 1e-6. If
                    // that does not happen within 200 steps, the last iterate is returned anyway.
                    break;
                }
            }

            return newPar;
        }
    }
}
