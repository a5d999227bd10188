/*
 * Segments kernels with the configured segmenters, then derives a zone of influence around each
 * kernel and a ring of adjustable thickness at each kernel's edge. Initialize builds the class
 * tree Root, zois, zoi, kernels, kernel and zoi, rings, ring, and InitializeFeatures gives the
 * zone classes their features. Segment runs every segmenter except those for zoi and ring, takes
 * the first regions collection as kernels, grows zones by watershed over a distance image, and
 * builds rings by eroding or dilating the kernel mask. The scratch images are padded by one pixel
 * around those steps and the whole image set by the particle size around the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Analyzing.Processing;
using CyriTix;
using Zenlelio.Micro.Analyzing.Regions;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Diagnostics;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Registers this type under SegmenterKey, the same key written into the script description in
    /// Initialize.
    /// </summary>
    [Zenlelio.Micro.Reflection.SegmenterAttribute(SegmenterKey, typeof(SegmenterZoneOfInfluence))]
    public class SegmenterZoneOfInfluence: SegmenterBase
    {
        public const string SegmenterKey = "SegmenterZoneOfInfluence";

        /// <summary>
        /// Rebuilds the analysis setting from scratch: clears the root template, adds a collection
        /// template with one single template, prepares analysis steps, then adds the protected
        /// class tree used by Segment. A null setting does nothing.
        /// </summary>
        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null)
            {
                return;
            }
            RegionClass rootTemplate = ias.RootTemplate;
            rootTemplate.Clear();

            string rootName = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", "Root");
            string classesName = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", "Classes");
            string className = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", "Class");

            string sources = string.Format(classesName);
            string source = string.Format(className);

            ias.Root.Name = rootName;

            // Each call adds a child under the named parent and returns the child, so after the
            // second call rootTemplate refers to the single-class template, not the collection.
            rootTemplate = ias.AddRegionClassTemplate("RootTemplate", sources, 11, Color.FromRgb(180 + 00, 0 + 00, 0 + 00));
            rootTemplate.RegionClassType = RegionClassType.Collection;
            rootTemplate = ias.AddRegionClassTemplate(sources, source, 12, Color.FromRgb(255 + 0, 0 + 0, 0 + 0));
            rootTemplate.RegionClassType = RegionClassType.Single;

            SegmenterClassBuiltinDefault sourceSegmenter = new SegmenterClassBuiltinDefault();
            // Gives the single template the default segmenter parameters, which CreateSegmenters
            // looks up under Segmentation.
            sourceSegmenter.InitializeParameters(rootTemplate);

            AnalysisConditionMinMax classCondition = new AnalysisConditionMinMax("MinMax1");
            classCondition.Name = "MinMax";
            rootTemplate.Conditions.Add(classCondition);

            AnalysisInteractiveParameterEdit sourcePolygon = new AnalysisInteractiveParameterEdit("RegionEdit1");
            rootTemplate.InteractiveParameters.Add(sourcePolygon);

            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", SegmenterKey);

            ias.ImageAccessorDimension = ImageDimension.C;

            ImageAnalysisSettingHelper.InitializeAnalysisSteps(ias);


            // Segment looks these classes up by the names zoi and ring, and IsProtectedName keeps
            // users from renaming them.
            RegionClass r = ias.AddRegionClass("Root", "zois", 11, Color.FromRgb(255, 255, 0)); // Root
            r.RegionClassType = RegionClassType.Collection;
            r.IsProtectedName = true;

            r = ias.AddRegionClass("zois", "zoi", 12, Color.FromRgb(255, 255, 0));
            r.RegionClassType = RegionClassType.Single;
            r.IsProtectedName = true;
            r.IsProtectedImageChannel = false;

            r = ias.AddRegionClass("zoi", "kernels", 21, Color.FromRgb(180, 180, 0));
            r.RegionClassType = RegionClassType.Collection;
            r.IsProtectedName = true;
            r = ias.AddRegionClass("kernels", "kernel"
                , 22, Color.FromRgb(255, 180, 0));
            r.RegionClassType = RegionClassType.Single;
            r.IsProtectedName = true;

            SegmenterClassBuiltinDefault sc = new SegmenterClassBuiltinDefault();
            // Only kernel gets segmentation parameters, so among these classes it is the one
            // CreateSegmenters can build from the image; zoi and ring are computed afterwards.
            sc.InitializeParameters(r);

            r = ias.GetRegionClass("zoi");
            r = ias.AddRegionClass("zoi", "rings", 13, Color.FromRgb(0, 0, 255));
            r.RegionClassType = RegionClassType.Collection;
            r.IsProtectedName = true;
            r = ias.AddRegionClass("rings", "ring"
                , 14, Color.FromRgb(0, 0, 255));
            r.RegionClassType = RegionClassType.Single;
            r.IsProtectedName = true;

            // Segment reads this parameter by the id Integer1, not by its display name Thickness.
            // Negative values give a ring inside the kernel, positive ones a ring outside it, and
            // zero gives no ring.
            AnalysisParameterInteger interactiveInteger = new AnalysisParameterInteger("Integer1");
            interactiveInteger.IsInteractive = true;
            interactiveInteger.Name = "Thickness";
            interactiveInteger.Minimum = -50;
            interactiveInteger.Maximum = 50;
            interactiveInteger.Value = 3;
            r.Parameters.Add(interactiveInteger);

            // Selecting kernel makes CreateSegmenters place its procedure last.
            ias.SelectRegionClass("kernel");
            ImageAnalysisSettingHelper.SetProtectedRemove(ias, true);

            this.InitializeFeatures(ias);
        }

        /// <summary>
        /// Adds the features for the zone classes; RegionsCount on zois and ID and Area on zoi are
        /// protected. CopyFeatures then runs for both classes, which expects them to exist, so call
        /// this only after Initialize has added them.
        /// </summary>
        public void InitializeFeatures(ImageAnalysisSetting ias)
        {
            RegionClass r = ias.GetRegionClass("zois");
            r.AddFeature("ParentID");
            r.AddFeature("ID");
            r.AddFeature("RegionsCount");
            r.AddFeature("RegionsArea1");
            r.SetFeatureAsProtected("RegionsCount", true);

            r = ias.GetRegionClass("zoi");
            r.AddFeature("ParentID");
            r.AddFeature("ID");
            r.AddFeature("Area");
            r.AddFeature("Perimeter");
            r.SetFeatureAsProtected("ID", true);
            r.SetFeatureAsProtected("Area", true);

            ias.CopyFeatures("zois", CopyFeaturesModes.Features);
            ias.CopyFeatures("zoi", CopyFeaturesModes.Features);
        }

        /// <summary>
        /// Returns null when the helper cannot resolve the input, the setting is missing or a
        /// segmenter's channel is not found; otherwise returns the ROI start with all regions in
        /// ap.RegionsCollection.
        /// </summary>
        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            SegmentReturnPara segReturn = new SegmentReturnPara();

            SegmenterHelper sh = new SegmenterHelper();

            if (!sh.Initialize(this.AnalyzerData, ap))
            {
                return null;
            }
            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }

            // Zones and rings come from the kernels, so no image segmenter is built for these
            // classes.
            List<string> excludedRegionClasses = new List<string>();
            excludedRegionClasses.Add("zoi");
            excludedRegionClasses.Add("ring");
            SegmenterClassProcCollection segmenters = SegmenterBase.CreateSegmenters(
                ias, sh.IsColor, excludedRegionClasses);
            // Example: a border of 5 from the segmenters and a particle size of 2 give 5 + 2 + 1 =
            // 8; the extra pixel is the padding used by the one-pixel inflate steps below.
            int borderSize = segmenters.GetBorderSize();
            borderSize += ap.ParticleSize;
            borderSize += 1;

            // Shrinks the working images by the particle size; the matching InflateImages near the
            // end restores them before the final size is read.
            this.AnalyzerData.Images.DeflateImages(ap.ParticleSize);
            this.AnalyzerData.SetImageSize(sh.ImageAccessor2d, borderSize);

            this.AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            this.AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;

            this.AnalyzerData.RemoveAllRegions();
            // Only the start offset is set; width and height stay zero.
            segReturn.Roi = new System.Windows.Int32Rect(sh.ImageAccessor2d.Bounds.StartX, sh.ImageAccessor2d.Bounds.StartY, 0, 0);

            ap.RegionsCollection = new Regions2dCollection();
            this.AnalyzerData.MeasureFrame = ias.MeasureFrame;

            // Each segmenter reads the 2D plane named by its class's ImageChannelName and adds its
            // regions to ap.RegionsCollection.
            foreach (SegmenterClassProcBase seg in segmenters)
            {
                ImageAccessor imageAccessorSP = GetImageAccessor2d(sh.ImageAccessor2dCollection
                    , seg.RegionClass.ImageChannelName);
                if (imageAccessorSP == null)
                {
                    this.AnalyzerData.Images.InflateImages(ap.ParticleSize);
                    return null;
                }
                seg.Segmenter.Segment(seg, imageAccessorSP
                    , this.AnalyzerData
                    , this.Functions
                    , interactive, sh.ValidBitsPerPixel
                    , ap.RegionsCollection, seg.RegionClass, borderSize, ap.ParticleSize, segReturn);
            }

            StopwatchTracer st = new StopwatchTracer();

            // Both region sets are added before the kernel check, so they exist, possibly empty,
            // even when no kernels were found.
            RegionClass rcO = ias.GetRegionClass("zoi");
            Regions2d objsO = this.AnalyzerData.AddRegions(rcO.Name, rcO.ID);
            objsO.ImageAnalysisSetting = ias;
            objsO.ID = rcO.ID;

            RegionClass rcR = ias.GetRegionClass("ring");
            Regions2d objsR = this.AnalyzerData.AddRegions(rcR.Name, rcR.ID);
            objsR.ImageAnalysisSetting = ias;
            objsR.ID = rcR.ID;

            // The first regions collection serves as the kernels, so zones and rings are computed
            // only when it holds at least one region.
            if (ap.RegionsCollection.Count > 0 && ap.RegionsCollection[0].Count > 0)
            {
                Regions2d rs = ap.RegionsCollection[0];
                Image2d imLabelMarker = this.AnalyzerData.AddImage("imLabelMarker", PixelType.Gray8);
                Image2d imDist = this.AnalyzerData.AddImage("imDist", PixelType.Gray8);
                Image2d imDist16 = this.AnalyzerData.AddImage("imDist16", PixelType.Gray16);
                Image2d imLabelRing = this.AnalyzerData.AddImage("imLabelRing", PixelType.Gray8);

                // Inflating by one pixel lets the fills also cover the border pixels that the
                // distance transform and watershed read.
                this.AnalyzerData.Images.InflateImages(1);
                this.ii.FillIpp(imLabelMarker, 0.0);
                this.ii.FillIpp(imDist, 255.0);
                this.ii.FillIpp(imLabelRing, 0.0);
                this.ii.FillIpp(imDist16, 0.0);
                this.AnalyzerData.Images.DeflateImages(1);

                // Each kernel gets its own label as a watershed marker, while imDist is 255
                // everywhere except 0 on kernel pixels.
                this.ri.LabelRegions(rs, imLabelMarker, LabelRegionsMode.Unique);

                this.ri.LabelRegions(rs, imDist, 0, 0, 0);

                this.AnalyzerData.Images.InflateImages(1);
                // The distance image measures how far each pixel is from the nearest kernel;
                // copied back to 8 bits, it is the relief on which the watershed grows each marker
                // into its zone.
                this.ii.DistanceTransformIpp(imDist, imDist16);
                this.ii.CopyIpp(imDist16, imDist);
                this.ii.WatershedsIpp(imDist, imLabelMarker);
                this.AnalyzerData.Images.DeflateImages(1);

                // Each distinct non-zero label becomes one zone region.
                this.ir.SplitPlateaus(imLabelMarker, objsO, GrayTraceImageModes.ExcludeZero);

                Regions2dOperations.Classify(objsO, objsO.ID);


                rcR = ias.GetRegionClass("ring");
                if (rcR != null)
                {
                    // Falls back to 10 only when the ring class has no Integer1 parameter; the
                    // configured default is 3.
                    int thickness = 10;
                    AnalysisParameterInteger autoThickness = rcR.Parameters["Integer1"] as AnalysisParameterInteger;
                    if (autoThickness != null)
                    {
                        thickness = autoThickness.Value;
                    }

                    // Reuses imDist as a binary kernel mask: 255 on kernels and 0 elsewhere,
                    // including the border.
                    this.AnalyzerData.Images.InflateImages(1);
                    this.ii.FillIpp(imDist, 0.0);
                    this.AnalyzerData.Images.DeflateImages(1);
                    this.ri.LabelRegions(rs, imDist, 255, 255, 255);
                    // Example for -3: eroding the mask by 3 leaves the kernel cores; the
                    // complement marks everything outside them, and combining it with fresh kernel
                    // labels leaves a band about 3 pixels wide inside each kernel edge, one region
                    // per label.
                    if (thickness < 0)
                    {
                        this.ii.ErodeIpp(imDist, imLabelRing, StructureElementTypes.Octagon, -thickness);
                        this.ii.Complement(imLabelRing);
                        this.ii.FillIpp(imLabelMarker, 0.0);
                        this.ri.LabelRegions(rs, imLabelMarker, LabelRegionsMode.Unique);
                        this.ii.AndIpp(imLabelMarker, imLabelRing);
                        this.ir.SplitPlateaus(imLabelRing, objsR, GrayTraceImageModes.ExcludeZero);
                    }
                    else if (thickness > 0)
                    {
                        // Example for 3: dilating by 3 and clearing the kernel pixels leaves a
                        // band about 3 pixels wide outside each kernel; combining it with the
                        // watershed labels in imLabelMarker splits the band by zone.
                        this.ii.DilateIpp(imDist, imLabelRing, StructureElementTypes.Octagon, thickness);
                        this.ri.LabelRegions(rs, imLabelRing, 0, 0, 0);
                        this.ii.AndIpp(imLabelMarker, imLabelRing);
                        this.ir.SplitPlateaus(imLabelRing, objsR, GrayTraceImageModes.ExcludeZero);
                    }

                    // Runs even when thickness is 0, in which case objsR has no regions.
                    Regions2dOperations.Classify(objsR, objsR.ID);

                }
                Regions2dCollection rsc = new Regions2dCollection();
                rsc.Add(ap.RegionsCollection);
                rsc.Add(objsO);
                rsc.Add(objsR);

                // Goes through the classes in the setting's order and appends each Single class
                // whose name matches a collected region set.
                IList<RegionClass> rcs = ias.GetRegionClassList(true, true);
                foreach (RegionClass rc in rcs)
                {
                    if (rc.RegionClassType == RegionClassType.Single)
                    {
                        Regions2d rsr = null;
                        if (rsc.Contains(rc.Name))
                        {
                            rsr = rsc[rc.Name];
                        }
                        if (rsr != null && !ap.RegionsCollection.Contains(rc.Name))
                        {
                            ap.RegionsCollection.Add(rsr);
                        }
                    }
                }

                DebugTracer.WriteLine(st.StopMessage("Zoi&Ring"));
            }

            // Runs whether or not kernels were found.
            Analyzer2dHelper.EnsureFeatureImages(this.AnalyzerData, ap);


            // Undoes the particle-size deflate, so the size given to the regions is the full
            // working image size.
            this.AnalyzerData.Images.InflateImages(ap.ParticleSize);
            if (this.AnalyzerData.Images.Count > 0) 
            { 
                ap.RegionsCollection.SetImageSize(this.AnalyzerData.Images[0].Width, this.AnalyzerData.Images[0].Height);
            }

            return segReturn;
        }
    }
}
