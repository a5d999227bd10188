/*
 * Builds zones of influence and rings around regions that an earlier segmentation already found.
 * Segment takes the first regions set in the collection as markers and grows them by watershed
 * over a distance image into the "zoi" region class. It then draws a band of configurable width
 * inside or outside each object into the "ring" class. Finally it appends those region sets whose
 * class is a reporting class to the collection. The proc only reads the thickness parameter, and
 * the border it reports is always 0.
 */
using System;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [SegmenterClass("SegmenterClassZoneOfInfluence", typeof(SegmenterClassZoneOfInfluence))]
    public class SegmenterClassZoneOfInfluence : SegmenterClassBase
    {
        #region Segmentation 1 constants
        public const string SegmenterClassKey = "SegmenterClassZoneOfInfluence";
        public const string ParameterThickness = "Thickness1";
        #endregion

        /// <summary>
        /// Initializes an instance of the SegmenterClassZoneOfInfluence class.
        /// </summary>
        public SegmenterClassZoneOfInfluence()
            : base(SegmenterClassKey)
        { }

        /// <summary>
        /// Initializes the parameters for an SegmenterClassZoneOfInfluence object.
        /// </summary>
        /// <param name="parameters">AnalysisParameters object.</param>
        public override void InitializeParameters(AnalysisParameters parameters)
        {
            parameters.Clear();
            parameters.Key = "Segmentation";
            parameters.Name = SegmenterClassKey;

            // Allows -50 to 50 with a default of 3. The sign chooses a band inside (negative) or
            // outside (positive) the objects.
            AnalysisParameterInteger thickness = new AnalysisParameterInteger(ParameterThickness);
            thickness.IsInteractive = true;
            thickness.Name = "Thickness";
            thickness.Minimum = -50;
            thickness.Maximum = 50;
            // Default value: Threshold thickness
            thickness.Value = 3;
            parameters.Add(thickness);
        }

        public override SegmenterClassProcBase GetSegmenterClassProc(RegionClass rc, bool isColor)
        {
            SegmenterClassProc s = new SegmenterClassProc(rc, this);

            // As in the other segmenters, this stores the proc's border size on the shared
            // segmenter. Here that value is always 0.
            BorderSize = s.InitializeParameters(isColor);
            return s;
        }


        public override void Segment(SegmenterClassProcBase scp1,
                                     ImageAccessor subimage,
                                     Analyzer2dData analyzerData,
                                     Analyzer2dFunctions functions,
                                     bool interactive, int validBitsPerPixel,
                                     Regions2dCollection regionsCollection,
                                     RegionClass regionClassObsolete,
                                     int borderSize,
                                     int particleSize,
                                     SegmentReturnPara segmentReturnPara)
        {
            ImageAnalysisSetting iset = analyzerData.ImageAnalysisSetting;
            if (iset == null) return;
            SegmenterClassProc s = scp1 as SegmenterClassProc;
            if (s == null) return;
            RegionClass rc = s.RegionClass;
            // The class's own regions are added before any guard, so the collection always gains
            // an entry, which this method never fills.
            Regions2d regions = analyzerData.AddRegions(rc.Name, rc.ID);
            regions.ImageAnalysisSetting = iset;
            regionsCollection.Add(regions);
            if (!interactive && !iset.AnalysisStepCollection.ExistAutomaticSegmentationStep) return;

            // Classes marked to ignore regions produce no zones or rings.
            if (rc.IgnoreRegions) return;
            if (!rc.HasImageChannel) return;

            if (rc.Parameters == null) return;
            if (rc.Parameters.Name != SegmenterClassKey) return;

            Functions2dImageToImage fii = functions.FunctionsImageToImage;
            Functions2dImageToRegions fir = functions.FunctionsImageToRegions;
            Functions2dRegionsToRegions frr = functions.FunctionsRegionsToRegions;
            Functions2dRegionsToImage frim = functions.FunctionsRegionsToImage;

            RegionClass currentRegionClass = iset.SelectedRegionClass;
            MeasureFrame measureFrame = iset.MeasureFrame;
            PixelType pixelType = PixelHelper.GetComponentPixelType(subimage.PixelType);
            bool pixelColor = PixelHelper.GetIsColor(subimage.PixelType);

            string imageChannelKey = "$Channel$" + rc.ImageChannelName;

            Diagnostics.StopwatchTracer st = new Diagnostics.StopwatchTracer();
            // Zones and rings go into the region classes named "zoi" and "ring", looked up by name
            // in the setting.
            RegionClass zoiClass = iset.GetRegionClass("zoi");
            if (zoiClass == null) return;
            Regions2d zoiRegions = analyzerData.AddRegions(zoiClass.Name, zoiClass.ID);
            zoiRegions.ImageAnalysisSetting = iset;
            zoiRegions.ID = zoiClass.ID;

            RegionClass ringClass = iset.GetRegionClass("ring");
            Regions2d ringRegions = null;
            if (ringClass != null)
            {
                ringRegions = analyzerData.AddRegions(ringClass.Name, ringClass.ID);
                ringRegions.ImageAnalysisSetting = iset;
                ringRegions.ID = ringClass.ID;
            }

            // Everything below works from the first regions set in the collection. If there is
            // none, or it holds no regions, no zones or rings are made.
            if (regionsCollection.Count > 0)
            {
                if (regionsCollection[0].Count > 0)
                {
                    Regions2d master = regionsCollection[0];
                    Image2d imLabelMarker = analyzerData.AddImage("imLabelMarker", PixelType.Gray8);
                    Image2d imDist = analyzerData.AddImage("imDist", PixelType.Gray8);
                    Image2d imDist16 = analyzerData.AddImage("imDist16", PixelType.Gray16);
                    Image2d imLabelRing = analyzerData.AddImage("imLabelRing", PixelType.Gray8);

                    // The fills run while the images are inflated by one, so the added margin also
                    // holds the background values: no label in the marker image and maximum in the
                    // distance image.
                    analyzerData.Images.InflateImages(1);
                    fii.FillIpp(imLabelMarker, 0.0D);
                    fii.FillIpp(imDist, 255.0D);
                    analyzerData.Images.DeflateImages(1);

                    // Each object gets its own label in the marker image and is drawn as 0 in the
                    // distance image. The distance transform therefore measures how far each
                    // background pixel lies from the nearest object.
                    frim.LabelRegions(master, imLabelMarker, LabelRegionsMode.Unique);
                    frim.LabelRegions(master, imDist, 0, 0, 0);

                    analyzerData.Images.InflateImages(1);
                    // The 16-bit distances are copied back into the 8-bit image for the watershed.
                    // Flooding from the labelled markers then gives each pixel the label of the
                    // object it lies nearest to.
                    fii.DistanceTransformIpp(imDist, imDist16);
                    fii.CopyIpp(imDist16, imDist);
                    fii.WatershedsIpp(imDist, imLabelMarker);
                    analyzerData.Images.DeflateImages(1);

                    // Each nonzero label plateau becomes one zone region, so two objects give two
                    // zones that meet midway between them.
                    fir.SplitPlateaus(imLabelMarker, zoiRegions, GrayTraceImageModes.ExcludeZero);
                    Regions2dOperations.Classify(zoiRegions, zoiRegions.ID);

                    ringClass = iset.GetRegionClass("ring");
                    if (ringClass != null)
                    {
                        // The band width is the thickness the proc read from this class's
                        // parameters.
                        int thickness = s.Thickness;

                        analyzerData.Images.InflateImages(1);
                        // Clearing and then drawing the objects at 255 turns imDist into a binary
                        // object mask.
                        fii.FillIpp(imDist, 0.0D);
                        analyzerData.Images.DeflateImages(1);

                        frim.LabelRegions(master, imDist, 255, 255, 255);

                        // A negative value gives an inner band. The objects are eroded by
                        // -thickness and the complement keeps everything outside that core: for
                        // -3, the outer 3 pixels of each object. The marker image is refilled with
                        // object labels only, so each band pixel takes the label of its own
                        // object.
                        if (thickness < 0)
                        {
                            fii.ErodeIpp(imDist, imLabelRing, StructureElementTypes.Octagon, -thickness);
                            fii.Complement(imLabelRing);
                            fii.FillIpp(imLabelMarker, 0.0D);
                            frim.LabelRegions(master, imLabelMarker, LabelRegionsMode.Unique);
                            fii.AndIpp(imLabelMarker, imLabelRing);
                            fir.SplitPlateaus(imLabelRing, ringRegions, GrayTraceImageModes.ExcludeZero);
                        }
                        else if (thickness > 0)
                        {
                            fii.DilateIpp(imDist, imLabelRing, StructureElementTypes.Octagon, thickness);
                            frim.LabelRegions(master, imLabelRing, 0, 0, 0);
                            fii.AndIpp(imLabelMarker, imLabelRing);
                            fir.SplitPlateaus(imLabelRing, ringRegions, GrayTraceImageModes.ExcludeZero);
                        }

                        // With a thickness of 0 neither branch runs, and an empty ring set is
                        // classified.
                        Regions2dOperations.Classify(ringRegions, ringRegions.ID);
                    }

                    // Combines the incoming regions with the new zones and rings so they can be
                    // looked up by class name.
                    Regions2dCollection zoi = new Regions2dCollection();
                    zoi.Add(regionsCollection);
                    zoi.Add(zoiRegions);
                    if (ringRegions != null)
                    {
                        zoi.Add(ringRegions);
                    }

                    System.Collections.Generic.IList<RegionClass> all = iset.GetRegionClassList(true, true);

                    foreach (Analyzing.Regions.RegionClass item in all)
                    {
                        // Only reporting region classes are passed back, so zones and rings reach
                        // the caller only when their classes are marked as reporting.
                        if (item.RegionClassType == RegionClassType.ReportingRegionClass)
                        {
                            Regions2d reg = null;
                            if (zoi.Contains(item.Name))
                            {
                                reg = zoi[item.Name];
                            }

                            if (reg != null)
                            {
                                regionsCollection.Add(reg);
                            }
                        }
                    }

                    Diagnostics.DebugTracer.WriteLine(st.StopMessage("Zoi&Ring"));
                }
            }
        }

        #region SegmenterClassProc
        class SegmenterClassProc : SegmenterClassProcBase
        {
            private ThresholdHistogramParameter thresholdHistogramParameter = new ThresholdHistogramParameter();

            public SegmenterClassProc(RegionClass rc, SegmenterClassBase segmenter) : base(rc, segmenter) { }

            public Int32 Thickness
            {
                get;
                set;
            }

            /// <summary>
            /// Thickness keeps its default of 0 unless the region class holds an integer parameter
            /// under the thickness key.
            /// </summary>
            public int InitializeParameters(bool isColor)
            {
                // border size
                int borderSize = 0;

                if (RegionClass == null || !RegionClass.HasImageChannel) return borderSize;

                if (!RegionClass.HasImageChannel) return borderSize;

                #region Initialize thickness parameter
                if (RegionClass.Parameters != null && RegionClass.Parameters.Contains(ParameterThickness))
                {
                    AnalysisParameterInteger thickness = RegionClass.Parameters[ParameterThickness] as AnalysisParameterInteger;
                    if (thickness != null)
                    {
                        this.Thickness = thickness.Value;
                    }
                }
                #endregion

                return borderSize;
            }
        }
        #endregion

    }
}
