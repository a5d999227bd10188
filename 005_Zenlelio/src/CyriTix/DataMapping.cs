using Zenlelio.Micro;

namespace CyriTix
{
   #region Using Directives

   using System;
   using System.Windows;

   #endregion

   /// <summary>
   /// Maps original pixel component values to display values.
   /// </summary>
   public class DataMapping : BindableObject, IXPersistable
   {
      #region Constants

      /// <summary>
      /// Default black point normalized to 1.0.
      /// </summary>
      public const double DefaultLow = 0;

      /// <summary>
      /// Default white point normalized to 1.0.
      /// </summary>
      public const double DefaultHigh = 1;

      /// <summary>
      /// Default mid point relative to the high white point normalized to 1.0.
      /// </summary>
      public const double DefaultGamma = 1.0;

      /// <summary>
      /// Default lower best fit threshold in percent.
      /// </summary>
      public const double DefaultLowerBestFitThreshold = 2;

      /// <summary>
      /// Default upper best fit threshold in percent.
      /// </summary>
      public const double DefaultUpperBestFitThreshold = 0.01;

      /// <summary>
      /// The default value of <see cref="AutoApplyMode"/>.
      /// </summary>
      private const AutoMappingMode DefaultAutoMode = AutoMappingMode.MinMax;

      /// <summary>
      /// The number of bins in the histogram.
      /// </summary>
      private const int BinCount = 256;

      #endregion

      #region Fields

      private double low;
      private double high;
      private double gamma;
      private double brightness;
      private double contrast;
      private object transformationTable;
      private ImageAccessor currentImageAccessor;
      private ChannelHistogram histogram;
      private ChannelHistogram fullRangeHistogram;
      private ChannelHistogram histogramForAllT;
      private ChannelHistogram histogramForAllZ;
      private ChannelHistogram histogramForAllTAndZ;
      private double componentLowValue;
      private double histogramRangeLow;
      private bool histogramValid;
      private bool fullRangeHistogramValid;
      private bool isAutoApplyEnabled;
      private System.Windows.Media.PointCollection splinePoints;
      private bool isSplineMode;
      private IXStorage rampPoints;
      private double offset;
      private PixelType pixelType;
      private double minComponentValueWithNonZeroFrequency;
      private double maxComponentValueWithNonZeroFrequency;
      private double lowerBestFitThreshold = DefaultLowerBestFitThreshold;
      private double upperBestFitThreshold = DefaultUpperBestFitThreshold;
      private int pixelComponent = -1;
      private double componentHighValue = 255;
      private double histogramRangeHigh = 1;
      private double maxRangeHigh = 1;
      private AutoMappingMode autoApplyMode = DefaultAutoMode;
      private double factor = 1;
      private int acquisitionBitDepth = 8;

      #endregion

      #region Constructors
      /// <summary>
      /// Initializes a new instance of the <see cref="DataMapping" /> class.
      /// </summary>
      public DataMapping()
         : this(0, 1, 1)
      {
      }
      /// <summary>
      /// Initializes a new instance of the <see cref="DataMapping" /> class.
      /// </summary>
      /// <param name="low">
      /// Black point between 0 and 1, relative to <see cref="ComponentHighValue" />.
      /// </param>
      /// <param name="high">
      /// White point between 0 and 1, relative to <see cref="ComponentHighValue" />.
      /// </param>
      /// <param name="gamma">
      /// Mid point between 0 and 2, relative to the center of the range between white and black.
      /// Linear is equal to 1.
      /// </param>
      public DataMapping(double low, double high, double gamma)
      {
         // Fields are set directly so no change notifications are raised during construction;
         // brightness and contrast are then derived from them.
         this.low = low;
         this.high = high;
         this.gamma = gamma;
         SynchronizeBrightnessAndContrast();
      }
      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the spline points used in spline mode.
      /// </summary>
      public System.Windows.Media.PointCollection SplinePoints
      {
         get
         {
            return this.splinePoints;
         }

         set
         {
            SetSplinePoints(value);
            UpdateMappingForSplinePoints();
            OnPropertyChanged("SplinePoints");
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the mapping uses the spline points.
      /// </summary>
      public bool IsSplineMode
      {
         get
         {
            return this.isSplineMode;
         }

         set
         {
            if (this.isSplineMode != value)
            {
               this.isSplineMode = value;
               if (this.isSplineMode)
               {
                  CreateMappingTableForSplinePoints();
               }
               else
               {
                  this.transformationTable = null;
               }

               OnPropertyChanged("IsSplineMode");
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets a value indicating whether this instance represents a linear data mapping original data to 0..255.
      /// </summary>
      public bool IsLinear
      {
         get
         {
            if (this.transformationTable != null)
            {
               return false;
            }

            // DefaultUpperBestFitThreshold (0.01) is borrowed here as the tolerance for comparing
            // Low, High and Gamma with their identity values.
            if (Math.Abs(this.low) < DefaultUpperBestFitThreshold && Math.Abs(1d - this.high) < DefaultUpperBestFitThreshold)
            {
               if (this.isSplineMode)
               {
                  // In spline mode, Gamma is not checked; only an empty point list counts as
                  // linear.
                  if (this.SplinePoints == null || this.SplinePoints.Count == 0)
                  {
                     return true;
                  }
               }

               if (!this.isSplineMode && Math.Abs(1d - this.gamma) < DefaultUpperBestFitThreshold)
               {
                  return true;
               }
            }

            return false;
         }
      }

      /// <summary>
      /// Gets or sets the maximum pixel value to include, which is used for mapping to 0.0 .. max to 0.0 .. 1.0.
      /// </summary>
      /// <value>Default is 255.</value>
      public double ComponentHighValue
      {
         get
         {
            return this.componentHighValue;
         }

         set
         {
            if (this.componentHighValue != value)
            {
               this.componentHighValue = value;
               OnPropertyChanged("ComponentHighValue");
               OnPropertyChanged("HighValue");
               OnPropertyChanged("LowValue");
               UpdateMappingForSplinePoints();
               InvalidateHistogram();
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the minimum pixel value to include, which is used for mapping to 0.0 .. max to 0.0 .. 1.0.
      /// </summary>
      /// <value>Default is 0.</value>
      public double ComponentLowValue
      {
         get
         {
            return this.componentLowValue;
         }

         set
         {
            if (this.componentLowValue != value)
            {
               this.componentLowValue = value;
               OnPropertyChanged("ComponentLowValue");
               OnPropertyChanged("HighValue");
               OnPropertyChanged("LowValue");
               UpdateMappingForSplinePoints();
               InvalidateHistogram();
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets the bit depth of the acquisition.
      /// </summary>
      /// <value>Typically the bit depth of a CCD camera.</value>
      public int AcquisitionBitDepth
      {
         get
         {
            return this.acquisitionBitDepth;
         }

         private set
         {
            if (this.acquisitionBitDepth != value)
            {
               this.acquisitionBitDepth = value;
               OnPropertyChanged("AcquisitionBitDepth");
               InvalidateHistogram();
            }
         }
      }

      /// <summary>
      /// Gets or sets the black point normalized to 1.0.
      /// </summary>
      /// <value>Default is 0.0.</value>
      public double Low
      {
         get
         {
            return this.low;
         }

         set
         {
            if (this.low != value)
            {
               this.low = value;

               double newBrightness = this.brightness;
               double newContrast = this.contrast;
               SynchronizeBrightnessAndContrast();

               OnPropertyChanged("Low");

               if (this.brightness != newBrightness)
               {
                  OnPropertyChanged("Brightness");
               }

               if (this.contrast != newContrast)
               {
                  OnPropertyChanged("Contrast");
               }

               if (this.isSplineMode)
               {
                  CreateMappingTableForSplinePoints();
               }
               else
               {
                  this.transformationTable = null;
               }

               OnPropertyChanged("LowValue");
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the white point normalized to 1.0.
      /// </summary>
      /// <value>Default is 1.0.</value>
      public double High
      {
         get
         {
            return this.high;
         }

         set
         {
            if (this.high != value)
            {
               this.high = value;

               double newBrightness = this.brightness;
               double newContrast = this.contrast;
               SynchronizeBrightnessAndContrast();

               OnPropertyChanged("High");

               if (this.brightness != newBrightness)
               {
                  OnPropertyChanged("Brightness");
               }

               if (this.contrast != newContrast)
               {
                  OnPropertyChanged("Contrast");
               }

               if (this.isSplineMode)
               {
                  CreateMappingTableForSplinePoints();
               }
               else
               {
                  this.transformationTable = null;
               }

               OnPropertyChanged("HighValue");
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the black point value relative to <see cref="ComponentHighValue" />.
      /// </summary>
      /// <value>Default is 0.0.</value>
      public double LowValue
      {
         get
         {
            // A zero component low means the range starts at 0, so the value is just Low times
            // ComponentHighValue.
            if (this.componentLowValue != 0)
            {
               // Low is scaled back into component units over the span from ComponentLowValue to
               // ComponentHighValue, e.g. Low 0.5 over 100..4095 gives about 2097.5.
               return (this.low * (this.componentHighValue - this.componentLowValue)) + this.componentLowValue;
            }
            else
            {
               return this.low * this.componentHighValue;
            }
         }

         set
         {
            if (this.componentLowValue != 0)
            {
               double componentDelta = this.componentHighValue - this.componentLowValue;
               // A zero span would divide by zero, so Low falls back to 0.
               if (componentDelta != 0)
               {
                  Low = (value - this.componentLowValue) / (this.componentHighValue - this.componentLowValue);
               }
               else
               {
                  Low = 0;
               }
            }
            else if (this.componentHighValue != 0)
            {
               Low = value / this.componentHighValue;
            }
         }
      }

      /// <summary>
      /// Gets or sets the white point value relative to <see cref="ComponentHighValue" />.
      /// </summary>
      /// <value>Default is 255.0.</value>
      public double HighValue
      {
         get
         {
            if (this.componentLowValue != 0)
            {
               return (this.high * (this.componentHighValue - this.componentLowValue)) + this.componentLowValue;
            }
            else
            {
               return this.high * this.componentHighValue;
            }
         }

         set
         {
            if (this.componentLowValue != 0)
            {
               double componentDelta = this.componentHighValue - this.componentLowValue;
               if (componentDelta != 0)
               {
                  High = (value - this.componentLowValue) / (this.componentHighValue - this.componentLowValue);
               }
               else
               {
                  High = 0;
               }
            }
            else if (this.componentHighValue != 0)
            {
               High = value / this.componentHighValue;
            }
         }
      }

      /// <summary>
      /// Gets or sets the maximum range of the histogram normalized.
      /// </summary>
      /// <value>Default is 1.0.</value>
      public double MaxRangeHigh
      {
         get
         {
            return this.maxRangeHigh;
         }

         set
         {
            if (this.maxRangeHigh != value)
            {
               this.maxRangeHigh = value;
               OnPropertyChanged("MaxRangeHigh");
               InvalidateHistogram();
            }
         }
      }

      /// <summary>
      /// Gets or sets the transparency information for one or two color masking.
      /// </summary>
      public TransparencyInfo TransparencyInfo
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the auto apply mode used when <see cref="IsAutoApplyEnabled" /> is set.
      /// </summary>
      /// <see cref="SetAutoApplyMode" />
      public AutoMappingMode AutoApplyMode
      {
         get
         {
            return this.autoApplyMode;
         }

         set
         {
            if (this.autoApplyMode != value)
            {
               this.autoApplyMode = value;
               // Applied only when a current image accessor exists; it runs whether or not auto
               // apply is enabled.
               RealizeAutoApplyMode();

               OnPropertyChanged("AutoApplyMode");
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the mapping is auto applied (e.g. best fit) after acquisition is completed.
      /// </summary>
      public bool IsAutoApplyEnabled
      {
         get
         {
            return this.isAutoApplyEnabled;
         }

         set
         {
            if (this.isAutoApplyEnabled != value)
            {
               this.isAutoApplyEnabled = value;

               OnPropertyChanged("IsAutoApplyEnabled");
            }

            // This runs even when the value did not change, so setting true again re-applies the
            // auto mode.
            if (this.isAutoApplyEnabled)
            {
               RealizeAutoApplyMode();
            }
         }
      }

      /// <summary>
      /// Gets or sets the middle point of the data mapping.
      /// </summary>
      /// <value>
      /// Defines where the maximal opening of input data (low to high) is mapped to (considering the full output bit range).
      /// A value of 0.5 maps the input low and high values to the beginning (0) and the middle (0.5),
      /// while a value of 0.45 maps the input low and high values 5% inside the beginning and the middle (0.05 to 0.455).
      /// </value>
      public double Gamma
      {
         get
         {
            return this.gamma;
         }

         set
         {
            if (this.gamma != value)
            {
               this.gamma = value;
               OnPropertyChanged("Gamma");
               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the brightness.
      /// </summary>
      /// <value>Ranging from -100 (darkest) to +100 (brightest).</value>
      public double Brightness
      {
         get
         {
            return this.brightness;
         }

         set
         {
            if (this.brightness != value)
            {
               this.brightness = value;

               double newLow = this.low;
               double newHigh = this.high;
               SynchronizeLowAndHigh();

               OnPropertyChanged("Brightness");

               if (this.low != newLow)
               {
                  OnPropertyChanged("Low");
                  OnPropertyChanged("LowValue");
               }

               if (this.high != newHigh)
               {
                  OnPropertyChanged("High");
                  OnPropertyChanged("HighValue");
               }

               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the contrast.
      /// </summary>
      /// <value>Ranging from -100 (low contrast) to +100 (high contrast).</value>
      public double Contrast
      {
         get
         {
            return this.contrast;
         }

         set
         {
            if (this.contrast != value)
            {
               this.contrast = value;

               double newLow = this.low;
               double newHigh = this.high;
               SynchronizeLowAndHigh();

               OnPropertyChanged("Contrast");

               if (this.low != newLow)
               {
                  OnPropertyChanged("Low");
                  OnPropertyChanged("LowValue");
               }

               if (this.high != newHigh)
               {
                  OnPropertyChanged("High");
                  OnPropertyChanged("HighValue");
               }

               SetModified();
            }
         }
      }

      /// <summary>
      /// Gets or sets the lower best fit threshold in percent.
      /// </summary>
      /// <value>Default is 2 percent.</value>
      /// <see cref="SetLowerBestFitThreshold" />
      public double LowerBestFitThreshold
      {
         get
         {
            return this.lowerBestFitThreshold;
         }

         set
         {
            if (this.lowerBestFitThreshold != value)
            {
               this.lowerBestFitThreshold = value;
               OnPropertyChanged("LowerBestFitThreshold");

               if (this.IsAutoApplyEnabled && this.AutoApplyMode == AutoMappingMode.BestFit)
               {
                  SetBestFit();
               }
            }
         }
      }

      /// <summary>
      /// Gets or sets the upper best fit threshold in percent.
      /// </summary>
      /// <value>Default is 0.01 percent.</value>
      /// <see cref="SetUpperBestFitThreshold" />
      public double UpperBestFitThreshold
      {
         get
         {
            return this.upperBestFitThreshold;
         }

         set
         {
            if (this.upperBestFitThreshold != value)
            {
               this.upperBestFitThreshold = value;
               OnPropertyChanged("UpperBestFitThreshold");

               if (this.IsAutoApplyEnabled && this.AutoApplyMode == AutoMappingMode.BestFit)
               {
                  SetBestFit();
               }
            }
         }
      }

      /// <summary>
      /// Gets the histogram.
      /// </summary>
      public ChannelHistogram Histogram
      {
         get
         {
            if (this.histogram == null)
            {
               // The first access builds the histogram from the current accessor; later accesses
               // rebuild it only after invalidation and only while an accessor is set.
               this.histogram = this.CreateHistogram(this.histogramRangeLow, this.histogramRangeHigh);
            }
            else if (!this.histogramValid && this.currentImageAccessor != null)
            {
               var accessor = GetImageAccessorForHistogram(this.currentImageAccessor);
               this.histogram.Update(accessor, this.histogramRangeLow, this.histogramRangeHigh, this.componentLowValue, this.componentHighValue);

               // With no accessor the histogram stays marked invalid, so it is built again on the
               // next access.
               if (accessor != null)
               {
                  this.histogramValid = true;
               }
            }

            return this.histogram;
         }
      }

      /// <summary>
      /// Gets the histogram for full data range (typically 0 to 255/65535 or float precision).
      /// </summary>
      public ChannelHistogram FullRangeHistogram
      {
         get
         {
            if (this.fullRangeHistogram == null || !this.fullRangeHistogramValid)
            {
               // The full-range histogram spans only the occupied part of the regular histogram,
               // so reading it can first build or update Histogram.
               Tuple<double, double> minMax = GetRangeForFullHistogram();
               var min = minMax.Item1;
               var max = minMax.Item2;

               if (this.fullRangeHistogram == null)
               {
                  this.fullRangeHistogram = CreateHistogram(min, max);
                  // Factor and Offset are taken from the full-range histogram only when it is
                  // first created, not on later updates.
                  this.factor = this.fullRangeHistogram.Factor;
                  this.offset = this.fullRangeHistogram.Offset;
               }
               else
               {
                  var accessor = GetImageAccessorForHistogram(this.currentImageAccessor);
                  this.fullRangeHistogram.Update(accessor, min, max, this.componentLowValue, this.componentHighValue);

                  if (accessor != null)
                  {
                     this.fullRangeHistogramValid = true;
                  }
               }
            }

            return this.fullRangeHistogram;
         }
      }

      /// <summary>
      /// Gets histogram for all t dimensions.
      /// </summary>
      public ChannelHistogram HistogramForAllT
      {
         get
         {
            return this.histogramForAllT;
         }
      }

      /// <summary>
      /// Gets histogram for all z dimensions.
      /// </summary>
      public ChannelHistogram HistogramForAllZ
      {
         get
         {
            return this.histogramForAllZ;
         }
      }

      /// <summary>
      /// Gets histogram for all t and z dimensions.
      /// </summary>
      public ChannelHistogram HistogramForAllTAndZ
      {
         get
         {
            return this.histogramForAllTAndZ;
         }
      }

      /// <summary>
      /// Gets or sets the pixel component used for one component histogram for multi component images.
      /// </summary>
      /// <value>
      /// Default is -1.
      /// </value>
      public int PixelComponent
      {
         get
         {
            return this.pixelComponent;
         }

         set
         {
            this.pixelComponent = value;
            OnPropertyChanged("PixelComponent");
         }
      }

      /// <summary>
      /// Gets the pixel type.
      /// </summary>
      public PixelType PixelType
      {
         get
         {
            return this.pixelType;
         }
      }

      /// <summary>
      /// Gets or sets the scale factor between original pixel values (0.0 .... 1.0) and the maximum shown value at ChannelHighValue.
      /// </summary>
      /// <remarks>
      /// The factor value is updated while calculating the histogram.
      /// </remarks>
      public double Factor
      {
         get
         {
            return this.factor;
         }

         set
         {
            this.factor = value;
         }
      }

      /// <summary>
      /// Gets or sets the offset between original pixel values (0.0 .... 1.0) and the maximum shown value at ChannelHighValue.
      /// </summary>
      /// <remarks>
      /// The offset value is updated while calculating the histogram.
      /// </remarks>
      public double Offset
      {
         get
         {
            return this.offset;
         }

         set
         {
            this.offset = value;
         }
      }

      /// <summary>
      /// Gets a value indicating whether [use scaled mapping] should be used when converting the pixel values to (8 bit) screen values.
      /// </summary>
      public bool UseScaledMapping
      {
         get
         {
            double factor = this.Factor;
            // A factor within one 8-bit step of 1 counts as unscaled.
            if (Math.Abs(factor - 1) < 1.0 / 256)
            {
               return false;
            }

            return true;
         }
      }

      /// <summary>
      /// Gets a value indicating whether current image accessor exists.
      /// </summary>
      public bool CurrentImageAccessorExists
      {
         get
         {
            return !(this.currentImageAccessor == null);
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Gets the image accessor for current histogram computation.
      /// </summary>
      /// <param name="currentImageAccessor">The current image accessor.</param>
      /// <returns>The image accessor for a single slice of the current image accessor.</returns>
      public static ImageAccessor GetImageAccessorForHistogram(ImageAccessor currentImageAccessor)
      {
         if (currentImageAccessor == null)
         {
            return null;
         }

         // The representative slice has size 1 in every dimension except B, so histograms stay
         // cheap for large stacks.
         var subBounds = currentImageAccessor.Bounds.Clone();

         // create representative slice and not the real current
         var containedDims = currentImageAccessor.Bounds.GetContainedDimensions(false);
         foreach (ImageDimension dim in containedDims)
         {
            if (dim != ImageDimension.B)
            {
               subBounds.SetSize(dim, 1);
            }
         }

         // With more than one B entry, the bounds are replaced by those of the real sub-block
         // collection, so the slice matches stored blocks.
         if (subBounds.SizeB > 1)
         {
            ImageSubBlockCollection subCol = currentImageAccessor.GetSubBlocks(subBounds);
            SubsetBounds bounds = subCol.Bounds;
            subBounds = bounds.Clone();
         }

         return currentImageAccessor.CreateAccessor(subBounds);
      }

      /// <summary>
      /// Gets the default gamma for the pixel type.
      /// </summary>
      /// <param name="pixelType">Type of the pixel.</param>
      /// <returns>1 for Gray8 or Gray16, 0.45 (Rgb8, Bgr8, Argb8 and Bgra8).</returns>
      public static double GetDefaultGamma(PixelType pixelType)
      {
         if (PixelHelper.GetIsColor(pixelType))
         {
            return 0.45;
         }

         return 1;
      }

      /// <summary>
      /// Creates a transformation table that marks the lowest and highest values of the range.
      /// </summary>
      public void CreateRangeIndicatorTable()
      {
         int endOfBlack;

         bool fast16Bit;

         int beginOfBlack;
         int endOfWhite;

         // Display the lower range as pure black and vice versa
         var channelSetting = this as View.ChannelSetting;

         int spectrumMaxWavelength = -1;
         if (channelSetting != null)
         {
            if (channelSetting.DimensionChannel != null && channelSetting.DimensionChannel.HasDetectorSettings)
            {
               double spectrumMax = channelSetting.DimensionChannel.DetectorSettings.PixelMaximum;
               if (!double.IsNaN(spectrumMax) && spectrumMax > 0)
               {
                  // Rounded to the nearest integer; this marks where the saturated-white band
                  // starts when it lies inside the table range.
                  spectrumMaxWavelength = (int)(spectrumMax + 0.5);
               }
            }
         }

         switch (this.acquisitionBitDepth)
         {
            case 8:
               {
                  // For 8 bit, index 0 is forced black, the last entry is forced white, and the
                  // values in between are kept within 1..254, so true black and true white show
                  // only at the ends.
                  beginOfBlack = 1;
                  endOfWhite = 1;
                  endOfBlack = BinCount - 1 - endOfWhite;
                  if (spectrumMaxWavelength > 0 && spectrumMaxWavelength < BinCount - 1)
                  {
                     endOfBlack = Math.Max(spectrumMaxWavelength - endOfWhite, beginOfBlack + 1);
                  }

                  fast16Bit = false;
                  break;
               }

            default:
               {
                  // For deeper data, the first 15 entries are forced black and the last 15 are
                  // forced white.
                  beginOfBlack = 15;
                  endOfWhite = 15;

                  // Largest value for the bit depth, e.g. 4095 at 12 bit, so the white band starts
                  // at 4080.
                  int max = (1 << this.acquisitionBitDepth) - 1;
                  endOfBlack = Math.Max(beginOfBlack + 1, max - endOfWhite);
                  if (spectrumMaxWavelength > 0 && spectrumMaxWavelength < max)
                  {
                     endOfBlack = Math.Max(spectrumMaxWavelength - endOfWhite, beginOfBlack + 1);
                  }

                  fast16Bit = true;
                  break;
               }
         }

         if (fast16Bit)
         {
            // The cached table is cloned so the range markers do not change the shared cached
            // instance.
            ushort[] table = Gray16TransformationTableCache.Instance.GetItem(this.low, this.high, this.gamma).Values.Clone() as ushort[];

            // clamp lower values to black
            for (int i = 0; i < beginOfBlack; i++)
            {
               table[i] = 0;
            }

            for (int i = beginOfBlack; i < endOfBlack; i++)
            {
               // make darker if transformationTable[i] is 0
               if (table[i] < 257)
               {
                  // 257 is one 8-bit step in 16-bit scale (65535/255), so clamped values stay
                  // visibly distinct from the black marker.
                  table[i] = 257;
               }

               // limit upper end abstain from pure white
               else if (table[i] >= 65279)
               {
                  // 65279 is 65535 - 256, which keeps mid values one step below the white marker.
                  table[i] = 65279;
               }
            }

            for (int i = endOfBlack; i < table.Length; i++)
            {
               table[i] = ushort.MaxValue;
            }

            this.transformationTable = table;
         }
         else
         {
            byte[] table = Gray8TransformationTableCache.Instance.GetItem(this.low, this.high, this.gamma).Values.Clone() as byte[];

            // clamp lower values to black
            for (int i = 0; i < beginOfBlack; i++)
            {
               table[i] = 0;
            }

            for (int i = beginOfBlack; i < endOfBlack; i++)
            {
               // make darker if transformationTable[i] is 0
               if (table[i] == 0)
               {
                  table[i] = 1;
               }

               // limit upper end abstain from pure white
               else if (table[i] > BinCount - endOfWhite - 1)
               {
                  // Values above 254 are limited to 254, one step below the white marker.
                  table[i] = 254;
               }
            }

            for (int i = endOfBlack; i < table.Length; i++)
            {
               table[i] = byte.MaxValue;
            }

            this.transformationTable = table;
         }
      }

      /// <summary>
      /// Sets the histogram range.
      /// </summary>
      /// <param name="rangeLow">The range low.</param>
      /// <param name="rangeHigh">The range high.</param>
      /// <param name="lockPixelValueRange">if set to <c>true</c> [lock pixel value range].</param>
      public void SetHistogramRange(double rangeLow, double rangeHigh, bool lockPixelValueRange)
      {
         if (this.histogramRangeLow != rangeLow || this.histogramRangeHigh != rangeHigh)
         {
            this.histogramRangeLow = rangeLow;
            this.histogramRangeHigh = rangeHigh;

            // Changing the range updates the existing histogram in place and only re-creates it
            // when none exists yet.
            if (this.histogram == null)
            {
               this.histogram = this.CreateHistogram(rangeLow, rangeHigh);
            }
            else
            {
               var accessor = GetImageAccessorForHistogram(this.currentImageAccessor);
               this.histogram.Update(accessor, rangeLow, rangeHigh, this.componentLowValue, this.componentHighValue, lockPixelValueRange);

               if (accessor != null)
               {
                  this.histogramValid = true;
               }
            }

            OnPropertyChanged("HistogramRange");
         }
      }

      /// <summary>
      /// Sets the histogram range.
      /// </summary>
      /// <param name="rangeLow">The range low.</param>
      /// <param name="rangeHigh">The range high.</param>
      public void SetHistogramRange(double rangeLow, double rangeHigh)
      {
         SetHistogramRange(rangeLow, rangeHigh, false);
      }

      /// <summary>
      /// Resets valid pixel range (e.g. old active bit plane areas should be considered invalid).
      /// This method adjusts <see cref="Low" /> and <see cref="High" /> values if <paramref name="adjustLowHigh" /> is set to true.
      /// </summary>
      /// <param name="componentLowValue">The new pixel component low value.</param>
      /// <param name="componentHighValue">The new pixel component high value.</param>
      /// <param name="adjustLowHigh">
      /// If set to <c>true</c> then <see cref="Low" /> and <see cref="High" /> values would be adjusted as well.
      /// </param>
      public void ResetValidPixelRange(double componentLowValue, double componentHighValue, bool adjustLowHigh)
      {
         // keep after adjustment
         double lowValue = this.LowValue;
         double highValue = this.HighValue;

         if (!Zenlelio.Micro.Utilities.DoubleUtility.AreClose(this.componentLowValue, componentLowValue) || !Zenlelio.Micro.Utilities.DoubleUtility.AreClose(this.componentHighValue, componentHighValue))
         {
            this.componentLowValue = componentLowValue;
            this.componentHighValue = componentHighValue;

            if (adjustLowHigh)
            {
               double componentDelta = this.componentHighValue - this.componentLowValue;
               if (componentDelta != 0)
               {
                  // Same component values mapped into the new range, e.g. 1000 over a new 0..4095
                  // range gives Low of about 0.244.
                  this.Low = (lowValue - this.componentLowValue) / (componentDelta);
                  this.High = (highValue - this.componentLowValue) / (componentDelta);
               }
               else
               {
                  this.Low = 0;
                  this.High = 0;
               }
            }
         }
      }

      /// <summary>
      /// Gets the remapped value how it would appear after remapping the pixel via the lookup table.
      /// </summary>
      /// <param name="value">The original component value.</param>
      /// <returns>The mapped value without applying the transformation table but using a formula instead.</returns>
      public double GetNormalizedMappedValue(double value)
      {
         double valueDelta = this.componentHighValue - this.componentLowValue;
         // A span of exactly 1 means the values are already normalized, so no division is applied;
         // the tolerance is the smallest positive float.
         double normalizedValue;
         if (Math.Abs(valueDelta - 1.0) < 1.401298464324817E-45)
         {
            // abstain from double rounding errors
            normalizedValue = value - this.componentLowValue;
         }
         else
         {
            normalizedValue = (value - this.componentLowValue) / valueDelta;
         }
         if (normalizedValue < this.Low)
         {
            return 0;
         }

         if (normalizedValue > this.High)
         {
            return 1;
         }

         // Tested after the clamps, so a zero-width window maps values below it to 0, values above
         // it to 1, and the point itself to 0.
         if (this.High == this.Low)
         {
            return 0;
         }

         return (normalizedValue - this.Low) / (this.High - this.Low);
      }

      /// <summary>
      /// Invalidates this instance.
      /// </summary>
      public void InvalidateHistogram()
      {
         this.histogramValid = false;
         this.fullRangeHistogramValid = false;
         this.histogramForAllT = null;
         this.histogramForAllZ = null;
         if (this.currentImageAccessor != null)
         {
            var containedDims = this.currentImageAccessor.Bounds.GetContainedDimensions(false);
            foreach (ImageDimension dim in containedDims)
            {
               // Each dimension differs from at least one of Z, T and C, so this test holds for
               // any dimension present; any non-empty bounds therefore clear the combined
               // histogram and return.
               if (dim != ImageDimension.Z || dim != ImageDimension.T || dim != ImageDimension.C)
               {
                  // other dimensions exist and same histogram for all TZ and C
                  this.histogramForAllTAndZ = null;
                  return;
               }
            }
         }
         else
         {
            this.histogramForAllTAndZ = null;
         }
      }

      /// <summary>
      /// Updates the <see cref="Factor" /> and <see cref="Offset" /> values.
      /// </summary>
      /// <remarks>
      /// Is useful after calling <see cref="InvalidateHistogram" /> since the old values would be available
      /// and over wise recalculated values would not be composed correctly.
      /// </remarks>
      public void UpdateFactorAndOffset()
      {
         // Reading Histogram here rebuilds it if invalid, so these values reflect the current
         // accessor.
         this.Factor = this.Histogram.Factor;
         this.Offset = this.Histogram.Offset;
         this.minComponentValueWithNonZeroFrequency = this.Histogram.MinComponentValueWithNonZeroFrequency;
         this.maxComponentValueWithNonZeroFrequency = this.Histogram.MaxComponentValueWithNonZeroFrequency;
      }

      /// <summary>
      /// Sets the current image accessor the histogram is based on.
      /// </summary>
      /// <param name="imageAccessor">The image accessor.</param>
      public void SetCurrentImageAccessor(ImageAccessor imageAccessor)
      {
         this.currentImageAccessor = imageAccessor;
         // Clearing the histogram forces a full rebuild, so a histogram from a previous image is
         // never updated in place.
         this.histogram = null;
         this.InvalidateHistogram();

         if (this.IsAutoApplyEnabled)
         {
            this.RealizeAutoApplyMode();
         }

         this.SetModified();
      }

      /// <summary>
      /// Resets to linear instant mapping using the specified range.
      /// </summary>
      /// <param name="rangeLow">Component low value (typically 0 or low dynamic (e.g. 0 at 8 bit data while using 12 bit data values).</param>
      /// <param name="rangeHigh">Component high value (typically 255 at 8 bit or 65535 at 16 bit data (also noramlized).</param>
      public void Reset(double rangeLow, double rangeHigh)
      {
         // Low and High go through their setters, so brightness, contrast and the spline table are
         // recomputed before Gamma is changed.
         this.Low = rangeLow;
         this.High = rangeHigh;

         // until now use currentAccessor if available since this coefficient depends only on pixel type
         double newGamma = 1.0;
         if (this.currentImageAccessor != null)
         {
            newGamma = GetDefaultGamma(this.currentImageAccessor.PixelType);
         }

         this.Gamma = newGamma;

         this.IsSplineMode = false;
         // IsSplineMode is turned off first, so clearing the points does not rebuild a spline
         // table.
         this.SplinePoints = null;

         this.ResetCore();
      }

      /// <summary>
      /// Resets to linear instant mapping using range low = 0 and range high = MaxRangeHigh but no data mapping mode.
      /// </summary>
      public void Reset()
      {
         Reset(0, this.MaxRangeHigh);
      }

      /// <summary>
      /// Resets the thresholds.
      /// </summary>
      public void ResetThreshold()
      {
         // Fields are written directly, so no change notification is raised and best fit is not
         // re-applied.
         this.lowerBestFitThreshold = DefaultLowerBestFitThreshold;
         this.upperBestFitThreshold = DefaultUpperBestFitThreshold;
      }

      /// <summary>
      /// Adjusts the data mapping to have a balanced contrast for the current data.
      /// </summary>
      /// <see cref="LowerBestFitThreshold" />
      /// <see cref="UpperBestFitThreshold" />
      public void SetBestFit()
      {
         this.SetBestFit(this.FullRangeHistogram);
      }

      /// <summary>
      /// Adjusts the data mapping to have a balanced contrast for the current data.
      /// </summary>
      /// <remarks>
      /// Performs a histogram based analysis on how to map the source data in a way that the user sees immediately what
      /// he is looking for.
      /// This should handle only the central area, while SetMinMax might enlarge the area to include also extreme values.
      /// </remarks>
      /// <param name="histogram">The histogram.</param>
      /// <see cref="LowerBestFitThreshold" />
      /// <see cref="UpperBestFitThreshold" />
      public void SetBestFit(ChannelHistogram histogram)
      {
         if (this.currentImageAccessor == null)
         {
            return;
         }

         // Best fit reads the histogram bins and moves Low and High inward until the chosen
         // percent of all counted values lies outside them; it returns without change when no
         // image accessor is set or the histogram has no component data.
         int componentDataLenght = histogram.ComponentData.Length;
         if (componentDataLenght < 1)
         {
            return;
         }

         // only one component (usually it should be only one for an 8 bit per channel image)
         int length = histogram.ComponentData[0].Length;
         int lowBit = length - 1;
         int highBit = 0;

         double lowThreshold = this.lowerBestFitThreshold / 100;
         double highThreshold = this.upperBestFitThreshold / 100;

         // is 1 / width of histogram in x direction
         // normalization factor (against the valid pixel range)!,
         // e.g. 0..1 rescaled against 12 bit range (255 to 4095, factor = 15/4095)
         // or 0..1 on 16 bit (65535) float range (0..65535 hence factor = 1).
         double normalization = 1.0 / (this.componentHighValue - this.componentLowValue);

         float numberValues = 0.0f;
         for (int i = 0; i < componentDataLenght; i++)
         {
            float[] componentData = histogram.ComponentData[i];
            for (int j = 0; j < length; j++)
            {
               numberValues += componentData[j];
            }
         }

         double normalizedLow = normalization * (histogram.MinComponentValueWithNonZeroFrequency - this.componentLowValue);
         double normalizedHigh = normalization * (histogram.MaxComponentValueWithNonZeroFrequency - this.componentLowValue);

         // factor = number of bins / range in px
         // factor in Histogram: valueCategory = (int)(Factor * componentValue - Offset)
         double factor = (histogram.RangeHigh - histogram.RangeLow) / length;
         // The scan starts one bin below the lowest occupied bin and is clamped to 0, so empty
         // leading bins are skipped without missing the first occupied one.
         int lowBitMin = (int)Math.Max(0, ((histogram.MinComponentValueWithNonZeroFrequency * normalization) - histogram.RangeLow) / factor - 1);
         // Clamped to 255, so the scan assumes 256 bins; a histogram with fewer bins would index
         // past its end here.
         int highBitMax = (int)Math.Min(255, ((histogram.MaxComponentValueWithNonZeroFrequency * normalization) - histogram.RangeLow) / factor + 1);
         float summedValuesLeft = 0.0f;
         float summedValuesRight = 0.0f;

         double newLow = this.Low;
         double newHigh = this.High;
         if (componentDataLenght == 1)
         {
            float[] componentData = histogram.ComponentData[0];
            if (lowThreshold != 0)
            {
               // Absolute count to cut at the low end, e.g. 2 percent of 10000 values gives 200.
               double numberValueBits = lowThreshold * numberValues;
               for (int i = lowBitMin; i < length; i++)
               {
                  summedValuesLeft += componentData[i];
                  // The check on lowBit keeps only the first bin that crosses the cut; if no bin
                  // crosses it, lowBit stays at length - 1.
                  if (summedValuesLeft > numberValueBits && i < lowBit)
                  {
                     lowBit = i;
                     break;
                  }
               }

               // Start of the crossing bin. The code below moves it right by the fraction of that
               // bin still needed to reach the cut, e.g. needing 30 of 60 values moves it half a
               // bin.
               newLow = histogram.RangeLow + (factor * (lowBit));
               if (componentData[lowBit] != 0)
               {
                  double numberValuesTmp = summedValuesLeft - componentData[lowBit];
                  double moveValues = (numberValueBits - numberValuesTmp) / componentData[lowBit];
                  // When the bin starts below the lowest value actually present, the move is
                  // measured from that lowest value and over the part of the bin above it, so Low
                  // is not placed where there is no data.
                  if (newLow < normalizedLow)
                  {
                     // Part of the bin above the data minimum; Math.Max keeps it from going
                     // negative when the minimum lies beyond the bin.
                     double moveComponentBits = Math.Max(0, factor - (normalizedLow - newLow));
                     newLow = (moveValues * moveComponentBits) + normalizedLow;
                  }
                  else
                  {
                     newLow = newLow + (moveValues * factor);
                  }
               }
            }
            else
            {
               // A zero low threshold cuts nothing, so Low is placed at the smallest value that
               // occurs.
               newLow = normalizedLow;
            }

            if (highThreshold != 0)
            {
               double numberValueBits = highThreshold * numberValues;
               // The same cut taken from the top, scanning down from the highest occupied bin.
               for (int i = highBitMax; i >= 0; i--)
               {
                  summedValuesRight += componentData[i];
                  if (summedValuesRight > numberValueBits && i > highBit)
                  {
                     highBit = i;
                     break;
                  }
               }

               // The upper edge of the crossing bin, which is why highBit + 1 is used. It is then
               // pulled left by the fraction of that bin still needed.
               newHigh = histogram.RangeLow + (factor * (highBit + 1));
               if (componentData[highBit] != 0)
               {
                  double numberValuesTmp = summedValuesRight - componentData[highBit];
                  double moveValues = (numberValueBits - numberValuesTmp) / componentData[highBit];
                  if (newHigh > normalizedHigh)
                  {
                     double moveComponentBits = Math.Max(0, factor - (newHigh - normalizedHigh));
                     newHigh = normalizedHigh - (moveValues * moveComponentBits);
                  }
                  else
                  {
                     newHigh = newHigh - (moveValues * factor);
                  }
               }
            }
            else
            {
               // A zero high threshold cuts nothing, so High is placed at the largest value that
               // occurs.
               newHigh = normalizedHigh;
            }
         }
         else
         {
            // With several components, each bin's counts are added across all components before
            // the same cut is applied.
            float summedValues = 0.0f;
            if (lowThreshold != 0)
            {
               double numberValueBits = lowThreshold * numberValues;
               for (int j = lowBitMin; j < length; j++)
               {
                  summedValues = 0.0f;
                  for (int i = 0; i < componentDataLenght; i++)
                  {
                     summedValues += histogram.ComponentData[i][j];
                  }

                  summedValuesLeft += summedValues;
                  if (summedValuesLeft > numberValueBits && j < lowBit)
                  {
                     lowBit = j;
                     break;
                  }
               }

               newLow = histogram.RangeLow + (factor * (lowBit));
               // summedValues holds the combined count of the bin where the scan stopped, which
               // plays the part of componentData[lowBit] in the single-component branch.
               if (summedValues != 0)
               {
                  double numberValuesTmp = summedValuesLeft - summedValues;
                  double moveValues = (numberValueBits - numberValuesTmp) / summedValues;
                  if (newLow < normalizedLow)
                  {
                     double moveComponentBits = Math.Max(0, factor - (normalizedLow - newLow));
                     newLow = (moveValues * moveComponentBits) + normalizedLow;
                  }
                  else
                  {
                     newLow = newLow + (moveValues * factor);
                  }
               }
            }
            else
            {
               newLow = normalizedLow;
            }

            if (highThreshold != 0)
            {
               double numberValueBits = highThreshold * numberValues;
               for (int j = highBitMax; j >= 0; j--)
               {
                  summedValues = 0.0f;
                  for (int i = 0; i < componentDataLenght; i++)
                  {
                     summedValues += histogram.ComponentData[i][j];
                  }

                  summedValuesRight += summedValues;
                  if (summedValuesRight > numberValueBits && j > highBit)
                  {
                     highBit = j;
                     break;
                  }
               }

               newHigh = histogram.RangeLow + (factor * (highBit + 1));
               if (summedValues != 0)
               {
                  double numberValuesTmp = summedValuesRight - summedValues;
                  double moveValues = (numberValueBits - numberValuesTmp) / summedValues;
                  if (newHigh > normalizedHigh)
                  {
                     double moveComponentBits = Math.Max(0, factor - (newHigh - normalizedHigh));
                     newHigh = normalizedHigh - (moveValues * moveComponentBits);
                  }
                  else
                  {
                     newHigh = newHigh - (moveValues * factor);
                  }
               }
            }
            else
            {
               newHigh = normalizedHigh;
            }
         }

         // Low is set before High, and each setter raises its own change notifications and resyncs
         // brightness and contrast.
         this.Low = newLow;
         this.High = newHigh;
      }

      /// <summary>
      /// Sets low and high to take the whole dynamic range of the data source.
      /// </summary>
      public void SetMinMax()
      {
         SetMinMax(false);
      }

      /// <summary>
      /// Sets low and high to take the whole dynamic range of the data source.
      /// </summary>
      /// <param name="keepMinLowMaxHigh">If this flag is set then the current Low and High values are kept to be expanded only.</param>
      public void SetMinMax(bool keepMinLowMaxHigh)
      {
         double componentValueDelta = this.componentHighValue - this.componentLowValue;
         // Nothing changes without an image or when the component range is empty or inverted.
         if (componentValueDelta > 0 && this.currentImageAccessor != null)
         {
            double normalization = 1.0 / componentValueDelta;
            double newLow = normalization * (this.FullRangeHistogram.MinComponentValueWithNonZeroFrequency - this.componentLowValue);
            // Reading FullRangeHistogram on the line before ensures this field is populated.
            double newHigh = normalization * (this.fullRangeHistogram.MaxComponentValueWithNonZeroFrequency - this.componentLowValue);

            if (keepMinLowMaxHigh)
            {
               this.Low = Math.Min(this.Low, newLow);
               this.High = Math.Max(this.High, newHigh);
            }
            else
            {
               this.Low = newLow;
               this.High = newHigh;
            }
         }
      }

      /// <summary>
      /// Sets the data mapping mid point to 0.45.
      /// </summary>
      public void SetGamma045()
      {
         this.Gamma = 0.45;
      }

      /// <summary>
      /// Sets the data mapping mid point to 1.0.
      /// </summary>
      public void SetGamma1()
      {
         this.Gamma = 1.0;
      }

      /// <summary>
      /// Sets the data mapping mode to linear.
      /// </summary>
      /// <remarks>
      /// Get the same result as with Reset which does not alter the low/high settings.
      /// </remarks>
      public void SetLinear()
      {
         this.Gamma = 1.0;

         // clear spline mode
         this.SplinePoints = null;
      }

      /// <summary>
      /// Sets the lower best fit threshold.
      /// </summary>
      /// <param name="threshold">The threshold (0 .. 100%).</param>
      /// <see cref="LowerBestFitThreshold" />
      public void SetLowerBestFitThreshold(double threshold)
      {
         // Unlike the property setter, this does not re-run best fit, so loading settings does not
         // change Low and High.
         this.lowerBestFitThreshold = threshold;
         OnPropertyChanged("LowerBestFitThreshold");
      }

      /// <summary>
      /// Sets the upper best fit threshold.
      /// </summary>
      /// <param name="threshold">The threshold (0 .. 100%).</param>
      /// <see cref="UpperBestFitThreshold" />
      public void SetUpperBestFitThreshold(double threshold)
      {
         this.upperBestFitThreshold = threshold;
         OnPropertyChanged("UpperBestFitThreshold");
      }

      /// <summary>
      /// Sets the auto apply mode used when <see cref="IsAutoApplyEnabled" /> is set.
      /// </summary>
      /// <param name="mappingMode">The auto apply mapping mode.</param>
      public void SetAutoApplyMode(AutoMappingMode mappingMode)
      {
         // Unlike the property setter, this does not apply the mode right away.
         this.autoApplyMode = mappingMode;
         OnPropertyChanged("AutoApplyMode");
      }

      /// <summary>
      /// Sets the original data transformation table.
      /// </summary>
      /// <param name="table">The table to set.</param>
      /// <remarks>1024 entries for a data type with range from 0 to 1024.</remarks>
      public void SetTransformationTable(object table)
      {
         this.transformationTable = table;
      }

      /// <summary>
      /// Gets the transformation lookup table from 8 bit data to a 8 bit color depth.
      /// </summary>
      /// <returns>The 256 entry lookup table reflects <see cref="Low" /> and <see cref="High" /> and <see cref="Gamma" />.</returns>
      public byte[] GetByteToByteTransformationTable()
      {
         // try to return pre computed table
         if (this.transformationTable is byte[])
         {
            return this.transformationTable as byte[];
         }

         // use some caching for repeated queries
         return Gray8TransformationTableCache.Instance.GetItem(this.low, this.high, this.gamma).Values;
      }

      /// <summary>
      /// Gets the transformation lookup table from 16 bit data to 16 bit data.
      /// </summary>
      /// <returns>The lookup table reflects <see cref="Low" /> and <see cref="High" /> and <see cref="Gamma" />.</returns>
      public ushort[] GetU16ToU16TransformationTable()
      {
         // try to return pre computed table
         if (this.transformationTable is ushort[])
         {
            return this.transformationTable as ushort[];
         }

         // use some caching for repeated queries
         return Gray16TransformationTableCache.Instance.GetItem(this.low, this.high, this.gamma).Values;
      }

      /// <summary>
      /// Initializes the ranges from bit count information and pixel type information.
      /// </summary>
      /// <param name="acquisitionBitDepth">The bit depth of the acquisition.</param>
      /// <param name="pixelType">The pixel type for typical grey format determination.</param>
      public void InitializeRange(int acquisitionBitDepth, PixelType pixelType)
      {
         if (PixelHelper.GetIsInteger(pixelType))
         {
            // Only integer pixel types set the range; for float data the range comes from the
            // histogram when it is created.
            this.ComponentHighValue = GetComponentHighValue(PixelHelper.GetComponentBitCount(pixelType));
            this.MaxRangeHigh = GetMaxRangeHigh(acquisitionBitDepth, this.componentHighValue);
            this.AcquisitionBitDepth = acquisitionBitDepth;
            this.pixelType = pixelType;
         }
      }

      /// <summary>
      /// Initializes the ranges from bit count information.
      /// </summary>
      /// <param name="acquisitionBitDepth">The bit depth of the acquisition.</param>
      public void InitializeRange(int acquisitionBitDepth)
      {
         this.ComponentHighValue = GetComponentHighValue(acquisitionBitDepth);
         this.MaxRangeHigh = GetMaxRangeHigh(acquisitionBitDepth, this.componentHighValue);
         this.AcquisitionBitDepth = acquisitionBitDepth;
      }

      /// <summary>
      /// Loads from XML.
      /// </summary>
      /// <param name="st">The storage.</param>
      public void LoadFromXml(IXStorage st)
      {
         // values may be stored as attributes or as elements
         if (st.HasAttribute("High"))
         {
            this.Low = st.GetAttributeValue("Low", this.low);
            this.High = st.GetAttributeValue("High", this.high);
            this.Gamma = st.GetAttributeValue("Gamma", this.gamma);
         }
         else
         {
            this.Low = st.GetElementValue("Low", this.low);
            this.High = st.GetElementValue("High", this.high);
            this.Gamma = st.GetElementValue("Gamma", this.gamma);
         }

         double lowerBestFitThreshold = st.GetElementValue("LowerBestFitThreshold", DefaultLowerBestFitThreshold);
         this.SetLowerBestFitThreshold(lowerBestFitThreshold);

         double upperBestFitThreshold = st.GetElementValue("UpperBestFitThreshold", DefaultUpperBestFitThreshold);
         this.SetUpperBestFitThreshold(upperBestFitThreshold);

         string mappingMode = st.GetElementValue("AutoApplyMode", AutoMappingMode.MinMax.ToString());
         AutoMappingMode autoMappingMode = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<AutoMappingMode>(mappingMode, AutoMappingMode.MinMax);
         this.SetAutoApplyMode(autoMappingMode);

         // Set through the property after thresholds and mode are in place, so enabling auto apply
         // uses the loaded settings.
         this.IsAutoApplyEnabled = st.GetElementValue("IsAutoApplyEnabled", this.isAutoApplyEnabled);

         this.AcquisitionBitDepth = st.GetElementValue("BitCountRange", this.acquisitionBitDepth);

         string mode = st.GetElementValue("Mode", string.Empty);
         if (mode == "Spline")
         {
            // Typed null picks the PointCollection overload of the converter and acts as the
            // fallback for an empty or unreadable string.
            System.Windows.Media.PointCollection nullPointCollection = null;
            string splinePoints = st.GetElementValue("Points", string.Empty);
            this.SetSplinePoints(Zenlelio.Micro.Utilities.PropertyConverter.GetPointCollectionFromInvariantString(splinePoints, nullPointCollection));
            this.OnPropertyChanged("SplinePoints");
            // Points are set before spline mode is turned on, so the table is built from the
            // loaded points.
            this.IsSplineMode = true;
         }
         else if (mode == "Ramp")
         {
            this.rampPoints = st.GetElement("Points");
         }

         this.LoadFromXmlCore(st);
      }

      /// <summary>
      /// Saves to XML.
      /// </summary>
      /// <param name="st">The storage.</param>
      public void SaveToXml(IXStorage st)
      {
         // Only values that differ from their defaults are written; LoadFromXml falls back to
         // current or default values for missing entries.
         if (this.low != DefaultLow)
         {
            st.SetElementValue("Low", this.low);
         }

         if (this.high != DefaultHigh)
         {
            st.SetElementValue("High", this.high);
         }

         if (this.gamma != DefaultGamma)
         {
            st.SetElementValue("Gamma", this.gamma);
         }

         if (this.isAutoApplyEnabled != false)
         {
            st.SetElementValue("IsAutoApplyEnabled", this.isAutoApplyEnabled);
         }

         if (this.autoApplyMode != DefaultAutoMode)
         {
            st.SetElementValue("AutoApplyMode", this.autoApplyMode.ToString());
         }

         if (this.lowerBestFitThreshold != DefaultLowerBestFitThreshold)
         {
            st.SetElementValue("LowerBestFitThreshold", this.lowerBestFitThreshold);
         }

         if (this.upperBestFitThreshold != DefaultUpperBestFitThreshold)
         {
            st.SetElementValue("UpperBestFitThreshold", this.upperBestFitThreshold);
         }

         if (this.acquisitionBitDepth != 0)
         {
            st.SetElementValue("BitCountRange", this.acquisitionBitDepth);
         }

         if (this.isSplineMode)
         {
            st.SetElementValue("Mode", "Spline");
            if (this.splinePoints != null && this.splinePoints.Count > 0)
            {
               st.SetElementValue("Points", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromPointCollection(this.splinePoints));
            }
         }
         else if (this.rampPoints != null)
         {
            st.SetElementValue("Mode", "Ramp");
            st.SetElement(this.rampPoints);
         }

         this.SaveToXmlCore(st);
      }

      /// <summary>
      /// Gets the histogram for reference subset.
      /// </summary>
      /// <param name="referenceSubset">The reference subset of the data.</param>
      /// <param name="document">The image document.</param>
      /// <returns>A histogram containing all data depending on the subset information given.</returns>
      public ChannelHistogram GetHistogramForReferenceSubset(ReferenceDimensionalitySubset referenceSubset, ImageDocument document)
      {
         if (this.currentImageAccessor == null || document == null)
         {
            return null;
         }

         ImageDimension[] referenceDimensions = null;

         // consider all information even if image depth is larger otherwise
         SubsetBounds subBounds = GetImageAccessorForHistogram(this.currentImageAccessor).Bounds.Clone();
         switch (referenceSubset)
         {
            case ReferenceDimensionalitySubset.AllT:
               // Cached results are reused until InvalidateHistogram clears them.
               if (this.histogramForAllT == null)
               {
                  referenceDimensions = new ImageDimension[] { ImageDimension.T };
                  subBounds.StartT = document.Bounds.StartT;
                  subBounds.SizeT = document.Bounds.SizeT;
                  this.histogramForAllT = CreateHistogramForReferenceDimensions(referenceDimensions, subBounds, document);
               }

               return this.histogramForAllT;
            case ReferenceDimensionalitySubset.AllZ:
               if (this.histogramForAllZ == null)
               {
                  referenceDimensions = new ImageDimension[] { ImageDimension.Z };
                  subBounds.StartZ = document.Bounds.StartZ;
                  subBounds.SizeZ = document.Bounds.SizeZ;
                  this.histogramForAllZ = CreateHistogramForReferenceDimensions(referenceDimensions, subBounds, document);
               }

               return this.histogramForAllZ;
            case ReferenceDimensionalitySubset.AllTAndZ:
               if (this.histogramForAllTAndZ == null)
               {
                  referenceDimensions = new ImageDimension[] { ImageDimension.T, ImageDimension.Z };
                  subBounds.StartT = document.Bounds.StartT;
                  subBounds.SizeT = document.Bounds.SizeT;
                  subBounds.StartZ = document.Bounds.StartZ;
                  subBounds.SizeZ = document.Bounds.SizeZ;
                  this.histogramForAllTAndZ = CreateHistogramForReferenceDimensions(referenceDimensions, subBounds, document);
               }

               return this.histogramForAllTAndZ;
            case ReferenceDimensionalitySubset.Current2D:
               return this.FullRangeHistogram;
            default:
               System.Diagnostics.Debug.Fail("Invalid dimensionality");
               return null;
         }
      }

      /// <summary>
      /// Clones this instance.
      /// </summary>
      /// <returns>New instance with same values in member variables.</returns>
      public DataMapping Clone()
      {
         DataMapping newMapping = new DataMapping();
         this.CopyDataMappingFieldsTo(newMapping);
         return newMapping;
      }

      /// <summary>
      /// Adjusts low and high values to improve visualization using full bit depth of new pixel type
      /// for old pixel data (e.g. 12 to 16).
      /// </summary>
      /// <param name="newComponentBitCount">New bit count of pixel component.</param>
      /// <param name="newPixelType">New pixel type.</param>
      public void AdjustLowAndHigh(int newComponentBitCount, PixelType newPixelType)
      {
         AdjustLowAndHigh(newComponentBitCount, newPixelType, false);       
      }

      /// <summary>
      /// Adjusts low and high values to improve visualization using full bit depth of new pixel type
      /// for old pixel data (e.g. 12 to 16).
      /// </summary>
      /// <param name="componentBitCount">New bit count of pixel component.</param>
      /// <param name="pixelType">New pixel type.</param>
      /// <param name="invert">If set to <c>true</c> the adjustment is done from the new to the current values.</param>
      public void AdjustLowAndHigh(int componentBitCount, PixelType pixelType, bool invert)
      {
         if (!PixelHelper.GetIsInteger(pixelType))
         {
            return;
         }

         int newComponentBitCount = componentBitCount;
         PixelType newPixelType = pixelType;
         int oldComponentBitCount = this.AcquisitionBitDepth;
         PixelType oldPixelType = this.pixelType;

         // A depth above 8 bits stored in an 8-bit-or-smaller type is treated as Gray16 for the
         // comparison and scaling below.
         if (oldComponentBitCount > 8 && PixelHelper.GetComponentBitCount(oldPixelType) <= 8)
         {
            oldPixelType = Imaging.PixelType.Gray16;
         }

         if (oldComponentBitCount == newComponentBitCount && oldPixelType == newPixelType)
         {
            return;
         }

         // Invert swaps source and target, so the same call can undo a previous adjustment.
         if (invert)
         {
            newComponentBitCount = oldComponentBitCount;
            newPixelType = oldPixelType;

            oldComponentBitCount = componentBitCount;
            oldPixelType = pixelType;
         }

         double newMax = GetComponentHighValue(PixelHelper.GetComponentBitCount(oldPixelType));
         double oldMax = GetComponentHighValue(PixelHelper.GetComponentBitCount(newPixelType));

         // Low and High are rescaled so the same component values keep their display position,
         // e.g. 12-bit data in a Gray16 range moved to 16 bit multiplies them by 65536/4096 = 16
         // overall.
         double oldFactor = (newMax + 1) / (1L << oldComponentBitCount);
         double newFactor = (1L << newComponentBitCount) / (oldMax + 1);
         double factor = oldFactor * newFactor;

         this.High *= factor;
         this.Low *= factor;
      }

      #endregion

      #region Methods

      internal void CopyDataMappingFieldsTo(DataMapping other)
      {
         other.low = this.low;
         other.high = this.high;
         other.gamma = this.gamma;
         other.lowerBestFitThreshold = this.lowerBestFitThreshold;
         other.upperBestFitThreshold = this.upperBestFitThreshold;
         other.autoApplyMode = this.autoApplyMode;
         other.isAutoApplyEnabled = this.isAutoApplyEnabled;
         other.componentLowValue = this.componentLowValue;
         other.componentHighValue = this.componentHighValue;
         other.acquisitionBitDepth = this.acquisitionBitDepth;
         other.pixelType = this.pixelType;
         other.histogramRangeLow = this.histogramRangeLow;
         other.histogramRangeHigh = this.histogramRangeHigh;
         other.maxRangeHigh = this.maxRangeHigh;
         other.isSplineMode = this.isSplineMode;
         other.factor = this.factor;
         other.offset = this.offset;
         other.pixelComponent = this.pixelComponent;
         other.minComponentValueWithNonZeroFrequency = this.minComponentValueWithNonZeroFrequency;
         other.maxComponentValueWithNonZeroFrequency = this.maxComponentValueWithNonZeroFrequency;
         // Brightness and contrast are derived from the copied Low and High rather than copied, so
         // they always match them.
         other.SynchronizeBrightnessAndContrast();
         if (this.splinePoints != null)
         {
            // The clone gets its own point collection, so the two mappings do not share one
            // instance.
            other.splinePoints = this.splinePoints.Clone();
         }
         else
         {
            other.splinePoints = null;
         }

         // Histograms are not copied; the clone has to be given its own accessor before histograms
         // are meaningful.
         other.histogramValid = false;
         other.fullRangeHistogramValid = false;
      }

      /// <summary>
      /// Saves to XML core.
      /// </summary>
      /// <param name="st">The storage.</param>
      protected virtual void SaveToXmlCore(IXStorage st)
      {
      }

      /// <summary>
      /// Loads from XML core.
      /// </summary>
      /// <param name="st">The storage.</param>
      protected virtual void LoadFromXmlCore(IXStorage st)
      {
      }

      /// <summary>
      /// Resets to linear instant mapping.
      /// </summary>
      protected virtual void ResetCore()
      {
      }

      private static double GetComponentHighValue(int maximumAvailableBitCount)
      {
         double componentHighValue = 255;
         // Above 16 bits the range is that of a 32-bit unsigned value; 9 to 16 bits use 65535;
         // anything else, including 0, uses 255.
         if (maximumAvailableBitCount > 16)
         {
            componentHighValue = uint.MaxValue;
         }
         else if (maximumAvailableBitCount > 8)
         {
            componentHighValue = 65535;
         }

         return componentHighValue;
      }

      private static double GetMaxRangeHigh(int componentBitCount, double componentHighValue)
      {
         // Fraction of the container range the acquisition can reach, e.g. 12 bit in a 16-bit
         // container gives 4096/65536 = 0.0625.
         return (1L << componentBitCount) / (componentHighValue + 1);
      }

      private void SynchronizeBrightnessAndContrast()
      {
         // Offset of the Low..High center from 0.5, e.g. Low 0.2 and High 0.6 give a center of 0.4
         // and mid -0.1, which becomes brightness +10.
         double mid = this.Low - 0.5 + ((this.High - this.Low) / 2);
         double factor;
         // Equal Low and High would divide by zero, so a fixed factor of 1000 stands in.
         if (this.High == this.Low)
         {
            // High == Low only with unitialized data mapping
            factor = 1000;
         }
         else
         {
            factor = 1.0 / (this.High - this.Low);
         }

         double newBrightness = -1 * mid * 100;

         double newContrast;
         // The factor is the inverse window width. Widths above 1 map linearly to contrast
         // 0..-100, and narrower windows give (factor - 1)*10, e.g. width 0.5 gives factor 2 and
         // contrast 10.
         if (factor == 1)
         {
            newContrast = 0;
         }
         else if (factor < 1)
         {
            newContrast = -1 * (1 - factor) * 100;
         }
         else
         {
            newContrast = (factor - 1) * 10;
         }

         this.brightness = newBrightness;
         this.contrast = newContrast;
      }

      private void SynchronizeLowAndHigh()
      {
         double contrast = this.contrast;

         // common algorithms (e.g. Photoshop using values 0 ... 100)
         if (contrast == 0)
         {
            // use verry low value instead factor = 1;
            contrast = 0.000001;
         }

         double factor;
         if (contrast == 0)
         {
            factor = 1;
         }
         else if (contrast < 0)
         {
            // Inverse of the negative branch of SynchronizeBrightnessAndContrast, e.g. contrast
            // -50 gives factor 0.5, a window of width 2.
            factor = 1 + (contrast / 100);
         }
         else
         {
            // Inverse of the (factor - 1)*10 branch, so Low/High and Brightness/Contrast
            // round-trip for positive contrast.
            factor = (contrast / 10) + 1;
         }

         double translation = -1 * this.brightness / 100;
         // The window is centered on 0.5 - brightness/100 with width 1/factor, e.g. brightness 0
         // and factor 2 give Low 0.25 and High 0.75.
         double newLow = 0.5 + translation - (0.5 / factor);
         double newHigh = translation + (0.5 * (1 + (1 / factor)));
         // Fields are written directly so the Low and High setters do not call back into
         // SynchronizeBrightnessAndContrast.
         this.low = newLow;
         this.high = newHigh;
      }

      private ChannelHistogram CreateHistogram(double rangeLow, double rangeHigh)
      {
         ChannelHistogram newHistogram = new ChannelHistogram();
         newHistogram.MaxRangeHigh = this.maxRangeHigh;
         var accessor = GetImageAccessorForHistogram(this.currentImageAccessor);
         newHistogram.Update(accessor, rangeLow, rangeHigh, this.componentLowValue, this.componentHighValue);

         if (accessor != null)
         {
            // For float data the component range follows the actual data min and max; the setters
            // invalidate histograms again.
            if (newHistogram.IsFloat)
            {
               if (this.componentHighValue != newHistogram.MaxComponentValueWithNonZeroFrequency)
               {
                  this.ComponentHighValue = newHistogram.MaxComponentValueWithNonZeroFrequency;
               }

               if (this.componentLowValue != newHistogram.MinComponentValueWithNonZeroFrequency)
               {
                  this.ComponentLowValue = newHistogram.MinComponentValueWithNonZeroFrequency;
               }
            }

            this.histogramValid = true;
         }

         return newHistogram;
      }

      private void CreateMappingTableForSplinePoints()
      {
         Zenlelio.Micro.Diagnostics.TimingSection timing = new Zenlelio.Micro.Diagnostics.TimingSection(this, 1, "Spline..");

         // Using Min and Max would be better but requires mapping tables
         // Here we use the text points instead.
         double newLow = this.LowValue;
         // factor is the inverse window width, e.g. Low 0.2 and High 0.6 give 2.5.
         double factor = 1;
         float newRangeDelta = (float)(this.High - this.Low);
         if (newRangeDelta != 0)
         {
            factor = 1.0f / newRangeDelta;
         }

         object initMappingTable = null;

         // Reading Histogram here can build it, so this call may compute a histogram first.
         if (this.componentHighValue == 255 /* 8 bit */ && (this.Histogram.IsFloat == false))
         {
            int maxPixelValue = ((int)this.componentHighValue) + 1;
            byte[] initMappingTable8 = new byte[maxPixelValue];

            int lowBit = (int)(this.Low * this.componentHighValue + 0.5f);
            lowBit = (int)Math.Min(Math.Max(lowBit, 0), this.componentHighValue);
            int highBit = (int)(this.High * this.componentHighValue + 0.5f);
            highBit = (int)Math.Min(Math.Max(highBit, 0), this.componentHighValue);

            // clipped out in transformation
            for (int i = 0; i <= lowBit; i++)
            {
               initMappingTable8[i] = 0;
            }

            for (int i = highBit; i < maxPixelValue; i++)
            {
               initMappingTable8[i] = (byte)this.componentHighValue;
            }

            if (this.splinePoints == null || this.splinePoints.Count == 0)
            {
               // create init mapping for (128 bins or 4095 source values)
               for (int i = lowBit + 1; i < highBit; i++)
               {
                  // newLow is in component units while factor is per normalized unit, so this
                  // value depends on the span between Low and High.
                  double val = factor * (i - newLow);
                  if (val > this.componentHighValue)
                  {
                     val = this.componentHighValue;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  initMappingTable8[i] = (byte)(val + 0.5);
               }
            }
            else
            {
               // create init mapping for 255, 127, 63 spline
               double[][] splineCoefficients = Zenlelio.Micro.Algorithm.Spline.GetSplineCoefficients(this.splinePoints, true);

               if (this.componentHighValue != 0)
               {
                  // normalize
                  factor = factor / this.componentHighValue;
               }

               for (int i = lowBit + 1; i < highBit; i++)
               {
                  // normalized to 1.0
                  double normalizedSourceValue = factor * (i - newLow);

                  // normalized to 1.0
                  double normalizedValue = Zenlelio.Micro.Algorithm.Spline.CalculateNormalizedSplineValue(normalizedSourceValue, splineCoefficients, this.splinePoints);

                  // normalized to bit range
                  double val = normalizedValue * this.componentHighValue;

                  if (val > this.componentHighValue)
                  {
                     val = this.componentHighValue;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  initMappingTable8[i] = (byte)(val + 0.5);
               }
            }

            initMappingTable = initMappingTable8;
         }
         else if (this.componentHighValue == 65535 /* 16 bit */ && this.Histogram.IsFloat == false)
         {
            int maxPixelValue = ((int)this.componentHighValue) + 1;
            ushort[] newInitMappingTable16 = null;

            ushort[] initMappingTable16 = this.transformationTable as ushort[];
            // An existing 16-bit table of the right size is reused instead of allocating 65536
            // entries again.
            if (initMappingTable16 != null && initMappingTable16.Length == maxPixelValue)
            {
               newInitMappingTable16 = initMappingTable16;    
            }
            else
            {
               newInitMappingTable16 = new ushort[maxPixelValue];
            }

            int lowBit = (int)(this.Low * this.componentHighValue + 0.5f);
            lowBit = (int)Math.Min(Math.Max(lowBit, 0), this.componentHighValue);
            int highBit = (int)(this.High * this.componentHighValue + 0.5f);
            highBit = (int)Math.Min(Math.Max(highBit, 0), this.componentHighValue);

            // clipped out in transformation
            for (int i = 0; i <= lowBit; i++)
            {
               newInitMappingTable16[i] = 0;
            }

            ushort value = (ushort)this.componentHighValue;
            for (int i = highBit; i < maxPixelValue; i++)
            {
               newInitMappingTable16[i] = value;
            }

            if (this.splinePoints == null || this.splinePoints.Count == 0)
            {
               // create init mapping for (128 bins or 4095 source values)
               for (int i = lowBit + 1; i < highBit; i++)
               {
                  double val = factor * (i - newLow);
                  if (val > this.componentHighValue)
                  {
                     val = this.componentHighValue;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  newInitMappingTable16[i] = (ushort)(val + 0.5);
               }
            }
            else
            {
               // create init mapping for 255, 127, 63 spline
               double[][] splineCoefficients = Zenlelio.Micro.Algorithm.Spline.GetSplineCoefficients(this.splinePoints, true);

               if (this.componentHighValue != 0)
               {
                  // normalize
                  factor = factor / this.componentHighValue;
               }

               // Single precision is used in the 16-bit loop, which can run up to 65534 times.
               float fLowValue = (float)newLow;
               float fFactor = (float)factor;
               float fComponentHighValue = (float)this.componentHighValue;

               for (int i = lowBit + 1; i < highBit; i++)
               {
                  float normalizedSourceValue = fFactor * (i - fLowValue);

                  // normalized to 1.0
                  float normalizedValue = (float)Zenlelio.Micro.Algorithm.Spline.CalculateNormalizedSplineValue(normalizedSourceValue, splineCoefficients, this.splinePoints);

                  // normalized to bit range
                  float val = normalizedValue * fComponentHighValue;

                  if (val > fComponentHighValue)
                  {
                     val = fComponentHighValue;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  newInitMappingTable16[i] = (ushort)(val + 0.5);
               }
            }

            initMappingTable = newInitMappingTable16;
         }
         else
         {
            // normalized version
            byte[] initMappingTable8 = new byte[BinCount];

            // full range count bins
            float factorNormalizedBitRange = 1.0f / (float)(this.maxComponentValueWithNonZeroFrequency - this.minComponentValueWithNonZeroFrequency);
            float newLowValue = (float)(this.LowValue - this.minComponentValueWithNonZeroFrequency) * factorNormalizedBitRange;
            float newHighValue = (float)(this.HighValue - this.minComponentValueWithNonZeroFrequency) * factorNormalizedBitRange;

            // factor is 1/range of the normalized low and high values
            factor = 1 / (newHighValue - newLowValue);

            // Level of precision
            int lowBit = 0;
            int highBit = BinCount - 1;

            // full range 0 to 1 normalized
            // clipped out in transformation
            for (int i = 0; i < BinCount; i++)
            {
               // Bin centers at or below the normalized Low are black; lowBit becomes the first
               // bin above it.
               if ((i + 0.5) * 1.0 / BinCount <= newLowValue)
               {
                  initMappingTable8[i] = 0;
               }
               else
               {
                  lowBit = i;
                  break;
               }
            }

            for (int i = BinCount - 1; i >= 0; i--)
            {
               if ((i + 0.5) * 1.0 / BinCount >= newHighValue)
               {
                  initMappingTable8[i] = byte.MaxValue;
               }
               else
               {
                  highBit = i;
                  break;
               }
            }

            if (this.splinePoints == null || this.splinePoints.Count == 0)
            {
               // create init mapping for (128 bins or 4095 source values)
               float newNewLowValue = 255.0f * newLowValue;
               for (int i = lowBit; i <= highBit; i++)
               {
                  double val = factor * ((i + 0.5) - newNewLowValue);
                  if (val > 255)
                  {
                     val = 255;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  initMappingTable8[i] = (byte)(val + 0.5);
               }
            }
            else
            {
               // create init mapping for 255, 127, 63 spline
               double[][] splineCoefficients = Zenlelio.Micro.Algorithm.Spline.GetSplineCoefficients(this.splinePoints, true);

               // Bin width and origin are expressed in window-relative units, so each bin center
               // maps to a 0..1 spline input.
               float oneBin = (float)(1.0 / 256.0 * factor);
               float zeroBin = (float)(-newLowValue * factor);

               for (int i = lowBit; i <= highBit; i++)
               {
                  // normalized to 1.0
                  float normalizedSourceValue = (float)((i + 0.5) * oneBin) + zeroBin;

                  // normalized to 1.0
                  float normalizedValue = (float)Zenlelio.Micro.Algorithm.Spline.CalculateNormalizedSplineValue(normalizedSourceValue, splineCoefficients, this.splinePoints);

                  // normalized to bit range
                  float val = normalizedValue * 255;

                  if (val > 255)
                  {
                     val = 255;
                  }

                  if (val < 0)
                  {
                     val = 0;
                  }

                  initMappingTable8[i] = (byte)(val + 0.5);
               }
            }

            initMappingTable = initMappingTable8;
         }

         this.SetTransformationTable(initMappingTable);
         timing.Stop();
      }

      private void RealizeAutoApplyMode()
      {
         if (this.currentImageAccessor == null)
         {
            return;
         }

         switch (this.autoApplyMode)
         {
            case AutoMappingMode.BestFit:
               this.SetBestFit();
               break;
            case AutoMappingMode.MinMax:
               this.SetMinMax();
               break;
         }
      }

      private void UpdateMappingForSplinePoints()
      {
         if (this.isSplineMode)
         {
            this.CreateMappingTableForSplinePoints();
            this.SetModified();
         }
      }

      private void SetSplinePoints(System.Windows.Media.PointCollection splinePoints)
      {
         if (splinePoints != null)
         {
            // A frozen copy is stored, so later changes to the caller's collection do not alter
            // the mapping.
            this.splinePoints = splinePoints.GetAsFrozen() as System.Windows.Media.PointCollection;
         }
         else
         {
            this.splinePoints = null;
         }
      }

      /// <summary>
      /// Creates the histogram for a dimensional subset of the document (e.g. C or C and Z).
      /// </summary>
      /// <param name="referenceDimensions">The reference dimension.</param>
      /// <param name="subBounds">The subset bounds.</param>
      /// <param name="document">The image document.</param>
      /// <returns>The new histogram.</returns>
      private ChannelHistogram CreateHistogramForReferenceDimensions(ImageDimension[] referenceDimensions, SubsetBounds subBounds, ImageDocument document)
      {
         ChannelHistogram newHistogram = null;

         if (document != null && referenceDimensions != null)
         {
            ImageAccessorCollection accessors = document.CreateAccessor().Split2d(subBounds, referenceDimensions);
            newHistogram = new ChannelHistogram();

            double rangeLow = 0;
            double rangeHigh = this.maxRangeHigh;
            // The range runs from 0 to MaxRangeHigh so that stack histograms share the scale of a
            // full single plane.
            newHistogram.Update(accessors, rangeLow, rangeHigh, this.componentLowValue, this.componentHighValue, true, true);
         }

         return newHistogram;
      }

      /// <summary>
      /// Gets the range for full histogram.
      /// </summary>
      /// <returns>Tuple of two doubles with min and max value of <see cref="ComponentLowValue"/> and <see cref="ComponentHighValue"/> computed
      /// from normalized values.</returns>
      private Tuple<double, double> GetRangeForFullHistogram()
      {
         // if the current histogram contains additional information given by min and max use it
         double min = 0;
         double max = this.maxRangeHigh;
         ChannelHistogram currentHistogram = this.Histogram;
         if (currentHistogram != null)
         {
            // Min and max are normalized by the component span only, without subtracting
            // ComponentLowValue.
            double normalization = 1.0 / (this.componentHighValue - this.componentLowValue);
            min = currentHistogram.MinComponentValueWithNonZeroFrequency * normalization;
            max = currentHistogram.MaxComponentValueWithNonZeroFrequency * normalization;
         }

         return new Tuple<double, double>(min, max);
      }

      #endregion
   }
}
