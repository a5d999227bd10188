/*
 * Holds the weights for pyramid reduction as a float array set once by a constructor. An integer
 * selects one of three fixed, symmetric B-spline tables, and a double builds a normalised sampled
 * Gaussian of that sigma.
 */
using System;
using System.ServiceModel;
using System.Runtime.CompilerServices;

using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Container für Filterkoeffizienten.
	/// </summary>
	public class PyramidFilter
	{
		#region constructors
		private float[] kernel;

		/// <summary>
		/// Standardkonstruktor.
		/// </summary>
		public PyramidFilter(int bSplineDegree)
		{
			// Each table has odd length and is symmetric about one centre tap; other degrees
			// throw.
			switch (bSplineDegree)
			{
				case 1: // linear B-Spline
					kernel = new float[] {
						0.000612744933f, -0.00147930472f, -0.00357133895f, 0.00862197205f, 0.0208152737f, 
						-0.0502524972f, -0.121320303f, 0.292893201f, 0.707106829f, 0.292893201f, 
						-0.121320303f, -0.0502524972f, 0.0208152737f, 0.00862197205f, 
						-0.00357133895f, -0.00147930472f, 0.000612744933f
					}; return;
				case 2: // quadratic B-Spline
					kernel = new float[] {
						-0.000639312307f, -0.0009568f, 0.0014319528f, 0.00214305636f, 
						-0.00320733873f, -0.00480004214f, 0.00718418369f, 0.0107497801f, 
						-0.0160987154f, -0.0240408499f, 0.0362437386f, 0.0529153f, 
						-0.0858654f, -0.0949641f, 0.310753673f, 0.617317259f, 0.310753673f, 
						-0.0949641f, -0.0858654f, 0.0529153f, 0.0362437386f, 
						-0.0240408499f, -0.0160987154f, 0.0107497801f, 0.00718418369f, 
						-0.00480004214f, -0.00320733873f, 0.00214305636f, 0.0014319528f, 
						-0.0009568f, -0.000639312307f
					}; return;
				case 3: // cubic B-Spline
					kernel = new float[] {
						-0.00049368205f, -0.000678643478f, 0.000932349407f, 0.00128127809f, 
						-0.00176059455f, -0.00241916184f, 0.00332464282f, 0.0045671258f, 
						-0.00627964037f, -0.00861787889f, 0.0118738217f, 0.0162250791f, 
						-0.0225552246f, -0.0302508287f, 0.0436996333f, 0.0540287532f, 
						-0.0921993256f, -0.0827691332f, 0.313286811f, 0.596796691f, 0.313286811f, 
						-0.0827691332f, -0.0921993256f, 0.0540287532f, 0.0436996333f, 
						-0.0302508287f, -0.0225552246f, 0.0162250791f, 0.0118738217f, 
						-0.00861787889f, -0.00627964037f, 0.0045671258f, 0.00332464282f, 
						-0.00241916184f, -0.00176059455f, 0.00128127809f, 0.000932349407f, 
						-0.000678643478f, -0.00049368205f
					}; return;
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Konstruktor für Gauß-Filter.
		/// </summary>
		public PyramidFilter(double sigma)
		{
			// The length covers about three sigma on each side plus the centre, then is raised to
			// the next odd number: sigma 1 gives 7, while sigma 1.2 gives 8.2, truncated to 8 and
			// raised to 9.
			int kn = (int)(sigma * 6d + 1d);

			// n **must** be odd
			kn = kn + 1 - (kn % 2);
			kernel = new float[kn];

			float sum = 0f; sigma *= sigma;

			// x runs from kn/2 down to -kn/2, so the centre tap is index kn/2 and the weights
			// mirror around it; sigma now holds the variance.
			for (int i = 0, x = kn / 2; i < kn; ++i, --x)
			{
				double v = Math.Exp(-x * x / (2d * sigma));
				sum += kernel[i] = (float)v;
			}

			// Dividing by the sum makes the weights add up to 1, so a flat region keeps its grey
			// value.
			for (long i = 0; i < kn; ++i) kernel[i] /= sum;
		}

		#endregion


		#region Properties

		/// <summary>
		/// Gets the filter.
		/// </summary>
		/// <returns>A float array.</returns>
		public float[] Kernel { get { return this.kernel; } }

		#endregion
	}
}
