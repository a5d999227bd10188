/*
 * Holds the state shared by the teaching and run wizards. A single parameter object is filled in
 * by every step before the analyzer is called. A main analyzing function is built from the
 * setting, and a second interactive function is created from the same setting on first use. The
 * segmentation methods copy their image, mask, ROI and region class into AnalyzerParameter and
 * then hand that object to AnalyzingFunction, so the parameter always reflects the most recent
 * call. AutoSegment records the segmentation offset that the derived ApplyCondition methods later
 * restore, and EnsureRegions prepares one region list per channel-bound class and connects them in
 * ROI-local coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Processing
{
	/// <summary>
	/// Encapsulates the basic functionality needed in all derived classes
	/// </summary>
	public partial class AnalyzerWizardBase : IAnalyzerWizard
	{
		/// <summary>
		/// Shared parameter object: every wizard step writes its inputs here and the derived
		/// classes read results back from it, so successive calls overwrite each other's values.
		/// </summary>
		private Apl.Analyzer2dParameter analyzerParameter = new Apl.Analyzer2dParameter();

		/// <summary>
		/// Built in the constructor; all segmentation, condition and measurement calls in the
		/// wizards go through it.
		/// </summary>
		private AnalyzingFunction analyzingFunction;
		/// <summary>
		/// Null until InteractiveAnalyzingFunction is first read; used to connect regions apart
		/// from the main function.
		/// </summary>
		private AnalyzingFunction interactiveAnalyzingFunction;
		/// <summary>
		/// Captured by AutoSegment when no region class is given; the derived ApplyCondition
		/// methods copy it back into AnalyzerParameter.ImageOffset.
		/// </summary>
		private System.Windows.Point segmentationImageOffset;
		/// <summary>
		/// Region list currently offered for interaction; the run wizard sets it when loading and
		/// persists it when saving.
		/// </summary>
		private Zenlelio.Micro.Analyzing.Regions.Regions2dCollection regionsCollectionInteractive;


		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="ias">Image analysis setting</param>
		protected AnalyzerWizardBase(ImageAnalysisSetting ias)
		{			
			//
			// Create analyzing function
			//
			this.analyzingFunction = new AnalyzingFunction(ias);
		}

		public Apl.Analyzer2dParameter AnalyzerParameter
		{
			get
			{
				return this.analyzerParameter;
			}
			set
			{
				this.analyzerParameter = value;
			}
		}

		/// <summary>
		/// Null when no analyzer was found for the setting, because AnalyzingFunction.AnalyzerData
		/// returns null in that case.
		/// </summary>
		public Apl.Analyzer2dData AnalyzerData
		{
			get
			{
				return this.analyzingFunction.AnalyzerData;
			}
		}

		public AnalyzingFunction AnalyzingFunction
		{
			get
			{
				return this.analyzingFunction;
			}
		}

		public Apl.Analyzer2dData InteractiveAnalyzerData
		{
			get
			{
				return this.InteractiveAnalyzingFunction.AnalyzerData;
			}
		}

		public AnalyzingFunction InteractiveAnalyzingFunction
		{
			get
			{
				// Built on first access from the main analyzer data's setting, so AnalyzerData
				// must be non-null at that point; the data and its Measure are both assigned that
				// same setting.
				if (this.interactiveAnalyzingFunction == null)
				{
					this.interactiveAnalyzingFunction = new AnalyzingFunction(this.AnalyzerData.ImageAnalysisSetting);
					this.interactiveAnalyzingFunction.AnalyzerData.ImageAnalysisSetting = this.AnalyzerData.ImageAnalysisSetting;
					this.interactiveAnalyzingFunction.AnalyzerData.Measure.ImageAnalysisSetting = this.AnalyzerData.ImageAnalysisSetting;
				}
				return this.interactiveAnalyzingFunction;
			}
		}

		public Regions.Regions2dCollection RegionsCollectionInteractive
		{
			get
			{
				return this.regionsCollectionInteractive;
			}
			set
			{
				this.regionsCollectionInteractive = value;
			}
		}

		public System.Windows.Point SegmentationImageOffset
		{
			get
			{
				return this.segmentationImageOffset;
			}
			set
			{
				this.segmentationImageOffset = value;
			}
		}

		/// <summary>
		/// Requires AnalyzerParameter.InputImageAccessor to be set; ImageDocument below reads
		/// through it as well.
		/// </summary>
		public CyriTix.ImageAccessor ImageAccessor
		{
			get
			{
				return this.AnalyzerParameter.InputImageAccessor;
			}
		}

		public CyriTix.ImageDocument ImageDocument
		{
			get
			{
				return this.AnalyzerParameter.InputImageAccessor.ContainerDocument;
			}
		}
		
		/// <summary>
		/// Sets the input image and derives a mask accessor with the image accessor's bounds,
		/// except that the channel size is taken from the mask document; with no mask document the
		/// mask accessor is set to null.
		/// </summary>
		public virtual void SetImageAccessor(CyriTix.ImageAccessor imageAccessor, CyriTix.ImageDocument maskImageDocument)	
		{
			this.AnalyzerParameter.InputImageAccessor = imageAccessor;
			CyriTix.ImageAccessor maskImageAccessor = null;
			if (maskImageDocument != null)
			{
				CyriTix.SubsetBounds bounds = imageAccessor.Bounds.Clone();
				bounds.SetSize(CyriTix.ImageDimension.C, maskImageDocument.Bounds.SizeC);
				maskImageAccessor = maskImageDocument.CreateAccessor(bounds);
			}
			this.AnalyzerParameter.InputMaskImageAccessor = maskImageAccessor;
		}

		/// <summary>
		/// Looks up one image per histogram image name in AnalyzerData.Images, keeping the order of
		/// the names; returns null when the analyzer is not an Analyzer2dBase or has no names.
		/// </summary>
		public virtual CyriTix.Primitives.Image2d[] GetHistogramImages()
		{
			Analyzer2dBase analyzer = this.AnalyzingFunction.Analyzer as Analyzer2dBase;
			if (analyzer == null)
			{
				return null;
			}

			CyriTix.Primitives.Image2d[] images = null;
			string[] histogramImageNames = analyzer.HistogramImageNames;
			if (histogramImageNames != null)
			{
				images = new CyriTix.Primitives.Image2d[histogramImageNames.Length];
				for (int i = 0; i < histogramImageNames.Length; i++)
				{
					images[i] = this.AnalyzerData.Images[histogramImageNames[i]];
				}
			}

			return images;
		}

		/// <summary>
		/// Returns Int32Rect.Empty when the analyzer is not an Analyzer2dBase.
		/// </summary>
		public virtual System.Windows.Int32Rect GetRoi()
		{
			Analyzer2dBase analyzer = this.AnalyzingFunction.Analyzer as Analyzer2dBase;
			if (analyzer == null)
			{
				return System.Windows.Int32Rect.Empty;
			}

			return analyzer.Roi;
		}

		public virtual void ResetSegmenter()
		{
			this.AnalyzingFunction.ResetSegmenter(this.AnalyzerParameter);
		}

		public System.Collections.Generic.List<ImageChannelInformation> GetAdditionalChannels()
		{
			return this.AnalyzingFunction.GetAdditionalChannels();
		}

		/// <summary>
		/// The image, ROI, region class and graphic elements stay in the shared parameter after the
		/// update and are seen by later calls.
		/// </summary>
		public virtual void UpdateSegmenter(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect roi, Regions.RegionClass rc, Zenlelio.Micro.Graphics.GraphicElementCollection ges)
		{
			this.AnalyzerParameter.InputImageAccessor = imageAccessor;
			this.AnalyzerParameter.Roi = roi;
			this.AnalyzerParameter.SelectedRegionClass = rc;
			this.AnalyzerParameter.GraphicElementCollection = ges;

			this.AnalyzingFunction.UpdateSegmenter(this.AnalyzerParameter);
		}


		/// <summary>
		/// Overwrites the shared input, mask, ROI and class before segmenting, like AutoSegment.
		/// </summary>
		public virtual void ChannelSegment(CyriTix.ImageAccessor imageAccessor, CyriTix.ImageAccessor maskImageAccessor, System.Windows.Int32Rect roi, RegionClass rc)
		{
			this.AnalyzerParameter.InputImageAccessor = imageAccessor;
			this.AnalyzerParameter.InputMaskImageAccessor = maskImageAccessor;
			this.AnalyzerParameter.Roi = roi;
			this.AnalyzerParameter.SelectedRegionClass = rc;

			this.AnalyzingFunction.ChannelSegmentWizard(this.AnalyzerParameter, true);
		}


		/// <summary>
		/// With no region class it runs the wizard segmentation; with a class it runs plain Segment
		/// and leaves the result's offsets at their defaults.
		/// </summary>
		public virtual Analyzer2dResult AutoSegment(CyriTix.ImageAccessor imageAccessor, CyriTix.ImageAccessor maskImageAccessor, System.Windows.Int32Rect roi, RegionClass rc)
		{
			Analyzer2dResult analyzer2dResult = new Analyzer2dResult();

			this.AnalyzerParameter.InputImageAccessor = imageAccessor;
			this.AnalyzerParameter.InputMaskImageAccessor = maskImageAccessor;
			this.AnalyzerParameter.Roi = roi;
			this.AnalyzerParameter.SelectedRegionClass = rc;

			if (rc == null)
			{
				this.AnalyzingFunction.SegmentWizard(this.AnalyzerParameter, true);
				// Order matters: the offset is read before it is zeroed. Example: a segmentation
				// offset of (12, 8) is kept in SegmentationImageOffset, the parameter then holds
				// (0, 0), and the result's ImageOffset is (0, 0).
				this.SegmentationImageOffset = this.AnalyzerParameter.ImageOffset;
				this.AnalyzerParameter.ImageOffset = new Point(0.0, 0.0);
				
				analyzer2dResult.ImageOffset = this.AnalyzerParameter.ImageOffset;
				analyzer2dResult.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;
			}
			else
			{
				this.AnalyzingFunction.Segment(this.AnalyzerParameter, true);
			}
			
			// Hands back the parameter's regions collection as it stands after segmentation.
			analyzer2dResult.RegionsCollection = this.AnalyzerParameter.RegionsCollection;

			return analyzer2dResult;
		}

		

		/// <summary>
		/// Create analyzer setting related semi images from image accessor.
		/// </summary>
		/// <param name="imageAccessor">Source image accessor</param>
		/// <param name="ias">Analyzer setting</param>
		/// <param name="analyzerData">Analyzer instance</param>
		public static void CreateSemiImages(CyriTix.ImageAccessor imageAccessor, ImageAnalysisSetting ias, Apl.Analyzer2dData analyzerData)
		{
			// Returns without touching analyzerData when the accessor, the setting, the bounds or
			// either split result is missing or empty.
			if (imageAccessor == null)
			{
				return;
			}
			if (ias == null)
			{
				return;
			}

			Apl.Analyzer2dParameter ap = new Apl.Analyzer2dParameter();
			ap.InputImageAccessor = imageAccessor;
			
			CyriTix.SubsetBounds bounds = Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter.GetBounds(analyzerData, ap);
			if (bounds == null)
			{
				return;
			}

			CyriTix.ImageAccessorCollection timeAccessors = imageAccessor.Split3d(CyriTix.ImageDimension.C, bounds);
			if (timeAccessors.Count < 1)
			{
				return;
			}

			// Only the first accessor from the channel split is used; it is split again into 2-D
			// accessors, which are indexed by display channel position below.
			CyriTix.ImageAccessorCollection channeledAccessors = timeAccessors[0].Split2d();
			if (channeledAccessors.Count < 1)
			{
				return;
			}

			analyzerData.Roi.Rectangle = ap.Roi;
			RegionClass selectedRegionClass = ias.SelectedRegionClass;
			analyzerData.SetImageSize(channeledAccessors[0]);

			CyriTix.ImageDocument imageDocument = imageAccessor.Container as CyriTix.ImageDocument;
			CyriTix.View.DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;

			CyriTix.View.ChannelSettingCollection cscp = displaySetting.Channels;
			// The selected class's channel name must appear in the document's display channels and
			// its index must fall inside the 2-D accessor list; otherwise
			// InvalidOperationException is thrown. Example: a class on the third display channel
			// gives index 2 and needs at least three accessors.
			int channelIndex = cscp.IndexOf(selectedRegionClass.ImageChannelName);
			string exceptionMessage;

			if (channelIndex < 0)
			{
				exceptionMessage = string.Format("Image doesn't have channel '{0}'", selectedRegionClass.ImageChannelName);
				throw new System.InvalidOperationException(exceptionMessage);
			}
			
			if(channeledAccessors.Count <= channelIndex)
			{
				exceptionMessage = string.Format("Image doesn't have channel data");
				throw new System.InvalidOperationException(exceptionMessage);
			}
					
			CyriTix.ImageAccessor imageAccessorExt = channeledAccessors[channelIndex];
			// Colour pixels are added as three component images named imRed, imGreen and imBlue,
			// grey pixels as one image named im.
			if (CyriTix.PixelHelper.GetIsColor(imageAccessorExt.PixelType))
			{
				analyzerData.AddImage("imRed", imageAccessorExt, CyriTix.ImageComponent.Red);
				analyzerData.AddImage("imGreen", imageAccessorExt, CyriTix.ImageComponent.Green);
				analyzerData.AddImage("imBlue", imageAccessorExt, CyriTix.ImageComponent.Blue);
			}
			else
			{
				analyzerData.AddImage("im", imageAccessorExt, CyriTix.ImageComponent.Gray);
			}

			analyzerData.ImageAnalysisSetting = ias;

			
		}

		

		/// <summary>
		/// Adds a region list for every class with an image channel whose name is not yet in the
		/// parameter's collection, so repeated calls add no duplicates, and registers it in
		/// AnalyzerData with the class ID. The collection is then sized to the ROI and its IDs are
		/// reassigned before connecting.
		/// </summary>
		protected void EnsureRegions(Apl.Analyzer2dParameter ap)
		{
			Regions.ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
			if (ias == null)
			{
				return;
			}

			System.Collections.Generic.IList<RegionClass> classes = ias.GetRegionClassList(false, true);
			foreach (RegionClass c in classes)
			{
				if (c.HasImageChannel && !ap.RegionsCollection.Contains(c.Name))
				{
					Regions.Regions2d regions = this.AnalyzerData.AddRegions(c.Name, c.ID);
					regions.ImageAnalysisSetting = ias;
					regions.ID = c.ID;

					ap.RegionsCollection.Add(regions);
				}
			}
			ap.RegionsCollection.SetImageSize(ap.Roi.Width, ap.Roi.Height);
			ap.RegionsCollection.ReassignIDs();
			int x0, y0;
			x0 = ap.Roi.X;
			y0 = ap.Roi.Y;
			// Connect runs on ROI-local coordinates and the regions are shifted back afterwards.
			// Example: with the ROI at (100, 50), a point at (130, 70) is at (30, 20) during
			// Connect and at (130, 70) again afterwards.
			ap.RegionsCollection.Translate(-x0, -y0);
			this.InteractiveAnalyzingFunction.Connect(ap);
			ap.RegionsCollection.Translate(x0, y0);
		}
	}
}
