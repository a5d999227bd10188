/*
 * Gives every region class that has an image channel exactly one region covering the whole image.
 * Initialize rebuilds the class templates, adds interactive parameters and fills the step list, so
 * it must run before Segment. Segment collects the channel-bearing classes, resets the analyzer's
 * images and regions, and then adds one full-frame rectangle per class. The result is stored on
 * the Analyzer2dParameter for the later steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Processing
{
	[Segmenter(SegmenterBuiltinWholeImage.SegmenterKey, typeof(SegmenterBuiltinWholeImage))]
	public class SegmenterBuiltinWholeImage : SegmenterBase
	{
		public const string SegmenterKey = "SegmenterBuiltinWholeImage";

		public SegmenterBuiltinWholeImage()
			: base()
		{

		}

		/// <summary>
		/// A null setting leaves everything untouched. Otherwise the existing root template is
		/// cleared and replaced by a Collection template that holds one Single class.
		/// </summary>
		public override void Initialize(ImageAnalysisSetting ias)
		{
			if (ias == null)
			{
				return;
			}

			RegionClass rootTemplate = ias.RootTemplate;
			rootTemplate.Clear();

			string nameRoot = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
			string nameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
			string nameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
			string name1 = string.Format(nameClasses);
			string nameN = string.Format(nameClass);
			ias.Root.Name = nameRoot;
			rootTemplate = ias.AddRegionClassTemplate("RootTemplate", name1, 11, Color.FromRgb(180, 0, 0));
			rootTemplate.RegionClassType = Zenlelio.Micro.Analyzing.Regions.RegionClassType.Collection;

			RegionClass regionClass = ias.AddRegionClassTemplate(name1, nameN, 12, Color.FromRgb(255, 0, 0));
			regionClass.RegionClassType = Zenlelio.Micro.Analyzing.Regions.RegionClassType.Single;

			// Both interactive editing and region growing are offered on the single class, and
			// growing starts with intensity and color tolerances of 10.
			AnalysisInteractiveParameterEdit editParameter = new AnalysisInteractiveParameterEdit("RegionEdit1");
			regionClass.InteractiveParameters.Add(editParameter);

			AnalysisInteractiveParameterRegionGrow growParameter = new AnalysisInteractiveParameterRegionGrow("RegionGrow1");
			growParameter.IntensityTolerance = 10;
			growParameter.ColorTolerance = 10;
			regionClass.InteractiveParameters.Add(growParameter);

			ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", SegmenterKey);
			ias.ImageAccessorDimension = ImageDimension.XYC;

			InitializeAnalysisSteps(ias);
		}

		/// <summary>
		/// Replaces the step list with five fixed steps in the order Class, Segmentation,
		/// Interactive, Features, Measure, and makes the first one current. A missing collection
		/// leaves the steps unchanged.
		/// </summary>
		private static void InitializeAnalysisSteps(ImageAnalysisSetting ias)
		{
			AnalysisStepCollection steps = ias.AnalysisStepCollection;
			if (steps == null)
			{
				return;
			}
			steps.Clear();
			steps.Add(new AnalysisStep("Class", false, false));
			steps.Add(new AnalysisStep("Segmentation", false, false));
			steps.Add(new AnalysisStep("Interactive"));
			steps.Add(new AnalysisStep("Features", false, false));
			steps.Add(new AnalysisStep("Measure", false, false));

			if (ias.AnalysisStepCollection.Count > 0)
			{
				ias.CurrentAnalysisStep = steps[0];
			}
			else
			{
				ias.CurrentAnalysisStep = null;
			}
		}

		/// <summary>
		/// Returns null, leaving images and regions as they were, in any of four cases: the helper
		/// fails, a mask image is present, there is no setting, or no class has an image channel.
		/// On success the result carries only a zero-size Roi at the accessor's start point.
		/// </summary>
		public override SegmentReturnPara Segment(Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter ap, bool interactive)
		{
			SegmentReturnPara segmentReturnPara = new SegmentReturnPara();
			SegmenterHelper sh = new SegmenterHelper();
			if (sh.Initialize(this.AnalyzerData, ap) == false)
			{
				return null;
			}

			if (sh.HasMaskImage == true)
			{
				return null;
			}

			ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
			if (ias == null)
			{
				return null;
			}
			int parentBorderSize = 0;
			ImageAnalyzingSettingParaSegmentation regionClassParameters = GetRegionClassParametersSegmentation(ias, ref parentBorderSize);
			if (regionClassParameters == null)
			{
				return null;
			}

			List<RegionClassParaSegmentation> regionClassParameterList = regionClassParameters.Parameters;
			if (regionClassParameterList == null)
			{
				return null;
			}

			// Images are deflated before the size is changed and inflated only after
			// EnsureFeatureImages. This lets feature images added there go through the same
			// inflate step.
			this.AnalyzerData.Images.DeflateImages(0);

			this.AnalyzerData.SetImageSize(sh.ImageAccessor2d, parentBorderSize);

			AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
			AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

			// Earlier regions are removed first, so repeated calls do not pile up regions.
			this.AnalyzerData.RemoveAllRegions();

			segmentReturnPara.Roi = new Int32Rect(sh.ImageAccessor2d.Bounds.StartX, sh.ImageAccessor2d.Bounds.StartY, 0, 0);
			Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);

			this.AnalyzerData.Images.InflateImages(0);

			// Regions are created in the same order as regionClassParameterList, so index i refers
			// to the same class in both loops.
			Regions2dCollection regionsCollection = new Regions2dCollection();
			for (int i = 0; i < regionClassParameterList.Count; i++)
			{
				RegionClassParaSegmentation sp = regionClassParameterList[i];
				Zenlelio.Micro.Analyzing.Regions.RegionClass rc = ias.GetRegionClass(sp.RegionId);

				Regions2d regions = AnalyzerData.AddRegions(rc.Name, rc.ID);
				regions.ImageAnalysisSetting = ias;
				regions.ID = sp.RegionClass.ID;
				regionsCollection.Add(regions);
			}
			// The frame size comes from the first image. For example, a 1024 by 768 image gives
			// each class one rectangle at (0,0) that is 1024 by 768. With no images, the lists
			// stay empty and ap.RegionsCollection is not replaced.
			if (AnalyzerData.Images.Count > 0)
			{
				int w = AnalyzerData.Images[0].Width;
				int h = AnalyzerData.Images[0].Height;

				for (int i = 0; i < regionClassParameterList.Count; i++)
				{
					Region2d region = new Region2d();
					region.SetRectangle(0, 0, w, h);
					Regions2d regions = regionsCollection[i];
					regions.Add(region);

					int regionClassId = regionsCollection[i].ID;
					Regions2dOperations.Classify(regionsCollection[i], regionClassId);
				}
				ap.RegionsCollection = regionsCollection;

				ap.RegionsCollection.SetImageSize(w, h);
			}

			return segmentReturnPara;
		}

		private class ImageAnalyzingSettingParaSegmentation
		{
			public ImageAnalyzingSettingParaSegmentation()
			{
			}

			public List<RegionClassParaSegmentation> Parameters
			{
				get
				{
					return this.parameters;
				}
			}
			private List<RegionClassParaSegmentation> parameters = new List<RegionClassParaSegmentation>();
		}

		private class RegionClassParaSegmentation
		{
			public RegionClass RegionClass
			{
				get;
				set;
			}

			public int RegionId
			{
				get;
				set;
			}

			public string ImageChannelName
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Keeps, in list order, only the classes that have an image channel. borderSize is always
		/// reset to 0. Returns null for a null setting or when no class qualifies, which makes
		/// Segment return null.
		/// </summary>
		private static ImageAnalyzingSettingParaSegmentation GetRegionClassParametersSegmentation(Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting ias, ref int borderSize)
		{
			borderSize = 0;
			ImageAnalyzingSettingParaSegmentation ict = new ImageAnalyzingSettingParaSegmentation();
			List<RegionClassParaSegmentation> parameters = ict.Parameters;

			if (ias == null)
			{
				return null;
			}

			IList<RegionClass> classes = ias.GetRegionClassList(false, true);
			for (int i = 0; i < classes.Count; i++)
			{
				RegionClass classObject = classes[i];
				if (classObject.HasImageChannel == false)
				{
					continue;
				}

				RegionClassParaSegmentation rcp = new RegionClassParaSegmentation();
				parameters.Add(rcp);
				rcp.RegionClass = classObject;
				rcp.RegionId = classObject.ID;
				rcp.ImageChannelName = classObject.ImageChannelName;
			}

			if (parameters.Count == 0)
			{
				return null;
			}

			return ict;
		}
	}
}
