/*
 * Holds twelve independent double bounds, a low and a high value for each of red, green, blue,
 * hue, luminance and saturation, which SegmentationThresholdStorage keeps as its threshold set.
 * Every property reads or writes its backing field directly, with no validation and no change
 * notification, so anything bound to one of these values is not told when it is set.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
	/// <summary>
	/// LevelStorage class
	/// </summary>
	public class LevelStorage
	{
		/// <summary>
		/// The LowRed value
		/// </summary>
		private double lowRed;

		/// <summary>
		/// The HighRed value
		/// </summary>
		private double highRed;

		/// <summary>
		/// The LowGreen value
		/// </summary>
		private double lowGreen;

		/// <summary>
		/// The HighGreen value
		/// </summary>
		private double highGreen;

		/// <summary>
		/// The LowBlue value
		/// </summary>
		private double lowBlue;

		/// <summary>
		/// The HighBlue value
		/// </summary>
		private double highBlue;

		/// <summary>
		/// The LowHue value
		/// </summary>
		private double lowHue;

		/// <summary>
		/// The HighHue value
		/// </summary>
		private double highHue;

		/// <summary>
		/// The LowLuminance value
		/// </summary>
		private double lowLuminance;

		/// <summary>
		/// The HighLuminance value
		/// </summary>
		private double highLuminance;

		/// <summary>
		/// The LowSaturation value
		/// </summary>
		private double lowSaturation;

		/// <summary>
		/// The HighSaturation value
		/// </summary>
		private double highSaturation;

		/// <summary>
		/// Gets or sets the LowRed.
		/// </summary>
		/// <value>The LowRed.</value>
		public double LowRed
		{
			get { return lowRed; }
			// There is no clamp or ordering check: a negative value, or a low bound above HighRed,
			// is stored unchanged.
			set { lowRed = value; }
		}

		/// <summary>
		/// Gets or sets the HighRed.
		/// </summary>
		/// <value>The HighRed.</value>
		public double HighRed
		{
			get { return highRed; }
			// Setting this raises no PropertyChanged; the owning SegmentationThresholdStorage only
			// announces a change when its whole Thresholds instance is replaced.
			set { highRed = value; }
		}

		/// <summary>
		/// Gets or sets the LowGreen.
		/// </summary>
		/// <value>The LowGreen.</value>
		public double LowGreen
		{
			get { return lowGreen; }
			set { lowGreen = value; }
		}

		/// <summary>
		/// Gets or sets the HighGreen.
		/// </summary>
		/// <value>The HighGreen.</value>
		public double HighGreen
		{
			get { return highGreen; }
			set { highGreen = value; }
		}

		/// <summary>
		/// Gets or sets the LowBlue.
		/// </summary>
		/// <value>The LowBlue.</value>
		public double LowBlue
		{
			get { return lowBlue; }
			set { lowBlue = value; }
		}

		/// <summary>
		/// Gets or sets the HighBlue.
		/// </summary>
		/// <value>The HighBlue.</value>
		public double HighBlue
		{
			get { return highBlue; }
			set { highBlue = value; }
		}

		/// <summary>
		/// Gets or sets the LowHue.
		/// </summary>
		/// <value>The LowHue.</value>
		public double LowHue
		{
			// Hue bounds use the same plain double form as the colour bounds; nothing here ties
			// them to a range or wraps them around.
			get { return lowHue; }
			set { lowHue = value; }
		}

		/// <summary>
		/// Gets or sets the HighHue.
		/// </summary>
		/// <value>The HighHue.</value>
		public double HighHue
		{
			get { return highHue; }
			set { highHue = value; }
		}

		/// <summary>
		/// Gets or sets the LowLuminance.
		/// </summary>
		/// <value>The LowLuminance.</value>
		public double LowLuminance
		{
			// Each low/high pair is independent of the others, so changing luminance leaves the
			// colour and hue bounds as they were.
			get { return lowLuminance; }
			set { lowLuminance = value; }
		}

		/// <summary>
		/// Gets or sets the HighLuminance.
		/// </summary>
		/// <value>The HighLuminance.</value>
		public double HighLuminance
		{
			get { return highLuminance; }
			set { highLuminance = value; }
		}

		/// <summary>
		/// Gets or sets the LowSaturation.
		/// </summary>
		/// <value>The LowSaturation.</value>
		public double LowSaturation
		{
			get { return lowSaturation; }
			set { lowSaturation = value; }
		}

		/// <summary>
		/// Gets or sets the HighSaturation.
		/// </summary>
		/// <value>The HighSaturation.</value>
		public double HighSaturation
		{
			// SegmentationThresholdStorage.Clone copies all twelve values one property at a time,
			// so a bound added here must also be copied there or the copy keeps zero for it.
			get { return highSaturation; }
			set { highSaturation = value; }
		}
	}
}
