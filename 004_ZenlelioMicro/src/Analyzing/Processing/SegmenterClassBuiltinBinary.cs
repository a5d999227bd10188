/*
 * Segments one region class by splitting its channel image into regions. InitializeParameters
 * defines a minimum area and a fill flag. GetSegmenterClassProc reads them into a
 * SegmenterClassProc, and Segment uses that object to add the channel image and split it. Segment
 * stops unless the object came from this segmenter.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
	[SegmenterClass(SegmenterClassBuiltinBinary.SegmenterClassKey, typeof(SegmenterClassBuiltinBinary))]
	public class SegmenterClassBuiltinBinary : SegmenterClassBase
	{
		public const string SegmenterClassKey = "SegmenterClassBuiltinBinary";

		public SegmenterClassBuiltinBinary()
			: base("SegmenterClassBuiltinBinary")
		{

		}

		private const string ParameterMinArea = "MinArea1";
		private const string ParameterThresholdHistogram = "ThresholdHistogram1";
		private const string ParameterFill = "Fill1";

		/// <summary>
		/// Rebuilds the set under the name that Segment later checks. Minimum area starts at 1
		/// within 1 to 1000, fill starts off, and both are marked MustExecute.
		/// </summary>
		public override void InitializeParameters(Micro.Analyzing.Parameters.AnalysisParameters parameters)
		{
			parameters.Clear();

			parameters.Key = "Segmentation";
			parameters.Name = SegmenterClassKey;

			AnalysisParameterMinArea apMinArea = new AnalysisParameterMinArea(ParameterMinArea);
			apMinArea.Minimum = 1;
			apMinArea.Value = 1;
			apMinArea.Maximum = 1000;
			apMinArea.MustExecute = true;
			parameters.Add(apMinArea);

			AnalysisParameterBoolean apFill = new AnalysisParameterBoolean(ParameterFill);
			apFill.Name = "@ImageAnalysisWizard_SegmentationFill";
			apFill.Value = false;
			apFill.MustExecute = true;
			parameters.Add(apFill);

		}

		/// <summary>
		/// Each call overwrites BorderSize with the new object's border, which InitializeParameters
		/// always returns as 0.
		/// </summary>
		public override SegmenterClassProcBase GetSegmenterClassProc(RegionClass rc, bool isColor)
		{
			SegmenterClassProc scp = new SegmenterClassProc(rc, this);
			this.BorderSize = scp.InitializeParameters(isColor);
			return scp;
		}

		private class SegmenterClassProc : SegmenterClassProcBase
		{
			public SegmenterClassProc(RegionClass rc, SegmenterClassBase segmenter)
				: base(rc, segmenter)
			{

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

			/// <summary>
			/// A missing minimum area falls back to 1. A checked fill flag adds AddLevel1Regions to
			/// the trace mode.
			/// </summary>
			public int InitializeParameters(bool isColor)
			{
				this.IsColor = isColor;
				int border = 0;
				if (this.RegionClass == null || this.RegionClass.HasImageChannel == false)
				{
					return border;
				}

				AnalysisParameterMinArea apMinArea = this.RegionClass.Parameters[ParameterMinArea] as AnalysisParameterMinArea;
				if (apMinArea != null)
				{
					this.MinArea = (int)apMinArea.Value;
				}
				else
				{
					this.MinArea = 1;
				}


				AnalysisParameterBoolean apFill = this.RegionClass.Parameters[ParameterFill] as AnalysisParameterBoolean;
				this.TraceImageMode = TraceImageModes.Default;

				if (apFill != null)
				{
					bool fill = apFill.Value;
					if (fill == true)
					{
						this.TraceImageMode |= TraceImageModes.AddLevel1Regions;
					}
				}
				return border;
			}
		}

		public override void Segment(SegmenterClassProcBase scp1, ImageAccessor subimage, Analyzer2dData analyzerData, Analyzer2dFunctions functions, bool interactive, int validBitsPerPixel, Regions2dCollection regionsCollection, RegionClass regionClassObsolete, int borderSize, int particleSize, SegmentReturnPara segmentReturnPara)
		{
			ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
			if (ias == null)
			{
				return;
			}

			SegmenterClassProc scp = scp1 as SegmenterClassProc;
			if (scp == null)
			{
				return;
			}

			RegionClass regionClass = scp.RegionClass;

			// The class's region list is registered before the later early exits, so it always
			// exists but stays empty when segmentation is skipped. Those exits cover a
			// non-interactive run without an automatic segmentation step, a class with no image
			// channel, and parameters not built by this segmenter.
			Regions2d regions = analyzerData.AddRegions(regionClass.Name, regionClass.ID);
			regions.ImageAnalysisSetting = ias;
			regionsCollection.Add(regions);

			if (interactive == false && ias.AnalysisStepCollection.ExistAutomaticSegmentationStep == false)
			{
				return;
			}

			if (regionClass.HasImageChannel == false)
			{
				return;
			}

			if (regionClass.Parameters == null || regionClass.Parameters.Name != SegmenterClassKey)
			{
				return;
			}

			Functions2dImageToImage functionsImageToImage = functions.FunctionsImageToImage;
			Functions2dImageToRegions functionsImageToRegions = functions.FunctionsImageToRegions;
			Functions2dRegionsToImage functionsRegionsToImage = functions.FunctionsRegionsToImage;

			RegionClass rc = ias.SelectedRegionClass;
			MeasureFrame mf = ias.MeasureFrame;

			// The channel is copied into a single-ushort image. In interactive runs for the
			// selected class, its name is handed back for display.
			string imageName2 = "$Channel$" + regionClass.ImageChannelName;
			Image2d imageOut = analyzerData.AddImage(imageName2, subimage, ImageComponent.SingleUShort);
			if (interactive == true && regionClass.ID == rc.ID)
			{
				segmentReturnPara.SetImageName(imageOut.Name);
			}

			analyzerData.Images.InflateImages(particleSize);

			SegmentSourceType thresholdImage = regionClass.SegmentSourceType;
			if (thresholdImage != SegmentSourceType.Automatic)
			{
				analyzerData.Images.DeflateImages(particleSize);
				return;
			}

			// In a non-interactive run with IgnoreRegions set, only the frame and mask images are
			// produced, so regions receives nothing here.
			if (regionClass.IgnoreRegions == true && interactive == false)
			{
				Image2d clearBinaryImage = analyzerData.AddImage("RegionsMaskImage", PixelType.Gray8);
				Image2d frameImage2 = analyzerData.AddImage("RegionsFrameImage", PixelType.Gray8);

				functionsRegionsToImage.LabelRegions(mf.Regions, frameImage2, 255);
				functionsImageToImage.Threshold(imageOut, clearBinaryImage, 1, 255, true, false);
			}
			else
			{
				MeasureFrame mf1 = mf;

				// Pixel values from 1 to 100000 are split into regions, which covers every nonzero
				// ushort. MinArea, the trace mode and the measure frame are passed on.
				functionsImageToRegions.SplitBinary(imageOut, regions, 1, 100000, TraceImageThresholdMode.Default, scp.MinArea, true, scp.TraceImageMode, mf1);
			}
			Regions2dOperations.Classify(regions, regions.ID);
			analyzerData.Images.DeflateImages(particleSize);
		}
	}
}
