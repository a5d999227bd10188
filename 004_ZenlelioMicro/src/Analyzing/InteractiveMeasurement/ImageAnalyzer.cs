/*
 * Measures intensities of a microscope image under drawn graphic elements. It produces averaged
 * profiles along a line, and histograms inside regions or over the whole image. Setting the
 * document or the subset bounds runs Initialize, which splits the document into per-image
 * accessors (csubs) and stores the first split accessor as the input that both public entry points
 * check. AnalyzeProfile and AnalyzeHistogram mark the drawn elements protected while they run and
 * pick a path by line geometry or image size. Their results go into the profiles, histograms and
 * samplePoints arrays, which callers read through the getters. Large histograms are counted on a
 * cached downsampled copy, and each count is then divided by the area ratio.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    public partial class ImageAnalyzer : IDisposable
    {
        /// <summary>
        /// Longest edge, in pixels, an image may have before histogram work runs on a downsampled
        /// copy; GetDownSampleScale divides this by the longer edge to get the scale.
        /// </summary>
        private const int MaxImageSize = 5000;
        /// <summary>
        /// Caps the number of positions taken along a profile line and sets the sub-block scale for
        /// long lines; e.g. a region 8000 pixels wide gives a scale of 2000 / 8000 = 0.25.
        /// </summary>
        private const int MaxSamplePoints = 2000;
        /// <summary>
        /// Number of samples taken across the stroke whenever the quick profile path is not chosen,
        /// whatever the stroke thickness is.
        /// </summary>
        private const int MaxSampleWidth = 50;
        /// <summary>
        /// Travel along the line, in pixels, that the quick profile readers group into one buffer
        /// copy; it is also the length of the test rectangle that decides whether the quick path is
        /// used.
        /// </summary>
        private const int UnitSize = 512;

        /// <summary>
        /// Carries InputImageAccessor, which Initialize sets last; the public Analyze entry points
        /// read it and return early when it is null.
        /// </summary>
        private Analyzer2dParameter para = new Analyzer2dParameter();
        /// <summary>
        /// Analysis state used by the small-image histogram path, which sizes it to the input and
        /// adds its region sets to it; functions is built around this same instance.
        /// </summary>
        private Analyzer2dData analyzer = new Analyzer2dData();
        /// <summary>
        /// Created in the constructor from analyzer, so both work on the same data;
        /// AnalyzeSmallImageHistogram uses its image-to-regions functions for the whole-image case.
        /// </summary>
        private Analyzer2dFunctions functions;

        private ImageDocument imageDocument;
        /// <summary>
        /// Subset bounds handed to Split3d in Initialize; their SizeS is also forced onto every
        /// split accessor.
        /// </summary>
        private SubsetBounds imageAccessorBounds;

        /// <summary>
        /// Accessors produced by Initialize. One entry is a single gray or colour image, and
        /// several entries are treated as one gray image each. Every profile and histogram method
        /// lays out its results by this count.
        /// </summary>
        private ImageAccessorCollection csubs;

        /// <summary>
        /// Line being profiled; when null the profile paths return without touching the stored
        /// results.
        /// </summary>
        private GraphicElement profileGraphicElement;
        /// <summary>
        /// Elements whose regions are histogrammed; when null or empty, the histogram covers the
        /// whole image instead.
        /// </summary>
        private GraphicElementCollection histogramGraphicElementCollection;
        /// <summary>
        /// Profile results, one array per gray image or component. Each array holds one value per
        /// row of sample points, that is per position along the line. The pyramid and downsample
        /// paths store [gray, red, green, blue] for one colour image.
        /// </summary>
        private double[][] profiles;
        /// <summary>
        /// Histogram results, one bin array per component or channel; the colour paths store blue,
        /// green and red in that order.
        /// </summary>
        private uint[][] histograms;
        /// <summary>
        /// Positions along the line, in image coordinates, that the profile values belong to; each
        /// profile path replaces this array.
        /// </summary>
        private Point[] samplePoints;
        /// <summary>
        /// Spacing between profile positions; the pyramid path divides the position count by it,
        /// treating zero or negative values as 1, and the small path passes it as the polygon
        /// sample delta.
        /// </summary>
        private int pixelDistance = 1;

        /// <summary>
        /// Cache of downsampled component images for large-image histograms. It is created on first
        /// use and rebuilt only when the channels or the scale change. Dispose releases it.
        /// </summary>
        private DownSampleImage downSampleImage;

        public ImageAnalyzer()
        {
            this.functions = new Analyzer2dFunctions(this.analyzer);
        }

        /// <summary>
        /// Stores the bounds without running Initialize, so nothing can be measured until
        /// ImageDocument is assigned, which then splits using these bounds.
        /// </summary>
        public ImageAnalyzer(SubsetBounds subsetBounds)
            : this()
        {
            this.imageAccessorBounds = subsetBounds;
        }

        public ImageDocument ImageDocument
        {
            set
            {
                this.imageDocument = value;
                // Assigning the document or the bounds rebuilds csubs and the input accessor. With
                // no document or no sub-blocks, Initialize returns and the earlier state stays in
                // place.
                this.Initialize();
            }
        }

        public SubsetBounds ImageAccessorBounds
        {
            set
            {
                this.imageAccessorBounds = value;
                // Re-splits the current document with the new bounds; before a document is set,
                // Initialize returns without effect.
                this.Initialize();
            }
        }

        public GraphicElement ProfileGraphicElement
        {
            set
            {
                // Only stored; the line is read again on the next AnalyzeProfile, so assigning it
                // does not recompute profiles.
                this.profileGraphicElement = value;
            }
        }

        public GraphicElementCollection HistogramGraphicElementCollection
        {
            set
            {
                // Only stored; the next AnalyzeHistogram reads the collection, and it decides
                // between region histograms and a whole-image histogram.
                this.histogramGraphicElementCollection = value;
            }
        }

        public int PixelDistance
        {
            get
            {
                return this.pixelDistance;
            }

            set
            {
                // Only the stored spacing changes; existing profiles and sample points stay as
                // they are until the next AnalyzeProfile.
                if (this.pixelDistance != value)
                {
                    this.pixelDistance = value;
                }
            }
        }

        public double[][] Profiles
        {
            get
            {
                return this.profiles;
            }
        }

        public Point[] SamplePoints
        {
            get
            {
                return this.samplePoints;
            }
        }

        public uint[][] Histograms
        {
            get
            {
                return this.histograms;
            }
        }

        /// <summary>
        /// Returns a new image in the accessor's pixel type whose size is the accessor bounds times
        /// scale, rounded half up; e.g. 6000 × 4500 at 5000 / 6000 gives 5000 × 3750, since 6000 ×
        /// 0.8333 + 0.5 truncates to 5000. The caller disposes the result.
        /// </summary>
        public static Image2d CreateDownSampleImage(ImageAccessor imageAccessor, double scale)
        {
            TimingSection section = new TimingSection(typeof(ImageAnalyzer), 7, "CreateDownSamples_CopyPixelsToBuffer");
            Int32Rect downsampleRect = new Int32Rect(0, 0, (int)(imageAccessor.Bounds.SizeX * scale + 0.5), (int)(imageAccessor.Bounds.SizeY * scale + 0.5));

            Image2d downSampleImage = new Image2d(downsampleRect.Width, downsampleRect.Height, imageAccessor.PixelType);
            // The copy writes straight into the new image's data buffer, so it runs between
            // BeginAccess and EndAccess.
            downSampleImage.BeginAccess();
            // The source is the whole accessor bounds and the destination is the scaled rectangle,
            // so the full image is mapped onto the smaller buffer in one copy.
            imageAccessor.CopyPixelsToBuffer(
                imageAccessor.Bounds,
                Int32Rect.Empty,
                downSampleImage.GetDataBuffer(),
                downSampleImage.BufferSize,
                downSampleImage.Stride,
                downSampleImage.PixelType,
                downsampleRect,
                Int32Rect.Empty,
                null,
                BoundsOrigin.Absolute);
            downSampleImage.EndAccess();

            section.Stop();
            return downSampleImage;
        }

        /// <summary>
        /// Downsamples the whole image once, then extracts the requested component with
        /// GetImageComponent.
        /// </summary>
        public static Image2d CreateDownSampleImage(ImageAccessor imageAccessor, ImageComponent imageComponent, double scale)
        {
            return GetImageComponent(CreateDownSampleImage(imageAccessor, scale), imageComponent);
        }

        /// <summary>
        /// Calculates the profile-line (intensity) for a graphic element.
        ///</summary>
        public void AnalyzeProfile()
        {
            // Requires Initialize to have set the input accessor and the pixel type to be
            // supported; otherwise profiles and samplePoints keep their previous contents.
            ImageAccessor imageAccessor = this.para.InputImageAccessor;

            if (imageAccessor == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                return;
            }

            // The element is marked protected while it is sampled, and its earlier flag is put
            // back afterwards, so the caller's own setting survives the analysis.
            bool orgProtected = false;
            if (this.profileGraphicElement != null)
            {
                orgProtected = this.profileGraphicElement.IsProtected;
                this.profileGraphicElement.IsProtected = true;
            }

            // Profiles always take the sub-block (pyramid) path here, which reads the image at a
            // reduced scale instead of building a downsampled copy.
            this.AnalyzePyramidImageProfile(imageAccessor);

            if (this.profileGraphicElement != null)
            {
                this.profileGraphicElement.IsProtected = orgProtected;
            }
        }

        /// <summary>
        /// Calculates the histogram of the region of graphic element.
        /// </summary>
        public void AnalyzeHistogram()
        {
            using (new TimingSection(typeof(ImageAnalyzer), 6, "AnalyzeHistogram", "AnalyzeHistogram"))
            {
                ImageAccessor imageAccessor = this.para.InputImageAccessor;
                if (imageAccessor == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
                {
                    return;
                }

                // Records each element's protection flag by index so the same flags can be
                // restored in the same order after counting.
                List<bool> orgProtectionList = null;
                if (this.histogramGraphicElementCollection != null && this.histogramGraphicElementCollection.Count > 0)
                {
                    orgProtectionList = new List<bool>();
                    for (int i = 0; i < this.histogramGraphicElementCollection.Count; i++)
                    {
                        orgProtectionList.Add(this.histogramGraphicElementCollection[i].IsProtected);
                        this.histogramGraphicElementCollection[i].IsProtected = true;
                    }
                }

                // The pixel count is computed in long so large images do not overflow int; e.g.
                // 60000 × 60000 is 3.6 billion.
                long size = (long)(imageAccessor.Bounds.SizeX) * (long)imageAccessor.Bounds.SizeY;

                // More than 25,000,000 pixels takes the downsampled path. That threshold is 5000 ×
                // 5000, so any image reaching that path has an edge above MaxImageSize and gets a
                // scale below 1. E.g. 6000 × 5000 = 30,000,000 gives 5000 / 6000 ≈ 0.833.
                if (size > 25000000)
                {
                    this.AnalyzeDownsampleLargeImageHistogram(imageAccessor);
                }
                else
                {
                    this.AnalyzeSmallImageHistogram(imageAccessor);
                }

                // Restores the recorded flags element by element, in the order they were saved.
                if (this.histogramGraphicElementCollection != null
                    && this.histogramGraphicElementCollection.Count > 0
                    && orgProtectionList != null)
                {
                    for (int i = 0; i < this.histogramGraphicElementCollection.Count; i++)
                    {
                        this.histogramGraphicElementCollection[i].IsProtected = orgProtectionList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Samples the line through the image sub-blocks and chooses between two readers. The quick
        /// reader copies chunks of the line into byte buffers. The other reads each sample through
        /// its sub-block at a reduced scale. The shape of profiles follows the csubs count and
        /// whether the image is colour.
        /// </summary>
        public void AnalyzePyramidImageProfile(ImageAccessor imageAccessor)
        {
            using (new TimingSection(typeof(ImageAnalyzer), 2, "AnalyzeProfile", "AnalyzePyramidImageProfile"))
            {
                if (imageAccessor == null || this.profileGraphicElement == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
                {
                    return;
                }

                // The region built from the drawn element is in image coordinates; its bounding
                // box drives the read bounds and the scale.
                Region2d region = Regions2dOperations.CreateRegionFromGraphics(this.profileGraphicElement);

                // The stroke thickness is rounded half up, e.g. 4.6 becomes 5, and added on every
                // side so the bounds cover the full width of the stroke.
                int strokeThickness = (int)(this.profileGraphicElement.StrokeThickness + 0.5);

                SubsetBounds bounds = new SubsetBounds(region.BoundLeft - strokeThickness, region.BoundTop - strokeThickness, region.BoundWidth + 2 * strokeThickness, region.BoundHeight + 2 * strokeThickness);

                // The scale shrinks long regions so that about MaxSamplePoints pixels span the
                // longer side, e.g. 8000 gives 0.25, and never exceeds 1. The next line lowers it
                // again for thick strokes, e.g. a stroke of 4000 gives 0.5.
                double scale = Math.Min((double)MaxSamplePoints / Math.Max(region.BoundWidth, region.BoundHeight), 1.0);
                scale = Math.Min(MaxSamplePoints / this.profileGraphicElement.StrokeThickness, scale);

                Measure2dGeometric geometric = new Measure2dGeometric();
                geometric.Region = region;
                // This first pass samples at one-pixel spacing only to learn how many positions
                // the line has.
                geometric.PolygonSampleDelta = 1.0;
                Point[] polyGonPoints = geometric.GetPolygonSample1();

                // The position count is capped, e.g. a line giving 3000 positions is kept at 2000;
                // an empty line leaves the earlier results in place.
                int polyGonPointCount = Math.Min(polyGonPoints.Length, MaxSamplePoints);

                if (polyGonPointCount == 0)
                {
                    return;
                }

                // pixelDistance thins the count further, e.g. 2000 / 2 = 1000; zero or negative
                // values count as 1 so the division stays defined.
                polyGonPointCount = polyGonPointCount / (this.pixelDistance <= 0 ? 1 : this.pixelDistance);

                // Spacing between kept positions, measured in first-pass samples, e.g. 3000
                // positions kept as 1000 gives 3.0.
                double polygonDeltaTmp = polyGonPoints.Length / (double)polyGonPointCount;

                int sizeYRatioThresholdToUseQuick = 15;
                // The quick test scales 2000 positions by that spacing and counts UnitSize chunks.
                // Spacing 1.5 gives (int)(2000 × 1.5 / 512) = 5, below the threshold of 15.
                // Spacing 4 gives 15, which is not below it, so the per-sample path runs.
                int sizeYRatioForQuick = (int)(MaxSamplePoints * polygonDeltaTmp / UnitSize);
                long maxAreaToUseQuick = 10 * 1024 * 1024;

                // A rectangle UnitSize long, as thick as the stroke and rotated like the element,
                // stands for one chunk the quick reader copies. Its bounding area must stay under
                // 10 × 1024 × 1024, e.g. 512 × 10 unrotated gives 5120.
                RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, UnitSize, this.profileGraphicElement.StrokeThickness));
                RotateTransform rt = new RotateTransform(this.profileGraphicElement.Rotation, UnitSize / 2.0, this.profileGraphicElement.StrokeThickness / 2.0);
                PathGeometry g = Geometry.Combine(Geometry.Empty, rg, GeometryCombineMode.Union, rt);
                Rect r = g.Bounds;
                long areaForQuick = (long)(r.Width * r.Height);

                bool useQuickAlgorithm = sizeYRatioForQuick < sizeYRatioThresholdToUseQuick && areaForQuick < maxAreaToUseQuick;

                // The quick path takes one sample per pixel of stroke, truncated and capped at
                // 1000, e.g. 10.6 gives 10; the other path always takes MaxSampleWidth samples.
                int sampleWidthNow = (int)Math.Min(this.profileGraphicElement.StrokeThickness, 1000);

                sampleWidthNow = useQuickAlgorithm ? sampleWidthNow : MaxSampleWidth;

                // The cross-stroke spacing spreads the samples over the whole thickness, e.g. a
                // stroke of 120 with 50 samples gives 2.4. A stroke under 1 gives 0 samples and a
                // spacing of 1.0 rather than a division by zero.
                double sampleWidthDeltaNow = sampleWidthNow == 0 ? 1.0 : this.profileGraphicElement.StrokeThickness / sampleWidthNow;

                geometric.PolygonSampleDelta = polygonDeltaTmp;
                geometric.PolygonSampleWidth = sampleWidthNow;
                geometric.PolygonSampleWidthDelta = sampleWidthDeltaNow;

                // Rows of the returned grid are positions along the line and columns are samples
                // across the stroke; every profile reader averages each row into one value.
                Point32[,] profilePoints = geometric.GetProfilePoints1();

                // The first-pass points are reused only when nothing was capped or thinned;
                // otherwise the line is sampled again with the new spacing so the points match the
                // profile rows.
                if (polyGonPointCount == polyGonPoints.Length)
                {
                    this.samplePoints = polyGonPoints;
                }
                else
                {
                    this.samplePoints = geometric.GetPolygonSample1();
                }

                // One accessor gives a gray profile, plus three component profiles when the image
                // is colour.
                if (this.csubs.Count == 1)
                {
                    bool isColor = PixelHelper.GetIsColor(this.csubs[0].PixelType);

                    double[] grayProfile = useQuickAlgorithm ? GetQuickGrayProfile(this.csubs[0], bounds, profilePoints) : GetGrayProfile(this.csubs[0], bounds, profilePoints, scale);

                    if (isColor)
                    {
                        double[][] colorProfile = useQuickAlgorithm ? GetQuickColorProfile(this.csubs[0], bounds, profilePoints) : GetColorProfile(this.csubs[0], bounds, profilePoints, scale);

                        // The gray profile comes first, then the component arrays in the order the
                        // colour reader returns them, which ReadPixelColorValue fills as red,
                        // green, blue.
                        this.profiles = new double[4][];
                        this.profiles[0] = grayProfile;
                        for (int i = 0; i < 3; i++)
                        {
                            this.profiles[1 + i] = colorProfile[i];
                        }
                    }
                    else
                    {
                        this.profiles = new double[1][];
                        this.profiles[0] = grayProfile;
                    }
                }
                else
                {
                    // Several accessors are each treated as a gray channel, one profile per
                    // accessor in csubs order.
                    this.profiles = new double[this.csubs.Count][];

                    for (int index = 0; index < this.csubs.Count; index++)
                    {
                        this.profiles[index] = (useQuickAlgorithm ? GetQuickGrayProfile(this.csubs[index], bounds, profilePoints) : GetGrayProfile(this.csubs[index], bounds, profilePoints, scale));
                    }
                }
            }
        }

        /// <summary>
        /// Profiles the line on a temporary downsampled square copy of the area around it. The
        /// sample positions are then mapped back into image coordinates.
        /// </summary>
        public void AnalyzeDownsampleImageProfile(ImageAccessor imageAccessor)
        {
            using (new TimingSection(typeof(ImageAnalyzer), 3, "AnalyzeProfile", "AnalyzeDownsampleImageProfile"))
            {
                if (imageAccessor == null || this.profileGraphicElement == null)
                {
                    return;
                }

                Region2d region = Regions2dOperations.CreateRegionFromGraphics(this.profileGraphicElement);

                SubsetBounds bounds = new SubsetBounds(region.BoundLeft, region.BoundTop, region.BoundWidth, region.BoundHeight);

                // Same cap as the pyramid path: the longer side of the region is brought to at
                // most MaxSamplePoints pixels, and the scale never exceeds 1.
                double scale = Math.Min((double)MaxSamplePoints / Math.Max(region.BoundWidth, region.BoundHeight), 1.0);

                // A square with the region's longer side is clipped so one scale fits both axes.
                // The shorter axis is centred; e.g. a 4000 × 1000 region keeps its left edge and
                // centres a 4000-pixel span vertically.
                int regionEdge = Math.Max(region.BoundWidth, region.BoundHeight);

                int regionX = region.BoundWidth > region.BoundHeight ? region.BoundLeft : (region.BoundLeft + region.BoundRight - regionEdge) / 2;

                int regionY = region.BoundWidth < region.BoundHeight ? region.BoundTop : (region.BoundTop + region.BoundBottom - regionEdge) / 2;

                Int32Rect srcClipRect = new Int32Rect(regionX, regionY, regionEdge, regionEdge);

                // Destination edge is the clip edge times scale, rounded, e.g. 4000 at 0.5 gives
                // 2000.
                int dstBoundsEdge = (int)((regionEdge) * scale + 0.5);

                Int32Rect dstRect = new Int32Rect(0, 0, dstBoundsEdge, dstBoundsEdge);

                // The line is shifted so the square's corner becomes the origin, then scaled by
                // the same factor, matching the downsampled image's coordinates.
                GraphicElement downSampleGraphicElement = TransformGraphicElement(this.profileGraphicElement, -regionX, -regionY, scale);

                Point[] polyGonPoints = null;
                Point32[,] profilePoints = null;

                // The width passed is the scaled stroke thickness truncated, so the number of
                // cross-stroke samples shrinks with the image, e.g. a stroke of 9 at 0.5 gives 4.
                GetProfileSamplePoints(downSampleGraphicElement, this.pixelDistance, (int)downSampleGraphicElement.StrokeThickness, out polyGonPoints, out profilePoints);

                int polyGonPointCount = Math.Min(polyGonPoints.Length, MaxSamplePoints);

                // When no positions come back, the earlier profiles and sample points are kept.
                if (polyGonPointCount > 0)
                {
                    if (this.csubs.Count == 1)
                    {
                        bool isColor = PixelHelper.GetIsColor(this.csubs[0].PixelType);

                        // Each downsampled copy is disposed as soon as it has been read, here and
                        // for every channel below.
                        Image2d downSampleImage = CreateDownSampleImage(this.csubs[0], srcClipRect, dstRect);
                        double[] grayProfile = GetGrayProfile(downSampleImage, profilePoints);

                        if (isColor)
                        {
                            double[][] colorProfile = GetColorProfile(downSampleImage, profilePoints);

                            this.profiles = new double[4][];
                            this.profiles[0] = grayProfile;
                            for (int i = 0; i < 3; i++)
                            {
                                this.profiles[1 + i] = colorProfile[i];
                            }
                        }
                        else
                        {
                            this.profiles = new double[1][];
                            this.profiles[0] = grayProfile;
                        }

                        downSampleImage.Dispose();
                    }
                    else
                    {
                        this.profiles = new double[this.csubs.Count][];
                        for (int index = 0; index < this.csubs.Count; index++)
                        {
                            Image2d downSampleImage = CreateDownSampleImage(this.csubs[index], srcClipRect, dstRect);

                            this.profiles[index] = GetGrayProfile(downSampleImage, profilePoints);

                            downSampleImage.Dispose();
                        }
                    }

                    // Every returned position is mapped back, not only the capped count.
                    this.samplePoints = new Point[polyGonPoints.Length];

                    // Positions are mapped back by undoing the scale first and then the offset: p
                    // = p' / scale + (regionX, regionY); e.g. (100, 40) at 0.5 with offset (300,
                    // 200) becomes (500, 280).
                    TranslateTransform tlt = new TranslateTransform(regionX, regionY);
                    ScaleTransform st = new ScaleTransform(1.0 / scale, 1.0 / scale);

                    for (int ss = 0; ss < polyGonPoints.Length; ss++)
                    {
                        Point p = st.Transform(polyGonPoints[ss]);
                        this.samplePoints[ss] = tlt.Transform(p);
                    }
                }
            }
        }

        /// <summary>
        /// Profiles the line at full resolution with the intensity measurement objects.
        /// pixelDistance serves as the spacing along the line, and the stroke thickness as the
        /// sample width.
        /// </summary>
        public void AnalyzeSmallImageProfile(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
            {
                return;
            }

            Regions2d regions2d = new Regions2d("myRegions", 0);
            // The region is shifted into the first accessor's own coordinates before it is
            // measured.
            Region2d region = this.CreateRegion(this.csubs[0], regions2d);
            Measure2dIntensityCollection ic = new Measure2dIntensityCollection();

            // Four measurements are prepared so that a colour image can bind one to each split
            // component.
            for (int i = 0; i < 4; i++)
            {
                ic.Add(new Measure2dIntensity());
            }

            ic.Region = region;
            ic.Geometric.PolygonSampleDelta = this.pixelDistance;
            ic.Geometric.PolygonSampleWidth = (int)this.profileGraphicElement.StrokeThickness;
            this.samplePoints = ic.Geometric.GetPolygonSample1();

            Image2d image2d = new Image2d();
            Image2d[] imageArray = null;

            if (this.csubs.Count == 1)
            {
                if (PixelHelper.GetIsColor(this.csubs[0].PixelType))
                {
                    // A colour image is copied in its own pixel type and split into components.
                    // The fourth split image gives profiles[0], and the first three give
                    // profiles[1] to [3].
                    image2d.InitializeFrom(this.csubs[0], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, imageAccessor.PixelType);
                    imageArray = Image2d.SplitComponents(image2d, -1);
                    for (int i = 0; i < 4; i++)
                    {
                        ic[i].Image = imageArray[i];
                    }

                    this.profiles = new double[4][];
                    this.profiles[0] = ic[3].IntensityProfile1();
                    this.profiles[1] = ic[0].IntensityProfile1();
                    this.profiles[2] = ic[1].IntensityProfile1();
                    this.profiles[3] = ic[2].IntensityProfile1();
                }
                else
                {
                    // A gray image is copied in its component pixel type, and only the first split
                    // image is measured.
                    image2d.InitializeFrom(this.csubs[0], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelHelper.GetComponentPixelType(imageAccessor.PixelType));
                    imageArray = Image2d.SplitComponents(image2d, -1);
                    ic[0].Image = imageArray[0];
                    this.profiles = new double[1][];

                    this.profiles[0] = ic[0].IntensityProfile1();
                }
            }
            else
            {
                // Each accessor is copied and measured in turn with the same region and
                // measurement object, giving one profile per accessor.
                int profileCount = this.csubs.Count;
                this.profiles = new double[profileCount][];
                for (int profileIndex = 0; profileIndex < profileCount; profileIndex++)
                {
                    image2d.InitializeFrom(this.csubs[profileIndex], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelHelper.GetComponentPixelType(imageAccessor.PixelType));

                    imageArray = Image2d.SplitComponents(image2d, -1);
                    ic[0].Image = imageArray[0];
                    this.profiles[profileIndex] = ic[0].IntensityProfile1();

                    DisposeImages(imageArray);
                }
            }

            // The split images are disposed once the profiles have been read from them.
            DisposeImages(imageArray);

            image2d.Dispose();
        }

        /// <summary>
        /// Disposes the split component images and clears their slots.
        /// </summary>
        private static void DisposeImages(Image2d[] imageArray)
        {
            for (int i = 0; i < imageArray.Length; i++)
            {
                if (imageArray[i] != null)
                {
                    imageArray[i].Dispose();
                    imageArray[i] = null;
                }
            }
        }

        /// <summary>
        /// Histograms for large images. Downsampled component images are built or reused, and
        /// regions are built at the same scale. Each component is then counted, and every count is
        /// divided by scale squared to estimate the full-resolution counts.
        /// </summary>
        public void AnalyzeDownsampleLargeImageHistogram(ImageAccessor imageAccessor)
        {
            double scale = this.GetDownSampleScale(imageAccessor);

            if (this.downSampleImage == null)
            {
                this.downSampleImage = new DownSampleImage();
            }

            // The cache is rebuilt only when the channel accessors differ or the scale moved by more
            // than Double.Epsilon; otherwise the images from the previous call are reused.
            if (this.downSampleImage.IsChannelsImageAccessorsChanged(this.csubs) || Math.Abs(scale - this.downSampleImage.DownSampleFactor) > Double.Epsilon)
            {
                this.downSampleImage.DownSampleFactor = scale;

                this.downSampleImage.ChannelsImageAccessors = this.csubs;

                this.downSampleImage.CreateDownSamples();
            }

            // Area ratio: at scale 0.5 each downsampled pixel stands for 4 original pixels, so a
            // count of 300 becomes 300 / 0.25 = 1200.
            double downSampleRadio = scale * scale;

            // Regions are built in downsampled coordinates so they line up with the cached images.
            IList<Region2d> regions = this.CreateRegionsFromHistogramGraphicElements(imageAccessor, scale);

            if (regions == null || regions.Count < 1)
            {
                return;
            }

            if (this.csubs.Count == 1)
            {
                bool isRGB = PixelHelper.GetIsColor(this.csubs[0].PixelType);

                if (isRGB)
                {
                    // Without three component images there is nothing to count, and the previous
                    // histograms stay.
                    if (this.downSampleImage.ComponentsImages == null || this.downSampleImage.ComponentsImages.Length < 3)
                    {
                        return;
                    }

                    // The cache holds blue, green and red in that order, and the histograms keep
                    // it.
                    Image2d blueImage2d = this.downSampleImage.ComponentsImages[0];

                    Image2d greenImage2d = this.downSampleImage.ComponentsImages[1];

                    Image2d redImage2d = this.downSampleImage.ComponentsImages[2];

                    uint[] blueHistougram = GetGrayHistogram(blueImage2d, regions);

                    uint[] greenHistougram = GetGrayHistogram(greenImage2d, regions);

                    uint[] redHistougram = GetGrayHistogram(redImage2d, regions);

                    // Only Gray8 and Gray16 images get a histogram; if any component yields none,
                    // the stored histograms are left unchanged.
                    if (blueHistougram != null && greenHistougram != null && redHistougram != null)
                    {
                        this.histograms = new uint[3][];
                        int histougramCount = blueHistougram.Length;
                        for (int i = 0; i < 3; i++)
                        {
                            this.histograms[i] = new uint[histougramCount];
                        }

                        for (int i = 0; i < histougramCount; i++)
                        {
                            // The cast to uint truncates, e.g. at scale 0.8333 the ratio is about
                            // 0.694, so a count of 7 gives 10.08 and then 10.
                            this.histograms[0][i] = (uint)(blueHistougram[i] / downSampleRadio);
                            this.histograms[1][i] = (uint)(greenHistougram[i] / downSampleRadio);
                            this.histograms[2][i] = (uint)(redHistougram[i] / downSampleRadio);
                        }
                    }
                }
                else
                {
                    uint[] histogram;

                    // The full-resolution accessor is counted when no downsampling applies or no
                    // downsampled image exists.
                    if (scale < 1.0)
                    {
                        if (this.downSampleImage.ComponentsImages == null || this.downSampleImage.ComponentsImages.Length < 1)
                        {
                            return;
                        }

                        Image2d image2D = this.downSampleImage.ComponentsImages[0];

                        if (image2D != null)
                        {
                            histogram = GetGrayHistogram(image2D, regions);
                        }
                        else
                        {
                            histogram = GetGrayHistogram(this.csubs[0], regions);
                        }
                    }
                    else
                    {
                        histogram = GetGrayHistogram(this.csubs[0], regions);
                    }

                    this.histograms = new uint[1][];

                    // Counts are rescaled only for a scale strictly between 0 and 1; otherwise
                    // they are stored as counted.
                    if (scale > 0 && scale < 1.0)
                    {
                        this.histograms[0] = new uint[histogram.Length];
                        for (int groupIndex = 0; groupIndex < histogram.Length; groupIndex++)
                        {
                            this.histograms[0][groupIndex] = (uint)(histogram[groupIndex] / downSampleRadio);
                        }
                    }
                    else
                    {
                        this.histograms[0] = histogram;
                    }
                }
            }
            else
            {
                // Every channel needs its own downsampled image; with fewer images, the previous
                // histograms stay.
                if (this.downSampleImage.ComponentsImages == null || this.downSampleImage.ComponentsImages.Length < this.csubs.Count)
                {
                    return;
                }

                this.histograms = new uint[this.csubs.Count][];
                for (int imageIndex = 0; imageIndex < this.csubs.Count; imageIndex++)
                {
                    Image2d image2D = this.downSampleImage.ComponentsImages[imageIndex];

                    // A missing image leaves that channel's entry in histograms null.
                    if (image2D != null)
                    {
                        uint[] currentHistogram = GetGrayHistogram(image2D, regions);
                        if (scale > 0 && scale < 1.0)
                        {
                            this.histograms[imageIndex] = new uint[currentHistogram.Length];
                            for (int groupIndex = 0; groupIndex < currentHistogram.Length; groupIndex++)
                            {
                                this.histograms[imageIndex][groupIndex] = (uint)(currentHistogram[groupIndex] / downSampleRadio);
                            }
                        }
                        else
                        {
                            this.histograms[imageIndex] = currentHistogram;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Variant of the large-image histogram that downsamples afresh on every call instead of
        /// using the cache. Each copy is disposed once it has been counted. Counts are rescaled the
        /// same way.
        /// </summary>
        public void AnalyzeDownsampleLargeImageHistogram1(ImageAccessor imageAccessor)
        {
            if (this.downSampleImage == null)
            {
                this.downSampleImage = new DownSampleImage();
            }

            double scale = this.GetDownSampleScale(imageAccessor);

            double downSampleRadio = scale * scale;

            IList<Region2d> regions = this.CreateRegionsFromHistogramGraphicElements(imageAccessor, scale);

            if (regions == null || regions.Count < 1)
            {
                return;
            }

            if (this.csubs.Count == 1)
            {
                bool isRGB = PixelHelper.GetIsColor(this.csubs[0].PixelType);

                if (isRGB)
                {
                    // Each component comes from its own downsampling of the channel, and all three
                    // are disposed after counting.
                    Image2d blueImage2d = CreateDownSampleImage(this.csubs[0], ImageComponent.Blue, scale);

                    Image2d greenImage2d = CreateDownSampleImage(this.csubs[0], ImageComponent.Green, scale);

                    Image2d redImage2d = CreateDownSampleImage(this.csubs[0], ImageComponent.Red, scale);

                    uint[] blueHistougram = GetGrayHistogram(blueImage2d, regions);

                    uint[] greenHistougram = GetGrayHistogram(greenImage2d, regions);

                    uint[] redHistougram = GetGrayHistogram(redImage2d, regions);

                    if (blueHistougram != null && greenHistougram != null && redHistougram != null)
                    {
                        this.histograms = new uint[3][];
                        int histougramCount = blueHistougram.Length;
                        for (int i = 0; i < 3; i++)
                        {
                            this.histograms[i] = new uint[histougramCount];
                        }

                        for (int i = 0; i < histougramCount; i++)
                        {
                            this.histograms[0][i] = (uint)(blueHistougram[i] / downSampleRadio);
                            this.histograms[1][i] = (uint)(greenHistougram[i] / downSampleRadio);
                            this.histograms[2][i] = (uint)(redHistougram[i] / downSampleRadio);
                        }
                    }

                    blueImage2d.Dispose();

                    greenImage2d.Dispose();

                    redImage2d.Dispose();
                }
                else
                {
                    uint[] histogram;

                    // Below scale 1 a mono downsampled copy is counted, with the full-resolution
                    // accessor as the fallback.
                    if (scale < 1.0)
                    {
                        Image2d image2D = CreateDownSampleImage(this.csubs[0], ImageComponent.Gray, scale);

                        if (image2D != null)
                        {
                            histogram = GetGrayHistogram(image2D, regions);

                            image2D.Dispose();
                        }
                        else
                        {
                            histogram = GetGrayHistogram(this.csubs[0], regions);
                        }
                    }
                    else
                    {
                        histogram = GetGrayHistogram(this.csubs[0], regions);
                    }

                    this.histograms = new uint[1][];

                    if (scale > 0 && scale < 1.0)
                    {
                        this.histograms[0] = new uint[histogram.Length];
                        for (int groupIndex = 0; groupIndex < histogram.Length; groupIndex++)
                        {
                            this.histograms[0][groupIndex] = (uint)(histogram[groupIndex] / downSampleRadio);
                        }
                    }
                    else
                    {
                        this.histograms[0] = histogram;
                    }
                }
            }
            else
            {
                this.histograms = new uint[this.csubs.Count][];
                for (int imageIndex = 0; imageIndex < this.csubs.Count; imageIndex++)
                {
                    // Each channel is downsampled and counted separately, and its copy is disposed
                    // before the next channel.
                    Image2d image2D = CreateDownSampleImage(this.csubs[imageIndex], ImageComponent.Gray, scale);

                    if (image2D != null)
                    {
                        uint[] currentHistogram = GetGrayHistogram(image2D, regions);
                        image2D.Dispose();
                        if (scale > 0 && scale < 1.0)
                        {
                            this.histograms[imageIndex] = new uint[currentHistogram.Length];
                            for (int groupIndex = 0; groupIndex < currentHistogram.Length; groupIndex++)
                            {
                                this.histograms[imageIndex][groupIndex] = (uint)(currentHistogram[groupIndex] / downSampleRadio);
                            }
                        }
                        else
                        {
                            this.histograms[imageIndex] = currentHistogram;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Analyze histogram of small size image. e.g. 2D size not more than 25 Mega pixels.
        /// </summary>
        /// <param name="imageAccessor">Image accessor for the histogram operation.</param>
        public void AnalyzeSmallImageHistogram(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
            {
                return;
            }

            int nOption = 0;

            // The analyzer is sized to the input accessor before any region set is added to it.
            this.analyzer.SetImageSize(imageAccessor, nOption);

            Region2d region = null;

            if (this.histogramGraphicElementCollection != null && this.histogramGraphicElementCollection.Count > 0)
            {
                // All element regions go into one region set held by the analyzer.
                Regions2d regions = this.analyzer.AddRegions("myRegions", 0);
                int graphicElementCount = this.histogramGraphicElementCollection.Count;
                for (int i = 0; i < graphicElementCount; i++)
                {
                    region = Regions2dOperations.CreateRegionFromGraphics(this.histogramGraphicElementCollection[i]);

                    // convert to sub image coordinate
                    int bx = imageAccessor.Bounds.StartX;
                    int by = imageAccessor.Bounds.StartY;
                    // E.g. an element at (1200, 800) on an accessor starting at (1000, 500) ends
                    // up at (200, 300).
                    region.Translate(-bx, -by);

                    regions.Regions.Add(region);

                    // The first region replaces the histograms, and each later region adds to them
                    // bin by bin, so the result sums over all elements.
                    bool appendMode = i == 0 ? false : true;

                    this.CalculateHistogram(region, appendMode);
                }
            }
            else
            {
                // Without elements, the analyzer's image is split into a region set, and that
                // set's first region is counted.
                Regions2d regWholeImage = this.analyzer.AddRegions("regionsWholeImage", 0);
                Functions2dImageToRegions funImageToRegions = this.functions.FunctionsImageToRegions;
                funImageToRegions.SplitBinary(regWholeImage);
                region = regWholeImage.Regions[0];
                this.CalculateHistogram(region, false);
            }
        }

        /// <summary>
        /// Releases only the cached downsampled images; csubs and the result arrays are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            if (this.downSampleImage != null)
            {
                this.downSampleImage.Dispose();
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303: Do not pass literals as localized parameters")]
        private static void GetProfileSamplePoints(GraphicElement element, double sampleDelta, int sampleWidth, out Point[] samplePoints, out Point32[,] profilePoints)
        {
            if (element != null)
            {
                Measure2dGeometric calGeometric = new Measure2dGeometric();
                calGeometric.Region = Regions2dOperations.CreateRegionFromGraphics(element);
                calGeometric.PolygonSampleDelta = sampleDelta;
                calGeometric.PolygonSampleWidth = sampleWidth;

                samplePoints = calGeometric.GetPolygonSample1();
                profilePoints = calGeometric.GetProfilePoints1();
            }
            else
            {
                samplePoints = null;
                profilePoints = null;
            }
        }

        /// <summary>
        /// Picks the byte or word histogram reader by pixel type. A null accessor, null regions or
        /// a type other than Gray8 or Gray16 give null.
        /// </summary>
        private static uint[] GetGrayHistogram(ImageAccessor imageAccessor, IList<Region2d> regions)
        {
            if (imageAccessor != null && regions != null)
            {
                switch (imageAccessor.PixelType)
                {
                    case PixelType.Gray8:
                        return GetGrayByteHistogram(imageAccessor, regions);
                    case PixelType.Gray16:
                        return GetGrayWordHistogram(imageAccessor, regions);
                }
            }

            return null;
        }

        /// <summary>
        /// Same dispatch for an in-memory image: only Gray8 and Gray16 images are counted, and
        /// everything else gives null.
        /// </summary>
        private static uint[] GetGrayHistogram(Image2d image2d, IList<Region2d> regions)
        {
            if (image2d != null && regions != null)
            {
                switch (image2d.PixelType)
                {
                    case PixelType.Gray8:
                        return GetGrayByteHistogram(image2d, regions);
                    case PixelType.Gray16:
                        return GetGrayWordHistogram(image2d, regions);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one pixel per position. Each position is floored, e.g. (12.7, -0.2) becomes (12,
        /// -1), matched to a sub-block, and read through 1 × 1 bounds cloned from that block so its
        /// other dimensions are kept. Positions in no block read as 0.
        /// </summary>
        private static double[] GetGrayProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point[] samplePoints)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[] profile = new double[samplePoints.Length];

            // Sub-blocks covering the bounds at full scale; with none, the profile comes back all
            // zeros but with the right length.
            ImageSubBlockCollection subBlocks = imageAccessor.GetEffectiveCenterSubBlocks(ref bounds, BoundsOrigin.TopLeft, 1.0);
            if (subBlocks == null || subBlocks.Count < 1)
            {
                return profile;
            }

            for (int index = 0; index < samplePoints.Length; index++)
            {
                Point p = samplePoints[index];

                int ix = Common.D2Ifloor(p.X);
                int iy = Common.D2Ifloor(p.Y);

                double value = 0;

                ImageSubBlock subBlock = HitSubBlock(subBlocks, ix, iy);
                if (subBlock != null)
                {
                    SubsetBounds b = subBlock.Bounds.Clone();
                    b.StartX = ix;
                    b.StartY = iy;
                    b.SizeX = 1;
                    b.SizeY = 1;
                    value = ReadPixelGrayValue(subBlock, b);
                }

                profile[index] = value;
            }

            return profile;
        }

        /// <summary>
        /// Averages each row of the grid. Every column sample is read from the sub-block that
        /// contains it. Samples in no block add 0 but still count in the divisor; e.g. 10 columns
        /// with 6 readings of 100 give 60.
        /// </summary>
        private static double[] GetGrayProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point32[,] samplePoints, double scale = 1.0)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[] profile = new double[samplePoints.GetLength(0)];

            // Sub-blocks are requested at the given scale, which the pyramid path lowers for long
            // lines and thick strokes.
            ImageSubBlockCollection subBlocks = imageAccessor.GetEffectiveCenterSubBlocks(ref bounds, BoundsOrigin.TopLeft, scale);
            if (subBlocks == null || subBlocks.Count < 1)
            {
                return profile;
            }

            int rowCount = samplePoints.GetLength(0);
            int columnCount = samplePoints.GetLength(1);

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                double rowValue = 0;
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    Point32 p = samplePoints[rowIndex, columnIndex];

                    int ix = p.X;
                    int iy = p.Y;

                    ImageSubBlock subBlock = HitSubBlock(subBlocks, ix, iy);
                    if (subBlock != null)
                    {
                        SubsetBounds b = subBlock.Bounds.Clone();
                        b.StartX = ix;
                        b.StartY = iy;
                        b.SizeX = 1;
                        b.SizeY = 1;
                        rowValue += ReadPixelGrayValue(subBlock, b);
                    }
                }

                profile[rowIndex] = rowValue / columnCount;
            }

            return profile;
        }

        /// <summary>
        /// The same row averaging on an in-memory image, with every read inside one BeginAccess and
        /// EndAccess pair.
        /// </summary>
        private static double[] GetGrayProfile(Image2d image2d, Point32[,] samplePoints)
        {
            if (image2d == null || samplePoints == null)
            {
                return null;
            }

            double[] profile = new double[samplePoints.GetLength(0)];

            int rowCount = samplePoints.GetLength(0);
            int columnCount = samplePoints.GetLength(1);

            image2d.BeginAccess();
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                double rowValue = 0;
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    Point32 p = samplePoints[rowIndex, columnIndex];

                    rowValue += ReadPixelGrayValue(image2d, p.X, p.Y);
                }

                profile[rowIndex] = rowValue / columnCount;
            }

            image2d.EndAccess();

            return profile;
        }

        /// <summary>
        /// One colour reading per position. Three zero-filled arrays receive red, green and blue as
        /// ReadPixelColorValue returns them. Positions outside every sub-block keep zeros.
        /// </summary>
        private static double[][] GetColorProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point[] samplePoints)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[][] profile = new double[3][];

            for (int index = 0; index < 3; index++)
            {
                profile[index] = new double[samplePoints.Length];
            }

            ImageSubBlockCollection subBlocks = imageAccessor.GetEffectiveCenterSubBlocks(ref bounds, BoundsOrigin.TopLeft, 1.0);
            if (subBlocks == null || subBlocks.Count < 1)
            {
                return profile;
            }

            for (int index = 0; index < samplePoints.Length; index++)
            {
                Point p = samplePoints[index];

                int ix = Common.D2Ifloor(p.X);
                int iy = Common.D2Ifloor(p.Y);

                // A fresh zero triple for each position, so a missed sub-block adds zeros rather
                // than the previous position's reading.
                double[] value = new double[3];

                ImageSubBlock subBlock = HitSubBlock(subBlocks, ix, iy);
                if (subBlock != null)
                {
                    SubsetBounds b = subBlock.Bounds.Clone();
                    b.StartX = ix;
                    b.StartY = iy;
                    b.SizeX = 1;
                    b.SizeY = 1;
                    value = ReadPixelColorValue(subBlock, b);
                }

                for (int i = 0; i < 3; i++)
                {
                    profile[i][index] = value[i];
                }
            }

            return profile;
        }

        /// <summary>
        /// Colour row averaging: each row's readings are collected in tmpRow, then each component
        /// is averaged over the columns. Samples in no sub-block contribute zeros.
        /// </summary>
        private static double[][] GetColorProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point32[,] samplePoints, double scale = 1.0)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[][] profile = new double[3][];

            for (int i = 0; i < 3; i++)
            {
                profile[i] = new double[samplePoints.GetLength(0)];
            }

            ImageSubBlockCollection subBlocks = imageAccessor.GetEffectiveCenterSubBlocks(ref bounds, BoundsOrigin.TopLeft, scale);
            if (subBlocks == null || subBlocks.Count < 1)
            {
                return profile;
            }

            int rowCount = samplePoints.GetLength(0);
            int columnCount = samplePoints.GetLength(1);

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // E.g. two columns reading (10, 20, 30) and (30, 40, 50) give the row (20, 30,
                // 40).
                double[][] tmpRow = new double[columnCount][];
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    Point32 p = samplePoints[rowIndex, columnIndex];

                    int ix = p.X;
                    int iy = p.Y;

                    ImageSubBlock subBlock = HitSubBlock(subBlocks, ix, iy);

                    if (subBlock == null)
                    {
                        tmpRow[columnIndex] = new double[3];
                    }
                    else
                    {
                        SubsetBounds b = subBlock.Bounds.Clone();
                        b.StartX = ix;
                        b.StartY = iy;
                        b.SizeX = 1;
                        b.SizeY = 1;
                        tmpRow[columnIndex] = ReadPixelColorValue(subBlock, b);
                    }
                }

                for (int colorCompIndex = 0; colorCompIndex < 3; colorCompIndex++)
                {
                    double rowValue = 0;
                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        rowValue += tmpRow[columnIndex][colorCompIndex];
                    }

                    profile[colorCompIndex][rowIndex] = rowValue / columnCount;
                }
            }

            return profile;
        }

        /// <summary>
        /// Colour row averaging on an in-memory image; every read happens between BeginAccess and
        /// EndAccess.
        /// </summary>
        private static double[][] GetColorProfile(Image2d image2d, Point32[,] samplePoints)
        {
            if (image2d == null || samplePoints == null)
            {
                return null;
            }

            double[][] profile = new double[3][];

            for (int i = 0; i < 3; i++)
            {
                profile[i] = new double[samplePoints.GetLength(0)];
            }

            int rowCount = samplePoints.GetLength(0);
            int columnCount = samplePoints.GetLength(1);

            image2d.BeginAccess();
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                double[][] tmpRow = new double[columnCount][];
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    Point32 p = samplePoints[rowIndex, columnIndex];

                    tmpRow[columnIndex] = ReadPixelColorValue(image2d, p.X, p.Y);
                }

                for (int colorCompIndex = 0; colorCompIndex < 3; colorCompIndex++)
                {
                    double rowValue = 0;
                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        rowValue += tmpRow[columnIndex][colorCompIndex];
                    }

                    profile[colorCompIndex][rowIndex] = rowValue / columnCount;
                }
            }

            image2d.EndAccess();

            return profile;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502: Avoid excessive complexity")]
        private static double[] GetQuickGrayProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point32[,] samplePoints)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[] profile = new double[samplePoints.GetLength(0)];

            // A grid whose bounds miss the accessor gives an all-zero profile.
            if (!imageAccessor.Bounds.IntersectsWith(bounds))
            {
                return profile;
            }

            // Accessor extent in image coordinates, used below to skip samples beyond the image.
            int startX = imageAccessor.Bounds.StartX;
            int startY = imageAccessor.Bounds.StartY;
            int endX = startX + imageAccessor.Bounds.SizeX;
            int endY = startY + imageAccessor.Bounds.SizeY;

            int pixelSize = PixelHelper.GetBytesPerPixel(imageAccessor.PixelType);

            // rowCount is the index of the last row; a grid with a single row never enters the
            // loop, and its profile stays zero.
            int rowCount = samplePoints.GetLength(0) - 1;
            int columnCount = samplePoints.GetLength(1);

            // rowIndex is the last row consumed; starting at -1 makes the first step land on row 0
            // and compare it with itself, adding 0 to the travel.
            int rowIndex = -1;

            for (int currentRowIdex = 0; currentRowIdex < rowCount;)
            {
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;
                int unitLength = 0;

                // Each step takes one more row, adds the Chebyshev distance between its centre
                // sample and the previous row's to unitLength, and widens the chunk's bounding
                // box.
                for (int nextRowIndex = rowIndex; true;)
                {
                    int rowIndexTmp = rowIndex;
                    rowIndex++;
                    if (rowIndexTmp < 0)
                    {
                        rowIndexTmp = rowIndex;
                    }

                    Point32 firstPoint = samplePoints[rowIndexTmp, (samplePoints.GetLength(1) - 1) / 2];
                    Point32 secondPoint = samplePoints[rowIndex, (samplePoints.GetLength(1) - 1) / 2];

                    unitLength += Math.Max(Math.Abs(firstPoint.X - secondPoint.X), Math.Abs(firstPoint.Y - secondPoint.Y));

                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        Point32 p = samplePoints[rowIndex, columnIndex];

                        minX = Math.Min(minX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxX = Math.Max(maxX, p.X);
                        maxY = Math.Max(maxY, p.Y);
                    }

                    int width = Math.Abs(maxX - minX) + 1;
                    int height = Math.Abs(maxY - minY) + 1;

                    // A chunk closes at UnitSize of travel or at the last row. E.g. 1200 rows one
                    // pixel apart give chunks of rows 0–512, 513–1024 and 1025–1199.
                    if (unitLength >= UnitSize || rowIndex == rowCount)
                    {
                        unitLength = 0;

                        SubsetBounds b = imageAccessor.Bounds.Clone();
                        b.StartX = minX;
                        b.StartY = minY;
                        b.SizeX = width;
                        b.SizeY = height;

                        // The buffer holds width × height pixels packed with a stride of width ×
                        // bytes per pixel.
                        Int32Rect subArea = new Int32Rect(0, 0, width, height);
                        int pixelStride = subArea.Width * pixelSize;

                        byte[] buffer = new byte[pixelStride * subArea.Height];
                        bool copyOk = imageAccessor.CopyPixelsToArray(b, Int32Rect.Empty, buffer, pixelStride, 0, imageAccessor.PixelType, subArea, Int32Rect.Empty, null, BoundsOrigin.Absolute);

                        // A failed copy abandons this chunk, whose rows stay zero, and the outer
                        // loop continues with the next chunk.
                        if (!copyOk)
                        {
                            break;
                        }

                        for (int i = currentRowIdex; i <= rowIndex; i++)
                        {
                            double rowValue = 0;
                            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                            {
                                Point32 p = samplePoints[i, columnIndex];

                                // Samples outside the accessor add nothing but are still counted
                                // in the average.
                                if (p.X >= startX && p.X < endX && p.Y >= startY && p.Y < endY)
                                {
                                    // Buffer coordinates are relative to the chunk's top-left,
                                    // e.g. sample (1040, 510) with minimum (1000, 500) reads
                                    // buffer position (40, 10).
                                    int x = p.X - minX;
                                    int y = p.Y - minY;
                                    rowValue += ReadPixelGrayValue(buffer, x, y, pixelStride, imageAccessor.PixelType);
                                }
                            }

                            profile[i] = rowValue / columnCount;
                        }

                        break;
                    }
                }

                // The next chunk begins right after the last row of this one.
                currentRowIdex = rowIndex + 1;
            }

            return profile;
        }

        /// <summary>
        /// Colour counterpart of the quick gray reader. It uses the same chunking and buffer copy,
        /// and averages each row per component into three arrays.
        /// </summary>
        private static double[][] GetQuickColorProfile(ImageAccessor imageAccessor, SubsetBounds bounds, Point32[,] samplePoints)
        {
            if (imageAccessor == null || samplePoints == null)
            {
                return null;
            }

            double[][] profile = new double[3][];

            for (int i = 0; i < 3; i++)
            {
                profile[i] = new double[samplePoints.GetLength(0)];
            }

            if (!imageAccessor.Bounds.IntersectsWith(bounds))
            {
                return profile;
            }

            int rowCount = samplePoints.GetLength(0) - 1;
            int columnCount = samplePoints.GetLength(1);

            int rowIndex = -1;

            for (int currentRowIdex = 0; currentRowIdex < rowCount;)
            {
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;
                int unitLength = 0;

                // Same stepping as the gray reader: one row per step, with centre-sample travel
                // added and the bounding box widened.
                for (int nextRowIndex = rowIndex; true;)
                {
                    int rowIndexTmp = rowIndex;
                    rowIndex++;
                    if (rowIndexTmp < 0)
                    {
                        rowIndexTmp = rowIndex;
                    }

                    Point32 firstPoint = samplePoints[rowIndexTmp, (samplePoints.GetLength(1) - 1) / 2];
                    Point32 secondPoint = samplePoints[rowIndex, (samplePoints.GetLength(1) - 1) / 2];

                    unitLength += Math.Max(Math.Abs(firstPoint.X - secondPoint.X), Math.Abs(firstPoint.Y - secondPoint.Y));

                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        Point32 p = samplePoints[rowIndex, columnIndex];

                        minX = Math.Min(minX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxX = Math.Max(maxX, p.X);
                        maxY = Math.Max(maxY, p.Y);
                    }

                    int width = Math.Abs(maxX - minX) + 1;
                    int height = Math.Abs(maxY - minY) + 1;

                    // A chunk closes at UnitSize of travel or at the last row, as in the gray
                    // reader.
                    if (unitLength >= UnitSize || rowIndex == rowCount)
                    {
                        unitLength = 0;

                        SubsetBounds b = imageAccessor.Bounds.Clone();
                        b.StartX = minX;
                        b.StartY = minY;
                        b.SizeX = width;
                        b.SizeY = height;

                        Int32Rect subArea = new Int32Rect(0, 0, width, height);

                        int pixelSize = PixelHelper.GetBytesPerPixel(imageAccessor.PixelType);
                        int pixelStride = subArea.Width * pixelSize;
                        byte[] buffer = new byte[pixelStride * subArea.Height];
                        imageAccessor.CopyPixelsToArray(b, Int32Rect.Empty, buffer, pixelStride, 0, imageAccessor.PixelType, subArea, Int32Rect.Empty, null, BoundsOrigin.Absolute);

                        for (int i = currentRowIdex; i <= rowIndex; i++)
                        {
                            double[][] tmpRow = new double[columnCount][];
                            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                            {
                                Point32 p = samplePoints[i, columnIndex];

                                // Positions are taken relative to the chunk's minimum, as in the
                                // gray reader.
                                int x = p.X - minX;
                                int y = p.Y - minY;

                                tmpRow[columnIndex] = ReadPixelColorValue(buffer, x, y, pixelStride, imageAccessor.PixelType);
                            }

                            for (int colorCompIndex = 0; colorCompIndex < 3; colorCompIndex++)
                            {
                                double rowValue = 0;
                                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                                {
                                    rowValue += tmpRow[columnIndex][colorCompIndex];
                                }

                                profile[colorCompIndex][i] = rowValue / columnCount;
                            }
                        }

                        break;
                    }
                }

                currentRowIdex = rowIndex + 1;
            }

            return profile;
        }

        /// <summary>
        /// Reads one pixel and returns its gray value. Gray8 is recognised by the object's type and
        /// the other types by the block's pixel type. Colour types return the mean of red, green
        /// and blue, and types not listed return 0.
        /// </summary>
        private static double ReadPixelGrayValue(ImageSubBlock subBlock, SubsetBounds bounds)
        {
            double value = 0;
            if (subBlock != null && bounds != null)
            {
                object pixel = subBlock.ReadPixel(bounds);

                if (pixel is Gray8Pixel)
                {
                    return ((Gray8Pixel)pixel).Value;
                }

                switch (subBlock.PixelType)
                {
                    case PixelType.Gray16:
                        Gray16Pixel g16pixel = (Gray16Pixel)pixel;
                        value = g16pixel.Value;
                        break;
                    case PixelType.Gray32Float:
                        Gray32FloatPixel g32fpixel = (Gray32FloatPixel)pixel;
                        value = g32fpixel.Value;
                        break;
                    case PixelType.Bgr24:
                        Bgr24Pixel b24pixel = (Bgr24Pixel)pixel;
                        value = (b24pixel.Red + b24pixel.Green + b24pixel.Blue) / 3;
                        break;
                    case PixelType.Bgra32:
                        Bgra32Pixel b32pixel = (Bgra32Pixel)pixel;
                        value = (b32pixel.Red + b32pixel.Green + b32pixel.Blue) / 3;
                        break;
                    case PixelType.Bgr48:
                        Bgr48Pixel b48pixel = (Bgr48Pixel)pixel;
                        value = (b48pixel.Red + b48pixel.Green + b48pixel.Blue) / 3;
                        break;
                    case PixelType.Bgr96Float:
                        Bgr96FloatPixel b96pixel = (Bgr96FloatPixel)pixel;
                        value = (b96pixel.Red + b96pixel.Green + b96pixel.Blue) / 3;
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns red, green and blue for the four colour pixel types; a Gray8 pixel or any other
        /// type gives three zeros.
        /// </summary>
        private static double[] ReadPixelColorValue(ImageSubBlock subBlock, SubsetBounds bounds)
        {
            double[] value = new double[3];
            if (subBlock != null && bounds != null)
            {
                object pixel = subBlock.ReadPixel(bounds);

                if (!(pixel is Gray8Pixel))
                {
                    switch (subBlock.PixelType)
                    {
                        case PixelType.Bgr24:
                            Bgr24Pixel b24pixel = (Bgr24Pixel)pixel;
                            value[0] = b24pixel.Red;
                            value[1] = b24pixel.Green;
                            value[2] = b24pixel.Blue;
                            break;
                        case PixelType.Bgra32:
                            Bgra32Pixel b32pixel = (Bgra32Pixel)pixel;
                            value[0] = b32pixel.Red;
                            value[1] = b32pixel.Green;
                            value[2] = b32pixel.Blue;
                            break;
                        case PixelType.Bgr48:
                            Bgr48Pixel b48pixel = (Bgr48Pixel)pixel;
                            value[0] = b48pixel.Red;
                            value[1] = b48pixel.Green;
                            value[2] = b48pixel.Blue;
                            break;
                        case PixelType.Bgr96Float:
                            Bgr96FloatPixel b96pixel = (Bgr96FloatPixel)pixel;
                            value[0] = b96pixel.Red;
                            value[1] = b96pixel.Green;
                            value[2] = b96pixel.Blue;
                            break;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Bounds are half-open; e.g. StartX 100 with SizeX 50 hits x from 100 to 149. Searching
        /// from the end makes the last matching block win where blocks overlap, and null means no
        /// block holds the point.
        /// </summary>
        private static ImageSubBlock HitSubBlock(ImageSubBlockCollection subBlocks, int x, int y)
        {
            if (subBlocks != null)
            {
                // find sub block from up to down.
                for (int index = subBlocks.Count - 1; index >= 0; index--)
                {
                    ImageSubBlock subBlock = subBlocks[index];
                    if (subBlock.Bounds.StartX <= x && subBlock.Bounds.SizeX + subBlock.Bounds.StartX > x && subBlock.Bounds.StartY <= y && subBlock.Bounds.SizeY + subBlock.Bounds.StartY > y)
                    {
                        return subBlock;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a moved and scaled copy and leaves the original element untouched. The copy is
        /// shifted by (offsetX, offsetY), then scaled about the origin. For an unrotated element,
        /// (1300, 900) with offset (-1000, -500) and scale 0.5 lands at (150, 200). The element's
        /// own rotate transform is applied first and its inverse last.
        /// </summary>
        private static GraphicElement TransformGraphicElement(GraphicElement element, double offsetX, double offsetY, double scale)
        {
            GraphicElement graphicElement = element.Clone();

            RotateTransform rotateTransform = null;

            if (graphicElement.Rotation != 0)
            {
                rotateTransform = graphicElement.GetRotateTransform();
                graphicElement.Transform(rotateTransform);
            }

            graphicElement.Transform(new TranslateTransform(offsetX, offsetY));
            graphicElement.Transform(new ScaleTransform(scale, scale));

            if (graphicElement.Rotation != 0 && rotateTransform != null)
            {
                graphicElement.Transform(rotateTransform.Inverse as Transform);
            }

            return graphicElement;
        }

        /// <summary>
        /// Copies the square clip into a new image of dstRect's size and the accessor's pixel type.
        /// The bounds are cloned from the accessor so the non-spatial dimensions stay, and only X
        /// and Y are replaced by the clip. The caller disposes the result.
        /// </summary>
        private static Image2d CreateDownSampleImage(ImageAccessor imageAccessor, Int32Rect srcClipRect, Int32Rect dstRect)
        {
            using (new TimingSection(typeof(ImageAnalyzer), 5, "AnalyzeProfile", "CreateDownSampleImage"))
            {
                Image2d downSampleImage = new Image2d(dstRect.Width, dstRect.Height, imageAccessor.PixelType);
                SubsetBounds bounds = imageAccessor.Bounds.Clone();
                bounds.StartX = srcClipRect.X;
                bounds.StartY = srcClipRect.Y;
                bounds.SizeX = srcClipRect.Width;
                bounds.SizeY = srcClipRect.Height;
                downSampleImage.BeginAccess();
                imageAccessor.CopyPixelsToBuffer(
                    bounds,
                    Int32Rect.Empty,
                    downSampleImage.GetDataBuffer(),
                    downSampleImage.BufferSize,
                    downSampleImage.Stride,
                    downSampleImage.PixelType,
                    dstRect,
                    Int32Rect.Empty,
                    null,
                    BoundsOrigin.Absolute);
                downSampleImage.EndAccess();

                return downSampleImage;
            }
        }

        /// <summary>
        /// Returns 1 when the longer edge is within MaxImageSize, and otherwise MaxImageSize over
        /// that edge; e.g. 8000 × 3000 gives 0.625 and 4000 × 4000 gives 1.
        /// </summary>
        private double GetDownSampleScale(ImageAccessor imageAccessor)
        {
            double scale = 1.0;

            int maxEdge = Math.Max(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            if (maxEdge > MaxImageSize)
            {
                scale = (double)MaxImageSize / maxEdge;
            }

            return scale;
        }

        /// <summary>
        /// Rebuilds csubs and the input accessor from the document. It returns early, keeping the
        /// earlier state, when there is no document, no sub-blocks or no split result.
        /// </summary>
        private void Initialize()
        {
            if (this.imageDocument == null || this.imageDocument.SubBlocks == null || this.imageDocument.SubBlocks.Count < 1)
            {
                return;
            }

            // Splits along the channel dimension within imageAccessorBounds; only the first
            // accessor of the result is used afterwards.
            ImageAccessorCollection csarray = this.imageDocument.CreateAccessor().Split3d(ImageDimension.C, this.imageAccessorBounds);

            if (csarray.Count < 1)
            {
                return;
            }

            ImageAccessor imageAccessor = csarray[0];

            SubsetBounds splitB2d = this.imageAccessorBounds;
            if (this.imageAccessorBounds != null)
            {
                splitB2d = this.imageAccessorBounds.Clone();
                splitB2d.SizeS = 1;
            }

            // csubs is the 2-D split of that first accessor, and every profile and histogram path
            // iterates it.
            this.csubs = imageAccessor.Split2d();

            if (this.csubs.Count < 1)
            {
                return;
            }

            // Every split accessor is given the SizeS of the requested bounds whenever bounds are
            // set.
            if (this.imageAccessorBounds != null)
            {
                for (int i = 0; i < this.csubs.Count; i++)
                {
                    if (this.csubs[i].Bounds.SizeS != this.imageAccessorBounds.SizeS)
                    {
                        this.csubs[i].Bounds.SizeS = this.imageAccessorBounds.SizeS;
                    }
                }
            }

            // The input accessor is set only after csubs holds at least one entry, so the analyses
            // never see an input without accessors to read.
            this.para.InputImageAccessor = csarray[0];
        }

        /// <summary>
        /// Counts one region in every csubs image at full resolution. With appendMode false the
        /// histograms are replaced; with true each bin is added to the existing arrays, which must
        /// already have this layout and length.
        /// </summary>
        private void CalculateHistogram(Region2d region, bool appendMode)
        {
            ImageAccessor imageAccessor = this.para.InputImageAccessor;

            if (imageAccessor == null)
            {
                return;
            }

            Measure2dIntensityCollection ic = new Measure2dIntensityCollection();

            for (int i = 0; i < 4; i++)
            {
                ic.Add(new Measure2dIntensity());
            }

            ic.Region = region;
            ic.Geometric.PolygonSampleDelta = this.pixelDistance;

            Image2d image2d = new Image2d();
            Image2d[] imageArray = null;

            if (this.csubs.Count == 1)
            {
                bool isRGB = PixelHelper.GetIsColor(this.csubs[0].PixelType);
                if (isRGB)
                {
                    // A colour image is split into components, and the first three are bound to
                    // the blue, green and red measurements in that order.
                    image2d.InitializeFrom(this.csubs[0], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, imageAccessor.PixelType);
                    imageArray = Image2d.SplitComponents(image2d, -1);
                    for (int i = 0; i < 3; i++)
                    {
                        ic[i].Image = imageArray[i];
                    }

                    uint[] histogramBlue = ic[0].Histogram;
                    uint[] histogramGreen = ic[1].Histogram;
                    uint[] histogramRed = ic[2].Histogram;

                    int histogramCount = histogramBlue.GetLength(0);

                    // New arrays are sized from the blue histogram; in append mode the arrays from
                    // the previous region are reused and summed into.
                    if (!appendMode)
                    {
                        this.histograms = new uint[3][];
                        for (int index = 0; index < 3; index++)
                        {
                            this.histograms[index] = new uint[histogramCount];
                        }
                    }

                    for (int index = 0; index < histogramCount; index++)
                    {
                        if (!appendMode)
                        {
                            this.histograms[0][index] = histogramBlue[index];
                            this.histograms[1][index] = histogramGreen[index];
                            this.histograms[2][index] = histogramRed[index];
                        }
                        else
                        {
                            this.histograms[0][index] += histogramBlue[index];
                            this.histograms[1][index] += histogramGreen[index];
                            this.histograms[2][index] += histogramRed[index];
                        }
                    }
                }
                else
                {
                    image2d.InitializeFrom(this.csubs[0], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelHelper.GetComponentPixelType(imageAccessor.PixelType));

                    imageArray = Image2d.SplitComponents(image2d, -1);
                    ic[0].Image = imageArray[0];
                    uint[] histogram = ic[0].Histogram;
                    int histogramCount = histogram.GetLength(0);

                    if (!appendMode)
                    {
                        this.histograms = new uint[1][];
                        this.histograms[0] = new uint[histogramCount];
                    }

                    for (int index = 0; index < histogramCount; index++)
                    {
                        if (!appendMode)
                        {
                            this.histograms[0][index] = histogram[index];
                        }
                        else
                        {
                            this.histograms[0][index] += histogram[index];
                        }
                    }
                }
            }
            else
            {
                // Several accessors: the arrays for all channels are allocated at the first
                // channel, so later channels write into them.
                int profileCount = this.csubs.Count;
                for (int imageIndex = 0; imageIndex < profileCount; imageIndex++)
                {
                    image2d.InitializeFrom(this.csubs[imageIndex], Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelHelper.GetComponentPixelType(imageAccessor.PixelType));

                    imageArray = Image2d.SplitComponents(image2d, -1);
                    ic[0].Image = imageArray[0];
                    uint[] histogram = ic[0].Histogram;
                    int histogramCount = histogram.GetLength(0);
                    if (imageIndex == 0 && !appendMode)
                    {
                        this.histograms = new uint[profileCount][];
                        for (int index = 0; index < profileCount; index++)
                        {
                            this.histograms[index] = new uint[histogramCount];
                        }
                    }

                    for (int index = 0; index < histogramCount; index++)
                    {
                        if (!appendMode)
                        {
                            this.histograms[imageIndex][index] = histogram[index];
                        }
                        else
                        {
                            this.histograms[imageIndex][index] += histogram[index];
                        }
                    }

                    DisposeImages(imageArray);
                }
            }

            // The split images are disposed once their histograms have been read.
            DisposeImages(imageArray);

            image2d.Dispose();
        }

        /// <summary>
        /// Returns the profile element's region, shifted into the accessor's own coordinates and
        /// added to regions2d. Without an element, the first region already in regions2d is
        /// returned.
        /// </summary>
        private Region2d CreateRegion(ImageAccessor imageAccessor, Regions2d regions2d)
        {
            Region2d region = null;

            if (this.profileGraphicElement != null)
            {
                region = Regions2dOperations.CreateRegionFromGraphics(this.profileGraphicElement);

                // convert to sub image coordinate
                int bx = imageAccessor.Bounds.StartX;
                int by = imageAccessor.Bounds.StartY;
                region.Translate(-bx, -by);

                regions2d.Regions.Add(region);
            }
            else
            {
                region = regions2d.Regions[0];
            }

            return region;
        }

        /// <summary>
        /// Copies the element and scales it about the origin with no translation. As in the static
        /// overload, the element's rotate transform is applied before the scaling and its inverse
        /// after it.
        /// </summary>
        private GraphicElement TransformGraphicElement(GraphicElement element, double scale)
        {
            GraphicElement graphicElement = element.Clone();

            RotateTransform rotateTransform = null;

            if (graphicElement.Rotation != 0)
            {
                rotateTransform = graphicElement.GetRotateTransform();
            }

            graphicElement.Transform(rotateTransform);

            graphicElement.Transform(new ScaleTransform(scale, scale));

            if (graphicElement.Rotation != 0 && rotateTransform != null)
            {
                graphicElement.Transform(rotateTransform.Inverse as Transform);
            }

            return graphicElement;
        }

        /// <summary>
        /// Builds histogram regions in the scaled coordinates of the accessor. Each element is
        /// shifted by the accessor's start and then scaled. With no elements, a closed rectangle
        /// over the whole accessor is scaled instead. A null accessor gives null.
        /// </summary>
        private IList<Region2d> CreateRegionsFromHistogramGraphicElements(ImageAccessor imageAccessor, double scale)
        {
            if (imageAccessor == null)
            {
                return null;
            }

            List<Region2d> regions = new List<Region2d>();

            if (this.histogramGraphicElementCollection != null && this.histogramGraphicElementCollection.Count > 0)
            {
                foreach (GraphicElement element in histogramGraphicElementCollection)
                {
                    GraphicElement clipGraphicElement = TransformGraphicElement(element, -imageAccessor.Bounds.StartX, -imageAccessor.Bounds.StartY, scale);

                    Region2d clipRegion = Regions2dOperations.CreateRegionFromGraphics(clipGraphicElement);

                    regions.Add(clipRegion);
                }
            }
            else
            {
                List<Point> wholeImagePoints = new List<Point>();
                wholeImagePoints.Add(new Point(0, 0));
                wholeImagePoints.Add(new Point(imageAccessor.Bounds.SizeX - 1, 0));
                wholeImagePoints.Add(new Point(imageAccessor.Bounds.SizeX - 1, imageAccessor.Bounds.SizeY - 1));
                wholeImagePoints.Add(new Point(0, imageAccessor.Bounds.SizeY - 1));
                // The first corner is repeated to close the polygon; e.g. 6000 × 4000 at 0.8333
                // puts the far corner (5999, 3999) at about (4999.2, 3332.5).
                wholeImagePoints.Add(new Point(0, 0));

                ScaleTransform st = new ScaleTransform(scale, scale);
                for (int i = 0; i < wholeImagePoints.Count; i++)
                {
                    wholeImagePoints[i] = st.Transform(wholeImagePoints[i]);
                }

                regions.Add(Regions2dOperations.CreateRegionFromPoints(wholeImagePoints));
            }

            return regions;
        }

        /// <summary>
        /// Cache for the large-image histogram path. DownSampleFactor and ChannelsImageAccessors
        /// are set first, then CreateDownSamples fills ComponentsImages.
        /// IsChannelsImageAccessorsChanged tells whether a rebuild is needed.
        /// </summary>
        private class DownSampleImage : IDisposable
        {
            private double downSampleFactor = 1.0;

            public double DownSampleFactor
            {
                get
                {
                    return this.downSampleFactor;
                }

                set
                {
                    this.downSampleFactor = value;
                }
            }

            public ImageAccessorCollection ChannelsImageAccessors
            {
                get;

                set;
            }

            /// <summary>
            /// Blue, green and red for a single colour channel, one mono image for a single gray
            /// channel, or one mono image per channel otherwise.
            /// </summary>
            public Image2d[] ComponentsImages
            {
                get;

                set;
            }

            public void CreateDownSamples()
            {
                // Without accessors nothing is built, and ComponentsImages keeps what it held.
                if (this.ChannelsImageAccessors == null)
                {
                    return;
                }

                TimingSection section = new TimingSection(this, 6, "CreateDownSamples");

                this.Dispose();

                if (this.ChannelsImageAccessors.Count == 1)
                {
                    bool isColor = PixelHelper.GetIsColor(this.ChannelsImageAccessors[0].PixelType);

                    if (isColor)
                    {
                        this.ComponentsImages = new Image2d[3];

                        // A colour channel is downsampled once, and that copy is split three ways
                        // into blue, green and red.
                        Image2d downSampleImage = CreateDownSampleImage(this.ChannelsImageAccessors[0], this.downSampleFactor);

                        this.ComponentsImages[0] = GetImageComponent(downSampleImage, ImageComponent.Blue);
                        this.ComponentsImages[1] = GetImageComponent(downSampleImage, ImageComponent.Green);
                        this.ComponentsImages[2] = GetImageComponent(downSampleImage, ImageComponent.Red);

                        downSampleImage.Dispose();
                    }
                    else
                    {
                        this.ComponentsImages = new Image2d[1];
                        this.ComponentsImages[0] = CreateDownSampleImage(this.ChannelsImageAccessors[0], ImageComponent.Gray, this.downSampleFactor);
                    }
                }
                else
                {
                    this.ComponentsImages = new Image2d[this.ChannelsImageAccessors.Count];
                    for (int i = 0; i < this.ChannelsImageAccessors.Count; i++)
                    {
                        this.ComponentsImages[i] = CreateDownSampleImage(this.ChannelsImageAccessors[i], ImageComponent.Gray, this.downSampleFactor);
                    }
                }

                section.Stop();
            }

            /// <summary>
            /// Disposes every component image.
            /// </summary>
            public void Dispose()
            {
                if (this.ComponentsImages != null)
                {
                    foreach (Image2d image2d in this.ComponentsImages)
                    {
                        if (image2d != null)
                        {
                            image2d.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// Reports a change when either collection is null or empty, when the counts differ, or
            /// when an accessor on either side has no accessor with matching bounds on the other.
            /// An accessor in csubs matches only the same accessor object with equal bounds, so
            /// different accessor objects with equal bounds count as changed.
            /// </summary>
            public bool IsChannelsImageAccessorsChanged(ImageAccessorCollection csubs)
            {
                if (this.ChannelsImageAccessors == null || this.ChannelsImageAccessors.Count == 0)
                {
                    return true;
                }

                if (csubs == null || csubs.Count == 0)
                {
                    return true;
                }

                if (csubs.Count != this.ChannelsImageAccessors.Count)
                {
                    return true;
                }

                foreach (ImageAccessor image1 in csubs)
                {
                    bool isMatched = false;
                    foreach (ImageAccessor image2 in this.ChannelsImageAccessors)
                    {
                        if (object.ReferenceEquals(image1, image2) && image1.Bounds.Matches(image2.Bounds))
                        {
                            isMatched = true;
                            break;
                        }
                    }

                    if (!isMatched)
                    {
                        return true;
                    }
                }

                foreach (ImageAccessor image2 in this.ChannelsImageAccessors)
                {
                    bool isMatched = false;
                    foreach (ImageAccessor image1 in csubs)
                    {
                        if (image2.Bounds.Matches(image1.Bounds))
                        {
                            isMatched = true;
                            break;
                        }
                    }

                    if (!isMatched)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
