/*
 * Segments one region class by smoothing its image channel, thresholding it and turning the pixels
 * that pass into regions. InitializeParameters builds the default parameter set.
 * GetSegmenterClassProc reads the class's stored parameters into a SegmenterClassProc and records
 * the smoothing border. Segment uses that proc to register the channel images, smooth them,
 * optionally convert colour to HLS, and report image names and a histogram to an interactive
 * caller. It then takes the thresholds, splits the binary result into regions and classifies them,
 * handling a colour channel as three images and a gray channel as one.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Parameters;
using CyriTix;
using CyriTix.Primitives;
using SegmentSourceTypes = Zenlelio.Micro.Analyzing.Regions.SegmentSourceType;

namespace Zenlelio.Micro.Analyzing.Processing
{
	#region SegmenterClassBuiltinSimple
	[SegmenterClass("SegmenterClassBuiltinSimple", typeof(SegmenterClassBuiltinSimple))]
	public class SegmenterClassBuiltinSimple : SegmenterClassBase
	{
		#region Segmentation 1 constants
		/// <summary>
		/// Must equal parameters.Name as set in InitializeParameters, because Segment returns early
		/// when the region class's parameter set carries any other name.
		/// </summary>
		public const string SegmenterClassKey = "SegmenterClassBuiltinSimple";

		/// <summary>String constant for MedianMask, Size, GaussSigma parameters.</summary>
		private const string ParameterSmoothing = "Smoothing1";

		/// <summary>String constant for MinArea parameter.</summary>
		private const string ParameterMinArea = "MinArea1";

		/// <summary>String constant for ThresholdHistogram parameter.</summary>
		private const string ParameterThresholdHistogram = "ThresholdHistogram1";

		/// <summary>String constant for Fill parameter.</summary>
		private const string ParameterFill = "Fill1";
		#endregion

		/// <summary>
		/// Initializes an instance of the SegmenterClassBuiltinSimple class.
		/// </summary>
		public SegmenterClassBuiltinSimple() : base(SegmenterClassKey) { }

		/// <summary>
		/// Initializes the parameters for a SegmenterClassBuiltinSimple object.
		/// </summary>
		/// <param name="parameters">AnalysisParameters object.</param>
		public override void InitializeParameters(AnalysisParameters parameters)
		{
			// Clearing first means a repeated call leaves exactly these four parameters under the
			// "Segmentation" key.
			parameters.Clear();
			parameters.Key = "Segmentation";
			parameters.Name = SegmenterClassKey;

			// Both kernel sizes and the sigma are stored, but only the one matching the
			// parameter's Mode is used. A kernel of 3 later gives a border of 3 / 2 = 1.
			AnalysisParameterSmoothing p1 = new AnalysisParameterSmoothing(ParameterSmoothing);
			p1.LowpassKernelSize = 3;
			p1.MedianKernelSize = 3;
			p1.GaussSigma = 1.3;
			parameters.Add(p1);

			// The value is truncated to int when read, so 2.9 gives a minimum area of 2.
			AnalysisParameterMinArea p2 = new AnalysisParameterMinArea(ParameterMinArea);
			p2.Minimum = 1.0;
			p2.Value = 1.0;
			p2.Maximum = 1000.0;
			p2.MustExecute = true;
			parameters.Add(p2);

			AnalysisParameterThresholdHistogram p3 = new AnalysisParameterThresholdHistogram(ParameterThresholdHistogram);
			p3.IsInteractive = true;
			parameters.Add(p3);

			// Off by default. When true, InitializeParameters adds AddLevel1Regions to the trace
			// mode passed to SplitBinary.
			AnalysisParameterBoolean p4 = new AnalysisParameterBoolean(ParameterFill);
			p4.Name = "@ImageAnalysisWizard_SegmentationFill";
			p4.Value = false;
			p4.MustExecute = true;
			parameters.Add(p4);
		}

		/// <summary>
		/// Besides building the proc, this sets BorderSize on the segmenter itself, so the proc
		/// created most recently decides the border.
		/// </summary>
		public override SegmenterClassProcBase GetSegmenterClassProc(RegionClass rc, bool isColor)
		{
			SegmenterClassProc s = new SegmenterClassProc(rc, this);

			BorderSize = s.InitializeParameters(isColor);
			return s;
		}

		/// <summary>
		/// The regions set is created and added to regionsCollection before the remaining guards,
		/// so the class always gets an entry. Every later return leaves that entry empty.
		/// </summary>
		public override void Segment(SegmenterClassProcBase scp1, ImageAccessor subimage, Analyzer2dData analyzerData, Analyzer2dFunctions functions, bool interactive, int validBitsPerPixel, Regions2dCollection regionsCollection, RegionClass regionClassObsolete, int borderSize, int particleSize, SegmentReturnPara segmentReturnPara)
		{
			ImageAnalysisSetting iset = analyzerData.ImageAnalysisSetting;
			if (iset == null) return;
			SegmenterClassProc s = scp1 as SegmenterClassProc;
			if (s == null) return;
			RegionClass rc = s.RegionClass;
			Regions2d regions = analyzerData.AddRegions(rc.Name, rc.ID);
			regions.ImageAnalysisSetting = iset;
			regionsCollection.Add(regions);
			// Outside interactive use, segmentation runs only when the analysis steps include an
			// automatic segmentation step.
			if (!interactive && !iset.AnalysisStepCollection.ExistAutomaticSegmentationStep) return;
			if (!rc.HasImageChannel) return;

			if (rc.Parameters == null) return;
			if (rc.Parameters.Name != SegmenterClassKey) return;

			Functions2dImageToImage fii = functions.FunctionsImageToImage;
			Functions2dImageToRegions fir = functions.FunctionsImageToRegions;
			Functions2dRegionsToRegions frr = functions.FunctionsRegionsToRegions;
			Functions2dRegionsToImage frim = functions.FunctionsRegionsToImage;

			RegionClass currentRegionClass = iset.SelectedRegionClass;
			MeasureFrame measureFrame = iset.MeasureFrame;
			// Per-channel images use the component pixel type, so one colour image becomes three
			// single-component images.
			PixelType pixelType = PixelHelper.GetComponentPixelType(subimage.PixelType);
			bool pixelColor = PixelHelper.GetIsColor(subimage.PixelType);

			string imageChannelKey = "$Channel$" + rc.ImageChannelName;

			if (pixelColor) //COLOR
			{
				#region Input images
				// AddImages returns the channels with blue at index 0 and red at index 2, hence
				// the reversed indexing.
				Image2d[] inputImages = analyzerData.AddImages(imageChannelKey, subimage);

				Image2d imageR = inputImages[2];
				Image2d imageG = inputImages[1];
				Image2d imageB = inputImages[0];

				Image2d outputImageR = imageR;
				Image2d outputImageG = imageG;
				Image2d outputImageB = imageB;

				// Smoothing writes into new images named with a "Smooth" suffix, leaving the
				// channel images unchanged. Without smoothing the output images are the input
				// images themselves.
				if (s.MustSmooth)
				{
					outputImageR = analyzerData.AddImage(imageR.Name + "Smooth", pixelType);
					outputImageG = analyzerData.AddImage(imageG.Name + "Smooth", pixelType);
					outputImageB = analyzerData.AddImage(imageB.Name + "Smooth", pixelType);
				}

				// These are the same objects as the output images, so the HLS conversion below
				// overwrites them and the thresholds then apply to H, L and S.
				Image2d segmentImageR = outputImageR;
				Image2d segmentImageG = outputImageG;
				Image2d segmentImageB = outputImageB;
				
				// Image names are reported only in interactive mode and only for the region class
				// selected in the setting.
				if (interactive && rc.ID == currentRegionClass.ID)
				{
					segmentReturnPara.SetImageNames(outputImageR.Name, outputImageG.Name, outputImageB.Name);
				}
				#endregion

				// Images are inflated by the particle size before any filtering; the matching
				// DeflateImages call comes after classification, or before an early return.
				analyzerData.Images.InflateImages(particleSize);

				// Other source types stop here, after the images have been registered but before
				// they are filled.
				if (rc.SegmentSourceType != SegmentSourceTypes.ImageChannel)
				{
					analyzerData.Images.DeflateImages(particleSize);
					return;
				}

				#region Smooth
				if (s.MustSmooth)
				{
					Smooth(fii, imageR, outputImageR, s);
					Smooth(fii, imageG, outputImageG, s);
					Smooth(fii, imageB, outputImageB, s);
				}
				#endregion

				if (s.ThresholdHistogramParameter.IsHLS)
				{
					fii.ConvertRGB2HLS(outputImageR, outputImageG, outputImageB, segmentImageR, segmentImageG, segmentImageB, validBitsPerPixel);
				}

				#region (S) Get histogram if interactive
				if (interactive && rc.ID == currentRegionClass.ID)
				{
					ThresholdHistogramParameter.SetHistogram(analyzerData, subimage.PixelType, currentRegionClass.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram, segmentReturnPara);
				}
				#endregion

				#region Segment static
				// When the histogram parameter reports an invalid segmentation, no regions are
				// traced.
				if (!s.ThresholdHistogramParameter.IsSegmentationValid)
				{
					analyzerData.Images.DeflateImages(particleSize);
					return;
				}

				double lowerThresholdR, upperThresholdR;
				double lowerThresholdG, upperThresholdG;
				double lowerThresholdB, upperThresholdB;
				// The returned threshold array is also stored for the caller. The final flag is
				// true only when this class is the selected one.
				segmentReturnPara.Thresholds = s.ThresholdHistogramParameter.GetThresholds(segmentImageR, segmentImageG, segmentImageB, out lowerThresholdR, out upperThresholdR, out lowerThresholdG, out upperThresholdG, out lowerThresholdB, out upperThresholdB, currentRegionClass != null && rc.ID == currentRegionClass.ID);
				MeasureFrame ErrorMeasureFrame = measureFrame;
				// Pixels inside all three ranges are traced into regions, and areas below MinArea
				// are dropped.
				fir.SplitBinary(segmentImageR, segmentImageG, segmentImageB, regions, lowerThresholdR, lowerThresholdG, lowerThresholdB, upperThresholdR, upperThresholdG, upperThresholdB, TraceImageThresholdMode.Default, s.MinArea, true, s.TraceImageMode,ErrorMeasureFrame);
				#endregion
			}
			else
			{
				#region Input image
				// The gray path mirrors the colour path with a single image taken from the N
				// component.
				Image2d imageN = analyzerData.AddImage(imageChannelKey, subimage, ImageComponent.Gray);

				Image2d outputImageN = imageN;
				if (s.MustSmooth)
				{
					outputImageN = analyzerData.AddImage(imageChannelKey + "Smooth", pixelType);
				}
				
				Image2d segmentImageN = outputImageN;

				if (interactive && rc.ID == currentRegionClass.ID)
				{
					segmentReturnPara.SetImageName(segmentImageN.Name);
				}
				#endregion

				analyzerData.Images.InflateImages(particleSize);

				if (rc.SegmentSourceType != SegmentSourceTypes.ImageChannel)
				{
					analyzerData.Images.DeflateImages(particleSize);
					return;
				}

				#region Smooth
				if (s.MustSmooth)
				{
					Smooth(fii, imageN, outputImageN, s);
				}
				#endregion

				#region (S) Get histogram if interactive
				if (interactive && rc.ID == currentRegionClass.ID)
				{
					ThresholdHistogramParameter.SetHistogram(analyzerData, subimage.PixelType, currentRegionClass.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram, segmentReturnPara);
				}
				#endregion

				#region Segment static N
				if (!s.ThresholdHistogramParameter.IsSegmentationValid)
				{
					analyzerData.Images.DeflateImages(particleSize);
					return;
				}

				double lowerThresholdN, upperThresholdN;
				segmentReturnPara.Thresholds = s.ThresholdHistogramParameter.GetThresholds(segmentImageN, out lowerThresholdN, out upperThresholdN, currentRegionClass != null && rc.ID == currentRegionClass.ID);

				// On this path only mask and frame images are produced, so the regions set for
				// this class stays empty.
				if (rc.IgnoreRegions && !interactive)
				{
					Image2d regionsMaskImage = analyzerData.AddImage("RegionsMaskImage", PixelType.Gray8);
					Image2d regionsFrameImage = analyzerData.AddImage("RegionsFrameImage", PixelType.Gray8);

					frim.LabelRegions(measureFrame.Regions, regionsFrameImage, 255.0);
					fii.Threshold(segmentImageN, regionsMaskImage, lowerThresholdN, upperThresholdN, true, false);
				}
				else
				{
					MeasureFrame ErrorframeMeasureFrame = measureFrame;
					fir.SplitBinary(segmentImageN, regions, lowerThresholdN, upperThresholdN, TraceImageThresholdMode.Default, s.MinArea, true, s.TraceImageMode, ErrorframeMeasureFrame);
				}
				#endregion
			}

			#region Classify
			// Classification uses the regions' own ID. DeflateImages undoes the earlier
			// InflateImages with the same particle size.
			Regions2dOperations.Classify(regions, regions.ID);
			analyzerData.Images.DeflateImages(particleSize);
			#endregion
		}

		/// <summary>
		/// Dispatches on the mode string. Lowpass kernels above 5 use Lowpass and smaller ones
		/// LowpassIpp, so a kernel of 3 takes LowpassIpp and 7 takes Lowpass. Median uses
		/// MedianIpp, Gauss uses the sigma, and any other mode writes nothing.
		/// </summary>
		private static void Smooth(Functions2dImageToImage ii, Image2d imin, Image2d imout, SegmenterClassProc para)
		{
			bool isIpp = true;

			switch (para.SmoothType)
			{
				case "Lowpass":
					if (isIpp)
					{
						if (para.SmoothSize > 5)
						{
							ii.Lowpass(imin, imout, para.SmoothSize, 1);
						}
						else
						{
							ii.LowpassIpp(imin, imout, para.SmoothSize, 1);
						}
					}
					else
					{
						ii.Lowpass(imin, imout, para.SmoothSize, 1);
					}

					break;
				case "Gauss":
					ii.Gauss(imin, imout, para.SmoothSigma);
					break;
				case "Median":
					if (isIpp)
					{
						ii.MedianIpp(imin, imout, para.SmoothSize);
					}
					else
					{
						ii.Median(imin, imout, para.SmoothSize);
					}
					break;
			}
		}

		#region SegmenterClassProc
		/// <summary>
		/// Holds the values read once from the region class parameters, so that Segment does not
		/// look them up again per image.
		/// </summary>
		class SegmenterClassProc : SegmenterClassProcBase
		{
			private ThresholdHistogramParameter thresholdHistogramParameter = new ThresholdHistogramParameter();

			public SegmenterClassProc(RegionClass rc, SegmenterClassBase segmenter) : base(rc, segmenter) { }

			public String SmoothType
			{
				get;
				set;
			}

			public int SmoothSize
			{
				get;
				set;
			}

			public double SmoothSigma
			{
				get;
				set;
			}

			public bool MustSmooth
			{
				get;
				set;
			}

			public int MinArea
			{
				get;
				set;
			}

			public TraceImageModes TraceImageMode
			{
				get;
				set;
			}

			public bool IsColor
			{
				get;
				set;
			}

			public ThresholdHistogramParameter ThresholdHistogramParameter
			{
				get
				{
					return this.thresholdHistogramParameter;
				}
			}

			/// <summary>
			/// Returns the border needed by the smoothing kernel, which is half the kernel size
			/// with integer division: 3 gives 1 and 5 gives 2. Gauss adds no border. Without a
			/// region class or image channel it returns 0 and leaves every property at its default.
			/// </summary>
			public int InitializeParameters(bool isColor)
			{
				IsColor = isColor;

				// border size
				int borderSize = 0;

				if (RegionClass == null || !RegionClass.HasImageChannel) return borderSize;

				#region Initialize smooth parameter
				AnalysisParameterSmoothing smoothing = this.RegionClass.Parameters[ParameterSmoothing] as AnalysisParameterSmoothing;
				if (smoothing != null)
				{
					SmoothType = smoothing.Mode;
					this.MustSmooth = true;
					this.SmoothSize = 0;
					// For Gauss the size stays 0, and for the kernel modes the sigma stays 0.4.
					this.SmoothSigma = 0.4;

					switch (SmoothType)
					{
						case "Lowpass":
							this.SmoothSize = smoothing.LowpassKernelSize;
							borderSize = Math.Max(borderSize, SmoothSize / 2);
							break;
						case "Median":
							this.SmoothSize = smoothing.MedianKernelSize;
							borderSize = Math.Max(borderSize, SmoothSize / 2);
							break;
						case "Gauss":
							this.SmoothSigma = smoothing.GaussSigma;
							break;
						// An unrecognised mode turns smoothing off even though the parameter
						// exists.
						default:
							MustSmooth = false;
							break;
					}
				}
				else
				{
					this.MustSmooth = false;
				}
				#endregion

				#region Initialize min area parameter
				AnalysisParameterMinArea minArea = RegionClass.Parameters[ParameterMinArea] as AnalysisParameterMinArea;
				if (minArea != null)
				{
					// A missing or differently typed parameter falls back to a minimum area of 1.
					this.MinArea = (int)minArea.Value;
				}
				else
				{
					this.MinArea = 1;
				}
				#endregion

				#region Initialize fill parameter
				// Resetting to Default before OR-ing keeps repeated initialisation from carrying
				// the flag over.
				this.TraceImageMode = TraceImageModes.Default;
				AnalysisParameterBoolean fill = this.RegionClass.Parameters[ParameterFill] as AnalysisParameterBoolean;
				if (fill != null)
				{
					bool val = fill.Value;
					if (val)
					{
						this.TraceImageMode |= TraceImageModes.AddLevel1Regions;
					}
				}
				#endregion Initialize fill parameter

				#region Initialize threshold histogram parameter
				AnalysisParameterThresholdHistogram thresholdHistogram = this.RegionClass.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram;
				this.ThresholdHistogramParameter.SetParameters(thresholdHistogram, isColor);
				#endregion

				return borderSize;
			}
		}
		#endregion
	}
	#endregion
}
