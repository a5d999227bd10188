using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Primitives
{
	using Imaging;
	using Primitives;

	/// <summary>
	/// This class calculates the tolerant statistics of a one channel floating point image,
	/// according to a tolerance value that defines if a pixel can be regarded as a blur pixel.
	/// </summary>
	public partial class TolerantStatistics
	{
		#region fields

		/// <summary>
		/// Tolerance value as the max focus spread between high and low frequency pixels.
		/// This value is necessary because near the true focus range there can be buffer pixels
		/// that cannot be easily discriminated from high frequency pixels as they share a mixed information
		/// level.
		/// </summary>
		private static double tolerance = DefaulTolerance;
		#endregion

		#region properties

		/// <summary>
		/// Gets / sets the tolerance of the statistics calculation.
		/// </summary>
		public static double Tolerance
		{
			get { return tolerance; }
			set { tolerance = value; }
		}
		#endregion properties

		#region constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public TolerantStatistics()
		{
			// Start at the opposite extremes. double.MinValue is the most negative double, not the
			// smallest positive one.
			this.min = double.MaxValue;
			this.max = double.MinValue;
			this.sum = 0;
			this.count = 0;
			// Until isValid is set, every getter returns NaN instead of these start values.
			this.isValid = false;
			// Tolerance is static and shared by all instances; it starts at 2.0 and is not reset here.
		}

		/// <summary>
		/// Default tolerance value.
		/// </summary>
		private const double DefaulTolerance = 2.0;
		#endregion constructor

		#region Private members

		/// <summary>
		/// Max value.
		/// </summary>
		private double max;

		/// <summary>
		/// Min value.
		/// </summary>
		private double min;

		/// <summary>
		/// Sum of the values.
		/// </summary>
		private double sum;

		/// <summary>
		/// Number of pixels.
		/// </summary>
		private double count;

		/// <summary>
		/// Validity flag for the statistics.
		/// </summary>
		private bool isValid;
		#endregion Private members

		#region Public members

		/// <summary>
		/// Current maximum.
		/// </summary>
		public double Maximum
		{
			get
			{
				if (!isValid)
				{
					return double.NaN;
				}
				return this.max;
			}
		}

		/// <summary>
		/// Current minimum.
		/// </summary>
		public double Minimum
		{
			get
			{
				if (!isValid)
				{
					return double.NaN;
				}
				return this.min;
			}
		}

		/// <summary>
		/// Current sum of the pixels.
		/// </summary>
		public double Sum
		{
			get
			{
				if (!isValid)
				{
					return double.NaN;
				}
				return this.sum;
			}
		}

		/// <summary>
		/// Current count of the pixels.
		/// </summary>
		public double Count
		{
			get
			{
				if (!isValid)
				{
					return double.NaN;
				}
				return this.count;
			}
		}
		#endregion Public members

	}
}
