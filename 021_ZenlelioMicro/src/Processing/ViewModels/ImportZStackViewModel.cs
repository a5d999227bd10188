/*
 * Holds the z-stack parameters of an import: the plane interval, the number of slices and the
 * range between the first and last plane, plus objective data for calculation. Interval, Slices
 * and Range notify their own names along with IntervalText and RangeText. The objective properties
 * are plain auto-properties without notification. Interval starts at 0.02 and Amplification at 1.
 */
using System;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    using Zenlelio.Micro.Reflection;

    using Zenlelio.Micro.Processing.Import;
    using Zenlelio.Micro.Processing.ViewModels;

    /// <summary>
    /// View model for the dimension procedure zstack
    /// </summary>
    [DataContextEntry("ImportZStackViewModel")]	
    public class ImportZStackViewModel : ViewModelBase, IImportZStackViewModel, INotifyPropertyChanged
    {
        #region Data and definitions

        #region private members

        /// <summary>
        /// Count of slices
        /// </summary>
        private double slices;

        /// <summary>
        /// Interval between two planes
        /// </summary>
        private double interval;

        /// <summary>
        /// Range or distance between the first and the last plane
        /// </summary>
        private double range;
        #endregion
        #endregion

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportZStackViewModel()
        {
            // Amplification raises no notification, so its initial value is simply stored, while
            // Interval goes through its setter and notifies.
            this.Amplification = 1;
            this.Interval = 0.02;
        }
        #endregion

        #region handling of interface IImportZStackViewModel

        #region properties
        /// <summary>
        /// Gets or sets the interval between two planes
        /// </summary>
        public double Interval
        {
            get
            {
                return this.interval;
            }

            set
            {
                // Interval and Range skip unchanged values, whereas Slices always notifies.
                if (this.interval != value)
                {
                    this.interval = value;
                    this.OnPropertyChanged("Interval");
                    this.OnPropertyChanged("IntervalText");
                    this.OnPropertyChanged("RangeText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the count of planes
        /// </summary>
        public double Slices
        {
            get
            {
                return this.slices;
            }

            set
            {
                // Slices is a double stored as given, so fractional counts are not rounded here.
                this.slices = value;
                this.OnPropertyChanged("Slices");
                this.OnPropertyChanged("IntervalText");
                this.OnPropertyChanged("RangeText");
            }
        }
        
        /// <summary>
        /// Gets or sets the range or distance between the first and the last plane
        /// </summary>
        public double Range
        {
            get
            {
                return this.range;
            }

            set
            {
                if (this.range != value)
                {
                    this.range = value;
                    this.OnPropertyChanged("Range");
                    // None of the three values is derived from the others here, so setting one
                    // never updates another.
                    this.OnPropertyChanged("IntervalText");
                    this.OnPropertyChanged("RangeText");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether extended parameters are available for calculation
        /// </summary>
        public bool HasExtendedParameters
        {
            // This and the auto-properties below raise no notification, so bound views see changes
            // only when they read the property again.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the numeric aperture for calculation
        /// </summary>
        public double NumericAperture
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the immersion medium for calculation
        /// </summary>
        public LM.ObjectiveImmersionTypes ImmersionMedium
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the amplification for calculation
        /// </summary>
        public double Amplification
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Reset to default values
        /// </summary>
        public void ResetToDefaults()
        {
            this.Interval = 0.02;
            // Resets only the interval and the slice count; Range and the objective properties
            // keep their values.
            this.Slices = 1;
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
                // Two decimals in the current UI culture with a fixed micrometer unit. For
                // example, the default 0.02 gives "0.02 μm" and 1.5 gives "1.50 μm".
                return string.Format(CultureInfo.CurrentUICulture, "{0:0.00} μm", this.Interval);
            }
        }

        /// <summary>
        /// Gets the range text
        /// </summary>
        public string RangeText
        {
            get
            {
                // Same format for Range; 10 gives "10.00 μm" where the culture uses a point as its
                // decimal separator.
                return string.Format(CultureInfo.CurrentUICulture, "{0:0.00} μm", this.Range);
            }
        }
        #endregion
    }
}
