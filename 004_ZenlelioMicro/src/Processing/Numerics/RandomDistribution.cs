/*
 * Draws Gaussian or Poisson distributed numbers from its own uniform generator. That generator
 * advances a seed by a multiplicative congruential step and picks each output through a 32-entry
 * shuffle table. GetRandomVariable chooses the branch by DistributionType. GaussVariate makes
 * deviates in pairs and returns the second one on the next call. PoissonVariate caches values
 * derived from the last mean it saw. All of this is unsynchronized per-instance state, and a given
 * seed gives a repeatable sequence.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
	/// <summary>
	/// Provides random distribution logic.
	/// </summary>
	public class RandomDistribution
	{
		private const int NTAB = 32;
		private const int IA = 16807;
		/// <summary>
		/// The constants satisfy IM = IA·IQ + IR (16807·127773 + 2836), which lets Randomize
		/// compute each step without overflowing int.
		/// </summary>
		private const int IM = 2147483647;
		private const double AM = 1.0 / IM;
		private const int IQ = 127773;
		private const int IR = 2836;
		/// <summary>
		/// With these values NDIV is 67108864, so iy / NDIV is always between 0 and 31 for any iy
		/// below IM.
		/// </summary>
		private const int NDIV = 1 + ((IM - 1) / NTAB);
		private const double EPS = 1.2e-7;
		private const double RNMX = 1.0 - EPS;

		private readonly int[] iv = new int[NTAB];
		private DistributionType distributionType;
		private int seed;
		private int iSet;
		private int iy;
		private double gSet;
		private double sq;
		private double alxm;
		private double g;
		private double oldm;

		/// <summary>
		/// Initializes a new instance of the <see cref="RandomDistribution"/> class.
		/// </summary>
		public RandomDistribution()
		{
			this.distributionType = DistributionType.Gauss;
			this.seed = -13;
			this.iSet = 0;
			this.iy = 0;
			this.oldm = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RandomDistribution"/> class.
		/// </summary>
		/// <param name="distributionType">Type of the distribution.</param>
		public RandomDistribution(DistributionType distributionType)
		{
			this.distributionType = distributionType;
			this.seed = -13;
			this.iSet = 0;
			this.iy = 0;
			this.oldm = -1;
		}

		/// <summary>
		/// Gets or sets the type of the distribution.
		/// </summary>
		public DistributionType DistributionType
		{
			get
			{
				return this.distributionType;
			}

			set
			{
				this.distributionType = value;
			}
		}

		/// <summary>
		/// Gets or sets the see value. Used for testing the type of distribution.
		/// </summary>
		/// <value>
		/// The see.
		/// </value>
		public int Seed
		{
			get
			{
				return this.seed;
			}

			set
			{
				this.seed = value;
			}
		}

		/// <summary>
		/// Gets the random variable for a given mean.
		/// </summary>
		/// <param name="mean">The mean.</param>
		/// <returns>The variable.</returns>
		public double GetRandomVariable(double mean)
		{
			return this.GetRandomVariable(mean, 1.0);
		}

		/// <summary>
		/// Gets the random variable for a given mean and sigma.
		/// </summary>
		/// <param name="mean">The mean.</param>
		/// <param name="sigma">The sigma.</param>
		/// <returns>The variable.</returns>
		public double GetRandomVariable(double mean, double sigma)
		{
			switch (this.distributionType)
			{
			case DistributionType.Gauss:
				return this.GaussVariate(mean, sigma);
			case DistributionType.Poisson:
				if (sigma > 0.0)
				{
					// The Poisson count is drawn at mean·sigma and divided by sigma. For example,
					// mean 5 and sigma 2 draw with mean 10 and return multiples of 0.5. A sigma of
					// zero or less returns the mean itself.
					return this.PoissonVariate(mean * sigma) / sigma;
				}

				return mean;
			default:
				return 0.0;
			}
		}

		/// <summary>
		/// Both callers pass at least 1: either mean + 1 with mean of 12 or more, or t + 1 with t
		/// of 0 or more.
		/// </summary>
		private static double Gammln(double xx)
		{
			double[] cof =
			{
				76.18009172947146,
				-86.50532032941678,
				24.01409824083091,
				-1.231739572450155,
				0.001208650973866179,
				-0.000005395239384953
			};
			double x, y;
			long j;
			x = y = xx;
			double tmp = x + 5.5;
			tmp -= (x + 0.5) * Math.Log(tmp);
			double ser = 1.000000000190015;
			for (j = 0; j <= 5; j++)
			{
				ser += cof[j] / (++y);
			}

			return -tmp + Math.Log(2.5066282746310007 * ser / x);
		}

		private double GaussVariate(double mean, double sigma)
		{
			// A point is drawn uniformly in the unit disc, rejecting r ≥ 1 and r = 0, where the
			// logarithm would fail. The point yields two deviates: the first is returned now, and
			// the second is cached in gSet, with iSet marking it as pending.
			if (this.iSet == 0)
			{
				double r, v1, v2;
				do
				{
					v1 = (2.0 * this.Randomize()) - 1.0;
					v2 = (2.0 * this.Randomize()) - 1.0;
					r = (v1 * v1) + (v2 * v2);
				}
				while (r >= 1.0 || r == 0.0);

				double fac = Math.Sqrt(-2.0 * Math.Log(r) / r);
				this.gSet = v1 * fac;
				this.iSet = 1;
				return (v2 * fac * sigma) + mean;
			}
			else
			{
				this.iSet = 0;
				return (this.gSet * sigma) + mean;
			}
		}

		private double PoissonVariate(double mean)
		{
			double t, y;

			// For small means, the code counts how many uniform factors keep the running product
			// above exp(-mean). For mean 2, the product is compared with about 0.135.
			if (mean < 12.0)
			{
				if (mean != this.oldm)
				{
					this.oldm = mean;
					this.g = Math.Exp(-mean);
				}

				t = -1.0;
				y = 1.0;
				do
				{
					++(t);
					y *= this.Randomize();
				}
				while (y > this.g);
			}
			else
			{
				// For larger means, a candidate t = sq·tan(pi·u) + mean is floored and accepted
				// with probability y, and negative candidates are redrawn. sq, alxm and g are
				// recomputed only when the mean differs from the last call. g is shared with the
				// small-mean branch, and oldm keeps the two consistent.
				if (mean != this.oldm)
				{
					this.oldm = mean;
					this.sq = Math.Sqrt(2.0 * mean);
					this.alxm = Math.Log(mean);
					this.g = (mean * this.alxm) - Gammln(mean + 1.0);
				}

				while (true)
				{
					double em = Math.Tan(Math.PI * this.Randomize());
					t = (this.sq * em) + mean;
					if (!(t < 0.0))
					{
						t = Math.Floor(t);
						y = 0.9 * (1.0 + (em * em)) * Math.Exp((t * this.alxm) - Gammln(t + 1.0) - this.g);
						if (!(this.Randomize() > y))
						{
							break;
						}
					}
				}
			}

			return t;
		}

		private double Randomize()
		{
			int j;
			int k;
			// Reseeding happens on first use, while iy is 0, or when Seed has been set to zero or
			// a negative value. A negative seed is negated and anything else becomes 1. So the
			// default -13 starts from 13, and a positive seed set before first use starts from 1.
			if (this.seed <= 0 || this.iy == 0)
			{
				if (-this.seed < 1)
				{
					this.seed = 1;
				}
				else
				{
					this.seed = -this.seed;
				}

				// Initialize table using 32 random values
				for (j = NTAB + 7; j >= 0; j--)
				{
					// The loop runs 40 steps: the first 8 only advance the seed, and the last 32
					// fill iv.
					k = this.seed / IQ;
					this.seed = (IA * (this.seed - (k * IQ))) - (IR * k);
					if (this.seed < 0)
					{
						this.seed += IM;
					}

					if (j < NTAB)
					{
						this.iv[j] = this.seed;
					}
				}

				this.iy = this.iv[0];
			}

			k = this.seed / IQ;
			this.seed = (IA * (this.seed - (k * IQ))) - (IR * k);
			if (this.seed < 0)
			{
				this.seed += IM;
			}

			// The previous output picks a table slot, which is then refilled with the new seed
			// value, so outputs are shuffled rather than taken in generator order.
			j = this.iy / NDIV;
			this.iy = this.iv[j];
			this.iv[j] = this.seed;
			double tmp;
			// iy lies between 1 and IM - 1, so AM·iy is strictly between 0 and 1. This keeps the
			// logarithm in GaussVariate and the product test in PoissonVariate well defined.
			if ((tmp = AM * this.iy) > RNMX)
			{
				return RNMX;
			}
			else
			{
				return tmp;
			}
		}
	}
}
