/*
 * Sets up a two-level region class template with interaction tools and a fixed eight-step
 * workflow, then segments images with per-class segmenters plus one extra channel named by
 * AdditionalChannelName. Initialize must run before segmenting, because Segment and GetBorderSize2
 * read the setting's additional channel collection. Segment1 and Segment only act when
 * AnalyzerData holds an ImageAnalysisSetting. Segment widens the image border by the per-class
 * border, the particle size and half the channel filter length. It then runs each class segmenter
 * into a fresh region collection, and Segment2 writes the filtered main image into the extra
 * channel before the images are inflated back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// The attribute string repeats SegmenterKey, which Initialize stores in the ScriptDescription.
    /// </summary>
    [SegmenterAttribute("SegmenterBuiltinApplication2", typeof(SegmenterBuiltinApplication2))]
    public class SegmenterBuiltinApplication2 : SegmenterBase
    {
        public const string SegmenterKey = "SegmenterBuiltinApplication2";
        /// <summary>
        /// Name of the extra channel reported by GetAdditionalChannels; Segment1 uses it as an
        /// image name and Segment2 prefixes it with "$Channel$".
        /// </summary>
        const String AdditionalChannelName = "rough";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null)
                return;

            RegionClass rootTemplate = ias.RootTemplate;
            // The existing root template is cleared before the new hierarchy is built, and the
            // variable is then reused for the templates created below.
            rootTemplate.Clear();

            string baseNameRoot = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string baseNameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string baseNameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
            string name = string.Format(baseNameClasses);
            string nameSub = string.Format(baseNameClass);

            ias.Root.Name = baseNameRoot;
            // Creates the collection class under RootTemplate with ID 11; the single class is then
            // added under that class's name with ID 12, so the two calls must keep this order.
            rootTemplate = ias.AddRegionClassTemplate("RootTemplate", name, 11, Color.FromRgb(180, 0, 0));
            rootTemplate.RegionClassType = RegionClassType.Collection;

            rootTemplate = ias.AddRegionClassTemplate(name, nameSub, 12, Color.FromRgb(255, 0, 0));
            rootTemplate.RegionClassType = RegionClassType.Single;
            SegmenterClassBuiltinDefault h = new SegmenterClassBuiltinDefault();
            // Default per-class segmentation parameters go only on the single class, not on the
            // collection.
            h.InitializeParameters(rootTemplate);

            AnalysisConditionMinMax minMax = new AnalysisConditionMinMax("MinMax1");
            minMax.Name = "MinMax";
            rootTemplate.Conditions.Add(minMax);

            AnalysisInteractiveParameterEdit edit = new AnalysisInteractiveParameterEdit("RegionEdit1");
            rootTemplate.InteractiveParameters.Add(edit);

            AnalysisInteractiveParameterRegionGrow grow = new AnalysisInteractiveParameterRegionGrow("RegionGrow1");
            grow.IntensityTolerance = 10;
            grow.ColorTolerance = 10;
            rootTemplate.InteractiveParameters.Add(grow);

            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", SegmenterKey);
            ias.ImageAccessorDimension = ImageDimension.QuadWavelengthChannel;

            // Replaces any workflow steps that were already present.
            InitializeAnalysisSteps(ias);
        }

        /// <summary>
        /// Rebuilds the step list in a fixed order and selects the first step, Set; when the
        /// setting has no step collection, nothing changes, including the current step.
        /// </summary>
        public static void InitializeAnalysisSteps(ImageAnalysisSetting ias)
        {
            AnalysisStepCollection stepCollection = ias.AnalysisStepCollection;
            if (stepCollection == null)
                return;

            stepCollection.Clear();

            stepCollection.Add(new AnalysisStep("Set", true, true));
            stepCollection.Add(new AnalysisStep("Class", false, false));
            stepCollection.Add(new AnalysisStep("Frame"));
            stepCollection.Add(new AnalysisStep("Segmentation"));
            stepCollection.Add(new AnalysisStep("Condition"));
            stepCollection.Add(new AnalysisStep("Interactive"));
            stepCollection.Add(new AnalysisStep("Features", false, false));
            stepCollection.Add(new AnalysisStep("Measure", false, false));

            if (stepCollection.Count > 0)
            {
                ias.CurrentAnalysisStep = stepCollection[0];
            }
            else
            {
                ias.CurrentAnalysisStep = null;
            }
        }

        public override List<ImageChannelInformation> GetAdditionalChannels()
        {
            // Segment1 and Segment2 fill the image for this one channel.
            return new List<ImageChannelInformation> { new ImageChannelInformation(AdditionalChannelName, false) };
        }

        public override void Segment1(Analyzer2dParameter ap, bool interactive)
        {
            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return;

            SegmenterHelper helper = new SegmenterHelper();
            if (!helper.Initialize(AnalyzerData, ap))
                return;

            ImageAccessor baseAccessor = helper.ImageAccessor2d;
            if (baseAccessor == null)
                return;

            // Without any additional channel there is nothing to derive, so the method ends before
            // image sizes are touched.
            if (ias.AdditionalChannelSetting.AdditionalChannelCollection.Count < 1)
                return;

            // The selected entry's parameter Key picks the derivation; a Key other than Roughness
            // or Waveness leaves additionalImage null.
            int selectedIndex = ias.AdditionalChannelSetting.SelectedIndex;
            AdditionalChannel additionalChannel = ias.AdditionalChannelSetting.AdditionalChannelCollection[selectedIndex];
            AnalysisParameters aps = additionalChannel.Parameters;

            Image2d additionalImage = null;
            if (aps.Key == "Roughness")
            {
                // Default length, used when the first parameter is not an integer parameter.
                int length = 9;
                AnalysisParameterInteger ai = aps[0] as AnalysisParameterInteger;
                if (ai != null)
                {
                    length = ai.Value;
                    // length must be odd number
                    length = 2 * (length / 2) + 1;
                }

                // The length is rounded up to odd: 8 gives 2*4+1 = 9, 9 stays 9, and 0 gives 1.
                // The border is then half the length, 9/2 = 4, and it is set on the image size
                // before the images are added.
                int borderSize = length / 2;
                AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);

                string name = AdditionalChannelName;
                // The channel image is created from the base accessor as 8-bit unsigned; the
                // Smooth image has the same pixel type and receives the Lowpass output.
                additionalImage = AnalyzerData.AddImage(name, baseAccessor, ImageComponent.BitsPerPixel8, PixelType.Gray8);
                Image2d imageLowPass = AnalyzerData.AddImage(name + "Smooth", PixelType.Gray8);
                if (length <= 5)
                {
                    ii.Lowpass(additionalImage, imageLowPass, length, 1);
                }
                else
                {
                    ii.Lowpass(additionalImage, imageLowPass, length, 1);
                }
                // The channel image is both the first and the last argument of Subtract, with the
                // Smooth image between them.
                ii.Subtract(additionalImage, imageLowPass, additionalImage);
            }
            else if (aps.Key == "Waveness")
            {
                // Same length rule as the Roughness branch, but here Lowpass is called on the
                // channel image alone.
                int length = 9;
                AnalysisParameterInteger ai = aps[0] as AnalysisParameterInteger;
                if (ai != null)
                {
                    length = ai.Value;
                    // length must be odd number
                    length = 2 * (length / 2) + 1;
                }

                int borderSize = length / 2;
                AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);

                string name = AdditionalChannelName;
                additionalImage = AnalyzerData.AddImage(name, baseAccessor, ImageComponent.BitsPerPixel8, PixelType.Gray8);
                Image2d imageLowPass = AnalyzerData.AddImage(name + "Smooth", PixelType.Gray8);
                ii.Lowpass(additionalImage, length);
            }

            #region Show additionalImage in ImageWindow for debugging and check
            // Only when an input mask accessor is given is the derived image copied into that
            // accessor's container document; the change is then raised so listeners of the
            // document see the new data.
            if (ap.InputMaskImageAccessor != null)
            {
                ImageAccessor accessor = ap.InputMaskImageAccessor;
                ImageDocument doc = accessor.Container as ImageDocument;
                Analyzer2dData.GetImageDocument(additionalImage, doc);
                doc.RaiseDataChanged();
            }
            #endregion
        }

        /// <summary>
        /// Returns the raw length from the selected channel's first parameter, 9 by default,
        /// without Segment1's odd rounding. Segment halves it for the border, while Segment2 passes
        /// it on unchanged.
        /// </summary>
        private int GetBorderSize2()
        {
            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return 0;
            if (ias.AdditionalChannelSetting.AdditionalChannelCollection.Count < 1)
                return 0;

            int selectedIndex = ias.AdditionalChannelSetting.SelectedIndex;
            AdditionalChannel additionalChannel = ias.AdditionalChannelSetting.AdditionalChannelCollection[selectedIndex];
            AnalysisParameters aps = additionalChannel.Parameters;
            int length = 9;
            AnalysisParameterInteger ai = aps[0] as AnalysisParameterInteger;
            if (ai != null)
            {
                length = ai.Value;
            }
            return length;
        }

        private void Segment2()
        {
            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return;

            if (ias.AdditionalChannelSetting.AdditionalChannelCollection.Count < 1)
                return;

            int borderSize = GetBorderSize2();

            // Segment calls this after the class segmenters have run, once image sizes are set,
            // and the first image is the source.
            Image2d mainImage = AnalyzerData.Images[0];

            Image2d additionalImage = AnalyzerData.AddImage("$Channel$" + AdditionalChannelName, mainImage.PixelType);
            bool fastMean = true;
            // Lengths up to 5 take LowpassIpp and longer ones take Lowpass; fastMean is a fixed
            // local, so only the length decides.
            if (fastMean && borderSize <= 5)
            {
                ii.LowpassIpp(mainImage, additionalImage, borderSize, 1);
            }
            else
            {
                ii.Lowpass(mainImage, additionalImage, borderSize, 1);
            }
        }

        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            SegmentReturnPara returnPara = new SegmentReturnPara();
            SegmenterHelper helper = new SegmenterHelper();
            // Returns null rather than an empty result when the helper cannot be initialized or no
            // setting exists, so callers must handle null.
            if (!helper.Initialize(AnalyzerData, ap))
                return null;

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return null;

            SegmenterClassProcCollection segs = SegmenterBase.CreateSegmenters(ias, helper.IsColor);
            // Border example: a class border of 3, a ParticleSize of 2 and a channel length of 9
            // give 3 + 2 + 9/2 = 9 pixels.
            int borderSize = segs.GetBorderSize();
            borderSize += ap.ParticleSize;

            int borderSize2 = GetBorderSize2();
            borderSize += borderSize2 / 2;

            // Images are shrunk by ParticleSize before sizing and inflated by the same amount at
            // the end, so the two calls stay paired around the segmentation.
            AnalyzerData.Images.DeflateImages(ap.ParticleSize);

            AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);

            AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

            #region Check if always right
            // Regions from an earlier run are dropped, so every call starts from an empty region
            // set.
            AnalyzerData.RemoveAllRegions();
            #endregion

            // The ROI carries only the start of the accessor bounds; its width and height stay 0.
            returnPara.Roi = new Int32Rect(helper.ImageAccessor2d.Bounds.StartX, helper.ImageAccessor2d.Bounds.StartY, 0, 0);
            // A fresh collection that every class segmenter adds its regions to.
            ap.RegionsCollection = new Regions2dCollection();

            AnalyzerData.MeasureFrame = ias.MeasureFrame;

            foreach (SegmenterClassProcBase seg in segs)
            {
                // Each class reads the accessor named by its image channel; a class whose channel
                // is not found is skipped without an error.
                ImageAccessor accessor = SegmenterBase.GetImageAccessor2d(helper.ImageAccessor2dCollection, seg.RegionClass.ImageChannelName);
                if (accessor != null)
                {
                    seg.Segmenter.Segment(seg, accessor, AnalyzerData, Functions, interactive, helper.ValidBitsPerPixel, ap.RegionsCollection, seg.RegionClass, borderSize, ap.ParticleSize, returnPara);
                }
            }

            // Runs after all class segmenters, while the images still have their deflated size.
            Segment2();

            Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);

            // The region image size is taken from the first image after inflation; with no images
            // it is left unchanged.
            AnalyzerData.Images.InflateImages(ap.ParticleSize);
            if (AnalyzerData.Images.Count > 0)
                ap.RegionsCollection.SetImageSize(AnalyzerData.Images[0].Width, AnalyzerData.Images[0].Height);

            return returnPara;
        }
    }
}
