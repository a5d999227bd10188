/*
 * Holds the time-series parameters of an import: an interval and a duration, each with its own
 * time unit, and a cycle count. Every setter also notifies IntervalText and DurationText, the
 * formatted preview strings, so bindings refresh them whenever any input changes. Interval and
 * duration start at 0, both units at seconds, and cycles at 1.
 */
using System.Globalization;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using System.ComponentModel;
    using System.Globalization;

    using Zenlelio.Micro.Reflection;

    using Zenlelio.Micro.Processing.Import;
    using Zenlelio.Micro.Processing.ViewModels;

    /// <summary>
    /// View model for the dimension procedure time series
    /// </summary>
    [DataContextEntry("ImportTimeSeriesViewModel")]	
    public class ImportTimeSeriesViewModel : ViewModelBase, IImportTimeSeriesViewModel, INotifyPropertyChanged
    {
        #region Data and definitions

        #region private members

        /// <summary>
        /// Time unit for the duration
        /// </summary>
        private TimeUnit durationTimeUnit;

        /// <summary>
        /// Time unit for intervals
        /// </summary>
        private TimeUnit intervalTimeUnit;

        /// <summary>
        /// Interval between two images
        /// </summary>
        private double interval;

        /// <summary>
        /// Duration of dimension
        /// </summary>
        private double duration;

        /// <summary>
        /// Dimension cycles
        /// </summary>
        private int cycles;
        #endregion
        #endregion

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportTimeSeriesViewModel()
        {
            // Setting through the properties raises change notifications even during construction.
            this.IntervalTimeUnit = TimeUnit.s;
            this.DurationTimeUnit = TimeUnit.s;
            this.Cycles = 1;
        }
        #endregion

        #region handling of interface IImportTimeSeriesViewModel

        #region properties
        /// <summary>
        /// Gets or sets the interval between two images
        /// </summary>
        public double Interval
        {
            get
            {
                return this.interval;
            }

            set
            {
                // Interval and Duration skip unchanged values, but the unit and cycle setters
                // always notify, even when the same value is set again.
                if (this.interval != value)
                {
                    this.interval = value;
                    this.OnPropertyChanged("Interval");
                    this.OnPropertyChanged("IntervalText");
                    this.OnPropertyChanged("DurationText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the time unit for intervals
        /// </summary>
        public TimeUnit IntervalTimeUnit
        {
            get
            {
                return this.intervalTimeUnit;
            }
            
            set
            {
                this.intervalTimeUnit = value;
                this.OnPropertyChanged("IntervalTimeUnit");
                this.OnPropertyChanged("IntervalText");
                this.OnPropertyChanged("DurationText");
            }
        }

        /// <summary>
        /// Gets or sets the dimension cycles
        /// </summary>
        public int Cycles
        {
            get
            {
                return this.cycles;
            }

            set
            {
                // Any int value is stored as given.
                this.cycles = value;
                this.OnPropertyChanged("Cycles");
                // Both texts are notified even though neither one formats Cycles, so a cycle
                // change also refreshes both previews.
                this.OnPropertyChanged("IntervalText");
                this.OnPropertyChanged("DurationText");
            }
        }

        /// <summary>
        /// Gets or sets the duration of the dimension
        /// </summary>
        public double Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                if (this.duration != value)
                {
                    this.duration = value;
                    this.OnPropertyChanged("Duration");
                    this.OnPropertyChanged("IntervalText");
                    this.OnPropertyChanged("DurationText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the time unit for the duration
        /// </summary>
        public TimeUnit DurationTimeUnit
        {
            get
            {
                return this.durationTimeUnit;
            }
            
            set
            {
                this.durationTimeUnit = value;
                this.OnPropertyChanged("DurationTimeUnit");
                this.OnPropertyChanged("IntervalText");
                this.OnPropertyChanged("DurationText");
            }
        }
        #endregion

        /// <summary>
        /// Reset to default values
        /// </summary>
        public void ResetToDefaults()
        {
            // Resets only the interval, the cycle count and the interval unit; Duration and
            // DurationTimeUnit keep their current values.
            this.Interval = 0;
            this.Cycles = 1;
            this.IntervalTimeUnit = TimeUnit.s;
        }
        #endregion

        #region preview methods
        
        /// <summary>
        /// Gets the interval text
        /// </summary>
        public string IntervalText
        {
            get
            {
                // Formats with two decimals in the current UI culture, followed by the enum
                // member's name. For example, an Interval of 1.5 with TimeUnit.s gives "1.50
                // Second" where the culture uses a point as its decimal separator.
                return string.Format(CultureInfo.CurrentUICulture, "{0:0.00} {1}", this.Interval, this.IntervalTimeUnit);
            }
        }

        /// <summary>
        /// Gets the duration text
        /// </summary>
        public string DurationText
        {
            get
            {
                // Same format as IntervalText; a Duration of 12.5 minutes shows as "12.50"
                // followed by the unit name.
                return string.Format(CultureInfo.CurrentUICulture, "{0:0.00} {1}", this.Duration, this.DurationTimeUnit);
            }
        }
        #endregion
    }
}
