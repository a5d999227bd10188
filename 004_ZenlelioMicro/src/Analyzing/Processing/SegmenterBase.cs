/*
 * Provides the shared plumbing for 2D segmenters: subclasses implement Initialize to build the
 * region-class tree and Segment to produce regions, and inherit helpers for the rest. Setting
 * AnalyzerData rebuilds the function bundle that the short accessors (ii, ir, rr, ri, rd) forward
 * to, so it must be set before any of them is used. CreateSegmenters turns each configured region
 * class into a segmenter procedure, placing the selected class's procedure last. SegmenterHelper
 * resolves the input image, and an optional mask, into per-channel 2D accessors that Segment
 * indexes through GetImageAccessor2d.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Subclasses must implement Initialize, which builds the region-class setup, and Segment,
    /// which produces regions; the remaining virtual members do nothing by default.
    /// </summary>
    public abstract class SegmenterBase
    {
        public abstract void Initialize(ImageAnalysisSetting ias);

        public abstract SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive);

        Analyzer2dFunctions functions;
        Analyzer2dData analyzerData;

        public Analyzer2dData AnalyzerData
        {
            get
            {
                return analyzerData;
            }
            // A non-null value creates a fresh Analyzer2dFunctions bound to that data; assigning
            // null clears AnalyzerData but keeps the previous functions object, so Functions and
            // the shortcut properties still point at the old data.
            set
            {
                analyzerData = value;
                if (analyzerData == null)
                {
                    return;
                }
                functions = new Analyzer2dFunctions(analyzerData);
            }
        }

        public Analyzer2dFunctions Functions
        {
            get { return functions; }
        }

        /// <summary>
        /// The five shortcut properties forward to the current functions object; while AnalyzerData
        /// has never been set to a non-null value, functions is null and reading any of them throws
        /// NullReferenceException.
        /// </summary>
        public Functions2dImageToImage ii
        {
            get { return functions.FunctionsImageToImage; }
        }

        public Functions2dImageToRegions ir
        {
            get { return functions.FunctionsImageToRegions; }
        }
        public Functions2dRegionsToRegions rr
        {
            get { return functions.FunctionsRegionsToRegions; }
        }
        public Functions2dRegionsToImage ri
        {
            get { return functions.FunctionsRegionsToImage; }
        }
        public Functions2dRegionsToData rd
        {
            get { return functions.FunctionsRegionsToData; }
        }

        /// <summary>
        /// Returning null means the segmenter asks for no channels beyond the input image.
        /// </summary>
        public virtual List<ImageChannelInformation> GetAdditionalChannels()
        {
            return null;
        }

        public virtual void Segment1(Analyzer2dParameter ap, bool interactive)
        {
        }

        public virtual void ResetSegmenter(Analyzer2dParameter ap)
        {
        }

        public virtual void UpdateSegmenter(Analyzer2dParameter ap)
        {
        }


        /// <summary>
        /// Walks a fixed template shape: root, then its first part, which must be a Collection,
        /// then that collection's first part, which must be a Single; any mismatch returns without
        /// adding the node.
        /// </summary>
        public virtual void InitializeAdditional(ImageAnalysisSetting ias)
        {
            RegionClass root = ias.RootTemplate;
            if (root == null)
            {
                return;
            }
            if (root.Parts.Count < 1)
            {
                return;
            }
            RegionClass collection = root.Parts[0];
            if (collection == null)
            {
                return;
            }
            if (collection.RegionClassType != RegionClassType.Collection)
            {
                return;
            }
            // This is added before the child is checked, so a collection with no Single child
            // still gains RegionsCount even though no node is added.
            collection.AddFeature("RegionsCount");

            if (collection.Parts.Count < 1)
            {
                return;
            }
            RegionClass region = collection.Parts[0];
            if (region == null)
            {
                return;
            }
            if (region.RegionClassType != RegionClassType.Single)
            {
                return;
            }

            region.AddFeature("ID");
            region.AddFeature("Area");
            region.AddFeature("Perimeter");

            // Runs only after the whole template chain has been validated and given its features.
            ias.AddNodeFromTemplate(root);


        }

        public static SegmenterClassProcCollection CreateSegmenters(ImageAnalysisSetting ias, bool iscolor)
        {
            return CreateSegmenters(ias, iscolor, null);
        }
        /// <summary>
        /// Example: classes A, B and C all have a Segmentation parameter, B is selected and C is
        /// excluded by name; the result is [A, B], because B is held back and appended after the
        /// loop.
        /// </summary>
        public static SegmenterClassProcCollection CreateSegmenters(ImageAnalysisSetting ias, bool iscolor, List<string> excludedRegionClasses)
        {
            SegmenterClassProcCollection segmenters = new SegmenterClassProcCollection();
            // Collects every type tagged with SegmenterClassAttribute; a class is matched to a
            // type by comparing its Segmentation parameter name with the attribute's Key.
            Reflection.TypesCollection types = Zenlelio.Micro.Reflection.AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(Reflection.SegmenterClassAttribute));
            if (types == null)
            {
                return segmenters;
            }

            RegionClass selectedClass = ias.SelectedRegionClass;

            // Holds the selected class's procedure until the loop ends, so it is always last in
            // the returned collection.
            SegmenterClassProcBase selectedScp = null;

            IList<RegionClass> rcl = ias.GetRegionClassList(false, true);
            foreach (RegionClass rc in rcl)
            {
                {
                    bool isexcluded = false;
                    // Exclusion is an exact, case-sensitive name comparison; a null list excludes
                    // nothing.
                    if (excludedRegionClasses != null)
                    {
                        foreach (string rcExclude in excludedRegionClasses)
                        {
                            if (rc.Name == rcExclude)
                            {
                                isexcluded = true;
                                break;
                            }
                        }
                    }
                    // Classes without a Segmentation parameter get no procedure.
                    if (!isexcluded && rc.AnalysisParametersCollection.Contains("Segmentation"))
                    {
                        string key = rc.AnalysisParametersCollection["Segmentation"].Name;
                        // The name "Default" maps to the key of the built-in default segmenter
                        // class.
                        if (key == "Default")
                        {
                            key = "SegmenterClassBuiltinDefault";
                        }
                        foreach (Reflection.TypeInformation ti in types.Values)
                        {
                            Reflection.SegmenterClassAttribute sca = ti.Attribute as Reflection.SegmenterClassAttribute;
                            if (key == sca.Key)
                            {

                                SegmenterClassProcBase found = segmenters.FirstOrDefault(seg => seg.Segmenter.Name == key);

                                // A null instance ends the search for this class, leaving it
                                // without a procedure.
                                SegmenterClassBase sc = (SegmenterClassBase)ti.CreateInstance();
                                if (sc == null)
                                {
                                    break;
                                }
                                SegmenterClassProcBase sp = sc.GetSegmenterClassProc(rc, iscolor);
                                if (selectedClass != null && rc.Name == selectedClass.Name)
                                {
                                    selectedScp = sp;
                                }
                                else
                                {
                                    segmenters.Add(sp);
                                }
                                // Only the first type whose key matches is used for a class.
                                break;
                            }
                        }
                    }
                }
            }
            if (selectedScp != null)
            {
                segmenters.Add(selectedScp);
            }
            return segmenters;
        }

        /// <summary>
        /// Translates a channel name into a position using the display-setting channel list and
        /// returns the accessor at that same position, so the collection must be ordered like the
        /// display channels. Example: channels [A, B] and two accessors, so "B" gives index 1 and
        /// the second accessor. Null is returned for an empty collection, missing settings, an
        /// unknown name or an index past the end.
        /// </summary>
        protected static ImageAccessor GetImageAccessor2d(ImageAccessorCollection imageAccessorsC, string channelName)
        {
            if (imageAccessorsC.Count < 1)
            {
                return null;
            }

            var imageDocument = imageAccessorsC[0].Container as ImageDocument;
            var meta = imageDocument.Metadata;

            Imaging.View.DisplaySetting ds = meta.DisplaySetting;
            if (ds == null)
            {
                return null;
            }

            Imaging.View.ChannelSettingCollection channels = ds.Channels;
            if (channels == null)
            {
                return null;
            }

            int index = channels.IndexOf(channelName);
            // IndexOf gives -1 for an unknown name; the second test rejects channels the
            // collection does not cover.
            if (index < 0 || imageAccessorsC.Count - 1 < index)
            {
                return null;
            }
            return imageAccessorsC[index];
        }

        /// <summary>
        /// A new array replaces whatever the caller passed, which is why the parameter is by ref.
        /// </summary>
        protected static void GetSegmentImageNames(ref string[] segmentImageNames, string imageNameR, string imageNameG, string imageNameB)
        {
            segmentImageNames = new string[3];
            segmentImageNames[0] = imageNameR;
            segmentImageNames[1] = imageNameG;
            segmentImageNames[2] = imageNameB;
        }
        protected static void GetSegmentImageName(ref string[] segmentImageNames, string imageName)
        {
            segmentImageNames = new string[1];
            segmentImageNames[0] = imageName;

        }

        /// <summary>
        /// Gathers, for one Segment call, the input and optional mask as documents, 3D accessors
        /// and per-channel 2D accessors, plus the pixel facts segmenters need. Properties are set
        /// one by one as Initialize proceeds, so after a false return some may already be filled.
        /// </summary>
        public class SegmenterHelper
        {
            public bool IsColor { get; private set; }
            public int ValidBitsPerPixel { get; private set; }

            public ImageDocument ImageDocument { get; private set; }
            public ImageAccessor ImageAccessor3d { get; private set; }
            public ImageAccessorCollection ImageAccessor2dCollection { get; private set; }
            public ImageAccessor ImageAccessor2d { get; private set; }


            public ImageDocument ImageMaskDocument { get; private set; }
            public ImageAccessor ImageMaskAccessor3d { get; private set; }
            public ImageAccessorCollection ImageMaskAccessor2dCollection { get; private set; }
            public ImageAccessor ImageMaskAccessor2d { get; private set; }

            /// <summary>
            /// A mask counts as present only once Initialize has produced its 2D accessor.
            /// </summary>
            public bool HasMaskImage
            {
                get
                {
                    return ImageMaskAccessor2d != null;
                }
            }
            /// <summary>
            /// Returns false on the first missing piece: input accessor, its ImageDocument, bounds,
            /// the channel split or the 2D split; a present but color mask also fails.
            /// </summary>
            public bool Initialize(Analyzer2dData analyzerData, Analyzer2dParameter ap)
            {
                this.ImageAccessor3d = ap.InputImageAccessor;
                if (this.ImageAccessor3d == null)
                {
                    return false;
                }

                this.ImageDocument = this.ImageAccessor3d.Container as ImageDocument;
                if (this.ImageDocument == null)
                {
                    return false;
                }
                var bounds = Analyzer2dParameter.GetBounds(analyzerData, ap);
                if (bounds == null)
                {
                    return false;
                }
                // Splits along C inside the analysis bounds and keeps the first part; splitting
                // that into 2D gives the per-channel accessors that Segment later looks up by
                // channel name.
                var imageAccessorCCollection = this.ImageAccessor3d.Split3d(ImageDimension.C, bounds);
                if (imageAccessorCCollection.Count < 1)
                {
                    return false;
                }

                this.ImageAccessor2dCollection = imageAccessorCCollection[0].Split2d();
                if (this.ImageAccessor2dCollection.Count < 1)
                {
                    return false;
                }
                // The first plane serves as the reference for image size, start offset and pixel
                // type.
                this.ImageAccessor2d = this.ImageAccessor2dCollection[0];



                {
                    this.ImageMaskAccessor3d = ap.InputMaskImageAccessor;
                    if (this.ImageMaskAccessor3d != null)
                    {
                        this.ImageMaskDocument = this.ImageMaskAccessor3d.Container as ImageDocument;
                        if (this.ImageMaskDocument == null)
                        {
                            return false;
                        }
                        // The mask is cut to the same bounds but keeps its own channel count,
                        // since it need not have as many channels as the input.
                        var maskbounds = bounds.Clone();
                        maskbounds.SetSize(ImageDimension.C, this.ImageMaskAccessor3d.Bounds.SizeC);

                        var imageMaskAccessorCCollection = this.ImageMaskAccessor3d.Split3d(ImageDimension.C, maskbounds);
                        if (imageMaskAccessorCCollection.Count < 1)
                        {
                            return false;
                        }
                        this.ImageMaskAccessor2dCollection = imageMaskAccessorCCollection[0].Split2d();
                        if (this.ImageMaskAccessor2dCollection.Count < 1)
                        {
                            return false;
                        }
                        this.ImageMaskAccessor2d = this.ImageMaskAccessor2dCollection[0];

                        // Only a gray mask is accepted; a color mask makes Initialize return
                        // false.
                        var pt = this.ImageMaskAccessor2dCollection[0].PixelType;
                        var isColor = PixelHelper.GetIsColor(pt);
                        if (isColor)
                        {
                            return false;
                        }


                    }
                }
                // Taken from the first plane only, so every channel is treated as having its pixel
                // type.
                this.IsColor = PixelHelper.GetIsColor(this.ImageAccessor2d.PixelType);

                // Bit depth comes from the first channel's metadata when present, since it can be
                // smaller than the pixel type's storage width; otherwise it is derived from the
                // pixel type.
                if (this.ImageDocument.Metadata.Information.Image.Dimensions.HasChannels)
                {
                    var dimChan = this.ImageDocument.Metadata.Information.Image.Dimensions.Channels[0];
                    this.ValidBitsPerPixel = dimChan.ComponentBitCount;
                }
                else
                {
                    this.ValidBitsPerPixel = PixelHelper.GetComponentBitCount(this.ImageAccessor2d.PixelType);
                }

                // Checked last, so a missing ImageAnalysisSetting fails only after all image
                // properties have been set.
                ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
                if (ias == null)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
