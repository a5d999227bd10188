/*
 * Configures and runs a ColocalizationExtract2d primitive on two chosen planes of an image. The
 * constructor registers metadata for the indices, thresholds and quadrant. UpdateMetadata rebuilds
 * the index choices when the input or the third dimension changes. PreExecuteOverride captures the
 * selection mask and a snapshot of the scatter regions. ExecuteImageAccessor3d picks and masks the
 * two planes, and Execute2d hands them to a primitive built from the current properties.
 */
using System.Linq;
using System;
using System.Diagnostics.Contracts;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// provides a colocalization extract function. works with 2-channel documents and extracts the selected quadrant of the thresholded image.
    /// </summary>
    [Function("ColocalizationExtract", "Extracts the thresholded image")]
    public class ColocalizationExtract : MultiDimensionalIPFunction1In1Out
    {
        #region Constructor

        /// <summary>
        /// initializes a new instance of <see cref="ColocalizationExtract"/> class.
        /// </summary>
        public ColocalizationExtract() : base()
        {
            this.RunCoreLoopOnIntersectedBounds = true;

            // One list instance backs both index entries and is refilled by
            // ColocHelper.SetDefaultIndexMetadata, so both entries always offer the same choices.
            list = new MetadataListItemCollection();

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexHorizontal", this.list, 0, ShowAllMode.Disable));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexVertical", this.list));

            // Both thresholds accept 1 to 65535 in steps of 1 and default to 1200.
            Metadata.Add(new FunctionPropertyMetadata("ThresholdHorizontal", new RangeMetadata(1, 65535, 1), 1200, ShowAllMode.Disable));
            Metadata.Add(new FunctionPropertyMetadata("ThresholdVertical", new RangeMetadata(1, 65535, 1), 1200, ShowAllMode.Disable));

            // Each quadrant value is paired with its display label, and Colocalization is
            // registered as the default.
            var quadrantselection = new MetadataListItemCollection(Quadrants.HorizontalChannel, "Horizontal Channel", Quadrants.VerticalChannel, "Vertical Channel", Quadrants.Colocalization, "Colocalization", Quadrants.BackGround, "Background", Quadrants.EntireImage, "EntireImage");

            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Quadrant", quadrantselection, Quadrants.Colocalization, ShowAllMode.Disable));

            // The third dimension defaults to Channel, so the two compared planes are normally two
            // channels.
            this.Metadata["Dimension3rd"].DefaultValue = ThirdProcessingDimension.C;
            this.Metadata["Dimension3rd"].Text = "Colocalization Dimension";

            // The properties start from the metadata defaults just registered: both thresholds at
            // 1200 and the quadrant at Colocalization.
            this.ThresholdVertical = this.Metadata["ThresholdVertical"].GetDefaultValue<int>();
            this.ThresholdHorizontal = this.Metadata["ThresholdHorizontal"].GetDefaultValue<int>();
            this.Quadrant = this.Metadata["Quadrant"].GetDefaultValue<Quadrants>();

            selectionMask = new GraphicElementCollection();
        }

        #endregion


        #region Properties

        /// <summary>
        /// True gives one BGR24 output channel; false gives two channels in the input's pixel type.
        /// </summary>
        public bool CreateOverlay
        {
            get;
            set;
        }

        [FunctionProperty]

        public int IndexHorizontal { get; set; }
        [FunctionProperty]

        public int IndexVertical { get; set; }

        public Color[] OverlayColours
        {
            get;
            set;
        }

        [FunctionProperty]
        public Quadrants Quadrant
        {
            get;
            set;
        }

        /// <summary>
        /// Held through a WeakReference so this function does not keep the regions alive; the
        /// getter returns null if the value was never set or has already been collected.
        /// </summary>
        public ScatterPlot.ScatterRegions ScatterRegion
        {
            get
            {
                if (scatterRegion != null)
                {
                    return scatterRegion.Target as ScatterPlot.ScatterRegions;
                }
                return null;
            }
            set
            {
                scatterRegion = new WeakReference(value);
            }
        }

        [FunctionProperty]
        public int ThresholdHorizontal
        {
            get;
            set;
        }

        [FunctionProperty]
        public int ThresholdVertical
        {
            get;
            set;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When a new multi-channel input arrives, the third dimension is forced to Channel.
        /// Whenever that dimension or the input changes, the index choices are rebuilt and the
        /// indices reset to 0 and 1. Storing lastDim3rd and clearing inputChanged stop later calls
        /// from overwriting indices the user has chosen.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            if (inputChanged && Input != null && Input.Bounds.IsMultiChannel)
            {
                this.Dimension3rd = ThirdProcessingDimension.C;
            }
            
            if (lastDim3rd != Dimension3rd || inputChanged)
            {
                ColocHelper.SetDefaultIndexMetadata(Input, Dimension3rd, Metadata, list);
                IndexHorizontal = 0;
                IndexVertical = 1;

                lastDim3rd = Dimension3rd;
            }
            inputChanged = false;

        }

        protected override void OnInputChanged()
        {
            base.OnInputChanged();

            // A null input neither sets the flag nor refreshes the metadata.
            if (Input != null)
            {
                inputChanged = true;
                UpdateMetadata();
            }
        }


        protected override void PreExecuteOverride()
        {
            // Whole-image tiles give the primitive each plane in one piece rather than in parts.
            this.UseTiling = true;
            this.TileMode = Image2dTileMode.WholeImage;

            // The mask is read from the input on every run, so any change to the selection since
            // the last run takes effect.
            selectionMask = ColocHelper.GetSelectionMask(Input as ImageDocument);

            base.PreExecuteOverride();

            ColocHelper.CheckIndices(IndexHorizontal, IndexVertical, Input, ProcessingDimension, this);

            // Execute2d hands this shallow copy to the primitive, so the run uses the regions as
            // they stood at this point.
            var regions = ScatterRegion;
            this.scatterRegionSnapShot = regions != null ? regions.ShallowClone() : null;
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Output bounds follow the reference and are cut down to the ROI when one is set.
            var bounds = referenceImageDocument.Bounds.Clone();

            if (this.RoiBounds != null)
            {
                bounds.Intersect(this.RoiBounds);
            }

            if (CreateOverlay)
            {
                // Overlay output is one BGR24 channel shown in its own colours, so channel
                // colouring and merging are turned off.
                bounds.SizeC = 1;
                outputImageDocument.Initialize(PixelType.Bgr24, bounds);

                outputImageDocument.Metadata.DisplaySetting = new DisplaySetting();
                outputImageDocument.Metadata.DisplaySetting.Channels.Add(new ChannelSetting());
                outputImageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.UserColor;
                outputImageDocument.Metadata.DisplaySetting.ShowChannelColors = false;
                outputImageDocument.Metadata.DisplaySetting.MergeChannels = false; // it's already in BGR
            }
            else
            {
                // Two-channel output keeps the reference pixel type, and only the display settings
                // of selected reference channels are carried over; for example, with three
                // channels of which two are selected, the output gets those two settings.
                bounds.SizeC = 2;

                outputImageDocument.InitializeFrom(referenceImageDocument, bounds);

                var displaySetting = new DisplaySetting();

                foreach (var channelSetting in referenceImageDocument.Metadata.DisplaySetting.Channels)
                {
                    if (channelSetting.IsSelected)
                    {
                        displaySetting.Channels.Add(channelSetting.Clone());
                    }
                }

                outputImageDocument.Metadata.DisplaySetting = displaySetting;
            }
        }

        protected override SubsetBounds GetIntersectingOutputBounds(SubsetBounds bounds)
        {
            return null;
        }

        /// <summary>
        /// Splits the input and output into 2D planes along the third dimension and clips both
        /// indices into 0..Count-1 of the planes; with 2 planes, an index of 5 becomes 1 and -1
        /// becomes 0.
        /// </summary>
        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessorCollection imageAccessorCollection = inputImageAccessor.Split2d();
            ImageAccessorCollection imageAccessorCollection2 = outputImageAccessor.Split2d();
            var bounds = inputImageAccessor.Bounds;
            var indexH = IpMath.Clip(IndexHorizontal, imageAccessorCollection.Count - 1, 0);
            var indexV = IpMath.Clip(IndexVertical, imageAccessorCollection.Count - 1, 0);

            var old = this.ProcessingDimension;
            // The 2D array path runs with ProcessingDimension set to XY, which is restored at the
            // end.
            this.ProcessingDimension = ImageDimension.None;

            // Each chosen plane is masked by the selection. MaskRegions may return the plane
            // itself, so the finally block disposes only the accessors that differ from the split
            // planes.
            ImageAccessor inputv = ColocHelper.MaskRegions(imageAccessorCollection[indexH], selectionMask);
            ImageAccessor inpuvv1 = ColocHelper.MaskRegions(imageAccessorCollection[indexV], selectionMask);

            try
            {
                // A Gray8 XY plane filled with 255 and then masked becomes a third input that
                // marks the selected area; both it and its masked copy are disposed after the
                // call.
                using (var document = new ImageDocument(PixelType.Gray8, new SubsetBounds(bounds.SizeX,bounds.SizeY)))
                using (var accessor = document.CreateAccessor())
                {
                    accessor.Fill(255);
                    using (ImageAccessor tempMask = ColocHelper.MaskRegions(accessor, selectionMask))
                    {
                        // An overlay writes into the first output plane only; otherwise the first
                        // two output planes receive the result.
                        var outputImageAccessorArray = CreateOverlay ? new []{imageAccessorCollection2[0]} : new[] { imageAccessorCollection2[0], imageAccessorCollection2[1] };
                        // The inputs go in this order: horizontal plane, vertical plane, selection
                        // mask.
                        var inputImageAccessorArray = new[] { inputv, inpuvv1, tempMask};

                        ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                    }
                }
            }
            finally
            {
                if (inputv != imageAccessorCollection[indexH])
                {
                    inputv.Dispose();
                }

                if (inpuvv1 != imageAccessorCollection[indexV])
                {
                    inpuvv1.Dispose();
                }
            }

            this.ProcessingDimension = old;
        }

        #endregion
        #region Execute Functions

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // For an overlay, the output plane is reinitialized as BGR24 at the input's width and
            // height before the primitive writes to it.
            if (CreateOverlay)
            {
                outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Bgr24);
            }

            // A fresh primitive from GetPrimitive carries the current indices, thresholds,
            // quadrant and overlay settings.
            ColocalizationExtract2d q = (ColocalizationExtract2d)GetPrimitive();

            // The region snapshot and ExecuteSite are attached only for this call and cleared
            // afterwards.
            q.ScatterRegions = this.scatterRegionSnapShot;
            q.ExecuteSite = base.ExecuteSite;

            q.Execute(inputs2d, outputs2d);
            q.ExecuteSite = null;
            q.ScatterRegions = null;
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {

            var q = new ColocalizationExtract2d
            {
                IndexHorizontal = this.IndexHorizontal,
                IndexVertical = this.IndexVertical,
                ThresholdHorizontal = this.ThresholdHorizontal,
                ThresholdVertical = this.ThresholdVertical,
                Quadrant = this.Quadrant,
                CreateOverlay = this.CreateOverlay,
                OverlayColours = this.OverlayColours,
            };
            return q;
        }

        #endregion
        #region Members

        private readonly MetadataListItemCollection list;
        private GraphicElementCollection selectionMask;
        private WeakReference scatterRegion;
        private ScatterPlot.ScatterRegions scatterRegionSnapShot;
        /// <summary>
        /// Set by OnInputChanged and cleared by UpdateMetadata, so the index reset happens once per
        /// new input.
        /// </summary>
        private bool inputChanged;
        /// <summary>
        /// Holds the third dimension seen at the last index reset; a different value triggers the
        /// next reset.
        /// </summary>
        private ThirdProcessingDimension lastDim3rd;
        #endregion
    }
}
