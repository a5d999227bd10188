/*
 * Sets up a default multichannel analysis and runs it. Initialize clears the root template and
 * adds a collection class under it. It then adds a single white child class that gets default
 * segmentation parameters, a min/max condition, and edit and region-grow tools, and finally sets
 * the script description and workflow steps. Segment reads its setting from AnalyzerData and
 * resizes the images with a border. It then lets each class segmenter add regions from its own
 * channel image into one fresh collection, builds feature images and restores the image size.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [Segmenter("SegmenterBuiltinDefault", typeof(SegmenterBuiltinDefault))]
    public class SegmenterBuiltinDefault : SegmenterBase
    {
        public const string SegmenterKey = "SegmenterBuiltinDefault";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            // A null setting leaves everything unchanged and throws nothing.
            if (ias == null) return;

            RegionClass rc = ias.RootTemplate;
            rc.Clear();

            // initialize root (classes)
            string simpleName = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string nameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string nameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
            // string.Format with no arguments still parses the text, so a localized name
            // containing {{ becomes { and one containing {0} throws FormatException.
            string name = string.Format(nameClasses);
            string nameChild = string.Format(nameClass);
            ias.Root.Name = simpleName;

      // rc is reassigned twice, first to the collection class under the root template and then to
      // its single child, so everything below configures the child class.
      rc = ias.AddRegionClassTemplate("RootTemplate", name, (int)ZLogicalColorID.Root, Color.FromRgb(180, 0, 0));
            rc.RegionClassType = RegionClassType.Collection;
            rc = ias.AddRegionClassTemplate(name, nameChild, (int)ZLogicalColorID.Class, Colors.White);
      rc.RegionClassType = RegionClassType.Single;

      var segmenter_class_builtin_default = new SegmenterClassBuiltinDefault();
      segmenter_class_builtin_default.InitializeParameters(rc);

      //add minmax easy condition
      AnalysisConditionMinMax acmm = new AnalysisConditionMinMax("MinMax1");
      acmm.Name = "MinMax";
      rc.Conditions.Add(acmm);

            // add interactive parameters
            AnalysisInteractiveParameterEdit aipe = new AnalysisInteractiveParameterEdit("RegionEdit1");
            rc.InteractiveParameters.Add(aipe);

            AnalysisInteractiveParameterRegionGrow aipr = new AnalysisInteractiveParameterRegionGrow("RegionGrow1");
            aipr.IntensityTolerance = 10d;
            aipr.ColorTolerance = 10d;
            rc.InteractiveParameters.Add(aipr);

            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", SegmenterKey);
            ias.ImageAccessorDimension = ImageDimension.RGBIntensity;

            ImageAnalysisSettingHelper.InitializeAnalysisSteps(ias);
        }

        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            SegmentReturnPara sp = new SegmentReturnPara();
            var helper = new SegmenterHelper();
            // Returns null, not an empty result, when the helper cannot be set up or no setting
            // exists, so callers must check for null.
            if (helper.Initialize(AnalyzerData, ap) == false)
            {
                return null;
            }

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }
            SegmenterClassProcCollection sc = SegmenterBase.CreateSegmenters(ias, helper.IsColor);

            // The border adds the particle size to the value the class segmenters report: for
            // example 5 + 3 = 8 pixels. The same value goes to SetImageSize and to every class
            // segmenter.
            int borderSize = sc.GetBorderSize();
            borderSize += ap.ParticleSize;
            // enlarge images to make it useable for filtering
            AnalyzerData.Images.DeflateImages(ap.ParticleSize);
            AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);
            AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

            AnalyzerData.RemoveAllRegions();

            // The ROI starts at the accessor's origin with zero width and height, and sp is passed
            // to every class segmenter below.
            sp.Roi = new System.Windows.Int32Rect(helper.ImageAccessor2d.Bounds.StartX, helper.ImageAccessor2d.Bounds.StartY, 0, 0);

            ap.RegionsCollection = new Regions2dCollection();

            // == MeasureFrame
            AnalyzerData.MeasureFrame = ias.MeasureFrame;

            foreach (SegmenterClassProcBase segmenter in sc)
            {
                // A class whose channel name finds no image accessor gets null and is skipped, so
                // it yields no regions.
                ImageAccessor imageAccessor2d = SegmenterBase.GetImageAccessor2d(helper.ImageAccessor2dCollection, segmenter.RegionClass.ImageChannelName);
                if (imageAccessor2d != null)
                {
                    var spc = segmenter;
                    spc.Segmenter.Segment(spc, imageAccessor2d, AnalyzerData, this.Functions, interactive, helper.ValidBitsPerPixel,
                                                             ap.RegionsCollection, spc.RegionClass, borderSize, ap.ParticleSize, sp);
                }
            }

            //prepare return

            Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);

            // deflate image back to original size
            AnalyzerData.Images.InflateImages(ap.ParticleSize);

            // Without images the region collection's size is left unset; otherwise the first
            // image's width and height are used.
            if (AnalyzerData.Images.Count > 0)
            {
                ap.RegionsCollection.SetImageSize(AnalyzerData.Images[0].Width, AnalyzerData.Images[0].Height);
            }
            return sp;
        }
    }
}
