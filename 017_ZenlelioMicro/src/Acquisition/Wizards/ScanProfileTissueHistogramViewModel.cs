/*
 * Holds the display-range state for a single-channel histogram of an image in the scan profile
 * wizard. Low and High are fractions of the pixel value range from minValue to maxValue; LowValue
 * and HighValue convert them to pixel values and back. CurrentMaxLowValue and CurrentMinHighValue
 * keep the two limits at least one step apart. Setting Image rebuilds the histogram, which also
 * sets maxValue from the pixel type and moves High to the part of the range that the image's
 * stored bit depth fills. Every setter announces the derived properties that depend on it, so
 * bindings stay in step.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;

    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// viewmodel for histogram for scan profile wizard
    /// </summary>
    public class ScanProfileTissueHistogramViewModel : BindableObject
    {
        /// <summary>
        /// image document.
        /// </summary>
        private ImageDocument image;

        /// <summary>
        /// channel histogram.
        /// </summary>
        private ChannelHistogram histogram;

        /// <summary>
        /// low value.
        /// </summary>
        private double low;

        /// <summary>
        /// high value.
        /// </summary>
        private double high = 1.0;

        /// <summary>
        /// maximum value.
        /// </summary>
        private double maxValue;

        /// <summary>
        /// minimum value.
        /// </summary>
        private double minValue;

        /// <summary>
        /// log enabled flag.
        /// </summary>
        private bool isLogEnabled = true;

        /// <summary>
        /// isenabled flag.
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ScanProfileTissueHistogramViewModel"/> class.
        /// </summary>
        /// <param name="imageDocument">Image document.</param>
        public ScanProfileTissueHistogramViewModel(ImageDocument imageDocument)
        {
            // Goes through the Image setter, so the histogram, maxValue and High are already set
            // when the constructor returns; a null document changes nothing, and Histogram then
            // builds an empty histogram on first read.
            this.Image = imageDocument;
        }

        /// <summary>
        /// Gets or sets the image.
        /// get exposes image provided by the histogram.
        /// set updates the histogram value and informs
        /// values which are associated to histogram
        /// get/set.
        /// </summary>
        public ImageDocument Image
        {
            get
            {
                return this.image;
            }

            set
            {
                // Only a different document triggers the rebuild; the histogram is computed before
                // the notices go out, so bound views read the new one.
                if (this.image != value)
                {
                    this.image = value;
                    this.histogram = this.UpdateHistogram();
                    this.OnPropertyChanged("Histogram");
                    this.OnPropertyChanged("HistogramRangeLow");
                    this.OnPropertyChanged("HistogramRangeHigh");
                }
            }
        }

        /// <summary>
        /// Gets the histogram.
        /// </summary>
        /// <value>The histogram.</value>
        public ChannelHistogram Histogram
        {
            get
            {
                // Built lazily when the Image setter has not run, for example when the constructor
                // got null; the result is then an empty histogram.
                if (this.histogram == null)
                {
                    this.histogram = this.UpdateHistogram();
                }

                return this.histogram;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsCopyPasteEnabled.
        /// </summary>
        /// <value><c>true</c> if IsCopyPasteEnabled; otherwise, <c>false</c>.</value>
        public bool IsCopyPasteEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsEnabled is enabled.
        /// </summary>
        /// <value>
        ///   <c>True</c> if [IsEnabled]; otherwise, <c>False</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsLogEnabled.
        /// </summary>
        /// <value><c>true</c> if IsLogEnabled; otherwise, <c>false</c>.</value>
        public bool IsLogEnabled
        {
            get
            {
                return this.isLogEnabled;
            }

            set
            {
                if (this.isLogEnabled != value)
                {
                    this.isLogEnabled = value;
                    this.OnPropertyChanged("IsLogEnabled");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanChangeBitRange.
        /// </summary>
        /// <value><c>true</c> if CanChangeBitRange; otherwise, <c>false</c>.</value>
        public bool CanChangeBitRange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public double MaxValue
        {
            get { return this.maxValue; }
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        public double MinValue
        {
            get { return this.minValue; }
        }

        /// <summary>
        /// HistogramRangeHigh.
        /// </summary>
        /// <value>The histogram rangeHigh.</value>
        public double HistogramRangeHigh
        {
            get
            {
                // Reads through Histogram, so reading this property may build the histogram.
                return Histogram.RangeHigh;
            }
        }

        /// <summary>
        /// HistogramRangeLow.
        /// </summary>
        /// <value>The histogram rangelow.</value>
        public double HistogramRangeLow
        {
            get
            {
                // The lower end of the range is fixed at zero, matching the lower bound that
                // UpdateHistogram passes to Update.
                return 0.0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is float.
        /// </summary>
        public bool IsFloat
        {
            get
            {
                // With no image, the integer step of one is used for the gap between the limits.
                if (this.Image != null)
                {
                    return !this.Image.PixelType.GetIsInteger();
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the local max low value.
        /// </summary>
        public double CurrentMaxLowValue
        {
            get
            {
                if (this.IsFloat)
                {
                    // Float images keep the limits apart by one hundred-thousandth of the value
                    // range; for a range of 0 to 1, the greatest allowed low is HighValue minus
                    // 0.00001.
                    return this.HighValue - ((this.MaxValue - this.MinValue) / 1e5);
                }
                else
                {
                    // Integer images keep them one pixel value apart, e.g. a HighValue of 4095
                    // allows a low of at most 4094.
                    return this.HighValue - 1;
                }
            }
        }

        /// <summary>
        /// Gets the local min high value.
        /// </summary>
        public double CurrentMinHighValue
        {
            get
            {
                if (this.IsFloat)
                {
                    return this.LowValue + ((this.MaxValue - this.MinValue) / 1e5);
                }
                else
                {
                    return this.LowValue + 1;
                }
            }
        }

        /// <summary>
        /// Gets or sets low.
        /// </summary>
        /// <value>The low.</value>
        public double Low
        {
            get
            {
                return this.low;
            }

            set
            {
                // Low feeds LowValue and the minimum allowed high, so both are announced with it.
                if (this.low != value)
                {
                    this.low = value;
                    this.OnPropertyChanged("Low");
                    this.OnPropertyChanged("LowValue");
                    this.OnPropertyChanged("CurrentMinHighValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the high value.
        /// </summary>
        /// <value>The high value.</value>
        public double High
        {
            get
            {
                return this.high;
            }

            set
            {
                // High feeds HighValue and the maximum allowed low, so both are announced with it.
                if (this.high != value)
                {
                    this.high = value;
                    this.OnPropertyChanged("High");
                    this.OnPropertyChanged("HighValue");
                    this.OnPropertyChanged("CurrentMaxLowValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the calculated low value.
        /// </summary>
        /// <value>The low value.</value>
        public double LowValue
        {
            get
            {
                // Maps the fraction to a pixel value; with minValue 0 both branches give the same
                // result, e.g. low 0.25 and maxValue 4095 yield 1023.75.
                if (this.minValue != 0)
                {
                    return (this.low * (this.maxValue - this.minValue)) + this.minValue;
                }
                else
                {
                    return (this.low * this.maxValue);
                }
            }

            set
            {
                // Inverse of the getter, stored through Low so that notices are raised; a
                // zero-width range stores 0, and with minValue and maxValue both 0 the value is
                // ignored.
                if (this.minValue != 0)
                {
                    double range = this.maxValue - this.minValue;
                    this.Low = range != 0 ? (value - this.minValue) / range : 0.0;
                }
                else if (this.maxValue != 0)
                {
                    this.Low = value / this.maxValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the calculated high value.
        /// </summary>
        /// <value>The value of the high.</value>
        public double HighValue
        {
            get
            {
                // Same mapping as LowValue, applied to the high fraction.
                if (this.minValue != 0)
                {
                    return (this.high * (this.maxValue - this.minValue)) + this.minValue;
                }
                else
                {
                    return (this.high * this.maxValue);
                }
            }

            set
            {
                // Same inverse mapping as the LowValue setter, stored through High.
                if (this.minValue != 0)
                {
                    double range = this.maxValue - this.minValue;
                    this.High = range != 0 ? (value - this.minValue) / range : 0.0;
                }
                else if (this.maxValue != 0)
                {
                    this.High = value / this.maxValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether HueMode is active.
        /// Always Tissue wizard "white background" mode
        /// </summary>
        /// <value>
        ///   <c>True</c> if active; otherwise, <c>False</c>.
        /// </value>
        public bool IsHueMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Initialize low and high value.
        /// </summary>
        /// <param name="lowValue">low value</param>
        /// <param name="highValue">high value</param>
        public void Initialize(double lowValue, double highValue)
        {
            // Does nothing when the value range has no width, which also avoids dividing by zero.
            // Example with a range of 0 to 65535: lowValue 1000 gives low 0.0153, and a low of 1.0
            // or more falls back to 0. A high fraction above the current high is cut back to the
            // current high, so this call can lower High but never raise it.
            if (Math.Abs(this.maxValue - this.minValue) > double.Epsilon)
            {
                double low = (lowValue - this.minValue) / (this.maxValue - this.minValue);
                double high = (highValue - this.minValue) / (this.maxValue - this.minValue);

                this.Low = low >= 1.0 ? 0.0 : low;
                this.High = high > this.high ? this.high : high;
            }
        }

        /// <summary>
        /// Refreshes the low high.
        /// </summary>
        public void RefreshLowHigh()
        {
            // Each setter raises notices only on a change, so each value is moved by 0.00001 and
            // put back; this makes bindings re-read Low, High and everything derived from them,
            // while both end up unchanged.
            double low = this.Low;
            this.Low = low + .00001;
            this.Low = low;
            double high = this.High;
            this.High = high - .00001;
            this.High = high;
        }

        /// <summary>
        /// Set the high value fix, so that the low value changes independently.
        /// </summary>
        /// <param name="highValue">high value</param>
        public void SetFixedHighValue(double highValue)
        {
            // Converts the pixel value to a fraction and caps it at 1.0, unlike Initialize, which
            // caps at the current high; a zero-width range leaves High as it is.
            if (Math.Abs(this.maxValue - this.minValue) > double.Epsilon)
            {
                double high = (highValue - this.minValue) / (this.maxValue - this.minValue);
                this.High = high > 1.0 ? 1.0 : high;
            }
        }

        /// <summary>
        /// Updates the current histogram if possible.
        /// </summary>
        /// <returns>Updated Histogram or null.</returns>
        private ChannelHistogram UpdateHistogram()
        {
            // If image document exists take it to update histogram.
            var histogram = new ChannelHistogram();

            // Without an image the returned histogram stays empty, and High and the value range
            // are left alone.
            if (this.Image != null)
            {
                // Create accessor as pixel type could be float.
                // Therefore no collection allowed, but needed for histogram update.
                ImageAccessor accessor = this.Image.CreateAccessor();

                // Order matters: GetCompontentRangeHigh updates maxValue from the pixel type, so
                // maxValue is read after it to give the histogram's upper range.
                double compontentRangeHigh = this.GetCompontentRangeHigh(this.Image);
                double maximumHistogramRange = this.maxValue;

                // update image range in low high display
                this.High = compontentRangeHigh;

                // update histogram with the same range
                histogram.Update(accessor, 0.0, compontentRangeHigh, 0.0, maximumHistogramRange);
            }

            return histogram;
        }

        /// <summary>
        /// Gets the high value of a component range.
        /// </summary>
        /// <param name="imageDocument">Image document.</param>
        /// <returns>Component range value.</returns>
        private double GetCompontentRangeHigh(ImageDocument imageDocument)
        {
            // Takes the value range from the pixel type's maximum, resets minValue to 0 and
            // announces every property derived from the range; when the maximum is unchanged,
            // nothing is announced.
            double maxPixelValue = imageDocument.PixelType.GetMaxValue();
            if (this.maxValue != maxPixelValue)
            {
                this.minValue = 0;
                this.maxValue = maxPixelValue;

                this.OnPropertyChanged("MaxValue");
                this.OnPropertyChanged("LowValue");
                this.OnPropertyChanged("HighValue");
                this.OnPropertyChanged("CurrentMaxLowValue");
                this.OnPropertyChanged("CurrentMinHighValue");
            }

            var informationMetadata = imageDocument.Metadata.Information.Image;

            // Note:
            // Until AIM write support is done (if ever), the IphDcxReaderMetadataAugmenter
            // does not fill this information image metadata item.
            // We use the following as a fallback to get the informations.
            int bitDepth = informationMetadata.ComponentBitCount;
            // A metadata bit count below 8 is treated as missing and replaced with a count derived
            // from the pixel type.
            if (bitDepth < 8)
            {
                bitDepth = imageDocument.PixelType.GetComponentBitCount(imageDocument.PixelType.GetBitsPerPixel());
            }

            // Fraction of the component's full range that the stored bit depth covers, e.g. 12
            // significant bits in a 16-bit component give 4096 / 65536 = 0.0625, which becomes
            // High; when both counts agree, the result is 1.0.
            return (double)(1 << bitDepth) / (1 << imageDocument.PixelType.GetComponentBitCount());
        }
    }
}
