/*
 * Provides a shared base for segmenters that turn binary images into classified regions, plus one
 * concrete segmenter that reads those images from image channels. InitializeBase builds the same
 * two-level class template as the multichannel segmenter, adds a minimum-area and a fill parameter
 * to the single class, and flags that an external mask is needed. SegmentBase reads those
 * parameters back through GetRegionClassParametersSegmentation, copies one 8-bit image per class
 * that has an image channel, then traces each image into regions for its class. The parameter,
 * image and region lists share one index, so entry i of each belongs to the same class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Analyzing.Processing
{
    public abstract class SegmenterBuiltinBinaryBase : SegmenterBase
    {
        /// <summary>
        /// Subclasses call this from Initialize with their own key, which is stored in the script
        /// description.
        /// </summary>
        protected void InitializeBase(ImageAnalysisSetting ias, String segmenterSource)
        {
            if (ias == null)
                return;

            RegionClass rootTemplate = ias.RootTemplate;
            rootTemplate.Clear();

            string baseNameRoot = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string baseNameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string baseNameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");
            string name = string.Format(baseNameClasses);
            string nameSub = string.Format(baseNameClass);

            ias.Root.Name = baseNameRoot;
            rootTemplate = ias.AddRegionClassTemplate("RootTemplate", name, 11, Color.FromRgb(180, 0, 0));
            rootTemplate.RegionClassType = RegionClassType.Collection;

            rootTemplate = ias.AddRegionClassTemplate(name, nameSub, 12, Color.FromRgb(255, 0, 0));
            rootTemplate.RegionClassType = RegionClassType.Single;

            // SegmentBase finds these parameters by the IDs MinArea1 and Fill1, so those IDs must
            // match the lookups below. Minimum area defaults to 1, within a range of 1 to 1000.
            AnalysisParameterMinArea paraMinArea = new AnalysisParameterMinArea("MinArea1");
            paraMinArea.Minimum = 1.0;
            paraMinArea.Value = 1.0;
            paraMinArea.Maximum = 1000.0;
            paraMinArea.MustExecute = true;
            rootTemplate.Parameters.Add(paraMinArea);

            // Fill is off by default; when switched on, the trace mode gains AddLevel1Regions.
            AnalysisParameterBoolean fill = new AnalysisParameterBoolean("Fill1");
            fill.Name = "@ImageAnalysisWizard_SegmentationFill";
            fill.Value = false;
            fill.MustExecute = true;
            rootTemplate.Parameters.Add(fill);

            AnalysisConditionMinMax minMax = new AnalysisConditionMinMax("MinMax1");
            minMax.Name = "MinMax";
            rootTemplate.Conditions.Add(minMax);

            AnalysisInteractiveParameterEdit edit = new AnalysisInteractiveParameterEdit("RegionEdit1");
            rootTemplate.InteractiveParameters.Add(edit);

            AnalysisInteractiveParameterRegionGrow grow = new AnalysisInteractiveParameterRegionGrow("RegionGrow1");
            grow.IntensityTolerance = 10;
            grow.ColorTolerance = 10;
            rootTemplate.InteractiveParameters.Add(grow);

            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", segmenterSource);
            // Marks the setting as needing an external mask in addition to the images.
            ias.ScriptDescription.NeedExternalMask = true;

            ias.ImageAccessorDimension = ImageDimension.C;
            // The steps come from ImageAnalysisSettingHelper here, not from the multichannel
            // segmenter's own step list.
            ImageAnalysisSettingHelper.InitializeAnalysisSteps(ias);
        }

        /// <summary>
        /// hasMask selects the source: mask accessors looked up by class name, or image accessors
        /// looked up by the class's image channel name. Returns null when the helper fails, a
        /// required mask is absent, there is no setting or no class with an image channel, or any
        /// class has no accessor.
        /// </summary>
        protected SegmentReturnPara SegmentBase(Analyzer2dParameter ap, bool hasMask)
        {
            SegmentReturnPara returnPara = new SegmentReturnPara();
            SegmenterHelper helper = new SegmenterHelper();
            if (!helper.Initialize(AnalyzerData, ap))
                return null;

            if (hasMask && !helper.HasMaskImage)
                return null;

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return null;

            int borderSize = 0;
            ImageAnalyzingSettingParaSegmentation p = GetRegionClassParametersSegmentation(ias, out borderSize);
            if (p == null)
                return null;

            List<RegionClassParaSegmentation> paras = p.Parameters;
            if (paras == null)
                return null;

            // The parameter helper only ever sets borderSize to 0, so the border here is
            // ParticleSize alone; a nonzero value would be halved, with 8 becoming 4.
            if (borderSize != 0)
                borderSize /= 2;

            borderSize += ap.ParticleSize;

            // Deflate before sizing and inflate after the images are copied; both calls use
            // ParticleSize.
            AnalyzerData.Images.DeflateImages(ap.ParticleSize);
            AnalyzerData.SetImageSize(helper.ImageAccessor2d, borderSize);

            AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

            #region Check if always right
            // Regions from an earlier run are removed before the new region sets are added.
            AnalyzerData.RemoveAllRegions();
            #endregion

            List<Image2d> images = new List<Image2d>();
            for (int i = 0; i < paras.Count; i++)
            {
                RegionClassParaSegmentation para = paras[i];
                ImageAccessor accessor = null;
                if (hasMask)
                {
                    accessor = SegmenterBase.GetImageAccessor2d(helper.ImageMaskAccessor2dCollection, para.RegionClass.Name);
                }
                else
                {
                    accessor = SegmenterBase.GetImageAccessor2d(helper.ImageAccessor2dCollection, para.RegionClass.ImageChannelName);
                }
                // One missing accessor aborts the whole call, because the image list must line up
                // with paras.
                if (accessor == null)
                {
                    AnalyzerData.Images.InflateImages(ap.ParticleSize);
                    return null;
                }

                PixelHelper.GetComponentPixelType(accessor.PixelType);

                string name = "$Channel$" + para.RegionClass.Name;

                // Each class gets an 8-bit image named "$Channel$" followed by the class name.
                Image2d img = AnalyzerData.AddImage(name, accessor, ImageComponent.Gray, PixelType.Gray8);
                images.Add(img);
            }

            #region Feature Data

            Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);

            AnalyzerData.Images.InflateImages(ap.ParticleSize);

            #endregion

            Regions2dCollection rs = new Regions2dCollection();
            for (int i = 0; i < paras.Count; i++)
            {
                RegionClassParaSegmentation para = paras[i];

                // The region set takes its name from the class looked up by RegionId, and its ID
                // is then set from the stored class; both IDs were filled from the same class.
                RegionClass rc = ias.GetRegionClass(para.RegionId);
                Regions2d regions = AnalyzerData.AddRegions(rc.Name, rc.ID);
                regions.ImageAnalysisSetting = ias;
                regions.ID = para.RegionClass.ID;
                rs.Add(regions);
            }

            AnalyzerData.MeasureFrame = ias.MeasureFrame;

            for (int i = 0; i < paras.Count; i++)
            {
                RegionClassParaSegmentation para = paras[i];
                // MinArea and the trace mode come from the class parameters, while the two range
                // values and the final flag are fixed for every class.
                ir.SplitBinary(images[i], rs[i], 1.0, 100000.0, TraceImageThresholdMode.Default, para.MinArea, true, para.TraceImageMode, ias.MeasureFrame);

                int id = rs[i].ID;
                // Every region in the set is classified with the set's ID, which is the class ID.
                Regions2dOperations.Classify(rs[i], id);
            }

            ap.RegionsCollection = rs;

            if (hasMask)
            {
                // With a mask, the working images are removed after tracing, so only the regions
                // stay in AnalyzerData.
                AnalyzerData.RemoveAllImages();
            }

            return returnPara;
        }

        #region Parameter Auswertung

        /// <summary>
        /// Simple Clases for parameters handling 
        /// </summary>
        private class ImageAnalyzingSettingParaSegmentation
        {
            /// <summary>
            /// One entry per class with an image channel, filled in place by
            /// GetRegionClassParametersSegmentation.
            /// </summary>
            public List<RegionClassParaSegmentation> Parameters
            {
                get { return this.parameters; }
            }

            public bool MustCondition { get; set; }

            List<RegionClassParaSegmentation> parameters = new List<RegionClassParaSegmentation>();
        }

        private class RegionClassParaSegmentation
        {
            public RegionClass RegionClass { get; set; }
            public int RegionId { get; set; }
            public string ImageChannelName { get; set; }

            /// <summary>
            /// Taken from MinArea1 and truncated to int; it is 1 when that parameter is missing.
            /// </summary>
            public int MinArea { get; set; }
            public TraceImageModes TraceImageMode { get; set; }
        }

        /// <summary>
        /// Get Parameter for segmentation process
        /// </summary>
        static ImageAnalyzingSettingParaSegmentation GetRegionClassParametersSegmentation(ImageAnalysisSetting ias, out int borderSize)
        {
            // borderSize stays 0 on every return path.
            borderSize = 0;
            ImageAnalyzingSettingParaSegmentation asp = new ImageAnalyzingSettingParaSegmentation();
            List<RegionClassParaSegmentation> paras = asp.Parameters;
            asp.MustCondition = ias.AnalysisStepCollection.ExistConditionStep;
            if (ias == null)
                return null;

            // Only classes with an image channel get an entry; if no class has one, the method
            // returns null and SegmentBase stops.
            IList<RegionClass> classes = ias.GetRegionClassList(false, true);
            for (int i = 0; i < classes.Count; i++)
            {
                RegionClass rc = classes[i];

                if (rc.HasImageChannel)
                {
                    RegionClassParaSegmentation para = new RegionClassParaSegmentation();
                    paras.Add(para);
                    para.RegionClass = rc;
                    para.RegionId = rc.ID;
                    para.ImageChannelName = rc.ImageChannelName;
                }
            }

            if (paras.Count == 0)
                return null;

            for (int i = 0; i < paras.Count; i++)
            {
                RegionClassParaSegmentation para = paras[i];
                RegionClass rc = para.RegionClass;
                // The int cast truncates, so a value of 12.8 becomes 12.
                AnalysisParameterMinArea apMinArea = rc.Parameters["MinArea1"] as AnalysisParameterMinArea;
                if (apMinArea != null)
                    para.MinArea = (int)apMinArea.Value;
                else
                    para.MinArea = 1;

                AnalysisParameterBoolean paraFill = rc.Parameters["Fill1"] as AnalysisParameterBoolean;
                // The trace mode starts at Default and gains AddLevel1Regions only when Fill1
                // exists and is true.
                para.TraceImageMode = TraceImageModes.Default;
                if (paraFill != null)
                {
                    bool fill = paraFill.Value;
                    if (fill)
                        para.TraceImageMode |= TraceImageModes.AddLevel1Regions;
                }
            }
            return asp;
        }

        #endregion
    }

    [SegmenterAttribute("SegmenterBuiltinBinary", typeof(SegmenterBuiltinBinary))]
    public class SegmenterBuiltinBinary : SegmenterBuiltinBinaryBase
    {
        public const string SegmenterKey = "SegmenterBuiltinBinary";

        public override void Initialize(ImageAnalysisSetting ias)
        {
            InitializeBase(ias, SegmenterKey);
        }

        /// <summary>
        /// Passes false, so image channels are read and no mask image is required.
        /// </summary>
        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            return base.SegmentBase(ap, false);

        }
    }
}
