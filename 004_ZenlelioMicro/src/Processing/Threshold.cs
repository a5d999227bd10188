/*
 * Segments an image by keeping pixels whose value lies between a lower and an upper limit per
 * channel (B, G and R, or B alone for gray input), and can derive those limits from a histogram by
 * peak, Otsu, three-sigma or triangle rules. ThresholdBase holds the settings and the execution
 * path: InitializeOutputImageDocumentOverride sizes the output document and builds a lookup table
 * into a shared field, and Execute2d then copies the current settings into a Threshold2d
 * primitive, attaches that table and runs it per 2D plane. So output initialization must run
 * before Execute2d for integer inputs. The derived Threshold class exposes the six limits as
 * function properties and keeps slider ranges, steps and visibility in step with the input's pixel
 * type.
 */
using System;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	using System.Linq;
	using System.Windows;
	using CyriTix;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Processing.Components;
	using Zenlelio.Micro.Processing.Numerics;
	using Zenlelio.Micro.Processing.Primitives;
	using Zenlelio.Micro.Processing.Reflection;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;

	/// <summary>
	/// The <see cref="ThresholdBase"/> class is a base class for threshold functions.
	/// </summary>

	public abstract partial class ThresholdBase : ImageProcessingFunction, IDynamicMetadata
	{
		/// <summary>
		/// Side length of the fixed sampling rectangle that GetMinMax passes to the image.
		/// </summary>
		private const int SmallDataSize = 100;
		/// <summary>
		/// A 100-by-100 rectangle anchored at the origin, built once and reused for every GetMinMax
		/// call.
		/// </summary>
		private readonly Int32Rect downSampleRectg = new Int32Rect(0, 0, SmallDataSize, SmallDataSize);

		/// <summary>
		/// Lookup table built by Threshold2d.CreateTable for integer pixel types, or null for
		/// non-integer types; written in InitializeOutputImageDocumentOverride and handed to every
		/// primitive created in Execute2d.
		/// </summary>
		private object table;


		/// <summary>
		/// Registers one input and one output slot, then the three shared options, then applies
		/// their defaults through the properties so the property values match the metadata
		/// defaults.
		/// </summary>
		public ThresholdBase()
		{
			// Reserves slot 0 so that Input and Output can read and write it through GetItemSafe
			// and SetItemSafe.
			this.InputImages.Add(null);
			this.OutputImages.Add(null);

			this.Metadata.Add(new FunctionPropertyMetadata("ProcessTiles", null, false, ShowAllMode.DefaultValue));

			var createBinaryMetaData = new FunctionPropertyMetadata("CreateBinary", "Thresholds_CreateBinary", null, true, ShowAllMode.DefaultValue);
			this.Metadata.Add(createBinaryMetaData);
			// Ids are assigned after Add; the Threshold constructor sets the same values again by
			// name.
			createBinaryMetaData.Id = 10000;
			this.CreateBinary = this.Metadata["CreateBinary"].GetDefaultValue<bool>();


			var invertResultMetaData = new FunctionPropertyMetadata("InvertResult", "Thresholds_InvertResult", null, false, ShowAllMode.DefaultValue);
			this.Metadata.Add(invertResultMetaData);
			invertResultMetaData.Id = 10001;
			this.InvertResult = this.Metadata["InvertResult"].GetDefaultValue<bool>();

			// Goes through the ProcessTiles setter, so the default of false leaves
			// ImageAccessorSplitMode at Plane2d.
			this.ProcessTiles = this.Metadata["ProcessTiles"].GetDefaultValue<bool>();

			// set tile mode
			this.TileMode = Image2dTileMode.Center;

			// Update UI elements
			this.UpdateThresholdBaseUI();
			// Both UI helpers do nothing useful here unless Input is already an ImageDocument;
			// they run again on input changes and on UpdateMetadata.
			this.UpdateProcessingTilesUI();
		}

		#region Input and Output

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public IImage Input
		{
			get
			{
				return this.InputImages.GetItemSafe(0);
			}
			set
			{
				// OnInputChanged, and with it the tile option's visibility, is refreshed only when
				// SetItemSafe returns true.
				if (this.InputImages.SetItemSafe(0, value))
				{
					this.OnInputChanged();
				}
			}
		}

		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public IImage Output
		{
			get
			{
				return this.OutputImages.GetItemSafe(0);
			}
			set
			{
				this.OutputImages.SetItemSafe(0, value);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets or sets the method which is used to calculate the threshold
		/// automatically
		/// </summary>
		public virtual ThresholdingMethod Method{get;set;}

		[FunctionProperty]
		public bool CreateBinary { get; set; }

		/// <summary>
		/// Gets or sets the lower threshold.
		/// </summary>
		public virtual double ThresholdLowB { get; set; }

		/// <summary>
		/// Gets or sets the higher threshold.
		/// </summary>
		public virtual double ThresholdHighB { get; set; }

		/// <summary>
		/// Gets or sets the lower threshold (green).
		/// </summary>
		public virtual double ThresholdLowG { get; set; }

		/// <summary>
		/// Gets or sets the higher threshold (green).
		/// </summary>
		public virtual double ThresholdHighG { get; set; }

		/// <summary>
		/// Gets or sets the lower threshold value.
		/// </summary>
		public virtual double ThresholdLowR { get; set; }

		/// <summary>
		/// Gets or sets the higher threshold value.
		/// </summary>
		public virtual double ThresholdHighR { get; set; }

		[FunctionProperty]
		public bool InvertResult { get; set; }

		/// <summary>
		/// Has no backing field: the value lives in ImageAccessorSplitMode, so reading it back
		/// reports true only while that mode is SelectedSubset.
		/// </summary>
		[FunctionProperty]
		public bool ProcessTiles
		{
			get
			{
				return this.ImageAccessorSplitMode == ImageSubsetSplitMode.SelectedSubset;
			}

			set
			{
				this.ImageAccessorSplitMode = value ? ImageSubsetSplitMode.SelectedSubset : ImageSubsetSplitMode.Plane2d;
			}
		}

		/// <summary>
		/// Picks the most populated bin among the first xValue bins as the lower limit and uses
		/// maximum as the upper one. With a strict greater-than, the first bin wins on a tie. For
		/// example, counts {2, 9, 9, 1} give a lower limit of 1. If xValue is 0, the lower limit
		/// stays 0.
		/// </summary>
		public static void CalculateMaximumPeak(UInt32[] histogram, Int32 xValue, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			Single histogramMax = Single.MinValue;
			thresholdLow = 0;

			for (var index = 0; index < xValue; index++)
			{
				var value = histogram[index];

				if (value > histogramMax)
				{
					histogramMax = value;
					thresholdLow = index;
				}
			}

			thresholdHigh = maximum;
			// The bin index is passed through IpMath.Clip together with the upper limit before it
			// is returned.
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		/// <summary>
		/// Same peak search as the UInt32 overload, reading the counts through a pinned pointer;
		/// xValue must not exceed the array length, since pointer reads are not bounds-checked.
		/// </summary>
		public static unsafe void CalculateMaximumPeak(UInt64[] histogram, Int32 xValue, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			Single histogramMax = Single.MinValue;
			thresholdLow = 0;

			fixed (UInt64* h = histogram)
			{
				for (var index = 0; index < xValue; index++)
				{
					var value = h[index];

					if (value > histogramMax)
					{
						histogramMax = value;
						thresholdLow = index;
					}
				}
			}

			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		// Otsu
		public static unsafe void CalculateOtsu(UInt32[] histogram, Int32 xValue, Double count, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			// WK holds the cumulative class probability up to each bin, UK the cumulative first
			// moment, and Sigma the between-class variance for a split after that bin.
			var WK = new Single[xValue];
			var UK = new Single[xValue];
			var Sigma = new Single[xValue];

			var w0 = 0.0f;
			var mu0 = 0.0f;

			var sum = (Single)count;

			fixed (UInt32* h = histogram)
			{
				for (var index = 0; index < xValue; index++)
				{
					var val = h[index] / sum;

					w0 += val;
					// Bins are weighted as index + 1, but the offset cancels in mu1 * w - UK[u].
					// The chosen bin is therefore the same as with 0-based values.
					mu0 += val * (index + 1);

					WK[index] = w0;
					UK[index] = mu0;
				}
			}

			// Total mean of the whole normalized histogram, used for every candidate split.
			var mu1 = UK[xValue - 1];

			var max = Single.MinValue;

			for (var u = 0; u < xValue; u++)
			{
				var w = WK[u];
				var test = mu1 * w - UK[u];

				// Zero when one class is empty (w is 0 or 1); such splits get a score of 0 instead
				// of a division by zero.
				var test2 = w * (1 - w);

				var bton = 0.0f;

				if (test2 != 0)
				{
					bton = (test * test / test2);
				}
				else
				{
					bton = 0;
				}

				if (bton > max)
				{
					max = bton;
				}

				Sigma[u] = bton;
			}

			// Every bin whose score equals the maximum is averaged with integer division. For
			// example, ties at bins 3 and 4 give 7 / 2 = 3.
			var mean = 0;
			var number = 0;

			for (var index = 0; index < xValue; index++)
			{
				var value = Sigma[index];

				if (value == max)
				{
					mean += index;
					number++;
				}
			}

			// number is 0 only if no score equals max. This happens, for example, when count is 0
			// and every score becomes NaN; the lower limit is then 0.
			thresholdLow = number == 0 ? mean : mean / number;

			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		// Otsu
		public static unsafe void CalculateOtsu(UInt64[] histogram, Int32 xValue, Double count, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			var WK = new Single[xValue];
			var UK = new Single[xValue];
			var Sigma = new Single[xValue];

			var w0 = 0.0f;
			var mu0 = 0.0f;

			var sum = (Single)count;

			fixed (UInt64* h = histogram)
			{
				for (var index = 0; index < xValue; index++)
				{
					var val = h[index] / sum;

					w0 += val;
					mu0 += val * (index + 1);

					WK[index] = w0;
					UK[index] = mu0;
				}
			}

			var mu1 = UK[xValue - 1];

			var max = Single.MinValue;

			for (var u = 0; u < xValue; u++)
			{
				var w = WK[u];
				var test = mu1 * w - UK[u];

				var test2 = w * (1 - w);

				var bton = 0.0f;

				if (test2 != 0)
				{
					bton = (test * test / test2);
				}
				else
				{
					bton = 0;
				}

				if (bton > max)
				{
					max = bton;
				}

				Sigma[u] = bton;
			}

			var mean = 0;
			var number = 0;

			for (var index = 0; index < xValue; index++)
			{
				var value = Sigma[index];

				if (value == max)
				{
					mean += index;
					number++;
				}
			}

			thresholdLow = number == 0 ? mean : mean / number;

			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		/// <summary>
		/// This method calculates the three sigma threshold for a given mean and standard deviation.
		/// </summary>
		public static void CalculateThreeSigma(Double mean, Double std, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			// For example, mean 100 and std 10 give a lower limit of 130, with the upper limit at
			// maximum before clipping.
			thresholdLow = mean + 3 * std;
			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		/// <summary>
		/// Triangle method: it draws a line from the histogram peak to the lowest bin at or after
		/// it. The lower limit is the bin after the peak whose point (index, count) lies farthest
		/// from that line. Counts and bin indices are used in the same units without scaling. If
		/// the peak is the last considered bin, no candidate is tested and the lower limit stays 0.
		/// </summary>
		public static unsafe void CalculateTriangleThreshold(UInt32[] histogram, Int32 xValue, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			var histogramMax = Single.MinValue;
			var histogramMin = Single.MaxValue;

			var startPoint = 0;
			var endPoint = 0;

			thresholdLow = 0;

			fixed (UInt32* h = histogram)
			{
				// Max.
				for (var index = 0; index < xValue; index++)
				{
					var value = h[index];

					if (value > histogramMax)
					{
						histogramMax = value;
						// The strict comparison keeps the first of several equal peaks as the
						// line's start.
						startPoint = index;
					}
				}

				// Min.
				for (var index = startPoint; index < xValue; index++)
				{
					var value = h[index];

					// Using less-than-or-equal makes the last of several equal minima the line's
					// end, so the line reaches as far right as possible.
					if (value <= histogramMin)
					{
						histogramMin = value;
						endPoint = index;
					}
				}

				Double distance = -Single.MaxValue;
				// Length of the peak-to-minimum line, the base of the triangle for every
				// candidate.
				var p0p1Dist = Math.Sqrt(Math.Pow(histogramMax - histogramMin, 2) + Math.Pow(endPoint - startPoint, 2));

				// Candidates run to xValue, including bins beyond endPoint, not only those between
				// the two line ends.
				for (var index = startPoint + 1; index < xValue; index++)
				{
					var value = h[index];

					var p0p2Dist = Math.Sqrt(Math.Pow(histogramMax - value, 2) + Math.Pow(index - startPoint, 2));
					var p1p2Dist = Math.Sqrt(Math.Pow(value - histogramMin, 2) + Math.Pow(endPoint - index, 2));

					// Law of cosines gives the angle at the peak between the base line and the
					// line to the candidate point.
					var angle = Math.Acos((Math.Pow(p0p2Dist, 2) + Math.Pow(p0p1Dist, 2) - Math.Pow(p1p2Dist, 2)) / (2 * p0p2Dist * p0p1Dist));

					// The opposite side times the sine of that angle is the perpendicular distance
					// from the candidate to the base line. The strict comparison keeps the first
					// bin on ties.
					var tempDistance = p0p2Dist * Math.Sin(angle);
					if (tempDistance > distance)
					{
						distance = tempDistance;
						thresholdLow = index;
					}
				}
			}

			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		/// <summary>
		/// UInt64 counterpart of the triangle overload above, with identical geometry and tie
		/// rules.
		/// </summary>
		public static unsafe void CalculateTriangleThreshold(UInt64[] histogram, Int32 xValue, Double maximum, out Double thresholdLow, out Double thresholdHigh)
		{
			var histogramMax = Single.MinValue;
			var histogramMin = Single.MaxValue;

			var startPoint = 0;
			var endPoint = 0;

			thresholdLow = 0;

			fixed (UInt64* h = histogram)
			{
				// Max.
				for (var index = 0; index < xValue; index++)
				{
					var value = h[index];

					if (value > histogramMax)
					{
						histogramMax = value;
						startPoint = index;
					}
				}

				// Min.
				for (var index = startPoint; index < xValue; index++)
				{
					var value = h[index];

					if (value <= histogramMin)
					{
						histogramMin = value;
						endPoint = index;
					}
				}

				Double distance = -Single.MaxValue;
				var p0p1Dist = Math.Sqrt(Math.Pow(histogramMax - histogramMin, 2) + Math.Pow(endPoint - startPoint, 2));

				for (var index = startPoint + 1; index < xValue; index++)
				{
					var value = h[index];

					var p0p2Dist = Math.Sqrt(Math.Pow(histogramMax - value, 2) + Math.Pow(index - startPoint, 2));
					var p1p2Dist = Math.Sqrt(Math.Pow(value - histogramMin, 2) + Math.Pow(endPoint - index, 2));

					var angle = Math.Acos((Math.Pow(p0p2Dist, 2) + Math.Pow(p0p1Dist, 2) - Math.Pow(p1p2Dist, 2)) / (2 * p0p2Dist * p0p1Dist));

					var tempDistance = p0p2Dist * Math.Sin(angle);
					if (tempDistance > distance)
					{
						distance = tempDistance;
						thresholdLow = index;
					}
				}
			}

			thresholdHigh = maximum;
			thresholdLow = IpMath.Clip(thresholdLow, thresholdHigh);
		}

		/// <summary>
		/// Refreshes only the CreateBinary visibility here; the Threshold override calls its own
		/// slider update instead.
		/// </summary>
		public virtual void UpdateMetadata()
		{
			this.UpdateThresholdBaseUI();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Pixel-type support is decided by a throwaway Threshold2d, so both always accept the same
		/// types.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (new Threshold2d()).SupportsInputPixelType(pixelType);
		}

		#endregion

		#region Events

		protected virtual void OnInputChanged()
		{
			this.UpdateProcessingTilesUI();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The splitMode argument is ignored; input subsets are always taken per 2D plane.
		/// </summary>
		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Plane2d);
		}

		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Plane2d);
		}

		protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// With an ROI set, execution always splits per plane; otherwise ProcessTiles decides
			// between per-plane and selected-subset splitting.
			var mode = this.RoiBounds != null ? ImageSubsetSplitMode.Plane2d : this.ImageAccessorSplitMode;

			var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(mode, this.ProcessingDimension);
			var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(mode, this.ProcessingDimension);

			// Each input collection entry is paired with its output entry and handed to the base
			// per-accessor execution.
			ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, base.ExecuteImageAccessorArray);
		}

		protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
		{
			// Binary output is always Gray8; otherwise the output keeps the input's pixel type so
			// that kept pixels retain their values.
			var outPixelType = this.CreateBinary ? PixelType.Gray8 : inputs2d[0].PixelType;

			outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, outPixelType);


			// A fresh primitive is built per plane, so the limits and flags in effect at that
			// moment are used; the table comes from the last output initialization.
			var threshold = this.GetPrimitive();
			threshold.Table = table;

			threshold.ExecuteSite = this.ExecuteSite;

			// A second input plane, when one is present, is passed through as the primitive's
			// second argument; otherwise null is passed.
			var input2D = inputs2d.Length > 1 ? inputs2d[1] : null;
			threshold.Execute(inputs2d[0], input2D, outputs2d[0]);

			// Detaches the execution site so the primitive holds no reference to it after this
			// plane.
			threshold.ExecuteSite = null;
		}

		protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
		{
			// Must match the type Execute2d chooses, or the document and its planes would
			// disagree.
			var outputPixelType = this.CreateBinary ? PixelType.Gray8 : referenceImageDocument.PixelType;

			if (this.ImageAccessorSplitMode == ImageSubsetSplitMode.Plane2d)
			{
				// In per-plane mode the bounds are cloned and ValidM is cleared on the clone,
				// which leaves the reference document's bounds untouched.
				var outputSubsetBounds = referenceImageDocument.Bounds.Clone();
				outputSubsetBounds.ValidM = false;

				outputImageDocument.Initialize(outputPixelType, outputSubsetBounds);
			}
			else
			{
				outputImageDocument.InitializeFrom(referenceImageDocument, outputPixelType, referenceImageDocument.Bounds, false);
			}

			// The table depends on the limits and flags via GetPrimitive, so it is rebuilt on
			// every output initialization; non-integer inputs get no table.
			if (referenceImageDocument.PixelType.GetIsInteger())
			{
				var threshold = this.GetPrimitive();
				this.table = threshold.CreateTable(referenceImageDocument.PixelType);
			}
			else
			{
				this.table = null;
			}

			outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
			outputImageDocument.InitializeDisplaySetting(this.CreateBinary);

			outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;

			// A warning is logged only when all three hold: an ROI exists, its exterior mode is
			// Contrast, and the pixel type changes. It also requires that the ROI does not cover
			// the whole output bounds.
			if (this.RoiBounds != null && this.RoiExterior == RoiExterior.Contrast && referenceImageDocument.PixelType != outputPixelType)
			{
				var intersectBounds = outputImageDocument.Bounds.Clone();
				intersectBounds.Intersect(this.RoiBounds);

				if (!intersectBounds.Matches(outputImageDocument.Bounds))
                {
                    var warningMessage = Localizer.Instance.GetString("RoiExteriorWarning_InvalidRoiExteriorText", "ROI exterior cannot be established.");
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, warningMessage));
                }
			}

			base.SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Computes a histogram of the input and stores lower and upper limits for band 0 in the B
		/// pair. When there are exactly three bands, bands 1 and 2 go to G and R. With another band
		/// count only B is updated. It does nothing when Input does not resolve to an image
		/// accessor.
		/// </summary>
		protected void AssignAutoThresholdValues(Boolean useSubset = true)
		{
			var inputImageAccessor = GetObjectAsImageAccessor(this.Input);

			if (inputImageAccessor == null)
			{
				return;
			}

			// By default at most 10000 samples feed the histogram; -1 requests the whole image,
			// and GetThresholds is told which one was used.
			var maximumSampleSize = useSubset ? 10000 : -1;
			// Complex pixels are evaluated as magnitude and phase, all others by intensity.
			var mode = inputImageAccessor.PixelType.IsComplex() ? StatisticsEvaluationMode.MagnitudePhase : StatisticsEvaluationMode.Intensity;

			// The histogram is requested with 65536 bins.
			var histogramCollection = inputImageAccessor.GetHistogram(65536, maximumSampleSize, mode);
			var isFloat = !inputImageAccessor.PixelType.GetIsInteger();

			GetThresholds(histogramCollection[0], this.Method, isFloat, maximumSampleSize == -1, out var lowB, out var highB);

			this.ThresholdLowB = lowB;
			this.ThresholdHighB = highB;

			var bands = histogramCollection.Count;

			if (bands == 3)
			{
				GetThresholds(histogramCollection[1], this.Method, isFloat, maximumSampleSize == -1, out var lowG, out var highG);

				this.ThresholdLowG = lowG;
				this.ThresholdHighG = highG;

				GetThresholds(histogramCollection[2], this.Method, isFloat, maximumSampleSize == -1, out var lowR, out var highR);

				this.ThresholdLowR = lowR;
				this.ThresholdHighR = highR;
			}
		}

		protected void GetMinMax(ImageDocument image, out Single minVal, out Single maxVal)
		{
			// Always hands the fixed 100-by-100 rectangle at the origin to the image's own
			// GetMinMax, whatever the image size.
			image.GetMinMax(this.downSampleRectg, out minVal, out maxVal);
		}

		/// <summary>
		/// Snapshots the six limits plus CreateBinary and InvertResult; later property changes do
		/// not affect a primitive already built.
		/// </summary>
		private Threshold2d GetPrimitive()
		{
			return new Threshold2d
			{
				ThresholdLowB = this.ThresholdLowB,
				ThresholdLowG = this.ThresholdLowG,
				ThresholdLowR = this.ThresholdLowR,

				ThresholdHighB = this.ThresholdHighB,
				ThresholdHighG = this.ThresholdHighG,
				ThresholdHighR = this.ThresholdHighR,
				CreateBinary = this.CreateBinary,
				InvertResult = this.InvertResult
			};
		}

		private void UpdateThresholdBaseUI()
		{
			var inputImageDocument = this.Input as ImageDocument;

			if (inputImageDocument != null)
			{
				// DFT documents hide the binary option and force it off. Any other document shows
				// it, and a missing or non-document input leaves both unchanged.
				if (inputImageDocument.DocumentSubType == "DFT")
				{
					this.Metadata["CreateBinary"].Visibility = Visibility.Collapsed;
					this.CreateBinary = false;
				}
				else
				{
					this.Metadata["CreateBinary"].Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// This function updates the processing tiles option based on the new input.
		/// </summary>
		private void UpdateProcessingTilesUI()
		{
			var inputImageDocument = this.Input as ImageDocument;

			// The tile option is offered only for a document whose bounds are tiled; in every
			// other case, including no input, it is hidden.
			if (inputImageDocument != null && inputImageDocument.Bounds.IsTiles)
			{
				this.Metadata["ProcessTiles"].Visibility = Visibility.Visible;
				return;
			}

			this.Metadata["ProcessTiles"].Visibility = Visibility.Collapsed;
		}

		#endregion
	}

	/// <summary>
	/// The <see cref="Threshold"/> classes calculates a segmented image containing binary information whether voxels belong to the defined value range or not.
	/// The output is a Gray-8 image document in binary mode or has the same pixel type as the input image.
	/// </summary>
	[PreviewProvider(typeof(ImagePyramidPreviewProvider))]
	[Zenlelio.Micro.Reflection.FunctionAttribute("Threshold", "This function performs a segmentation based on the definition of a brightness range.")]
	public class Threshold : ThresholdBase
	{
		/// <summary>
		/// Adds the six limit properties with a 0 to 255 range, step 1 and defaults of 0 (lower)
		/// and 255 (upper). UpdateThresholdUi then rescales them once an input document is known.
		/// </summary>
		public Threshold()
		{
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdLowR", "Thresholds_LowR", new RangeMetadata(0, 255, 1), 0, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdHighR", "Thresholds_HighR", new RangeMetadata(0, 255, 1), 255, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdLowG", "Thresholds_LowG", new RangeMetadata(0, 255, 1), 0, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdHighG", "Thresholds_HighG", new RangeMetadata(0, 255, 1), 255, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdLowB", "Thresholds_LowB", new RangeMetadata(0, 255, 1), 0, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdHighB", "Thresholds_HighB", new RangeMetadata(0, 255, 1), 255, ShowAllMode.ShowAlways));

			// Set Ids.
			this.Metadata["CreateBinary"].Id = 10000;
			// Reapplies the same Ids that the base constructor already assigned.
			this.Metadata["InvertResult"].Id = 10001;

			// set tile mode
			this.TileMode = Image2dTileMode.Center;

			this.UpdateThresholdUi();
		}

		/// <summary>
		/// Gets or sets the lower threshold.
		/// </summary>
		[FunctionProperty]
		public override double ThresholdLowB
		{
			// The six overrides only forward to the base storage. They carry the FunctionProperty
			// attribute on this class.
			get
			{
				return base.ThresholdLowB;
			}
			set
			{
				base.ThresholdLowB = value;
			}
		}

		/// <summary>
		/// Gets or sets the higher threshold.
		/// </summary>
		[FunctionProperty]
		public override double ThresholdHighB
		{
			get
			{
				return base.ThresholdHighB;
			}
			set
			{
				base.ThresholdHighB = value;
			}
		}

		/// <summary>
		/// Gets or sets the lower threshold (green).
		/// </summary>
		[FunctionProperty]
		public override double ThresholdLowG
		{
			get
			{
				return base.ThresholdLowG;
			}
			set
			{
				base.ThresholdLowG = value;
			}
		}

		/// <summary>
		/// Gets or sets the higher threshold (green).
		/// </summary>
		[FunctionProperty]
		public override double ThresholdHighG
		{
			get
			{
				return base.ThresholdHighG;
			}
			set
			{
				base.ThresholdHighG = value;
			}
		}

		/// <summary>
		/// Gets or sets the lower threshold value.
		/// </summary>
		[FunctionProperty]
		public override double ThresholdLowR
		{
			get
			{
				return base.ThresholdLowR;
			}
			set
			{
				base.ThresholdLowR = value;
			}
		}

		/// <summary>
		/// Gets or sets the higher threshold value.
		/// </summary>
		[FunctionProperty]
		public override double ThresholdHighR
		{
			get
			{
				return base.ThresholdHighR;
			}
			set
			{
				base.ThresholdHighR = value;
			}
		}

		/// <summary>
		/// Stores the method first because AssignAutoThresholdValues reads Method; it then uses the
		/// default sampling of at most 10000 samples.
		/// </summary>
		public void AssignAutoThresholds(ThresholdingMethod method)
		{
			this.Method = method;
			this.AssignAutoThresholdValues();
		}

		/// <summary>
		/// This method updates the UI metadata according to the input image document.
		/// </summary>
		public override void UpdateMetadata()
		{
			// Replaces the base behaviour: only the threshold sliders are refreshed, not the
			// CreateBinary visibility.
			this.UpdateThresholdUi();
		}

		/// <summary>
		/// Update the UI slider items.
		/// </summary>
		/// <param name="item">The item which should be updated.</param>
		/// <param name="setValLow">The lowest value of the slider.</param>
		/// <param name="setValHigh">The highest value of the slider.</param>
		/// <param name="setChange">The step change on changing item.</param>
		private void SetSlider(string item, Double setValLow, Double setValHigh, Double setChange)
		{
			// Mutates the RangeMetadata already registered for the item; the item must have been
			// added with a RangeMetadata.
			var rangeMetadata = this.Metadata.GetValueMetadata<RangeMetadata>(item);

			rangeMetadata.Maximum = setValHigh;
			rangeMetadata.Minimum = setValLow;
			rangeMetadata.SmallChange = setChange;
		}

		/// <summary>
		/// This is the super method for threshold UI updating. It shows and updates either the RGB or gray scale layout of the threshold panel according to the input source.
		/// </summary>
		private void UpdateThresholdUi()
		{
			var inputImageDocument = this.Input as ImageDocument;

			if (inputImageDocument != null)
			{
				Single minVal = 0;
				// Integer inputs keep 0 up to the pixel type's maximum value; non-integer inputs
				// replace both bounds with GetMinMax results.
				var maxVal = (Single)inputImageDocument.PixelType.GetMaxValue();

				if (inputImageDocument.PixelType.GetIsColor())
				{
					this.UpdateUiBgr();

					double stepSize;

					// Integer colour images step by 1; non-integer colour images use a fixed step
					// of 0.1 over the sampled range.
					if(inputImageDocument.PixelType.GetIsInteger())
					{
						stepSize = 1;
					}
					else
					{
						stepSize = 0.1;

						GetMinMax(inputImageDocument, out minVal, out maxVal);
					}

					this.SetSlider("ThresholdLowB", minVal, maxVal, stepSize);
					this.SetSlider("ThresholdHighB", minVal, maxVal, stepSize);

					this.SetSlider("ThresholdLowG", minVal, maxVal, stepSize);
					this.SetSlider("ThresholdHighG", minVal, maxVal, stepSize);

					this.SetSlider("ThresholdLowR", minVal, maxVal, stepSize);
					this.SetSlider("ThresholdHighR", minVal, maxVal, stepSize);
				}
				else
				{
					this.UpdateUiGray();

					double stepSize;

					if(inputImageDocument.PixelType.GetIsInteger())
					{
						stepSize = 1;
					}
					else
					{
						GetMinMax(inputImageDocument, out minVal, out maxVal);

						// Step shrinks for narrow ranges. For example, a range of 0 to 0.5 gives
						// 0.1 * 0.5 = 0.05, while 0 to 1000 gives 0.1 * 1 = 0.1.
						stepSize = 0.1 * Math.Min(1, Math.Abs(minVal - maxVal));
					}

					// Only the B pair is rescaled for gray input; the hidden G and R sliders keep
					// their previous ranges.
					this.SetSlider("ThresholdLowB", minVal, maxVal, stepSize);
					this.SetSlider("ThresholdHighB", minVal, maxVal, stepSize);
				}
			}
			else
			{
				// Without an input document the gray layout is shown, and slider ranges stay as
				// they were.
				this.UpdateUiGray();
			}
		}

		/// <summary>
		/// This function modifies the visibility for threshold items if an gray scale image is the input.
		/// </summary>
		private void UpdateUiGray()
		{
			// Gray input uses only the B pair, so the G and R limits are hidden and the B pair is
			// relabelled as the plain lower and upper limit.
			this.Metadata["ThresholdLowG"].Visibility = Visibility.Collapsed;
			this.Metadata["ThresholdHighG"].Visibility = Visibility.Collapsed;
			this.Metadata["ThresholdLowR"].Visibility = Visibility.Collapsed;
			this.Metadata["ThresholdHighR"].Visibility = Visibility.Collapsed;

			this.Metadata["ThresholdLowB"].Text = Localizer.Instance.GetString("Thresholds_Low", "Lower");
			this.Metadata["ThresholdHighB"].Text = Localizer.Instance.GetString("Thresholds_High", "Upper");
		}

		/// <summary>
		/// This function modifies the visibility for threshold items if an rgb image is the input.
		/// </summary>
		private void UpdateUiBgr()
		{
			// Colour input shows all three pairs; the B pair uses the channel-specific resource
			// keys, with the same fallback text as the gray layout.
			this.Metadata["ThresholdLowG"].Visibility = Visibility.Visible;
			this.Metadata["ThresholdHighG"].Visibility = Visibility.Visible;
			this.Metadata["ThresholdLowR"].Visibility = Visibility.Visible;
			this.Metadata["ThresholdHighR"].Visibility = Visibility.Visible;

			this.Metadata["ThresholdLowB"].Text = Localizer.Instance.GetString("Thresholds_LowB", "Lower");
			this.Metadata["ThresholdHighB"].Text = Localizer.Instance.GetString("Thresholds_HighB", "Upper");
		}


	}

}
