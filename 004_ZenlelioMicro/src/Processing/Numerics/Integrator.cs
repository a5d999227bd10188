/*
 * Approximates the definite integral of a real or complex valued function over [start, end],
 * reading the integrand from one of three delegate shapes. Integrate dispatches on the selected
 * rule. The fixed rules take a table of abscissae and weights, built and cached by the nested
 * ApproximateGlobalIntegration, and form a weighted sum, optionally split into per-processor
 * strata. The adaptive rule repeatedly bisects the subinterval with the largest error estimate,
 * scoring each piece with a Gauss-Kronrod pair whose order follows MaxPoints. Error limits and
 * iteration and point counts persist between calls, and each call records an outcome code and
 * evaluation counts in a status object.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Processing.Numerics
{
    /// <summary>
    /// Integration of a given integrand
    /// </summary>
    public class Integrator
    {
        /// <summary>
        /// Scalar shape: one abscissa per call; par is passed through unchanged from Integrate on
        /// every call.
        /// </summary>
        public delegate Number IntegrandDelegate(double x, params object[] par);
        /// <summary>
        /// Batch shape: must return one value per abscissa, in the same order, because results are
        /// paired with weights by index.
        /// </summary>
        public delegate Number[] IntegrandArrayDelegate(double[] x, params object[] par);
        /// <summary>
        /// Weighted shape: receives abscissae with their weights and returns the already weighted
        /// sum, so Integrate adds its result without multiplying.
        /// </summary>
        public delegate Number IntegrandWeightDelegate(double[] x, double[] w, params object[] par);

        public Integrator() { }
        public Integrator(IntegrandDelegate integrand) { this.integrand = integrand; }
        public Integrator(IntegrandDelegate integrand, IntegrationRule rule) { this.integrand = integrand; this.rule = rule; }

        /// <summary>
        /// Starting bisection limit only; Integrate doubles maxIterations after an overrun.
        /// </summary>
        private const int MaxQGIterations = 25;

        /// <summary>
        /// Machine epsilon of double, the base of the roundoff floors.
        /// </summary>
        private const double MachineEpsilon = 2.220446049250313e-16;

        #region Public Members

        /// <summary>
        /// In the fixed rules the precedence is integrandArray, then integrand, then
        /// integrandArrayWeight. GaussKronrodN may fill this field with IntegrandPatch when only
        /// integrandArray is set.
        /// </summary>
        private IntegrandDelegate integrand;
        private IntegrandArrayDelegate integrandArray;
        private IntegrandWeightDelegate integrandArrayWeight;
        /// <summary>
        /// Holds the counters and the last outcome code; Clone hands the same object to the clone.
        /// </summary>
        private IntegrationStatus status = new IntegrationStatus();
        private double errorSum = 0;

        // controlling iterations for QNG and QAGS rules
        private int maxIterations = MaxQGIterations;

        //
        // controlling iterations for GaussLegendre/Trapezoidal/Midpoint rules
        // Try to estimate compromise solution for error vs. speed
        //
        private int maxPoints = 100;

        // absoluteError:  absolute error is achieved when Error <= AbsoluteError
        // relativeError:  relative error is achieved when Error <= RelativeError*abs(result)
        private double absoluteError = 1e-4;
        private double relativeError = 1e-2;

        // specifies integration rule to be used
        private IntegrationRule rule = IntegrationRule.GaussLegendre;

        // number of points used in global integration are member data for speed
        private ApproximateGlobalIntegration globalIntegration = new ApproximateGlobalIntegration();

        /// <summary>
        /// Serialises additions into the captured result inside the parallel strata, since adding
        /// to both fields of a Number is not atomic.
        /// </summary>
        private object lockObj = new object();

        public IntegrationRule Rule 
        { 
            get { return rule; } 
            set { rule = value; } 
        }

        public IntegrandArrayDelegate IntegrandArray 
        { 
            get { return integrandArray; } 
            set { integrandArray = value; } 
        }

        public IntegrandDelegate Integrand 
        { 
            get { return integrand; } 
            set { integrand = value; } 
        }

        public IntegrandWeightDelegate IntegrandArrayWeight 
        { 
            get { return integrandArrayWeight; } 
            set { integrandArrayWeight = value; } 
        }

        public double AbsoluteError 
        { 
            get { return absoluteError; } 
            set { absoluteError = value; } 
        }

        public double RelativeError 
        { 
            get { return relativeError; } 
            set { relativeError = value; } 
        }

        /// <summary>
        /// Caps the number of subintervals in GaussKronrod and sizes its work arrays to this value
        /// plus one. Integrate may double it after an overrun, and it keeps the doubled value for
        /// later calls.
        /// </summary>
        public int MaxIterations 
        { 
            get { return maxIterations; } 
            set { maxIterations = value; } 
        }

        /// <summary>
        /// Serves two roles: the point count of the fixed-rule table, forwarded to
        /// globalIntegration, and the selector of the Gauss-Kronrod order in InternalGK.
        /// </summary>
        public int MaxPoints 
        { 
            get { return maxPoints; }
            set
            {
                globalIntegration.NPoints = value;
                maxPoints = value; 
            } 
        }

        /// <summary>
        /// When true, the fixed rules split their points into one stratum per processor and run
        /// them through Parallel.For; the GaussKronrod path never reads it.
        /// </summary>
        public bool RunParallel { get; set; }        
        #endregion

		/// <summary>
		/// Returns the integral over [start, end], passing par to every integrand call. For the
		/// fixed rules the result is the sum of w[j]·f(x[j]) over the table built for this
		/// interval; for GaussKronrod it comes from adaptive bisection. In both cases the outcome
		/// code is mapped into status afterwards.
		/// </summary>
		public Number Integrate(double start, double end, params object[] par)
		{
			// Stays 0 for the fixed rules; only GaussKronrod sets 1 (overrun), 2 (roundoff) or 3
			// (bad integrand).
			int localStatusFlag = 0;

			Number result = 0.0;

            switch (rule)
            {
                case IntegrationRule.GaussLegendre:
                case IntegrationRule.Trapezoidal:
                case IntegrationRule.Midpoint:
                    Action<int> action1 = null;
                    Action<int> action2 = null;
                    Action<int> action3 = null;

                    // Each setter rebuilds the table only when its value changes, so repeated
                    // calls over the same interval reuse the cached abscissae and weights.
                    // Changing the rule and both limits at once can rebuild up to three times.
                    globalIntegration.Rule = rule;
                    globalIntegration.Start = start;
                    globalIntegration.End = end;

                    double[] x = globalIntegration.Abscissae;
                    double[] w = globalIntegration.Weights;
                    // Counts the whole table up front, before any integrand runs.
                    status.Evaluations += x.Length;
                    int length = x.Length;
                    // Integer division. With 100 points and 8 processors each stratum gets 12
                    // points, and the last runs from 84 to 100, taking the remainder. With fewer
                    // points than processors, every stratum but the last is empty.
                    int stratumSize = length / Environment.ProcessorCount;

                    if (integrandArray != null)
                        if (RunParallel)
                        {
                            int from = 0;
                            int to = Environment.ProcessorCount;
                            if (action1 == null)
                                action1 = (i) =>
                                            {
                                                // sI and sE bound this stratum in the full table;
                                                // the last stratum always extends to length.
                                                int sI = i * stratumSize;
                                                int sE = i == (Environment.ProcessorCount - 1) ? length : sI + stratumSize;
                                                int count = sE - sI;
                                                double[] xx = new double[count];
                                                // Copies only this stratum's abscissae so the batch
                                                // delegate sees count points. Its outputs are
                                                // indexed locally by j, while the weights keep the
                                                // global index sJ.
                                                Array.Copy(x, sI, xx, 0, count);
                                                Number[] y = integrandArray(xx, par);
                                                // The whole partial loop accumulates straight into
                                                // result under one lock per stratum.
                                                lock (lockObj)
                                                    unsafe
                                                    {
                                                        fixed (Number* yy = y)
                                                        fixed (double* ww = w)
                                                            for (int sJ = sI, j = 0; sJ < sE; sJ++, j++)
                                                                result += ww[sJ] * yy[j];
                                                    }
                                            };
                            // Blocks until every stratum has run, so result is complete when the
                            // switch ends.
                            Parallel.For(from, to, action1);
                        }
                        else
                        {
                            // Serial batch path: one delegate call for all points, then a weighted
                            // sum through pinned pointers.
                            Number[] y = integrandArray(x, par);

                            unsafe
                            {
                                fixed (Number* yy = y)
                                fixed (double* ww = w)
                                    for (int j = 0; j < x.Length; j++)
                                        result += ww[j] * yy[j];
                            }
                        }
                    else if (integrand != null)
                        if (RunParallel)
                        {
                            int from = 0;
                            int to = Environment.ProcessorCount;
                            if (action2 == null)
                                action2 = (i) =>
                                                {
                                                    int sI = i * stratumSize;
                                                    int sE = i == (Environment.ProcessorCount - 1) ? length : sI + stratumSize;
                                                    for (int j = sI; j < sE; j++)
                                                    {
                                                        // Evaluated outside the lock so integrand calls can
                                                        // overlap; only the addition is serialised.
                                                        Number temp = w[j] * integrand(x[j], par);
                                                        lock (lockObj)
                                                            result += temp;
                                                    }
                                                };
                            Parallel.For(from, to, action2);
                        }
                        else
                        {
                            for (int j = 0; j < x.Length; j++)
                                result += w[j] * integrand(x[j], par);
                        }
                    else if (integrandArrayWeight != null)
                        if (RunParallel)
                        {
                            int from = 0;
                            int to = Environment.ProcessorCount;
                            if (action3 == null)
                                action3 = (i) =>
                                {
                                    int sI = i * stratumSize;
                                    int sE = i == (Environment.ProcessorCount - 1) ? length : sI + stratumSize;
                                    int count = sE - sI;
                                    double[] xx = new double[count];
                                    double[] ww = new double[count];
                                    Array.Copy(x, sI, xx, 0, count);
                                    Array.Copy(w, sI, ww, 0, count);
                                    // Each stratum returns its own weighted partial sum, and the
                                    // partial sums are added in completion order.
                                    Number y = integrandArrayWeight(xx, ww, par);
                                    lock (lockObj)
                                        result += y;
                                };
                            Parallel.For(from, to, action3);
                        }
                        else
                        {
                            // Serial weighted path: the delegate's return value is the whole
                            // integral.
                            result = integrandArrayWeight(x, w, par);
                        }
                    else
                        throw new ArgumentException("Missing integrand!");
                    break;
                case IntegrationRule.GaussKronrod:
                    // GaussKronrod writes the integral through result and returns the outcome
                    // code.
                    localStatusFlag = GaussKronrod(start, end, out result, par);
                    // On overrun the whole integration restarts with twice the bisection limit.
                    // Starting from 25, the retries use 50, 100, 200, 400 and 800; at 800 the test
                    // fails and no further doubling happens.
                    if (localStatusFlag == 1 && maxIterations < 800)
                    {
                        maxIterations *= 2;
                        return Integrate(start, end, par);
                    }
                    break;
            }

			// Only codes 0 to 3 reach here, and each updates ErrorStatus plus its counter, except
			// 0, which has no counter.
			status.LastError = localStatusFlag;
			switch (localStatusFlag)
			{
                case 0:
                    status.ErrorStatus = "OK";
                    break;
				case 1:
					status.ErrorStatus = "Overrun";
					status.OverrunErrors++;
					break;
				case 2:
					status.ErrorStatus = "Roundoff";
					status.RoundoffErrors++;
					break;
				case 3:
					status.ErrorStatus = "Bad integrand";
					status.BadIntegrandErrors++;
					break;
			}

			return result;
		}

		public Integrator Clone()
		{
			// status is passed by reference, so the clone and this instance count into the same
			// counters. The fixed-rule table is deep copied through
			// ApproximateGlobalIntegration.Clone.
			var clone = new Integrator(integrand, rule) { integrandArray = integrandArray, integrandArrayWeight = integrandArrayWeight, status = status, globalIntegration = globalIntegration.Clone(), absoluteError = absoluteError, relativeError = relativeError, maxIterations = maxIterations, maxPoints = maxPoints, RunParallel = RunParallel };
			return clone;
		}

		public override string ToString()
		{
			// Reports the accumulated status, not any integrand or result.
			return status.ToString();
		}

		#region GaussKronrod QAG

		// QAG is an adaptive (bisecting intervals) integration algorithm implemented
		// using the Gauss-Kronrod pair which is calculated using MaxQGIterations
		// iterations.  The interval [a,b] is bisected MaxQGIterations, and integration
		// is performed over every subinterval.

		private int GaussKronrod(double a, double b, out Number result, params object[] par)
		{
			// Returns 0 when the error estimate meets max(absoluteError, relativeError·|result|),
			// 1 when the bisection limit is reached first, 2 on roundoff or an unreachable
			// tolerance, and 3 when a subinterval is too narrow to split. result is written in
			// every case: 0 on the first early return, and the single-pass estimate on the next
			// ones.
			result = 0.0;
			double epsilon = MachineEpsilon;

			// compare absolute error requirement to floor of machine precision
			if (absoluteError <= 0.0 && relativeError < 50.0 * epsilon) return 2;

			// Per-slot storage: alist and blist hold left and right ends, rlist the integral,
			// elist the error estimate. iord lists slots by decreasing error, as maintained by
			// GKSort. maxIterations + 1 slots cover every bisection the loop can make.
			double[] blist = new double[maxIterations + 1];
			double[] elist = new double[maxIterations + 1];
			Number[] rlist = new Number[maxIterations + 1];
			double[] alist = new double[maxIterations + 1];
			int[] iord = new int[maxIterations + 1];
			// area carries the total error estimate over all slots, not an integral.
			double area = 0;
			double defabs = 0;
			double resabs = 0;

			// perform first iteration
			InternalGK(a, b, out result, out area, out defabs, out resabs, par);
			errorSum = area;

			// get target error
			double tolerance = Math.Max(absoluteError, relativeError * Number.Abs(result));
			double round_err = 50.0 * epsilon * defabs;

			// An error already at the rounding floor (round_err scales defabs) but above tolerance
			// cannot be reduced by bisection, hence code 2. In the next test && binds tighter than
			// ||, so it reads (area <= tolerance and area != resabs) or area == 0. An exact zero
			// error, as for an integrand that is zero at every node, stops at once with code 0.
			if (area <= round_err && area > tolerance)
				return 2;
			else if (area <= tolerance && area != resabs || area == 0)
				return 0;
			else if (maxIterations == 1)
				return 1;

			// Slot 0 holds the whole interval; each later bisection rewrites the chosen slot in
			// place and appends the other half at slot last.
			alist[0] = a;
			blist[0] = b;
			rlist[0] = result;
			elist[0] = area;
			iord[0] = 0;

			int i_nrmax = 0;
			// At the top of each pass, slots 0..last-1 are filled; the pass writes slot last and
			// only then increments it.
			int k, last = 1, error_type = 0, roundoff_type1 = 0, roundoff_type2 = 0;
			while (last < maxIterations)
			{
				// iord[i_nrmax] is the slot with the largest error; errMax takes its left end and
				// blistMax its right end.
				int i_maxerr = iord[i_nrmax];
				double errMax = alist[i_maxerr];
				double blistMax = blist[i_maxerr];
				double mid = 0.5 * (errMax + blistMax);
				double midd = mid;
				double area1 = elist[i_maxerr];
				double a1, resa, res21, resc, resd;
				Number r_i = rlist[i_maxerr], res1, res2;
				// A fortieth of half the width. Below epsilon the slot is treated as unsplittable,
				// and the loop ends with code 3.
				double endpointDifference = Math.Abs(blistMax - errMax) * (0.5 / 40.0);

				if (endpointDifference < epsilon)
				{
					error_type = 3;
					// This pass wrote nothing, so last steps back to the last filled slot before
					// the final sum over 0..last.
					last--;
					break;
				}

				// improve previous approximation: integrate over each half interval
				InternalGK(errMax, mid, out res1, out a1, out res21, out resc, par);
				// Each half returns its integral, its error (a1, resa) and its resasc (resc,
				// resd).
				InternalGK(midd, blistMax, out res2, out resa, out res21, out resd, par);
				Number area2 = res1 + res2;
				double error2 = a1 + resa;
				// Swaps the parent's error and integral for the sums of its two halves in the
				// running totals, without re-adding every slot.
				area += error2 - area1;
				result += area2 - r_i;

				// RescaleError returns resasc itself when its scaled value reaches 1, so this test
				// skips halves whose error was capped that way; only uncapped estimates feed the
				// roundoff counters.
				if (resc != a1 && resd != resa)
				{
					// compare error estimates
					if (Number.Abs(r_i - area2) <= 1.0e-06 * Number.Abs(area2) && error2 >= (0.99 * area1))
						roundoff_type1++;
					// After ten passes, any bisection that raised the error counts toward the
					// second roundoff limit.
					if (last >= 10 && error2 > area1)
						roundoff_type2++;
				}

				// test for improved error also
				if (resa > a1)
				{
					// interval 2 has larger error; subdivide it and keep interval 1
					alist[i_maxerr] = midd;
					// In both branches the half with the larger error ends up in slot i_maxerr and
					// the smaller in slot last. GKSort relies on this because it reinserts slot
					// i_maxerr before slot last.
					rlist[i_maxerr] = res2;
					elist[i_maxerr] = resa;
					alist[last] = errMax;
					blist[last] = mid;
					rlist[last] = res1;
					elist[last] = a1;
				}
				else
				{
					// interval 1 has larger error; subdivide it and keep interval 2
					blist[i_maxerr] = mid;
					rlist[i_maxerr] = res1;
					elist[i_maxerr] = a1;
					alist[last] = midd;
					blist[last] = blistMax;
					rlist[last] = res2;
					elist[last] = resa;
				}

				// sort error list to calculate next interval
				GKSort(maxIterations, last, ref i_nrmax, ref elist, ref iord);

				// calculate tolerance for whole integration
				tolerance = Math.Max(absoluteError, relativeError * Number.Abs(result));

				// test for convergence of integration
				if (area <= tolerance)
					break;

				// test for roundoff error and eventually set error flag
				if (roundoff_type1 >= 6 || roundoff_type2 >= 20)
					error_type = 2;
				// Filling the final slot without converging gives code 1, which replaces a
				// roundoff code set just above in the same pass.
				if (last == maxIterations - 1)
					error_type = 1;
				// test for bad integrand behaviour
				if (error_type > 0)
					break;

				// Advances only after slot last has been written, keeping slots 0..last-1 filled
				// at the next loop test.
				last++;
			}

			// compute global integral sum
			result = 0.0;
			// The total is re-summed from the slots instead of taken from the running result, so
			// drift from the incremental update at each bisection does not reach the caller.
			for (k = 0; k <= last; k++)
			{
				result = result + rlist[k];
			}

			errorSum = area;

			return error_type;
		}

		/// <summary>
		/// Adapts the batch integrand to the scalar shape by calling it with a one-element array
		/// and taking its first output, which lets the Gauss-Kronrod code use integrandArray.
		/// </summary>
		private Number IntegrandPatch(double x, params object[] par)
		{
			return integrandArray(new double[] { x }, par)[0];
		}

		/// <summary>
		/// Calculates an N point gauss-kronrod rule for an integral and its error.
		/// Output:
		///     if not null : Integral approximation over [a,b], using N point gauss-kronrod rule. 
		///     if not null : absolute error of result
		///     if not null : approximation of the integral of |f| using N point gauss-kronrod rule
		///     if not null : approximation of the integral of |f - I/(b-a)| over [a,b] using N point rule.
		/// </summary>
		private void GaussKronrodN(int n, double a, double b, out Number result, out double abserr, out double resabs, out double resasc, double[] xgk, double[] wg, double[] wgk, params object[] par)
		{
			// n counts stored nodes: xgk holds n abscissae in [0, 1] with the centre 0 last, so
			// the rule evaluates 2n-1 points. wgk pairs with xgk, and wg pairs with the Gauss
			// nodes at the odd indices of xgk.
			Number fc;

			if (integrand == null)
			{
				if (integrandArray != null)
				{
					// The patch stays in the integrand field after this call, so later scalar
					// calls go through it as well.
					integrand = IntegrandPatch;
				}
				else
				{
					throw new ArgumentException("Missing integrand!");
				}
			}

			// center of integral
			double center = 0.5 * (a + b);

			// half interval length
			double hlgth = 0.5 * (b - a);
			double dabs = Math.Abs(hlgth);
			double reasc = 0.0;

			// The centre is evaluated once and weighted by the last Kronrod weight.
			fc = integrand(center, par);
			Number resg = fc * wgk[n - 1];
			Number resk = 0.0;
			resabs = Number.Abs(resg);

			status.Evaluations++;

			// For even n the centre is also a Gauss node, with the last wg entry as its weight;
			// for odd n the Gauss sum starts at zero. With n = 8, wg[3] is used here and wg[0..2]
			// in the loop below.
			if (n % 2 == 0)
				resk = fc * wg[n / 2 - 1];

			// gauss Legendre points are not completely optimal for quadrature,
			// we can therefore also integrate the function on various subintervals,
			// the sum of these integrals will then in general be a better approximation
			Number[] fv1 = new Number[n];
			Number[] fv2 = new Number[n];
			// Odd indices of xgk belong to both rules: each symmetric pair f(c - h·x), f(c + h·x)
			// adds to the wgk-weighted sum resg and the wg-weighted sum resk. For n = 11 that is
			// jj = 1, 3, 5, 7, 9.
			for (int j = 0; j < (n - 1) / 2; j++)
			{
				long jj = j * 2 + 1;
				double absc = hlgth * xgk[jj];
				Number fval1 = integrand(center - absc, par);
				Number fval2 = integrand(center + absc, par);
				Number fsum = fval1 + fval2;
				fv1[jj] = fval1;
				fv2[jj] = fval2;
				resk += wg[j] * fsum;
				resg += wgk[jj] * fsum;
				resabs += wgk[jj] * (Number.Abs(fval1) + Number.Abs(fval2));
				status.Evaluations += 2;
			}
			// Even indices are Kronrod-only nodes and add to resg alone; with n = 11 they are 0,
			// 2, 4, 6, 8. Together with the loop above, fv1 and fv2 are filled at 0..n-2.
			for (int j = 0; j < n / 2; j++)
			{
				long jtw = j * 2;
				double absc = hlgth * xgk[jtw];
				Number fval1 = integrand(center - absc, par);
				Number fval2 = integrand(center + absc, par);
				fv1[jtw] = fval1;
				fv2[jtw] = fval2;
				resg += wgk[jtw] * (fval1 + fval2);
				resabs += wgk[jtw] * (Number.Abs(fval1) + Number.Abs(fval2));
				status.Evaluations += 2;
			}
			// Half the unscaled Kronrod sum approximates the mean of f on the interval, because
			// the weights on [-1, 1] total 2. reasc then sums the weighted distance of every
			// sample from that mean.
			Number reskh = resg * 0.5;
			reasc = wgk[n - 1] * Number.Abs(fc - reskh);
			for (int j = 0; j < n - 1; j++)
			{
				reasc += wgk[j] * (Number.Abs(fv1[j] - reskh) + Number.Abs(fv2[j] - reskh));
			}

			// compute the result
			double reserr = Number.Abs(resk - resg) * hlgth;
			resg *= hlgth;
			resabs *= dabs;
			reasc *= dabs;

			result = resg;

			// compute outputs
			resasc = reasc;
			// abserr is the raw gap adjusted by RescaleError using resabs and resasc.
			abserr = RescaleError(reserr, resabs, resasc);
		}

		/// <summary>
		/// Keeps order listing slots by decreasing error after a bisection changed slot
		/// order[nrmax1] and filled slot last. It moves the changed slot forward while it beats its
		/// predecessor, then backward past larger entries, then inserts slot last by shifting
		/// smaller entries right. GaussKronrod always passes nrmax1 = 0, where the forward pass
		/// cannot run, so it returns 0 and the front slot is bisected next.
		/// </summary>
		private static void GKSort(int limit, int last, ref int nrmax1, ref double[] elist, ref int[] order)
		{
			// insert all errors into a list
			int nrmax = nrmax1;
			int maxerr = order[nrmax];
			double errMax = elist[maxerr];

			// With only slots 0 and 1, slot 0 already holds the larger half, so the order is set
			// directly.
			if (last < 2)
			{
				order[0] = 0;
				order[1] = 1;
				return;
			}

			// sort maximum error to last position
			for (; nrmax > 0 && errMax > elist[order[nrmax - 1]]; nrmax--)
			{
				order[nrmax] = order[nrmax - 1];
			}
			// Limits how many positions are kept sorted: once last reaches limit/2 + 2, only limit
			// - last + 1 are. With limit 25, last 5 gives end1 = 5 and last 20 gives end1 = 6.
			int end1 = (last < ((limit / 2) + 2)) ? last : limit - last + 1;
			int i;
			for (i = nrmax + 1; i < end1 && errMax < elist[order[i]]; i++)
			{
				order[i - 1] = order[i];
			}
			// Drops the changed slot into the gap left by the shifting loop.
			order[i - 1] = maxerr;
			// insert error value of interval recently processed
			double errorLast = elist[last];

			// shift I to right so that E[I-1] <= E <= E[I+1]
			int j;
			// Scans from the back of the sorted window down to position i - 1, where the changed
			// slot sits, shifting entries not larger than slot last's error one place right.
			for (j = end1 - 1; j > i - 2 && errorLast >= elist[order[j]]; j--)
			{
				order[j + 1] = order[j];
			}
			order[j + 1] = last;
			nrmax1 = nrmax;
		}

		/// <summary>
		/// Turns the raw Gauss-Kronrod gap into the returned estimate: err becomes resasc·min(1,
		/// (200·err/resasc)^1.5), then is raised to a floor proportional to resabs. For err = 1e-6
		/// and resasc = 1, 200·err = 2e-4, and its 1.5 power gives about 2.83e-6. When resasc or
		/// err is zero, the scaling step is skipped.
		/// </summary>
		private static double RescaleError(double err, double result_abs, double result_asc)
		{
			if (result_asc != 0.0 && err != 0.0)
			{
				double scale = Math.Pow(200.0 * err / result_asc, 1.5);
				if (scale < 1)
					err = result_asc * scale;
				else
					err = result_asc;
			}
			if (result_abs > -0.0)
			{
				double min_err = 50.0 * MachineEpsilon * result_abs;
				if (min_err > err)
					err = min_err;
			}
			return err;
		}

		// Gauss-Kronrod computation of rule with abscissa/error values
		// calculated owing to hard-coded constants.
		private void InternalGK(double a, double b, out Number result, out double abserr,
								out double resabs, out double resasc, params object[] par)
		{
			// Chooses the pair from maxPoints: up to 15 gives 15 evaluations per interval (n = 8),
			// then 21, 31, 41 and 51. Anything above 51, including the default 100, gives 61 (n =
			// 31). Each branch hands its tables to GaussKronrodN with n equal to the length of xgk
			// and wgk.
			double[] xgk, wg, wgk;
			if (maxPoints <= 15)
			{
				xgk = new double[]    // abscissae
					{	0.991455371120812639206854697526329,
						0.949107912342758524526189684047851,
						0.864864423359769072789712788640926,
						0.741531185599394439863864773280788,
						0.586087235467691130294144838258730,
					    0.405845151377397166906606412076961,
						0.207784955007898467600689403773245,
						0.000000000000000000000000000000000
					};

				wg = new double[]    // weights of the 4 point gauss rule
					{	0.129484966168869693270611432679082,
						0.279705391489276667901467771423780,
						0.381830050505118944950369775488975,
						0.417959183673469387755102040816327
					};

				wgk = new double[]    // weights of the 8 point GaussKronrod rule
					{	0.022935322010529224963732008058970,
						0.063092092629978553290700663189204,
						0.104790010322250183839876322541518,
						0.140653259715525918745189590510238,
						0.169004726639267902826583426598550,
						0.190350578064785409913256402421014,
						0.204432940075298892414161999234649,
						0.209482141084727828012999174891714
					};

				GaussKronrodN(8, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
			else if (maxPoints <= 21)
			{
				xgk = new double[]  // abscissae of the 11 point kronrod rule
				{	
					0.995657163025808080735527280689003,
					0.973906528517171720077964012084452,
					0.930157491355708226001207180059508,
					0.865063366688984510732096688423493,
					0.780817726586416897063717578345042,
					0.679409568299024406234327365114874,
					0.562757134668604683339000099272694,
					0.433395394129247190799265943165784,
					0.294392862701460198131126603103866,
					0.148874338981631210884826001129720,
					0.000000000000000000000000000000000
				};

				wg = new double[]    // weights of the 5 point gauss rule		
					{	0.066671344308688137593568809893332,
						0.1494513491505805931457763396576973,
						0.219086362515982043995534934228163,
						0.269266719309996355091226921569469,
						0.295524224714752870173892994651338
					};

				wgk = new double[]    // weights of the 11 point kronrod rule
					{	0.011694638867371874278064396062192,
						0.032558162307964727478818972459390,
						0.054755896574351996031381300244580,
						0.075039674810919952767043140916190,
						0.093125454583697605535065465083366,
						0.109387158802297641899210590325805,
						0.123491976262065851077958109831074,
						0.134709217311473325928054001771707,
						0.142775938577060080797094273138717,
						0.147739104901338491374841515972068,
						0.149445554002916905664936468389821
					};
				GaussKronrodN(11, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
			else if (maxPoints <= 31)
			{
				xgk = new double[]    // abscissae of the 16 point kronrod rule
					{	0.998002298693397060285172840152271,
						0.987992518020485428489565718586613,
						0.967739075679139134257347978784337,
						0.937273392400705904307758947710209,
						0.897264532344081900882509656454496,
						0.848206583410427216200648320774217,
						0.790418501442465932967649294817947,
						0.724417731360170047416186054613938,
						0.650996741297416970533735895313275,
						0.570972172608538847537226737253911,
						0.485081863640239680693655740232351,
						0.394151347077563369897207370981045,
						0.299180007153168812166780024266389,
						0.201194093997434522300628303394596,
						0.101142066918717499027074231447392,
						0.000000000000000000000000000000000
					};

				wg = new double[]    // weights of the 7 point gauss rule
					{	0.030753241996117268354628393577204,
						0.0703660474881081247092674164506673,
						0.107159220467171935011869546685869,
						0.139570677926154314447804794511028,
						0.166269205816993933553200860481209,
						0.186161000015562211026800561866423,
						0.198431485327111576456118326443839,
						0.202578241925561272880620199967519
					};

				wgk = new double[]    // weights of the 15 point kronrod rule
					{	0.005377479872923348987792051430128,
						0.015007947329316122538374763075807,
						0.025460847326715320186874001019653,
						0.035346360791375846222037948478360,
						0.044589751324764876608227299373280,
						0.053481524690928087265343147239430,
						0.062009567800670640285139230960803,
						0.069854121318728258709520077099147,
						0.076849680757720378894432777482659,
						0.083080502823133021038289247286104,
						0.088564443056211770647275443693774,
						0.093126598170825321225486872747346,
						0.096642726983623678505179907627589,
						0.099173598721791959332393173484603,
						0.100769845523875595044946662617570,
						0.101330007014791549017374792767493
					};
				GaussKronrodN(16, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
			else if (maxPoints <= 41)
			{
				xgk = new double[]    // abscissae of the 21 point kronrod rule
					{	0.998859031588277663838315576545863,
						0.993128599185094924786122388471320,
						0.981507877450250259193342994720217,
						0.963971927277913791267666131197277,
						0.940822633831754753519982722212443,
						0.912234428251325905867752441203298,
						0.878276811252281976077442995113078,
						0.839116971822218823394529061701521,
						0.795041428837551198350638833272788,
						0.746331906460150792614305070355642,
						0.693237656334751384805490711845932,
						0.636053680726515025452836696226286,
						0.575140446819710315342946036586425,
						0.510867001950827098004364050955251,
						0.443593175238725103199992213492640,
						0.373706088715419560672548177024927,
						0.301627868114913004320555356858592,
						0.227785851141645078080496195368575,
						0.152605465240922675505220241022678,
						0.076526521133497333754640409398838,
						0.000000000000000000000000000000000
					};

				wg = new double[]    // weights of the 10 point gauss rule
						{
							0.0176140071391521183118619623518528,
							0.04060142980038694133103795507164781,
							0.06267204833410906892094481941242017,
							0.08327674157670474872875756024141357,
							0.10193011981724043503675636716216384,
							0.11819453196151841730712512600151937,
							0.13168863844917662689849449974555447,
							0.14209610931838205132929832507670751,
							0.14917298647260374678782873700249831,
							0.15275338713072584627502099967450143
						};

				wgk = new double[]    // weights of the 21 point kronrod rule
					{	0.003073583718520531501218293246031,
						0.008600269855642942198661787950102,
						0.014626169256971252983787960308868,
						0.020388373461266523598010231432755,
						0.025882133604951158834505067096153,
						0.031287306777032798958543119323801,
						0.036600169758200798030557240707211,
						0.041668873327973686263788305936895,
						0.046434821867497674720231880926108,
						0.050944573923728691932707670050345,
						0.055195105348285994744832372419777,
						0.059111400880639572374967220648594,
						0.062653237554781168025870122174255,
						0.065834597133618422111563556969398,
						0.068648672928521619345623411885368,
						0.071054423553444068305790361723210,
						0.073030690332786667495189417658913,
						0.074582875400499188986581418362488,
						0.075704497684556674659542775376617,
						0.076377867672080736705502835038061,
						0.076600711917999656445049901530102
					};
				GaussKronrodN(21, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
			else if (maxPoints <= 51)
			{
				xgk = new double[]    // abscissae of the 26 point kronrod rule
					{	0.999262104992609834193457486540341,
						0.995556969790498097908784946893902,
						0.988035794534077247637331014577406,
						0.976663921459517511498315386479594,
						0.961614986425842512418130033660167,
						0.942974571228974339414011169658471,
						0.920747115281701561746346084546331,
						0.894991997878275368851042006782805,
						0.865847065293275595448996969588340,
						0.833442628760834001421021108693570,
						0.797873797998500059410410904994307,
						0.759259263037357630577282865204361,
						0.717766406813084388186654079773298,
						0.673566368473468364485120633247622,
						0.626810099010317412788122681624518,
						0.577662930241222967723689841612654,
						0.526325284334719182599623778158010,
						0.473002731445714960522182115009192,
						0.417885382193037748851814394594572,
						0.361172305809387837735821730127641,
						0.303089538931107830167478909980339,
						0.243866883720988432045190362797452,
						0.183718939421048892015969888759528,
						0.122864692610710396387359818808037,
						0.061544483005685078886546392366797,
						0.000000000000000000000000000000000
					};

				wg = new double[]    // weights of the 13 point gauss rule
					{	0.0113937985010262879491565603991480,
						0.0263549866150321373166113370225349,
						0.0409391567013063159608932103545334,
						0.0549046959758351919982346415244026,
						0.0680383338123569172071871580570750,
						0.0801407003350010180161553179106219,
						0.0910282619829636498401491138287600,
						0.1005359490670506342665263314607353,
						0.1085196244742636531814559221228155,
						0.1148582591457116481129496436032154,
						0.1194557635357847722143933109987534,
						0.1222424429903100416627396900034943,
						0.1231760537267154526995155275100270
					};

				wgk = new double[]    // weights of the 26 point kronrod rule
					{	0.001987383892330316,
						0.005561932135356714,
						0.009473973386174152,
						0.013236229195571676,
						0.0168478177091283,
						0.020435371145882834,
						0.024009945606953215,
						0.02747531758785174,
						0.030792300167387487,
						0.034002130274329335,
						0.03711627148341554,
						0.04008382550403238,
						0.04287284502017005,
						0.04550291304992179,
						0.04798253713883671,
						0.05027767908071567,
						0.05236288580640747,
						0.05425112988854549,
						0.055950811220412316,
						0.057437116361567835,
						0.058689680022394206,
						0.05972034032417406,
						0.06053945537604586,
						0.061128509717053046,
						0.061471189871425316,
						0.061580818067832936
					};
				GaussKronrodN(26, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
			else
			{
				xgk = new double[]    // abscissae of the 31 point kronrod rule
					{	0.9994844100504906,
						0.9968934840746495,
						0.9916309968704046,
						0.9836681232797472,
						0.9731163225011262,
						0.9600218649683075,
						0.94437444474856,
						0.9262000474292743,
						0.9055733076999078,
						0.8825605357920527,
						0.8572052335460612,
						0.8295657623827684,
						0.799727835821839,
						0.7677774321048262,
						0.7337900624532268,
						0.6978504947933158,
						0.6600610641266269,
						0.6205261829892429,
						0.5793452358263617,
						0.5366241481420199,
						0.49248046786177857,
						0.44703376953808915,
						0.4004012548303944,
						0.3527047255308781,
						0.30407320227362505,
						0.25463692616788985,
						0.20452511668230988,
						0.15386991360858354,
						0.10280693796673702,
						0.0514718425553177,
						0.0
					};

				wg = new double[]    // weights of the 15 point gauss rule
					{	0.007968192496166605,
						0.01846646831109096,
						0.02878470788332337,
						0.03879919256962705,
						0.04840267283059405,
						0.057493156217619065,
						0.06597422988218049,
						0.0737559747377052,
						0.08075589522942021,
						0.08689978720108298,
						0.09212252223778612,
						0.09636873717464425,
						0.09959342058679527,
						0.1017623897484055,
						0.10285265289355884
					};

				wgk = new double[]    // weights of the 31 point kronrod rule
					{	0.0013890136986770077,
						0.003890461127099884,
						0.0066307039159312926,
						0.009273279659517764,
						0.011823015253496341,
						0.014369729507045804,
						0.01692088918905327,
						0.019414141193942382,
						0.021828035821609193,
						0.0241911620780806,
						0.0265099548823331,
						0.02875404876504129,
						0.030907257562387762,
						0.03298144705748372,
						0.034979338028060025,
						0.03688236465182123,
						0.038678945624727595,
						0.040374538951535956,
						0.041969810215164244,
						0.04345253970135607,
						0.04481480013316266,
						0.04605923827100699,
						0.04718554656929915,
						0.04818586175708713,
						0.04905543455502978,
						0.04979568342707421,
						0.05040592140278235,
						0.05088179589874961,
						0.051221547849258774,
						0.05142612853745902,
						0.05149472942945157
					};
				GaussKronrodN(31, a, b, out result, out abserr, out resabs, out resasc, xgk, wg, wgk, par);
			}
		}
		#endregion

		// Non-adaptive integration over the whole interval using precalculated
		// abscissae and weights of the selected rule.
		private sealed class ApproximateGlobalIntegration
		{
			/// <summary>
			/// Cached table for the current rule, interval and point count. It is null until the
			/// first rebuild and is replaced, never edited, by each rebuild.
			/// </summary>
			private double[] abscissae;
			private double[] weights;
			private double start;
			/// <summary>
			/// Initial state is [0, 1] with 100 points. Setters compare against the stored values,
			/// so assigning an unchanged value never triggers a rebuild.
			/// </summary>
			private double end = 1;
			private int nPoints = 100;
			private IntegrationRule rule;

			public IntegrationRule Rule
			{
				get { return rule; }
				set
				{
					// Each setter passes the other current fields to Update, so setting several
					// properties costs one rebuild per changed property.
					if (rule != value)
						Update(start, end, nPoints, value);
				}
			}

			public double Start
			{
				get { return start; }
				set
				{
					if (start != value)
						Update(value, end, nPoints, rule);
				}
			}

			public double End
			{
				get { return end; }
				set
				{
					if (end != value)
						Update(start, value, nPoints, rule);
				}
			}

			public int NPoints
			{
				get { return nPoints; }
				set { if (nPoints != value) Update(start, end, value, rule); }
			}

			/// <summary>
			/// Hands out the live array. A later rebuild allocates new arrays, so a reference taken
			/// before a change keeps the old table.
			/// </summary>
			public double[] Abscissae { get { return abscissae; } }

			public double[] Weights { get { return weights; } }

			/// <summary>
			/// Deep copies both tables so the clone and this instance never share arrays.
			/// </summary>
			public ApproximateGlobalIntegration Clone()
			{
				var clone = new ApproximateGlobalIntegration();
				if (abscissae != null)
				{
					clone.abscissae = new double[abscissae.Length];
					Array.Copy(abscissae, clone.abscissae, abscissae.Length);
				}

				if (weights != null)
				{
					clone.weights = new double[weights.Length];
					Array.Copy(weights, clone.weights, weights.Length);
				}

				clone.start = start;
				clone.end = end;
				clone.nPoints = nPoints;
				clone.rule = rule;
				return clone;
			}

			// update the abscissae and weights members
			private void Update(double start, double end, int n, IntegrationRule rule)
			{
				// dirty data check
				if (abscissae != null && n == abscissae.Length &&
					this.start == start && this.end == end && this.rule == rule)
					return;

				// Fields are committed before the table is built, so the setters' equality checks
				// match the new state.
				nPoints = n;
				this.start = start;
				this.end = end;
				this.rule = rule;
				switch (rule)
				{
					// Finds each root of the degree-n Legendre polynomial by Newton's method,
					// starting from cos(π(i - 0.25)/(n + 0.5)) and stopping once a step is at most
					// 3e-11. Roots are symmetric, so only (n + 1)/2 are computed and each is
					// mirrored. The table is then mapped from [-1, 1] onto [start, end] through
					// the midpoint xm and half-width xl.
					case IntegrationRule.GaussLegendre:
					{
						abscissae = new double[n];
						weights = new double[n];
						const double precision = 3e-11;
						var a = (n + 1) / 2;
						double xm = 0.5 * (end + start);
						double xl = 0.5 * (end - start);
						for (int i = 1; i <= a; i++)
						{
							double x = (Math.Cos(Math.PI * (i - 0.25) / (n + 0.5)));
							double w, z1;
							do
							{
								double p1 = 1;
								double p2 = 0;
								// Three-term recurrence: after the loop, p1 holds P_n(x) and p2
								// holds P_{n-1}(x).
								for (int j = 1; j <= n; j++)
								{
									double p3 = p2;
									p2 = p1;
									p1 = ((2.0 * j - 1.0) * x * p2 - (j - 1) * p3) / j;
								}
								// Derivative P_n'(x) from the standard identity, then one Newton
								// step x - P_n/P_n'.
								double pp = n * (x * p1 - p2) / (x * x - 1.0);
								z1 = x;
								x = z1 - p1 / pp;
								w = pp;
							} while (Math.Abs(x - z1) > precision);

							// For i = 1, x is near 1, so index 0 is the node nearest start and the
							// table runs from start to end.
							abscissae[i - 1] = xm - xl * x;
							abscissae[n - i] = xm + xl * x;
							// Weight 2/((1 - x²)·P_n'²) scaled by xl; a reversed interval gives
							// negative weights, which flips the sign of the sum.
							weights[i - 1] = 2.0 * xl / ((1.0 - x * x) * w * w);
							weights[n - i] = weights[i - 1];
						}
						break;
					}
					case IntegrationRule.Trapezoidal:
					{
						abscissae = new double[n];
						weights = new double[n];
						// n equally spaced points including both ends, with half weight at the
						// ends. On [0, 1] with n = 5: step 0.25, weights 0.125, 0.25, 0.25, 0.25,
						// 0.125. Max keeps n = 1 from dividing by zero.
						double step = (end - start) / Math.Max(n - 1, 1);
						for (int i = 0; i < n; i++)
						{
							abscissae[i] = start + i * step;
							weights[i] = (i == 0 || i == n - 1) ? 0.5 * step : step;
						}
						break;
					}
					case IntegrationRule.Midpoint:
					{ // trapezoid with n points is (n-1)-point midpoint
						// n - 1 cells whose centres carry the full step. On [0, 1] with n = 5:
						// points 0.125, 0.375, 0.625, 0.875, each weighted 0.25. n must be at
						// least 2 for any point to exist.
						abscissae = new double[n-1];
						weights = new double[n-1];
						double step = (end - start) / (n-1);
						for (int i = 0; i < n-1; i++)
						{
							abscissae[i] = start + (i+0.5) * step;
							weights[i] = step;
						}
						break;
					}
				}
			}
		}
	}
}
