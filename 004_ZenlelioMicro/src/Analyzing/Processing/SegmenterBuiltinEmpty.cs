/*
 * Prepares an analysis setup without segmenting anything. Initialize builds the same root,
 * collection class and single red child class with edit and region-grow tools. It adds no default
 * segmentation parameters and no min/max condition, and it writes its own list of workflow steps
 * instead of using the shared helper. Segment returns an empty result and leaves images and
 * regions untouched.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Common;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [Segmenter("SegmenterBuiltinEmpty", typeof(SegmenterBuiltinEmpty))]
    public class SegmenterBuiltinEmpty : SegmenterBase
    {
        public const string SegmenterKey = "SegmenterBuiltinEmpty";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null) return;

            RegionClass rc = ias.RootTemplate;
            rc.Clear();

            // initialize root (classes)
            string simpleName = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string nameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string nameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
            // These Format calls pass the localized text through unchanged unless it holds braces,
            // which Format would parse.
            string name = string.Format(nameClasses);
            string nameChild = string.Format(nameClass);
            ias.Root.Name = simpleName;

            rc = ias.AddRegionClassTemplate("RootTemplate", name, (int)ZLogicalColorID.Root, Color.FromRgb(180, 0, 0));
            rc.RegionClassType = RegionClassType.Collection;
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


            InitializeAnalysisSteps(ias);
        }

        /// <summary>
        /// Replaces the step list with seven fixed steps; a setting without a step collection is
        /// left as it is.
        /// </summary>
        private static void InitializeAnalysisSteps(ImageAnalysisSetting ias)
        {
            AnalysisStepCollection ac = ias.AnalysisStepCollection;
            if (ac == null) return;

            ac.Clear();

            ac.Add(new AnalysisStep("Class", false, false));
            ac.Add(new AnalysisStep("Frame", false, false));
            ac.Add(new AnalysisStep("Segmentation", false, false));
            ac.Add(new AnalysisStep("Condition", false, false));
            // Interactive is the only step built with the one-argument constructor; all others
            // pass false, false.
            ac.Add(new AnalysisStep("Interactive"));
            ac.Add(new AnalysisStep("Features", false, false));
            ac.Add(new AnalysisStep("Measure", false, false));

            // After the seven Adds the first step, Class, becomes current; null is set only when
            // the collection is still empty.
            if (ias.AnalysisStepCollection.Count > 0)
            {
                ias.CurrentAnalysisStep = ac[0];
            }
            else
            {
                ias.CurrentAnalysisStep = null;
            }
        }

        /// <summary>
        /// Never returns null: the caller always gets a new result with default values, and no
        /// images, regions or feature images are touched.
        /// </summary>
        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            return new SegmentReturnPara();
        }
    }
}
