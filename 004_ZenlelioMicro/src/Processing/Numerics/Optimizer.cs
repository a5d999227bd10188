/*
 * Finds where a one-variable real function is lowest or highest, either inside a starting interval
 * or across a whole range. Maximum searches set the searchMaximum flag, run the matching minimum
 * search, and negate the returned value back. This works because every evaluation passes through
 * Functional, which negates results while the flag is set. Functional also caches each evaluated x
 * and its raw value in two parallel arrays, which every search empties first. The local search
 * places a middle point, may expand the interval with Mnbrak, then narrows it with Golden or
 * Brent; the global search scans GlobalSteps points, walks downhill in finer steps and hands a
 * small interval to the local search.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
    /// <summary>
    /// Provides routines for finding a function's minimum or maximum.
    /// </summary>
    public partial class Optimizer
    {
        /// <summary>
        /// Caps Brent's loop; when the cap is reached Brent returns its current best point and
        /// still reports success.
        /// </summary>
        private const int MaxIterations = 100; // Maximum allowed number of iterations.
        /// <summary>
        /// Factor by which Mnbrak enlarges each step past the current bracket; FindLocalMinimum
        /// also uses it to place its first interior point.
        /// </summary>
        private const double Gold = 1.618034;

        // ReSharper disable once InconsistentNaming
        private const double Tiny = 1.0E-20;
        // ReSharper disable once InconsistentNaming
        private const double GLimit = 100.0;

        // ReSharper disable InconsistentNaming
        private const double R = 0.61803399;
        /// <summary>
        /// R and C add up to 1; Golden uses C as the fraction of an interval at which a new trial
        /// point is placed and R as the weight left on the kept point.
        /// </summary>
        private const double C = 0.38196600999999997;
        /// <summary>
        /// Absolute part of Brent's tolerance, so the stopping width stays above zero even when the
        /// minimum lies at x = 0.
        /// </summary>
        private const double Zeps = 1.0E-10;
        /// <summary>
        /// Fraction of the larger bracket segment covered by a golden-section step in Brent; for a
        /// segment of length 1, x moves about 0.38.
        /// </summary>
        private const double CGold = 0.381966;
        // ReSharper restore InconsistentNaming

        private double[] abscissae;
        /// <summary>
        /// Raw function values, index-aligned with abscissae; both arrays are null after ClearCache
        /// and grow together by one element per new evaluation.
        /// </summary>
        private double[] results;
        private FunctionalDelegate function;
        /// <summary>
        /// True only while a maximum search runs; Functional then returns negated values, so the
        /// minimum routines locate the maximum.
        /// </summary>
        private bool searchMaximum;
        /// <summary>
        /// Read only when Method is not Brent; see FindLocalMinimum.
        /// </summary>
        private bool useBracketing;
        private Optimization method = Optimization.Brent;
        /// <summary>
        /// Relative accuracy for Golden and Brent, and also the switch for FindGlobalMinimum's
        /// final refinement: a value that is not positive returns the fine-walk result unrefined.
        /// </summary>
        private double tolerance = float.Epsilon;
        /// <summary>
        /// Number of samples in the coarse global scan, and the step limit of each fine walk.
        /// </summary>
        private int globalSteps = 100;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Optimizer" /> class.
        /// </summary>
        public Optimizer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Optimizer" /> class.
        /// </summary>
        /// <param name="function">The function.</param>
        public Optimizer(FunctionalDelegate function)
        {
            this.function = function;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Optimizer" /> class.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <param name="method">The method.</param>
        public Optimizer(FunctionalDelegate function, Optimization method)
        {
            this.function = function;
            this.method = method;
        }

        /// <summary>
        /// Functional delegate.
        /// </summary>
        /// <param name="x">function input value</param>
        /// <param name="par">additional parameter list for function</param>
        /// <returns>Returns the function value for input 'x'.</returns>
        public delegate double FunctionalDelegate(double x, params object[] par);

        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        public FunctionalDelegate Function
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
        /// Gets or sets the method.
        /// </summary>
        public Optimization Method
        {
            get
            {
                return method;
            }

            set
            {
                method = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance.
        /// </summary>
        public double Tolerance
        {
            get
            {
                return tolerance;
            }

            set
            {
                tolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use bracketing].
        /// </summary>
        public bool UseBracketing
        {
            get
            {
                return useBracketing;
            }

            set
            {
                useBracketing = value;
            }
        }

        /// <summary>
        /// Gets or sets the global steps.
        /// </summary>
        public int GlobalSteps
        {
            get
            {
                return globalSteps;
            }

            set
            {
                globalSteps = value;
            }
        }

        /// <summary>
        /// Finds an input x of the function in range [start, end] where the function f(x) returns a local maximum between
        /// and including start and end. Additional parameters can be passed to the function using the 'par' parameter.
        /// Returns an array where [0] contains the value of x where f(x) has a maximum, and [1] the value of f(x) at this point.
        /// </summary>
        /// <param name="start">Start of search range.</param>
        /// <param name="end">End of search range.</param>
        /// <param name="par">List of parameters for the function f(x,par).</param>
        /// <returns>Values of x at local maximum, value of f(x) at the maximum.</returns>
        public double[] FindLocalMaximum(double start, double end, params object[] par)
        {
            // Set before searching so every evaluation is negated; the minimum of -f found by the
            // search is the maximum of f.
            searchMaximum = true;
            var xpair = FindLocalMinimum(start, end, par);
            // The search reports -f at the best point, so negating restores the original function
            // value.
            if (!double.IsNaN(xpair[1]))
            {
                xpair[1] = -xpair[1];
            }

            // Cleared afterwards so later minimum searches on this instance evaluate f unnegated.
            searchMaximum = false;
            return xpair;
        }

        /// <summary>
        /// Finds an input x of the function in range [start, end] where the function f(x) returns a local minimum between
        /// and including start and end. Additional parameters can be passed to the function using the 'par' parameter.
        /// Returns an array where [0] contains the value of x where f(x) has a minimum, and [1] the value of f(x) at this point.
        /// </summary>
        /// <param name="start">Start of search range.</param>
        /// <param name="end">End of search range.</param>
        /// <param name="par">List of parameters for the function f(x,par).</param>
        /// <returns>Values of x at local minimum, value of f(x) at the minimum.</returns>
        public double[] FindLocalMinimum(double start, double end, params object[] par)
        {
            // Cached values from an earlier call may belong to another function or parameter list,
            // so they are discarded.
            ClearCache();

            // Returned unchanged when bracketing fails; Golden and Brent also leave their outputs
            // NaN when an evaluation fails.
            var result = new[] { double.NaN, double.NaN };

            double ax = start;
            // Interior point at fraction 1/(1 + Gold), about 0.382, of the way from start to end;
            // for start 0 and end 1 it is about 0.382.
            double bx = (end + start * Gold) / (1.0 + Gold);
            double cx = end;
            double fa;
            double fb;
            double fc;

            // Bracket the function.
            if (UseBracketing && method != Optimization.Brent)
            {
                // Mnbrak starts from the two end points and expands downhill, so the bracket it
                // returns may extend beyond [start, end].
                bx = end;
                if (!Mnbrak(ref ax, ref bx, out cx, out fa, out fb, out fc, par))
                {
                    return result;
                }
            }

            switch (method)
            {
                case Optimization.Bracket:
                    // Returns the middle point of the bracket and its value without narrowing it
                    // further.
                    Mnbrak(ref ax, ref bx, out cx, out fa, out fb, out fc, par);
                    result[0] = bx;
                    result[1] = fb;
                    break;

                case Optimization.Golden:
                    Golden(ax, bx, cx, out result[0], out result[1], par);
                    break;

                // Brent never uses Mnbrak here; it searches [start, end] around the interior point
                // bx.
                case Optimization.Brent:
                    Brent(ax, bx, cx, out result[0], out result[1], par);
                    break;

                case Optimization.SimulatedAnnealing:
                    Anneal(ax, bx, cx, out result[0], out result[1], par);
                    break;

                case Optimization.Hooke:
                    Hooke(ax, bx, cx, out result[0], out result[1], par);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Finds an input x of the function in range [start, end] where the function f(x) returns a global maximum between
        /// and including start and end. Additional parameters can be passed to the function using the 'par' parameter.
        /// Returns an array where [0] contains the value of x where f(x) has a maximum, and [1] the value of f(x) at this point.
        /// </summary>
        /// <param name="start">Start of search range.</param>
        /// <param name="end">End of search range.</param>
        /// <param name="par">List of parameters for the function f(x,par).</param>
        /// <returns>Values of x at global maximum, value of f(x) at the maximum.</returns>
        public double[] FindGlobalMaximum(double start, double end, params object[] par)
        {
            searchMaximum = true;
            var xpair = FindGlobalMinimum(start, end, par);
            if (!double.IsNaN(xpair[1]))
            {
                xpair[1] = -xpair[1];
            }

            searchMaximum = false;
            return xpair;
        }

        /// <summary>
        /// Finds an input x of the function in range [start, end] where the function f(x) returns a global minimum between
        /// and including start and end. Additional parameters can be passed to the function using the 'par' parameter.
        /// Returns an array where [0] contains the value of x where f(x) has a minimum, and [1] the value of f(x) at this point.
        /// </summary>
        /// <param name="start">Start of search range.</param>
        /// <param name="end">End of search range.</param>
        /// <param name="par">List of parameters for the function f(x,par).</param>
        /// <returns>Values of x at global minimum, value of f(x) at the minimum.</returns>
        public double[] FindGlobalMinimum(double start, double end, params object[] par)
        {
            ClearCache();

            var result = new[] { double.NaN, double.NaN };

            double x = 0.0;
            // y starts far above any expected value so the first finite sample becomes the best;
            // found records whether any sample beat it.
            double y = 1.0E300;
            double x0 = start;
            // Samples run from start up to one step short of end; for start 0, end 10 and 100
            // steps, x0 takes 0, 0.1, ..., 9.9.
            double xStep = (end - start) / globalSteps;
            var found = 0;
            for (var i = 0; i < globalSteps; i++)
            {
                double y0;
                // A function that throws aborts the whole search with the NaN pair.
                if (!Functional(x0, out y0, par))
                {
                    return result;
                }

                // The strict comparison keeps the first of equal samples, and a NaN sample never
                // replaces the best.
                if (y > y0)
                {
                    x = x0;
                    y = y0;
                    found = 1;
                }

                x0 += xStep;
            }

            // 1000 is a scaling factor.
            const double scale = 1000;
            // The fine walks below use a step 1000 times smaller than the scan step, 0.0001 in the
            // example above.
            xStep /= scale;
                
            // If no minimum, return.
            if (found == 0)
            {
                // found stays 0 when GlobalSteps is not positive, or when every sample is NaN or
                // at least 1e300.
                return result;
            }

            // Walk right from the best sample while values keep dropping; afterwards x is the
            // lowest point reached and x0 the first point that was not lower.
            x0 = x + xStep;
            for (var i = 0; i < globalSteps; i++)
            {
                // Evaluate function at current solution value.
                double yp;
                if (!Functional(x0, out yp, par))
                {
                    return result;
                }

                if (!(y > yp))
                {
                    break;
                }

                x = x0;
                y = yp;
                x0 += xStep;
            }

            // x and x0 coincide only when adding xStep left x0 unchanged, for example start equal
            // to end, which makes xStep 0; both results are then positive infinity.
            if (x == x0)
            {
                result[0] = double.PositiveInfinity;
                result[1] = double.PositiveInfinity;
                return result;
            }

            // Walk left from the refined point in the same way, with the same fine step.
            x0 = x - xStep;
            found = 0;
            for (var i = 0; i < globalSteps; i++)
            {
                // Evaluate function at current solution value.
                double yp;
                if (!Functional(x0, out yp, par))
                {
                    return result;
                }

                if (!(y > yp))
                {
                    break;
                }

                x = x0;
                y = yp;
                x0 -= xStep;
            }

            // Same test for the left walk, reported as negative infinity.
            if (x == x0)
            {
                result[0] = double.NegativeInfinity;
                result[1] = double.NegativeInfinity;
                return result;
            }

            // Stored so that this fine-walk result is returned when refinement is disabled.
            result[0] = x;
            result[1] = y;
            // A Tolerance of zero, negative or NaN skips the local refinement.
            if (!(tolerance > 0.0))
            {
                return result;
            }

            // Refines within one fine step on each side; FindLocalMinimum clears the cache and
            // evaluates again, with searchMaximum still as FindGlobalMaximum set it.
            return FindLocalMinimum(x - xStep, x + xStep, par);
        }

        private void ClearCache()
        {
            abscissae = null;
            results = null;
        }

        /// <summary>
        /// Evaluates the function at x through the cache, negating the value while searchMaximum is
        /// set; returns false with y = NaN if the function throws.
        /// </summary>
        private bool Functional(double x, out double y, params object[] par)
        {
            int index = -1;
            if (abscissae != null)
            {
                try
                {
                    // The lookup uses exact equality, so a cached value is reused only for the
                    // identical x; an exception during the lookup counts as a miss.
                    index = Array.FindIndex(abscissae, (n) => n == x);
                }
                catch
                {
                    index = -2;
                }
            }

            // Evaluate function at the given value.
            if (index < 0)
            {
                // Insert element in arrays.
                ExpandArray(ref abscissae, 1);
                // Both arrays grow together, so the new x and its value share the last index.
                ExpandArray(ref results, 1);

                // Store new values.
                index = abscissae.Length - 1;
                abscissae[index] = x;

                // Compute functional.
                try
                {
                    // The raw value is cached before the negation below, so cache entries do not
                    // depend on searchMaximum.
                    y = function(x, par);
                    results[index] = y;
                    y = searchMaximum ? -y : y;
                    return true;
                }
                catch
                {
                    // Every caller aborts its search when this returns false.
                    y = double.NaN;
                    return false;
                }
            }

            // Cache hit: no function call, with the same negation rule as a fresh evaluation.
            y = results[index];
            y = searchMaximum ? -y : y;
            return true;
        }

        /// <summary>
        /// Replaces the array with a copy that is expandSize elements longer, with zeros in the new
        /// trailing elements; null is treated as an empty array.
        /// </summary>
        private void ExpandArray(ref double[] array, int expandSize)
        {
            if (array == null)
            {
                array = new double[0];
            }

            int originalLength = array.Length;
            double[] tmp = new double[originalLength + expandSize];
            array.CopyTo(tmp, 0);
            array = tmp;
        }

        /// <summary>
        /// Given a functional f(x, list) and given distinct initial abscissas ax and bx, 
        /// this routine searches in the downhill direction (defined by the functional as
        /// evaluated at the initial points) and returns new abscissas ax, bx, cx that
        /// bracket a minimum of the function. Also returned are the function values at the
        /// three points, fa, fb and fc. A list of parameters list can be provided. 
        /// The routine returns 'true' on success and 'false' on error.
        /// </summary>
        /// <param name="ax">Input first abscissae. Function may not be evaluated at this point.</param>
        /// <param name="bx">Input second abscissae. Function may not be evaluated at this point.</param>
        /// <param name="cx">Output third abscissae. Function will not be evaluate at this point.</param>
        /// <param name="fa">Output functional value at abscissae[0] = ax.</param>
        /// <param name="fb">Output functional value at abscissae[1] = bx.</param>
        /// <param name="fc">Output functional value at abscissae[2] = cx.</param>
        /// <param name="list">Parameter list passed to the function f(x, list).</param>
        /// <returns>'true' if successful, otherwise 'false'.</returns>
        private bool Mnbrak(ref double ax, ref double bx, out double cx, out double fa, out double fb, out double fc, params object[] list)
        {
            // Outputs start as NaN so an early failure leaves no stale values.
            fb = fa = fc = double.NaN;

            // cx is an out parameter and must be assigned before the first possible return.
            cx = bx;
            if (!Functional(ax, out fa, list))
            {
                return false;
            }

            if (!Functional(bx, out fb, list))
            {
                return false;
            }

            if (fb > fa)
            {
                // Switch roles of ax and bx so that we can go downhill in the direction from ax to bx.
                IpMath.Swap(ref ax, ref bx);
                IpMath.Swap(ref fb, ref fa);
            }

            // First guess for cx.
            cx = bx + Gold * (bx - ax);
            // cx was placed Gold times the first step beyond bx; for ax 0 and bx 1 it is about
            // 2.618.
            if (!Functional(cx, out fc, list))
            {
                return false;
            }

            // 'Keep returning here until we bracket.'
            while (fb > fc)
            {
                // Compute u by parabolic extrapolation from ax, bx, cx.
                // 'Tiny' is used to prevent any possible 'division by zero'.
                double tmp1 = (bx - ax) * (fb - fc);
                double tmp2 = (bx - cx) * (fb - fa);

                double denom = tmp2 - tmp1;
                // Doubled because the parabola's vertex formula divides by twice this difference.
                denom = 2.0 * IpMath.SignAbs(denom, Math.Max(Math.Abs(denom), Tiny));


                // Find minimum of parabola defined by ax, bx, cx.
                double u = bx - ((bx - cx) * tmp2 - (bx - ax) * tmp1) / denom;

                // 'Limit' is the max. value that u can take.
                double ulimit = bx + GLimit * (cx - bx);

                // Produce fu.
                double fu;
                // Receives the value at the extra magnified point in the second case below.
                double reqAccuracy;

                // Test various possiblilities.
                // Parabolic u is between bx and cx: Try it.
                if ((bx - u) * (u - cx) > 0.0)
                {
                    // u lies strictly between bx and cx, so this one evaluation may already close
                    // a bracket.
                    if (!Functional(u, out fu, list))
                    {
                        return false;
                    }

                    if (fu < fc)
                    {
                        // Got a minimum between bx and cx.
                        ax = bx;
                        bx = u;
                        fa = fb;
                        fb = fu;
                        return true;
                    }

                    if (fu > fb)
                    {
                        // Got a minimum between ax and u.
                        cx = u;
                        fc = fu;
                        return true;
                    }

                    // The parabolic fit was no use.
                    // Use alternate guess.
                    u = cx + Gold * (cx - bx);
                    // Neither test closed a bracket, so the magnified point replaces u before the
                    // shift at the end of the loop.
                    if (!Functional(u, out fu, list))
                    {
                        return false;
                    }
                }
                else if ((cx - u) * (u - ulimit) > 0.0)
                {
                    // Parabolic fit is between cx and its allowed limit.
                    if (!Functional(u, out fu, list))
                    {
                        return false;
                    }

                    // Still downhill at u: advance by one more magnified step and evaluate there.
                    if (fu < fc)
                    {
                        IpMath.Shift(ref bx, ref cx, ref u, u + Gold * (u - cx));
                        if (!Functional(u, out reqAccuracy, list))
                        {
                            return false;
                        }

                        IpMath.Shift(ref fb, ref fc, ref fu, reqAccuracy);
                    }
                }
                else if ((u - ulimit) * (ulimit - cx) >= 0.0)
                {
                    // Limit parabolic u to maximum allowed value.
                    u = ulimit;
                    // u now sits exactly at ulimit, 100 times the current step beyond bx.
                    if (!Functional(u, out fu, list))
                    {
                        return false;
                    }
                }
                else
                {
                    // Reject parabolic u, use default magnification.
                    u = cx + Gold * (cx - bx);
                    if (!Functional(u, out fu, list))
                    {
                        return false;
                    }
                }

                // Eliminate oldest point and continue.
                IpMath.Shift(ref ax, ref bx, ref cx, u);
                IpMath.Shift(ref fa, ref fb, ref fc, fu);
            }

            // Reached once fc is no longer below fb, which ends the downhill expansion.
            return true;
        }
        
        /// <summary>
        /// Given a function functional(x, list) and given a bracketing triplet of abscissas
        /// ax, bx, cx (such that bx is between ax and cx, and f(bx) is less than both
        /// f(ax) and f(cx)), this routine isolates the minimum with golden section search.
        /// The abscissa of the minimum is returned through xMin. The minimum function value is returned through yMin.
        /// The parameter 'tolerance' determines the requested accuracy.
        /// A list of parameters list can be provided. The routine returns 'true' on success and 'false' on error.
        /// </summary>
        /// <param name="ax">Input first abscissa. Function is evaluated at this position.</param>
        /// <param name="bx">Input second abscissa. Function is evaluated at this position.</param>
        /// <param name="cx">Input third abscissa. Function is evaluated at this position.</param>
        /// <param name="xMin">Result x value of bracket minimum.</param>
        /// <param name="yMin">Result function value at minimum[0].</param>
        /// <param name="par">Parameter list passed to the function f(x, list).</param>
        /// <returns>'true' on success, otherwise 'false'.</returns>
        /// <summary>
        /// Simulated annealing between ax and cx, starting at bx: each of GlobalSteps rounds
        /// proposes a point at a random offset of up to the temperature times the interval width,
        /// moves there when the value is lower, or when it is higher with probability
        /// exp(-rise / temperature), and then cools the temperature by a tenth. The random sequence
        /// is seeded, so equal inputs give equal results. Returns the lowest point seen; both
        /// outputs stay NaN if an evaluation fails.
        /// </summary>
        private bool Anneal(double ax, double bx, double cx, out double xMin, out double yMin, params object[] par)
        {
            yMin = xMin = double.NaN;
            double low = Math.Min(ax, cx);
            double high = Math.Max(ax, cx);
            double x = bx;
            double y;
            if (!Functional(x, out y, par))
            {
                return false;
            }

            double bestX = x;
            double bestY = y;
            var random = new Random(0);
            double temperature = 1.0;
            for (int i = 0; i < globalSteps; i++)
            {
                double xn = Math.Min(high, Math.Max(low, x + (2.0 * random.NextDouble() - 1.0) * temperature * (high - low)));
                double yn;
                if (!Functional(xn, out yn, par))
                {
                    return false;
                }

                if (yn < y || random.NextDouble() < Math.Exp((y - yn) / temperature))
                {
                    x = xn;
                    y = yn;
                }

                if (y < bestY)
                {
                    bestX = x;
                    bestY = y;
                }

                temperature *= 0.9;
            }

            xMin = bestX;
            yMin = bestY;
            return true;
        }

        private bool Golden(
            double ax,
            double bx,
            double cx,
            out double xMin,
            out double yMin,
            params object[] par)
        {
            // Both outputs stay NaN if any evaluation fails.
            yMin = xMin = double.NaN;
            double a = ax;
            // a and b are the outer ends of the shrinking interval; x1 and x2 are the two interior
            // points, with x1 nearer to a.
            double b = cx;

            double x1;
            double x2;

            // Find the larger of the two intervals from which to start.
            if (Math.Abs(cx - bx) > Math.Abs(bx - ax))
            {
                // bx stays as one interior point and the new one goes a fraction C into the longer
                // side; ax 0, bx 1, cx 4 gives x2 = 1 + 0.382 * 3, about 2.146.
                x1 = bx;
                x2 = bx + C * (cx - bx);  // We will bisect the larger interval.
            }
            else
            {
                x2 = bx;
                x1 = bx - C * (bx - ax);
            }

            // Evaluate points.
            double result1;
            if (!Functional(x1, out result1, par))
            {
                return false;
            }

            double result2;
            if (!Functional(x2, out result2, par))
            {
                return false;
            }

            // The test is relative, so the interval must shrink to tolerance times |x1| + |x2|;
            // the absolute stopping width grows with the size of x.
            while (Math.Abs(b - a) > tolerance * (Math.Abs(x1) + Math.Abs(x2)))
            {
                double tmp;
                // If f(x2) is lower, the minimum lies beyond x1 and the left end a is replaced;
                // otherwise the right end b is replaced.
                if (result2 < result1)
                {
                    IpMath.Shift(ref a, ref x1, ref x2, R * x2 + C * b);

                    // Only one new interior point is evaluated per iteration; the other keeps its
                    // known value.
                    if (!Functional(x2, out tmp, par))
                    {
                        return false;
                    }

                    IpMath.Shift(ref result1, ref result2, tmp);
                }
                else
                {
                    IpMath.Shift(ref b, ref x2, ref x1, R * x1 + C * a);

                    if (!Functional(x1, out tmp, par))
                    {
                        return false;
                    }

                    IpMath.Shift(ref result2, ref result1, tmp);
                }
            }

            // Return the lower of the two interior points; on a tie x2 is chosen.
            if (result1 < result2)
            {
                xMin = x1;
                yMin = result1;
            }
            else
            {
                xMin = x2;
                yMin = result2;
            }

            return true;
        }

        /// <summary>
        /// Given a function functional(x, list) and given a bracketing triplet of abscissas
        /// ax, bx, cx (such that bx is between ax and cx, and f(bx) is less than both
        /// f(ax) and f(cx)), this routine isolates the minimum with Brent's method.
        /// The abscissa of the minimum is returned through xMin. The minimum function value is returned through yMin.
        /// The parameter 'tolerance' determines the requested accuracy.
        /// A list of parameters list can be provided. The routine returns 'true' on success and 'false' on error.
        /// </summary>
        /// <param name="ax">Input first abscissa. Function is evaluated at this position.</param>
        /// <param name="bx">Input second abscissa. Function is evaluated at this position.</param>
        /// <param name="cx">Input third abscissa. Function is evaluated at this position.</param>
        /// <param name="xMin">Result x value of bracket minimum.</param>
        /// <param name="yMin">Result function value at minimum[0].</param>
        /// <param name="par">Parameter list passed to the function f(x, list).</param>
        /// <returns>'true' on success, otherwise 'false'.</returns>
        private bool Brent(
            double ax,
            double bx,
            double cx,
            out double xMin,
            out double yMin,
            params object[] par)
        {
            // a and b are the bracket ends in ascending order, whatever order ax and cx came in.
            double a = ax < cx ? ax : cx;
            double b = ax > cx ? ax : cx;

            // x is the best point so far, w the second best and v the previous w; all start at bx.
            var x = bx;
            var v = bx;
            var w = bx;

            xMin = double.NaN;
            yMin = double.NaN;

            double fx;
            // Only bx is evaluated at the start; the ends a and b are never evaluated.
            if (!Functional(x, out fx, par))
            {
                return false;
            }

            double fv = fx;
            double fw = fx;

            // This will be the distance moved on the step before the last.
            double e = 0.0;
            // e stays 0 until a step sets it, so the first iteration always takes a golden-section
            // step.
            double d = 0.0;

            int iter;
            // At most MaxIterations evaluations follow the first one; if the loop runs out, the
            // current best is returned as a success.
            for (iter = 1; iter <= MaxIterations; iter++)
            {
                double xm = 0.5 * (a + b);
                double eps;
                // eps combines a part relative to |x| with Zeps; for tolerance 0 and x = 0.5, eps
                // is 1e-10 and tol1 is 2e-10.
                double tol1 = 2.0 * (eps = tolerance * Math.Abs(x) + Zeps);
                // True when both ends lie within tol1 of x; with x at the midpoint this means b -
                // a is at most 2 * tol1, which is 4e-10 in the example above.
                if (Math.Abs(x - xm) <= tol1 - 0.5 * (b - a))
                {
                    xMin = x;
                    yMin = fx;
                    return true;
                }

                double u;
                // A parabola is tried only when the step before last moved more than eps.
                if (Math.Abs(e) > eps)
                {
                    // Construct a trial parabolic fit.
                    double r = (x - w) * (fx - fv);
                    double q = (x - v) * (fx - fw);
                    // p / q is the step from x to the vertex of the parabola through (v, fv), (w,
                    // fw) and (x, fx); the lines below make q positive and carry the sign in p.
                    double p = (x - v) * q - (x - w) * r;
                    
                    q = 2.0 * (q - r);
                    if (q > 0.0)
                    {
                        p = -p;
                    }

                    q = Math.Abs(q);

                    double etemp = e;
                    // e takes the last step, so the next iteration compares against it.
                    e = d;

                    // The above conditions determine the acceptability of the parabolic fit.
                    // If it is not acceptable, we take a golden section step into the larger (by
                    // assumption) portion of the inverval.
                    if (Math.Abs(p) >= Math.Abs(0.5 * q * etemp) || p <= q * (a - x) || p >= q * (b - x))
                    {
                        // Take a golden-section step.
                        d = CGold * (e = x >= xm ? a - x : b - x);
                    }
                    else
                    {
                        // Take the parabolic step.
                        d = p / q;
                        // u is only tentative here; it is computed again after the branch.
                        u = x + d;
                        if (u - a < tol1 || b - u < tol1)
                        {
                            d = IpMath.SignAbs(xm - x, eps);
                        }
                    }
                }
                else
                {
                    // Take a golden-section step.
                    d = CGold * (e = x >= xm ? a - x : b - x);
                }

                u = Math.Abs(d) >= eps ? x + d : x + IpMath.SignAbs(d, eps);
                double fu;
                if (!Functional(u, out fu, par))
                {
                    return false;
                }

                // This is the one function evaluation per iteration.
                // Now we have to decide what to do with our function evaluation.
                // Housekeeping follows.
                if (fu <= fx)
                {
                    // u is at least as good as x: the bracket shrinks to the side of x that holds
                    // u, and u becomes the new best point.
                    if (u >= x)
                    {
                        a = x;
                    }
                    else
                    {
                        b = x;
                    }

                    IpMath.Shift(ref v, ref w, ref x, u);
                    IpMath.Shift(ref fv, ref fw, ref fx, fu);
                }
                else
                {
                    // u is worse than x but still narrows the bracket on its own side.
                    if (u < x)
                    {
                        a = u;
                    }
                    else
                    {
                        b = u;
                    }

                    // u replaces w if it beats w or w has not yet moved away from x; otherwise it
                    // may replace v.
                    if (fu <= fw || w == x)
                    {
                        v = w;
                        w = u;
                        fv = fw;
                        fw = fu;
                    }
                    else if (fu <= fv || v == x || v == w)
                    {
                        v = u;
                        fv = fu;
                    }
                }
            }

            // Iteration limit reached: the best point so far is returned as a success.
            xMin = x;
            yMin = fx;
            return true;
        }
    }
}
