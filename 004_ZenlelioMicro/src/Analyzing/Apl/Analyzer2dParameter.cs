/*
 * Holds the inputs, outputs and result collections of one 2D analysis run. From them it works out
 * where the analysis region sits and paints the overlay shown to the user. GetBounds turns the
 * absolute ROI into a subset of the input image, or uses the whole corrected input bounds when no
 * ROI is set. It writes the matching relative rectangle and offsets into both this object and the
 * analyzer data. ShowRegions clears the display image to black, then merges the input image with
 * each set of regions, colouring them through the class map of the given setting. Region, shape,
 * feature and table collections are created empty on first read.
 */
using System.Windows;
using Zenlelio.Micro.Analyzing.Graphics;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class Analyzer2dParameter
    {
        /// <summary>
        /// Backing fields for the lazy collection properties below; a null here means a fresh empty
        /// collection is made on the next read.
        /// </summary>
        private Regions2dCollection regionsCollection;
        private RegionClass selectedRegionClass = null;
        private ShapesData shapesCollection;
        private FeatureVectorsCollection featureVectorsCollection = null;
        private TableDocumentCollection tableDocumentCollection;
        /// <summary>
        /// Set by GetBounds. ImageOffset always ends up (0, 0), while ImageOffsetW holds the start
        /// of the input accessor's bounds, where the analysed subset's coordinate frame sits in the
        /// whole image.
        /// </summary>
        private Point imageOffset;
        private Point imageOffsetW;
        /// <summary>
        /// Absolute image coordinates; GetBounds subtracts the input bounds start from it, and an
        /// empty rectangle means the whole image is analysed.
        /// </summary>
        private Int32Rect roi;
        private int particleSize;
        private ImageDocument inputImage;
        private ImageAccessor inputImageAccessor;
        private ImageAccessor inputMaskImageAccessor;
        private Image2d inputImage2d;
        private Image2d inputMaskImage2d;
        private ImageDocument outputImage;
        private ImageDocument outputImageChannel;
        private GraphicElementCollection graphicElementCollection;
        private Region2dInstanceCollection regionInstanceCollection;

        public bool ExecuteParallel { get; set; }

        public int ParticleSize { get { return this.particleSize; } set { this.particleSize = value; } }
        public Point ImageOffset { get { return this.imageOffset; } set { this.imageOffset = value; } }
        public Point ImageOffsetW { get { return this.imageOffsetW; } set { this.imageOffsetW = value; } }
        public ImageDocument InputImage { get { return this.inputImage; } set { this.inputImage = value; } }
        public ImageAccessor InputImageAccessor { get { return this.inputImageAccessor; } set { this.inputImageAccessor = value; } }
        public ImageAccessor InputMaskImageAccessor { get { return this.inputMaskImageAccessor; } set { this.inputMaskImageAccessor = value; } }
        public Image2d InputImage2d { get { return this.inputImage2d; } set { this.inputImage2d = value; } }
        public Image2d InputMaskImage2d { get { return this.inputMaskImage2d; } set { this.inputMaskImage2d = value; } }
        public ImageDocument OutputImage { get { return this.outputImage; } set { this.outputImage = value; } }
        public ImageDocument OutputImageChannel { get { return this.outputImageChannel; } set { this.outputImageChannel = value; } }
        public GraphicElementCollection GraphicElementCollection { get { return this.graphicElementCollection; } set { this.graphicElementCollection = value; } }
        public Int32Rect Roi { get { return this.roi; } set { this.roi = value; } }
        public bool IsInteractive { get; set; }
        public ImageAccessor OutputImageAccessor { get; set; }
        public ImageDocument DisplayImage { get; set; }
        public ImageAccessor DisplayImageAccessor { get; set; }

        #region Region

        /// <summary>
        /// Never returns null: a missing collection, including one cleared by assigning null, is
        /// replaced by a new empty one on read. ShapesCollection, FeatureVectorsCollection and
        /// TableDocumentCollection follow the same rule.
        /// </summary>
        public Regions2dCollection RegionsCollection
        {
            get
            {
                if (this.regionsCollection == null)
                {
                    this.regionsCollection = new Regions2dCollection();
                }

                return this.regionsCollection;
            }
            set
            {
                this.regionsCollection = value;
            }
        }

        public ShapesData ShapesCollection
        {
            get
            {
                if (this.shapesCollection == null)
                {
                    this.shapesCollection = new ShapesData();
                }

                return this.shapesCollection;
            }
            set
            {
                this.shapesCollection = value;
            }
        }

        public RegionClass SelectedRegionClass { get { return this.selectedRegionClass; } set { this.selectedRegionClass = value; } }

        public Region2dInstanceCollection RegionInstanceCollection
        {
            get { return this.regionInstanceCollection; }
            set { this.regionInstanceCollection = value; }
        }
        #endregion Region

        public FeatureVectors FeatureVectors { get; set; }
        public FeatureVectorsCollection FeatureVectorsCollection
        {
            get
            {
                if (this.featureVectorsCollection == null)
                {
                    this.featureVectorsCollection = new FeatureVectorsCollection();
                }

                return this.featureVectorsCollection;
            }
            set
            {
                this.featureVectorsCollection = value;
            }
        }

        public TableDocumentCollection TableDocumentCollection
        {
            get
            {
                if (this.tableDocumentCollection == null)
                {
                    this.tableDocumentCollection = new TableDocumentCollection();
                }

                return this.tableDocumentCollection;
            }
            set
            {
                this.tableDocumentCollection = value;
            }
        }

        public TableDocument DataTable { get; set; } = null;

        public int Value { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Returns the input-image subset to analyse, or null when the analyzer data or the input
        /// accessor is missing, leaving all offsets untouched in that case. It expects
        /// analyzerData.Roi to be present and overwrites its rectangle and offsets on every
        /// successful call, so callers should read those values only after running it.
        /// </summary>
        public static SubsetBounds GetBounds(Analyzer2dData analyzerData, Analyzer2dParameter ap)
        {
            if (analyzerData == null)
            {
                return null;
            }

            ImageAccessor inputImageAccessor = ap.InputImageAccessor;
            if (inputImageAccessor == null)
            {
                return null;
            }

            SubsetBounds bounds = null;

            // Worked example: bounds starting at (100, 50) and ROI (120, 70, 40, 30) give
            // Roi.Rectangle (20, 20, 40, 30) and ImageOffsetW (100, 50). The returned subset
            // starts at (120, 70) with size 40 by 30.
            if(ap.Roi.IsEmpty == false)
            {
                bounds = inputImageAccessor.Bounds.Clone();

                var xAbs = ap.Roi.X;
                var yAbs = ap.Roi.Y;
                var wAbs = ap.Roi.Width;
                var hAbs = ap.Roi.Height;

                // The rectangle handed to the analyzer data is relative to the bounds start, while
                // the returned bounds keep the absolute ROI start.
                int x = xAbs - bounds.StartX;
                int y = yAbs - bounds.StartY;

                analyzerData.Roi.Rectangle = new Int32Rect(x, y, wAbs, hAbs);

                ap.ImageOffset = new Point(x, y);
                ap.ImageOffset = new Point(0, 0);
                ap.ImageOffsetW = new Point(bounds.StartX, bounds.StartY);

                analyzerData.Roi.ImageOffset = ap.ImageOffset;
                analyzerData.Roi.ImageOffsetW = ap.ImageOffsetW;

                // The ROI width and height are applied as given; they are not clipped against the
                // original bounds here.
                bounds.SetStart(ImageDimension.X, xAbs);
                bounds.SetSize(ImageDimension.X, wAbs);

                bounds.SetStart(ImageDimension.Y, yAbs);
                bounds.SetSize(ImageDimension.Y, hAbs);
            }
            else
            {
                // Without a ROI the whole corrected input bounds are analysed, so the relative
                // rectangle starts at (0, 0) and covers their full size.
                bounds = inputImageAccessor.GetCorrectBounds(true);

                var xAbs = bounds.StartX;
                var yAbs = bounds.StartY;
                var wAbs = bounds.SizeX;
                var hAbs = bounds.SizeY;

                analyzerData.Roi.Rectangle = new Int32Rect(0, 0, wAbs, hAbs);

                ap.ImageOffset = new Point(0, 0);
                ap.ImageOffsetW = new Point(xAbs, yAbs);

                analyzerData.Roi.ImageOffset = ap.ImageOffset;
                analyzerData.Roi.ImageOffsetW = ap.ImageOffsetW;
            }

            return bounds;
        }

        public void ShowRegions(ImageAnalysisSetting ias)
        {
            ShowRegions(ias, DisplayRegionsModes.None);
        }

        /// <summary>
        /// Leaves the display untouched when the setting or the display accessor is missing. The
        /// mode only chooses between two styles. None draws class-mixed density with inner contours
        /// for each region set. Any other value draws each set in Unique style without contours.
        /// </summary>
        public void ShowRegions(ImageAnalysisSetting ias, DisplayRegionsModes displayRegionsMode)
        {
            if (ias == null)
            {
                return;
            }

            Analyzer2dParameter ap = this;

            if (ap.RegionsCollection == null)
            {
                return;
            }

            if (ap.DisplayImageAccessor == null)
            {
                return;
            }

            MergeImages mergeOverlay = new MergeImages();
            mergeOverlay.Input = ap.InputImageAccessor;
            mergeOverlay.Output = ap.DisplayImageAccessor;
            mergeOverlay.ClassMap = ias.GetColorMapper().ClassMap;
            mergeOverlay.Color = System.Windows.Media.Colors.Yellow;

            // Clears the whole display image to black first, so nothing from an earlier overlay
            // remains.
            Fill fill = new Fill()
            {
                Red = 0,
                Green = 0,
                Blue = 0,
                Input = null,
                Output = ap.DisplayImageAccessor
            };

            fill.Execute();

            // Every branch first runs one pass with no regions in Dens mode to lay down the input
            // image; the per-set passes follow so they are merged over that base. With no region
            // sets only the base pass runs.
            if (ap.RegionsCollection.Count > 0)
            {
                if (displayRegionsMode == DisplayRegionsModes.None)
                {
                    mergeOverlay.Regions = null;
                    mergeOverlay.DisplayRegionsMode = DisplayRegionsModes.Dens;
                    mergeOverlay.DisplayContoursMode = DisplayContoursMode.None;
                    mergeOverlay.Execute();

                    foreach (Regions2d regions in ap.RegionsCollection)
                    {
                        mergeOverlay.Regions = regions;
                        mergeOverlay.DisplayRegionsMode = DisplayRegionsModes.DensClassMix;
                        mergeOverlay.DisplayContoursMode = DisplayContoursMode.Inner;
                        mergeOverlay.Execute();
                    }
                }
                else
                {
                    mergeOverlay.Regions = null;
                    mergeOverlay.DisplayRegionsMode = DisplayRegionsModes.Dens;
                    mergeOverlay.DisplayContoursMode = DisplayContoursMode.None;
                    mergeOverlay.Execute();

                    foreach (Regions2d regions in ap.RegionsCollection)
                    {
                        mergeOverlay.Regions = regions;
                        mergeOverlay.DisplayRegionsMode = DisplayRegionsModes.Unique;
                        mergeOverlay.DisplayContoursMode = DisplayContoursMode.None;
                        mergeOverlay.Execute();
                    }
                }
            }
            else
            {
                mergeOverlay.Regions = null;
                mergeOverlay.DisplayRegionsMode = DisplayRegionsModes.Dens;
                mergeOverlay.DisplayContoursMode = DisplayContoursMode.None;
                mergeOverlay.Execute();
            }

            // Raises the data-changed notification once, after all passes. DisplayImage is
            // expected to be set whenever DisplayImageAccessor is.
            ap.DisplayImage.RaiseDataChanged();
        }
    }
}
