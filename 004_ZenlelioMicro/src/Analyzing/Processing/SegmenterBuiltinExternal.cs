/*
 * Prepares an analysis setup for segmentation that this class does not perform. Initialize builds
 * the root, a collection class and a single red child class with edit and region-grow tools, with
 * no default segmentation parameters and no min/max condition. It then applies the shared workflow
 * steps and afterwards InitializeAdditional. Segment does no work and returns an empty result.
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
    [Segmenter("SegmenterBuiltinExternal", typeof(SegmenterBuiltinExternal))]
    public class SegmenterBuiltinExternal : SegmenterBase
    {
        public const string SegmenterKey = "SegmenterBuiltinExternal";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null) return;

            RegionClass rc = ias.RootTemplate;
            // Clearing the root template first means the classes below are added to an emptied
            // template.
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
            // After this assignment rc is the child class, so the tools below attach to it, not to
            // the collection.
            rc = ias.AddRegionClassTemplate(name, nameChild, (int)ZLogicalColorID.Class, Color.FromRgb(255, 0, 0));
            rc.RegionClassType = RegionClassType.Single;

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
            // InitializeAdditional runs last, after the workflow steps have been set.
            InitializeAdditional(ias);
        }

        /// <summary>
        /// Returns a new default result, never null, without reading AnalyzerData or the images.
        /// </summary>
        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            return new SegmentReturnPara();
        }
    }
}
