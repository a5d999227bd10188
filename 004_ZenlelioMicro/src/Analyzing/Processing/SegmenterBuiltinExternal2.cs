/*
 * Performs the same setup and run as the default multichannel segmenter, except that the child
 * class is drawn in red. Initialize clears the root template and adds a collection class and a
 * single child with default segmentation parameters, a min/max condition, and edit and region-grow
 * tools, then sets the script description and steps. Segment needs AnalyzerData with an analysis
 * setting. It resizes the images with a border, runs each class segmenter on the image of its
 * channel into one new region collection, then builds feature images and restores the image size.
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
    [Segmenter("SegmenterBuiltinExternal2", typeof(SegmenterBuiltinExternal2))]
    public class SegmenterBuiltinExternal2 : SegmenterBase
    {
        public const string SegmenterKey = "SegmenterBuiltinExternal2";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null) return;

            RegionClass rc = ias.RootTemplate;
            rc.Clear();

            // initialize root (classes)
            string simpleName = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string nameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string nameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
            string name = string.Format(nameClasses);
            string nameChild = string.Format(nameClass);
            ias.Root.Name = simpleName;

            rc = ias.AddRegionClassTemplate("RootTemplate", name, (int)ZLogicalColorID.Root, Color.FromRgb(180, 0, 0));
            rc.RegionClassType = RegionClassType.Collection;
            rc = ias.AddRegionClassTemplate(name, nameChild, (int)ZLogicalColorID.Class, Color.FromRgb(255, 0, 0));
            rc.RegionClassType = RegionClassType.Single;

            var segmenterClassBuiltinDefault = new SegmenterClassBuiltinDefault();
            // Default segmentation parameters are written into the child class, since rc no longer
            // points at the collection.
            segmenterClassBuiltinDefault.InitializeParameters(rc);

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

            // The script description carries SegmenterKey, the same text the attribute registers
            // this class under.
            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", SegmenterKey);
            ias.ImageAccessorDimension = ImageDimension.RGBIntensity;

            ImageAnalysisSettingHelper.InitializeAnalysisSteps(ias);
        }

        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            SegmentReturnPara sp = new SegmentReturnPara();

            var helper = new SegmenterHelper();
            // A failed helper setup or a missing setting returns null rather than an empty result.
            if (helper.Initialize(AnalyzerData, ap) == false)
            {
                return null;
            }

            var ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }
            SegmenterClassProcCollection sc = SegmenterBase.CreateSegmenters(ias, helper.IsColor);

            int borderSize = sc.GetBorderSize();
            // Example: a class border of 4 and a particle size of 2 give 6, used both for
            // SetImageSize and for every class segmenter.
            borderSize += ap.ParticleSize;
            // enlarge images to make it useable for filtering
            AnalyzerData.Images.DeflateImages(ap.ParticleSize);
            AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);
            AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

            // Old regions are removed first so that only this run's regions remain.
            AnalyzerData.RemoveAllRegions();

            sp.Roi = new System.Windows.Int32Rect(helper.ImageAccessor2d.Bounds.StartX, helper.ImageAccessor2d.Bounds.StartY, 0, 0);

            // A new collection is created on each call, so regions from the previous call are not
            // kept in ap.
            ap.RegionsCollection = new Regions2dCollection();

            // == MeasureFrame
            AnalyzerData.MeasureFrame = ias.MeasureFrame;

            foreach (SegmenterClassProcBase segmenter in sc)
            {
                ImageAccessor imageAccessor2d = SegmenterBase.GetImageAccessor2d(helper.ImageAccessor2dCollection, segmenter.RegionClass.ImageChannelName);
                // Classes with no image for their channel name are skipped.
                if (imageAccessor2d != null)
                {
                    var spc = segmenter;
                    // All classes share one region collection, one border size and one result sp.
                    spc.Segmenter.Segment(spc, imageAccessor2d, AnalyzerData, this.Functions, interactive, helper.ValidBitsPerPixel,
                                             ap.RegionsCollection, spc.RegionClass, borderSize, ap.ParticleSize, sp);
                }
            }

            //prepare return

            Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);

            // deflate image back to original size
            AnalyzerData.Images.InflateImages(ap.ParticleSize);

            // The region collection's size comes from the first image, and only if there is one.
            if (AnalyzerData.Images.Count > 0)
            {
                ap.RegionsCollection.SetImageSize(AnalyzerData.Images[0].Width, AnalyzerData.Images[0].Height);
            }

            return sp;
        }
    }
}
