/*
 * Plain data holder for a timeline block gap on the X axis, with start and stop positions in view
 * and origin coordinates, a draw start number, a scale unit length and start and stop condition
 * strings. Its only logic is clamping the scale unit length.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
	/// <summary>
	/// Implements a TimelineBlock gap location on X axis.
	/// </summary>
	public class TimelineBlockGapLocationX
	{
		/// <summary>
		/// Defaults to 10 until it is set, and is never negative.
		/// </summary>
		private double scaleUnitLength = 10;

		/// <summary>
		/// Start and stop conditions begin as empty strings, but their setters also accept null.
		/// </summary>
		private string startCondition = string.Empty;

		private string stopCondition = string.Empty;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TimelineBlockGapLocationX"/> class.
		/// </summary>
		public TimelineBlockGapLocationX()
		{
			this.ViewStart = 0;
			this.OriginStart = 0;
			this.OriginStop = 0;
			this.ViewStop = 0;
			this.DrawStartNumber = 0;
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the draw start number.
		/// </summary>
		/// <value>
		/// The draw start number.
		/// </value>
		public int DrawStartNumber { get; set; }

		/// <summary>
		/// Gets or sets the ViewStop value.
		/// </summary>
		public long ViewStop { get; set; }

		/// <summary>
		/// Gets or sets the OriginStop value.
		/// </summary>
		public double OriginStop { get; set; }

		/// <summary>
		/// Gets or sets the OriginStart value.
		/// </summary>
		public double OriginStart { get; set; }

		/// <summary>
		/// Gets or sets the ViewStart value.
		/// </summary>
		public long ViewStart { get; set; }

		/// <summary>
		/// Gets or sets the scale unit length value.
		/// </summary>
		public double ScaleUnitLength
		{
			get
			{
				return this.scaleUnitLength;
			}

			set
			{
				// Negative lengths are clamped to zero, so setting -3 stores 0, while 2.5 is kept
				// as it is.
				if (value < 0)
				{
					value = 0;
				}

				this.scaleUnitLength = value;
			}
		}

		/// <summary>
		/// Gets or sets the start condition value.
		/// </summary>
		public string StartCondition
		{
			get
			{
				return this.startCondition;
			}

			set
			{
				this.startCondition = value;
			}
		}

		/// <summary>
		/// Gets or sets the stop condition.
		/// </summary>
		public string StopCondition
		{
			get
			{
				return this.stopCondition;
			}

			set
			{
				this.stopCondition = value;
			}
		}

		#endregion Public Properties		
	}
}
