/*
 * Keeps, for one channel, z-stack and time-lapse position, a region class with its colour
 * segmentation bounds, plus two first-click flags, an ordinal index and a colour mode. The
 * constructor fixes the position and region class and zeroes every bound. ChannelIndex, the bounds
 * object, the ordinal index, the flags and the colour mode can be changed later, and each of those
 * setters raises PropertyChanged with the property's name. Clone builds a separate copy with its
 * own region class object and its own LevelStorage, so editing a clone's bounds or flags leaves
 * the original as it was.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	/// <summary>
	/// SegmentationThresholdStorage class
	/// </summary>
	public class SegmentationThresholdStorage : INotifyPropertyChanged, ICloneable
	{
		/// <summary>
		/// The channel index
		/// </summary>
		private int channelIndex = 0;

		/// <summary>
		/// z stack index
		/// </summary>
		private int zStackIndex = 0;

		/// <summary>
		/// time lapse index
		/// </summary>
		private int timeLapseIndex = 0;

		/// <summary>
		/// The thresholds
		/// </summary>
		private LevelStorage thresholds = new LevelStorage();

		/// <summary>
		/// if region is the first one added.
		/// region class
		/// </summary>
		bool isFirstClick = true;

		/// <summary>
		/// Checks if the HLS has been set when the first region is added
		/// </summary>
		bool isHLSFirstClick = true;

		/// <summary>
		/// The region class
		/// </summary>
		private Zenlelio.Micro.Analyzing.Regions.RegionClass regionClass;

		/// <summary>
		/// Region order number
		/// </summary>
		int ordinalRegionClassIndex = 0;

		/// <summary>
		/// Color mode
		/// </summary>
		ColorMode colorMode = ColorMode.RGBMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="SegmentationThresholdStorage"/> class.
		/// </summary>
		/// <param name="channelIndex">index in siblings.</param>
		/// <param name="zStackIndex">The z stack index.</param>
		/// <param name="timeLapseIndex">The time lapse index.</param>
		public SegmentationThresholdStorage(int channelIndex, int zStackIndex, int timeLapseIndex, Zenlelio.Micro.Analyzing.Regions.RegionClass regionClass)
		{
			// The three position indices are stored as given with no range check, so negative
			// values are kept.
			this.channelIndex = channelIndex;
			this.zStackIndex = zStackIndex;
			this.timeLapseIndex = timeLapseIndex;
			// Every bound starts at 0.0, so a fresh instance has all twelve bounds equal and zero
			// until a caller sets them. These writes repeat the defaults of the LevelStorage
			// created by the field initializer.
			this.thresholds.LowRed = 0.0;
			this.thresholds.HighRed = 0.0;
			this.thresholds.LowGreen = 0.0;
			this.thresholds.HighGreen = 0.0;
			this.thresholds.LowBlue = 0.0;
			this.thresholds.HighBlue = 0.0;
			this.thresholds.LowHue = 0.0;
			this.thresholds.HighHue = 0.0;
			this.thresholds.LowLuminance = 0.0;
			this.thresholds.HighLuminance = 0.0;
			this.thresholds.LowSaturation = 0.0;
			this.thresholds.HighSaturation = 0.0;
			// The region class is kept by reference, not copied; a null argument is accepted here
			// but makes Clone throw when it reads Name.
			this.regionClass = regionClass;
		}
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			// Builds a new RegionClass from the original's Name, ID and Color rather than sharing
			// the instance, so the clone's region class is a separate object holding the same
			// three values.
			var clonedRegionClass = new Zenlelio.Micro.Analyzing.Regions.RegionClass(this.regionClass.Name, this.regionClass.ID, this.regionClass.Color);
			// The constructor gives the copy its own zeroed LevelStorage, so the bounds below must
			// be copied one by one; any bound left out here would read 0.0 in the copy.
			SegmentationThresholdStorage cloned = new SegmentationThresholdStorage(this.channelIndex, this.zStackIndex, this.timeLapseIndex, clonedRegionClass);
			cloned.thresholds.LowRed = this.thresholds.LowRed;
			cloned.thresholds.HighRed = this.thresholds.HighRed;
			cloned.thresholds.LowGreen = this.thresholds.LowGreen;
			cloned.thresholds.HighGreen = this.thresholds.HighGreen;
			cloned.thresholds.LowBlue = this.thresholds.LowBlue;
			cloned.thresholds.HighBlue = this.thresholds.HighBlue;
			cloned.thresholds.LowHue = this.thresholds.LowHue;
			cloned.thresholds.HighHue = this.thresholds.HighHue;
			cloned.thresholds.LowLuminance = this.thresholds.LowLuminance;
			cloned.thresholds.HighLuminance = this.thresholds.HighLuminance;
			cloned.thresholds.LowSaturation = this.thresholds.LowSaturation;
			cloned.thresholds.HighSaturation = this.thresholds.HighSaturation;
			// These assignments go through the public setters, but no handler can be subscribed to
			// the new object yet, so the raised PropertyChanged calls reach nobody.
			cloned.OrdinalRegionClassIndex = this.ordinalRegionClassIndex;
			cloned.IsFirstClick = this.isFirstClick;
			cloned.IsHLSFirstClick = this.isHLSFirstClick;
			// Colour mode is written to the field directly, bypassing its setter.
			cloned.colorMode = this.colorMode;
			return cloned;
		}
		#region NotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the property changed.
		/// </summary>
		/// <param name="name">The name.</param>
		protected void OnPropertyChanged( string name )
		{
			// With no subscribers the event is null and the change is dropped without notice.
			if ( this.PropertyChanged != null )
			{
				PropertyChanged( this, new PropertyChangedEventArgs( name ) );
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the index in channelsiblings.
		/// </summary>
		public int ChannelIndex
		{
			get
			{
				return this.channelIndex;
			}
			set
			{
				this.channelIndex = value;
				// Raised after the field is written, so handlers reading ChannelIndex see the new
				// value; it is raised even when the value did not change.
				this.OnPropertyChanged( "ChannelIndex" );
			}
		}

		/// <summary>
		/// Gets the index in z-stack dimension.
		/// </summary>
		public int ZStackIndex
		{
			// ZStackIndex and TimeLapseIndex have no setter: the constructor fixes them and Clone
			// carries them over.
			get
			{
				return this.zStackIndex;
			}
		}

		/// <summary>
		/// Gets the index in time-lapse dimension.
		/// </summary>
		public int TimeLapseIndex
		{
			get
			{
				return this.timeLapseIndex;
			}
		}

		/// <summary>
		/// Gets or sets the thresholds.
		/// </summary>
		/// <value>The thresholds.</value>
		public LevelStorage Thresholds
		{
			get
			{
				return this.thresholds;
			}
			set
			{
				// Replacing the whole object is the only way listeners hear about new bounds,
				// because writes to single LevelStorage properties raise nothing. A null value is
				// stored as is, and Clone would then throw when it reads the bounds.
				this.thresholds = value;
				this.OnPropertyChanged( "Thresholds" );
			}
		}

		/// <summary>
		/// Gets the RegionClass.
		/// </summary>
		/// <value>The RegionClass.</value>
		public Zenlelio.Micro.Analyzing.Regions.RegionClass RegionClass
		{
			get
			{
				// Returns the stored reference itself; since it cannot be replaced after
				// construction, no change notification exists for it.
				return this.regionClass;
			}
		}
		/// <summary>
		/// Gets or sets the ordinal region class index.
		/// </summary>
		/// <value>The ordinal region class index.</value>
		public int OrdinalRegionClassIndex
		{
			get
			{
				return this.ordinalRegionClassIndex;
			}
			set
			{
				// Starts at 0 and is copied by Clone; nothing here checks it against any list of
				// region classes.
				this.ordinalRegionClassIndex = value;
				this.OnPropertyChanged( "OrdinalRegionClassIndex" );
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is first region.
		/// </summary>
		/// <value><c>true</c> if this instance is first region; otherwise, <c>false</c>.</value>
		public bool IsFirstClick
		{
			get
			{
				return this.isFirstClick;
			}
			set
			{
				// Starts true through the field initializer; Clone carries the current value, so a
				// copy does not fall back to true.
				this.isFirstClick = value;
				this.OnPropertyChanged( "IsFirstClick" );
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the HLS has been set when the first region is added
		/// </summary>
		/// <value><c>true</c> if the HLS has been set when the first region is added; otherwise, <c>false</c>.</value>
		public bool IsHLSFirstClick
		{
			get
			{
				return this.isHLSFirstClick;
			}
			set
			{
				// Kept apart from IsFirstClick, so the two flags can differ; both start true.
				this.isHLSFirstClick = value;
				this.OnPropertyChanged( "IsHLSFirstClick" );
			}
		}
		/// <summary>
		/// Gets or sets the color mode.
		/// </summary>
		/// <value>The color mode.</value>
		public ColorMode ColorMode
		{
			get
			{
				return this.colorMode;
			}
			set
			{
				// Defaults to ColorMode.RGBMode through the field initializer, and the constructor
				// leaves it there.
				this.colorMode = value;
				this.OnPropertyChanged( "ColorMode" );
			}
		}
		#endregion

	}
}
