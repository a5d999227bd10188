/*
 * Applies the inherited affine transform directly when fusion is off, and otherwise runs the base
 * execution twice over the same input. The first pass writes nothing. It registers each input tile
 * with its accessor, its affine matrix, the bounds that all of its sub-blocks cover, and a Blender
 * built from the valid area that the threshold search finds. Tiles whose register-dimension starts
 * follow one another form one group. The second pass walks the groups in order and, for each
 * output block that meets a group, feeds cropped pieces of all its tiles to an AffineFusion2d or
 * AffineFusion3d primitive that merges them.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [Function("FusionTransform", "Extends an affine transform with a fusion")]
    public class FusionTransform : AffineTransform, ITileMemoryOptimizer
    {
        #region Members

        /// <summary>
        /// Guards the running union of valid regions, which Execute2d and Execute3d update from
        /// parts of one tile that may be processed concurrently.
        /// </summary>
        object lockObj = new object();
        private ImageProcessingFunction.FunctionComposer composer;
        private FusionDimensionItemCollection fusionItemCollection;
        /// <summary>
        /// Only ExecuteCore sets this, and the finally block there puts it back to 0, so after any
        /// run, whether it succeeded or failed, the hooks see the first-pass value.
        /// </summary>
        private int pass;                                       // 0 - Init | 1 - Execute
        /// <summary>
        /// Start on the register dimension of the tile seen last in the first pass; a new tile
        /// whose start is exactly one higher joins the same group. Example: starts 0, 1, 2 form one
        /// group, and a following start of 5 opens another.
        /// </summary>
        private int lastFusionItemIndex;
        /// <summary>
        /// In the first pass this is the index of the group being filled; it begins at -1 and rises
        /// when a group is added. In the second pass it is the group to fuse next; it begins at 0
        /// and rises after each output block that met that group.
        /// </summary>
        private int currentFusionSetIndex;
        /// <summary>
        /// Valid area of the current tile in that tile's own pixel coordinates. It is reset to
        /// empty before each tile and grown by union as the tile's parts are measured. The box
        /// below is the 3d counterpart.
        /// </summary>
        private Int32Rect inscribingRect;
        private Int32Box inscribingBox;
        /// <summary>
        /// Progress share passed to the composer for each executed array;
        /// ExecuteImageAccessorCollection sets it.
        /// </summary>
        private double progWeights;
        private ProjectionMethod fusionMethod;   
        private object bkgrnd;
        private int orgThreadCount, orgTilesize;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers each property's metadata with its default and then copies the defaults into
        /// the properties. A new instance therefore starts with fusion on, averaging, an overlap of
        /// 10 within 0 to 50, a threshold of 5 and no region limits.
        /// </summary>
        public FusionTransform()
        {
            // Order here is the same as order as displayed in the property grid
            this.Metadata.Add(new FunctionPropertyMetadata("Fusion", true));
            {
                var valueRange = new MetadataListItemCollection(new object[]
                {
                    ProjectionMethod.Average, "@ProjectionMethod_Average|Average",
                    ProjectionMethod.Maximum, "@ProjectionMethod_Maximum|Maximum"
                });
                this.Metadata.Add(new FunctionPropertyMetadata("FusionMethod", valueRange, ProjectionMethod.Average));
            }
            this.Metadata.Add(new FunctionPropertyMetadata("BlendingOverlap", new RangeMetadata(0, 50, 1), 10));
            this.Metadata.Add(new FunctionPropertyMetadata("RoiThreshold", 5));
            this.Metadata.Add(new FunctionPropertyMetadata("FusionRoiBounds", null));

            this.Metadata["Fusion"].Text = Localizer.Instance.GetString("FunctionProperty_Fusion", "Fusion");
            this.Metadata["BlendingOverlap"].Text = Localizer.Instance.GetString("FunctionProperty_BlendingOverlap", "BlendingOverlap");
            // The region limits stay out of the property grid, but GetParameterValues still
            // reports them.
            this.Metadata["FusionRoiBounds"].Visibility = Visibility.Collapsed;

            this.BlendingOverlap = this.Metadata["BlendingOverlap"].GetDefaultValue<int>();
            this.Fusion = this.Metadata["Fusion"].GetDefaultValue<bool>();
            this.fusionMethod = this.Metadata["FusionMethod"].GetDefaultValue<ProjectionMethod>();
            this.RoiThreshold = this.Metadata["RoiThreshold"].GetDefaultValue<float>();
            this.FusionRoiBounds = this.Metadata["FusionRoiBounds"].GetDefaultValue<FusionBoundsList>();
        }

        #endregion

        #region Properties

        [FunctionPropertyAttribute]
        public bool Fusion { get; set; }

        [FunctionPropertyAttribute]
        public int BlendingOverlap { get; set; }

        [FunctionPropertyAttribute]
        public virtual ProjectionMethod FusionMethod
        {
            get
            {
                return this.fusionMethod;
            }

            set
            {
                // Only averaging and maximum are accepted; any other value throws and leaves the
                // current method unchanged.
                if (value != ProjectionMethod.Maximum && value != ProjectionMethod.Average)
                {
                    throw new NotImplementedException("Fusion method not implemented.");
                }
                this.fusionMethod = value;
            }
        }

        [FunctionPropertyAttribute]
        public float RoiThreshold { get; set; }

        [FunctionPropertyAttribute]
        public FusionBoundsList FusionRoiBounds { get; set; }
        
        private FusionDimensionItem CurrentFusionItem
        {
            get 
            {
                // Returns null once the index has passed the last group, and also before a first
                // pass has created the group list.
                return (this.fusionItemCollection != null && this.currentFusionSetIndex < this.fusionItemCollection.Count) ? 
                    this.fusionItemCollection[this.currentFusionSetIndex] : null; 
            } 
        }

        private SubsetBounds CurrentFusionItemBounds 
        { 
            get 
            {
                // Returns the tile added last to the current group, which in the first pass is the
                // tile being measured. Callers must check CurrentFusionItem for null first,
                // because this dereferences it.
                int last = this.CurrentFusionItem.Bounds.Count - 1;
                return this.CurrentFusionItem.Bounds[last];
            } 
        }

        #endregion
        
        #region ITileMemoryOptimizer Interface

        public void ModifyBlockContext(BlockContext blockContext)
        {
            // Routes the block to PreExecute2d on its 2d tile context or to PreExecute3d,
            // depending on the processing dimension.
            if (this.ProcessingDimension == ImageDimension.Dimension2d)
            {
                this.PreExecute2d(blockContext.GetTileContext());
            }
            else
            {
                this.PreExecute3d(blockContext);
            }
        }

        public Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize)
        {
            if (this.ProcessingDimension == ImageDimension.Dimension2d)
            {
                // The tile collection spans the input reference area that the base class derives
                // from the two regions. In 2d it uses the slices of the boxes and has a depth of
                // 1.
                Int32Rect inpRect = this.GetTilingReference2d(inpBox.BoxSlice, outBox.BoxSlice);
                return new Image3dTileCollection(Image3dTileMode.Block, 0, 0, 0, inpRect.Width, inpRect.Height, 1, voxelSize);
            }
            Int32Box inpBox3d = this.GetTilingReference3d(inpBox, outBox);
            return new Image3dTileCollection(this.BlockMode, 0, 0, 0, inpBox3d.Width, inpBox3d.Height, inpBox3d.Depth, voxelSize);
        }

        public void SetMemoryLoad(double memoryLoad)
        {
            throw new NotImplementedException ();
        }

        #endregion

        #region Overwritten Methods

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // During the first pass with fusion on, only the listed gray, colour, float and
            // complex types are accepted, without consulting the base rules. In every other case
            // the base class decides.
            if (this.pass == 0 && this.Fusion) 
            switch(pixelType) 
            {
                case PixelType.Gray8: 
                case PixelType.Bgr24:  
                case PixelType.Gray16:             
                case PixelType.Bgr48: 
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr96Float:
                    return true;
                default:
                    return false;
            }
            return base.SupportsInputPixelType(pixelType);
        }

        public override ProgressInfo GetProgressInfo()
        {
            // The composer is read once into a local because ExecuteCore sets the field to null
            // when it ends, possibly while progress is being polled. Without a composer the base
            // progress is returned.
            var fc = this.composer;
            var baseInfo = base.GetProgressInfo();
            return fc != null ? fc.GetProgressInfo(baseInfo) : baseInfo;
        }

        public override void UpdateMetadata()
        {
            // The overlap is shown only for averaging with fusion on, and the method only with
            // fusion on, so this must run again after either property changes.
            this.Metadata["BlendingOverlap"].Visibility = this.Fusion && this.fusionMethod == ProjectionMethod.Average
                ? Visibility.Visible
                : Visibility.Collapsed;

            this.Metadata["FusionMethod"].Visibility = this.Fusion ? Visibility.Visible : Visibility.Collapsed;

            base.UpdateMetadata();
        }

        #endregion

        #region Protected Methods

        protected override void PreExecuteOverride()
        {
            // Rejects any input whose bounds start above zero on the processing dimension or on
            // either projection dimension, before the base preparation runs.
            if (this.Input.Bounds.Any(x => x.Start > 0 && (x.Dimension == this.ProcessingDimension || x.Dimension == ImageDimension.ProjectionX || x.Dimension == ImageDimension.ProjectionY)))
            {
                throw new ImageProcessingException("Images with offseted bounds on processing dimensions are not yet supported!");
            }

            base.PreExecuteOverride();
        }

        protected override void ExecuteCore()
        {
            this.composer = new ImageProcessingFunction.FunctionComposer(this);

            try
            {
                // With fusion on, the base execution runs twice: first with pass 0 and a fresh
                // group list to register and measure tiles, then with pass 1 from group 0 to fuse
                // them. With fusion off only the second call runs, and every hook defers to the
                // base class.
                if (this.Fusion)
                {
                    this.pass = 0;
                    this.fusionItemCollection = new FusionDimensionItemCollection();
                    // Starts at -1 so that adding the first group raises it to 0.
                    this.currentFusionSetIndex = -1;
                    this.lastFusionItemIndex = 0;
                    base.ExecuteCore();
                    this.pass = 1;
                }
                this.currentFusionSetIndex = 0;
                base.ExecuteCore();
            }
            finally
            {
                // Cleared even on failure, so progress reporting falls back to the base and a
                // later run starts in pass 0.
                this.composer = null;
                this.pass = 0;
            }
        }

        protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            if (this.Fusion)
            {
                // Weights each array call as a share of all subsets. Example with 2 subsets of 3
                // inputs each: with fusion each call gets 1/(2*4) = 1/8, which counts one more
                // share per subset than there are inputs; without fusion each call gets 1/(2*3) =
                // 1/6.
                this.progWeights = 1.0 / (SubSetCount * (inputSubset.Count + 1));
                if (pass == 0)
                {
                    base.ExecuteImageAccessorCollection(inputSubset, outputSubset);
                }
                else
                {
                    // In the second pass the inputs come from the stored groups, so only the
                    // outputs are gathered into an array, and null is passed for the inputs.
                    ImageAccessor[] outputImageAccessorArray = new ImageAccessor[outputSubset.Count];
                    for (int i = 0; i < outputSubset.Count; i++)
                    {
                        outputImageAccessorArray[i] = outputSubset[i];
                    }
                    this.ExecuteImageAccessorArray(null, outputImageAccessorArray);
                }
            }
            else
            {
                this.progWeights = 1.0/(SubSetCount*inputSubset.Count);
                base.ExecuteImageAccessorCollection(inputSubset, outputSubset);
            }            
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (this.Fusion)
            {
                // The first pass and the unfused case go through the composer with the plain base
                // handler. The fused second pass uses the composer's own 2d or 3d array execution
                // with the same weight.
                if (this.pass == 0)
                {
                    this.composer.ExecuteDelegateFunction(
                        this.BaseExecuteImageAccessorArray,
                        this.progWeights,
                                                new object[]{inputImageAccessorArray, outputImageAccessorArray});
                }
                else if (this.ProcessingDimension == ImageDimension.Dimension2d)
                {
                    this.composer.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray, this.progWeights);
                }
                else
                {
                    this.composer.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray, this.progWeights);
                }
            }
            else
            {
                this.composer.ExecuteDelegateFunction(
                    this.BaseExecuteImageAccessorArray,
                    this.progWeights,
                                        new object[]{inputImageAccessorArray, outputImageAccessorArray});
            }
        }

        protected override string[] GetParameterValues()
        {
            string[] items = base.GetParameterValues();

            // When region limits exist, the base entries starting with FusionRoiBounds are dropped
            // and one entry per limit is added, numbered from 1. A null limit adds the word empty
            // and uses no number. Example: limits a, null, b give FusionRoiBounds1 and
            // FusionRoiBounds2 plus one empty, and the whole list is then sorted.
            if (this.FusionRoiBounds != null)
            {
                List<string> param = new List<string>();
                foreach (string item in items)
                {
                    if (!item.StartsWith("FusionRoiBounds"))
                    {
                        param.Add(item);
                    }
                }
                int i = 0;
                this.FusionRoiBounds.ForEach(x => param.Add(x != null ? "FusionRoiBounds" + ++i + ": " + x.ToString() : "empty"));
                param.Sort();
                return param.ToArray();
            }

            return items;
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (this.Fusion)
            {
                // The ROI bounds are saved here and restored at the end, because both passes
                // change them.
                SubsetBounds roiBounds = this.RoiBounds;
                if (this.pass == 0)
                {
                    // Works on a copy, because the bounds are trimmed below and stored with the
                    // group.
                    SubsetBounds bounds = inputImageAccessorArray[0].Bounds.Clone();
                    int dimIndex = bounds.GetStart(this.RegisterDimension);
                    FusionDimensionItem fdi;
                    // Continues the last group when this tile's start on the register dimension is
                    // one past the previous tile's start. Otherwise it opens a new group and makes
                    // it current.
                    if (this.lastFusionItemIndex == (dimIndex - 1))
                    {
                        fdi = this.fusionItemCollection[this.fusionItemCollection.Count - 1];
                    }
                    else
                    {
                        fdi = new FusionDimensionItem();
                        this.fusionItemCollection.Add(fdi);
                        this.currentFusionSetIndex++;
                    }
                    this.lastFusionItemIndex = dimIndex;
                    // The accessor, matrix, bounds and blender are appended in the same order, so
                    // index i in each list of the group refers to the same tile.
                    fdi.ImageAccessors.Add(inputImageAccessorArray[0]);
                    // The matrix comes from the plain affine primitive of the base class, not from
                    // the fusion primitive that this class's GetPrimitive returns.
                    fdi.Matrices.Add(((Affine2d)base.GetPrimitive()).Matrix);

                    // Starts from the full tile and intersects it with every sub-block, so the
                    // stored bounds keep only the area that all sub-blocks cover. Example: in a
                    // 100-wide tile, sub-blocks covering x 0..99 and x 10..109 leave x 10..99.
                    SubsetBounds intersectedBounds = new SubsetBounds(bounds.SizeX, bounds.SizeY);
                    ImageSubBlockCollection isbc = inputImageAccessorArray[0].GetSubBlocks(bounds);
                    foreach (var item in isbc)
                    {
                        intersectedBounds.Intersect(item.Bounds);
                    }
                    bounds.StartX = intersectedBounds.StartX;
                    bounds.StartY = intersectedBounds.StartY;
                    bounds.SizeX = intersectedBounds.SizeX;
                    bounds.SizeY = intersectedBounds.SizeY;
                    fdi.Bounds.Add(bounds);

                    // The ROI is cleared and the valid area emptied so the measuring run covers
                    // the whole tile. The base run with no outputs only measures, through
                    // Execute2d, and leaves the union in inscribingRect.
                    this.RoiBounds = null;
                    this.inscribingRect = Int32Rect.Empty;
                    base.ExecuteImageAccessor2dArray(inputImageAccessorArray, null);
                    if (this.FusionRoiBounds != null)
                    {
                        // The matching limit is the first one that has the same start on the
                        // register dimension and overlaps the tile. If none matches, the area
                        // stays unchanged.
                        var fusionBounds = this.FusionRoiBounds.Find(x => x.GetStart(this.RegisterDimension) == bounds.GetStart(this.RegisterDimension)
                            && x.IntersectsWith(bounds));
                        this.inscribingRect = this.IntersectWithFusionBounds(this.inscribingRect, fusionBounds);
                    }
                    {
                        var bounds1 = inputImageAccessorArray[0].Bounds;
                        // The blender receives the full tile size rather than the trimmed bounds,
                        // together with the measured valid area and the overlap width.
                        fdi.Blenders.Add(new Blender(this.BlendingOverlap, bounds1.SizeX, bounds1.SizeY, this.inscribingRect));
                    }
                }
                else
                {
                    // With an inverse ROI exterior the ROI is dropped for fusion; otherwise it
                    // stays.
                    this.RoiBounds = (this.RoiExterior == RoiExterior.Inverse) ? null : this.RoiBounds;
                    if (this.CurrentFusionItem != null)
                    {
                        // Only an output block that meets one of the group's tile bounds fuses the
                        // group and advances to the next group. A block that meets none leaves the
                        // index unchanged, so the same group is tried on the next block.
                        foreach (var bounds in this.CurrentFusionItem.Bounds)
                        {
                            if (outputImageAccessorArray[0].Bounds.IntersectsWith(bounds))
                            {
                                this.GetOptimalBlockSize(
                                    this.CurrentFusionItem.ImageAccessors.ToArray(),
                                    outputImageAccessorArray);
                                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                                ++this.currentFusionSetIndex;
                                break;
                            }
                        }
                    }
                }
                this.RoiBounds = roiBounds;
            }
            else
            {
                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            // Sets the input bounding area to the size of one tile of the current group and clips
            // the input and output areas to their bounding areas. In the first pass the input is
            // also limited to the trimmed bounds of the tile being measured, so the valid-area
            // search only sees pixels that every sub-block covers.
            if (this.Fusion && this.CurrentFusionItem != null)
            {
                // The last register start is clipped against the group's last accessor index and
                // zero to choose the tile whose size bounds the input, so an out-of-range value
                // still selects an existing entry.
                int index = IpMath.Clip(this.lastFusionItemIndex, this.CurrentFusionItem.ImageAccessors.Count - 1, 0);
                SubsetBounds bounds = this.CurrentFusionItem.ImageAccessors[index].Bounds;
                tileContext.InputBoundingRect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
                if (this.pass == 0)
                {
                    bounds = this.CurrentFusionItemBounds;
                    tileContext.InputRect = tileContext.InputRect.Intersect(new Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY));
                }
                tileContext.InputRect = tileContext.InputRect.Intersect(tileContext.InputBoundingRect, true);
                tileContext.OutputRect = tileContext.OutputRect.Intersect(tileContext.OutputBoundingRect, true);
            }
            else
            {
                base.PreExecute2d(tileContext);
            }
        }

        protected override Image2dBorder GetBorder2d()
        {
            // The measuring pass only searches the tile's own pixels, so no border is requested;
            // the second pass uses the base border.
            if (this.pass == 0 && this.Fusion){
                return Image2dBorder.Empty;
            }
            return base.GetBorder2d();
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            if (this.Fusion)
            {
                if (this.pass == 0)
                {
                    // Finds the valid area within this part and shifts it by the part's input
                    // offset, so parts of one tile are joined in tile coordinates. An empty result
                    // adds nothing.
                    Int32Rect validRect = inputs2d[0].InscribingRectangle(this.RoiThreshold);

                    if (!validRect.IsEmpty)
                    {
                        validRect.X += tileContext.InputRect.X;
                        validRect.Y += tileContext.InputRect.Y;

                        // Parts may run in parallel, so the union is taken under the lock. The
                        // lockTaken flag makes sure Exit is called only when Enter succeeded.
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(this.lockObj, ref lockTaken);
                            this.inscribingRect = this.inscribingRect.Union(validRect);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(this.lockObj);
                        }
                    }
                }
                else
                {
                    // A fresh primitive for each part carries the current group's matrices and
                    // blenders and this tile context.
                    var primitive = this.Get2dPrimitive();
                    primitive.TileContext = tileContext;

                    var items = this.CurrentFusionItem.ImageAccessors;

                    int itemCount = items.Count;
                    var iItems = new DisposableArray<Image2d>(itemCount);

                    try
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Each source gets its own clone of the tile context, which the
                            // primitive turns into the region of source i that this output part
                            // needs.
                            var blockContext = tileContext.Clone();
                            primitive.TransformTileContext(blockContext, i);
                            var primBorder = primitive.GetBorder2d();
                            // A source that does not reach this part keeps a null entry, so the
                            // primitive receives one slot per source, some of them possibly empty.
                            if (!blockContext.InputRect.IsEmpty)
                            {
                                iItems[i] = new Image2d(blockContext.InputRect.Width, blockContext.InputRect.Height, items[i].PixelType, primBorder);
                                // Cleared to zero before the copy, so any pixel the copy does not
                                // write holds zero.
                                iItems[i].Clear(0);
                                iItems[i].InitializeFrom(
                                    items[i],
                                    blockContext.InputRect,
                                    primBorder,
                                    Image2dInitializeModes.Extent | Image2dInitializeModes.NoAutomaticOffset,
                                    items[i].PixelType);
                            }
                        }

                        // The site is attached only for the call and cleared afterwards.
                        primitive.ExecuteSite = this.ExecuteSite;
                        primitive.Execute(iItems, outputs2d);
                        primitive.ExecuteSite = null;
                    }
                    finally
                    {
                        // The temporary source images are disposed even when the primitive throws.
                        if (iItems != null) iItems.Dispose();
                    }
                }
            }
            else
            {
                base.Execute2d(inputs2d, outputs2d, tileContext);
            }
        }

        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            if (this.Fusion)
            {
                SubsetBounds roiBounds = this.RoiBounds;
                if (this.pass == 0)
                {
                    // Follows the same grouping, ordering and matrix rules as the 2d first pass.
                    SubsetBounds bounds = inputImageAccessorArray[0].Bounds.Clone();
                    int dimIndex = bounds.GetStart(this.RegisterDimension);
                    FusionDimensionItem fdi;
                    if (this.lastFusionItemIndex == (dimIndex - 1))
                    {
                        fdi = this.fusionItemCollection[this.fusionItemCollection.Count - 1];
                    }
                    else
                    {
                        fdi = new FusionDimensionItem();
                        this.fusionItemCollection.Add(fdi);
                        this.currentFusionSetIndex++;
                    }
                    this.lastFusionItemIndex = dimIndex;
                    fdi.ImageAccessors.Add(inputImageAccessorArray[0]);
                    fdi.Matrices.Add(((Affine3d)base.GetPrimitive()).Matrix);

                    // As in 2d, the XY area is the intersection of all sub-blocks, but along the
                    // used image dimension the union of the sub-blocks is kept. Example:
                    // sub-blocks at planes 0..9 over x 0..99 and at planes 10..19 over x 5..99
                    // give x 5..99 across planes 0..19.
                    SubsetBounds intersectedBounds = new SubsetBounds(bounds.SizeX, bounds.SizeY);
                    SubsetBounds sb = intersectedBounds.Clone();
                    ImageSubBlockCollection isbc = inputImageAccessorArray[0].GetSubBlocks(bounds);
                    foreach (var item in isbc)
                    {
                        sb.Union(item.Bounds);
                        intersectedBounds.Intersect(item.Bounds);
                    }
                    bounds.StartX = intersectedBounds.StartX;
                    bounds.StartY = intersectedBounds.StartY;
                    bounds.SetStart(this.UsedImageDimension, sb.GetStart(this.UsedImageDimension));
                    bounds.SizeX = intersectedBounds.SizeX;
                    bounds.SizeY = intersectedBounds.SizeY;
                    bounds.SetSize(this.UsedImageDimension, sb.GetSize(this.UsedImageDimension));
                    fdi.Bounds.Add(bounds);

                    this.RoiBounds = null;
                    this.inscribingBox = Int32Box.Empty;
                    base.ExecuteImageAccessor3dArray(inputImageAccessorArray, null);
                    if (this.FusionRoiBounds != null)
                    {
                        var fusionBounds = this.FusionRoiBounds.Find(x => x.GetStart(this.RegisterDimension) == bounds.GetStart(this.RegisterDimension)
                            && x.IntersectsWith(bounds));
                        this.inscribingBox = this.IntersectWithFusionBounds(this.inscribingBox, fusionBounds);
                    }
                    {
                        var bounds1 = inputImageAccessorArray[0].Bounds;
                        {
                            // The blender takes the tile's extent along the used image dimension
                            // as its depth.
                            int z = bounds1.GetSize(this.UsedImageDimension);
                            fdi.Blenders.Add(new Blender(this.BlendingOverlap, bounds1.SizeX, bounds1.SizeY, z, this.inscribingBox));
                        }
                    }
                }
                else
                {
                    // The ROI and group advancing work as in the 2d second pass.
                    this.RoiBounds = (this.RoiExterior == RoiExterior.Inverse) ? null : this.RoiBounds;
                    if (this.CurrentFusionItem != null)
                    {
                        foreach (var bounds in this.CurrentFusionItem.Bounds)
                        {
                            if (outputImageAccessorArray[0].Bounds.IntersectsWith(bounds))
                            {
                                this.GetOptimalBlockSize(
                                    this.CurrentFusionItem.ImageAccessors.ToArray(),
                                    outputImageAccessorArray);
                                base.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
                                ++this.currentFusionSetIndex;
                                break;
                            }
                        }
                    }
                }
                this.RoiBounds = roiBounds;
            }
            else
            {
                base.ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        protected override void PreExecute3d(BlockContext blockContext)
        {
            if (this.Fusion && this.CurrentFusionItem != null)
            {
                // Applies the same clipping as PreExecute2d, with the extent along the used image
                // dimension as the depth of the boxes.
                int index = IpMath.Clip(this.lastFusionItemIndex, this.CurrentFusionItem.ImageAccessors.Count - 1, 0);
                SubsetBounds bounds = this.CurrentFusionItem.ImageAccessors[index].Bounds;
                blockContext.InputBoundingBox = new Int32Box(0, 0, 0, bounds.SizeX, bounds.SizeY, bounds.GetSize(this.UsedImageDimension));
                if (this.pass == 0)
                {
                    bounds = this.CurrentFusionItemBounds;
                    blockContext.InputBox = blockContext.InputBox.Intersect(new Int32Box(bounds.StartX, bounds.StartY, bounds.GetStart(this.UsedImageDimension), bounds.SizeX, bounds.SizeY, bounds.GetSize(this.UsedImageDimension)));
                }
                blockContext.InputBox = blockContext.InputBox.Intersect(blockContext.InputBoundingBox);
                blockContext.OutputBox = blockContext.OutputBox.Intersect(blockContext.OutputBoundingBox);
            }
            else
            {
                base.PreExecute3d(blockContext);                
            }
        }

        protected override Image3dBorder GetBorder3d()
        {
            // As in GetBorder2d, no border is requested while measuring.
            if (this.pass == 0 && this.Fusion) 
                return Image3dBorder.Empty;
            return base.GetBorder3d();
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            if (this.Fusion)
            {
                if (this.pass == 0)
                {
                    // The valid box of this block is shifted into tile coordinates on all three
                    // axes before the locked union.
                    Int32Box validBox = inputs3d[0].InscribingBox(this.RoiThreshold);

                    if (!validBox.IsEmpty)
                    {
                        validBox.X += blockContext.InputBox.X;
                        validBox.Y += blockContext.InputBox.Y;
                        validBox.Z += blockContext.InputBox.Z;

                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(lockObj, ref lockTaken);
                            this.inscribingBox = this.inscribingBox.Union(validBox);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(this.lockObj);
                        }
                    }
                }
                else
                {
                    // A block that arrives when no group is current produces nothing.
                    if (this.CurrentFusionItem == null) return;

                    var primitive = this.Get3dPrimitive();
                    primitive.BlockContext = blockContext;

                    var items = this.CurrentFusionItem.ImageAccessors;
                    int itemCount = items.Count;
                    var iItems = new DisposableArray<Image3d>(itemCount);

                    try
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            var curBlockContext = blockContext.Clone();
                            primitive.TransformTileContext(curBlockContext, i);
                            var primBorder = primitive.GetBorder3d();
                            if (!curBlockContext.InputBox.IsEmpty)
                            {
                                // The depth comes from the transformed box, and the copy reads
                                // along the used image dimension.
                                iItems[i] = new Image3d(curBlockContext.InputBox.Width, curBlockContext.InputBox.Height, curBlockContext.InputBox.Depth, items[i].PixelType, primBorder);
                                iItems[i].Clear(0);
                                iItems[i].InitializeFrom(
                                    items[i],
                                    curBlockContext.InputBox,
                                    primBorder,
                                    Image3dInitializeModes.Extent | Image3dInitializeModes.NoAutomaticOffset,
                                    this.UsedImageDimension,
                                    items[i].PixelType);
                            }
                        }
                        primitive.ExecuteSite = this.ExecuteSite;
                        primitive.Execute(iItems, outputs3d);
                        primitive.ExecuteSite = null;
                    }
                    finally
                    {
                        if (iItems != null) iItems.Dispose();
                    }
                }
            }
            else
            {
                base.Execute3d(inputs3d, outputs3d, blockContext);
            }
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Picks the fusion primitive by dimensionality. Code that needs the plain affine
            // primitive calls base.GetPrimitive instead.
            if (this.IsMultiDimensional) return Get3dPrimitive();
            return Get2dPrimitive();
        }

        #endregion

        #region DisposableArray

        // Afaik C# does not have an equivalent to the IDisposable arrays used in C++/CLI.
		// Therefore we create a DisposableArray.
        private class DisposableArray<T> : IDisposable
        {
            public DisposableArray(int itemCount)
            {
                this.items = new T[itemCount];
            }

            public T this[int index]
            {
                get { return this.items[index]; }
                set { this.items[index] = value; }
            }

            /// <summary>
            /// Lets the wrapper be passed wherever an array is expected. It returns the wrapped
            /// array itself, so entries written through it are the ones Dispose later sees.
            /// </summary>
            public static implicit operator T[](DisposableArray<T> a)
            {
                return a.items;
            }

            public void Dispose()
            {
                // Disposes each element that implements IDisposable and resets that slot to
                // default, so a later call does not dispose it again. Null slots are skipped.
                for (int i = 0; i < this.items.Length; i++)
                {
                    IDisposable item = this.items[i] as IDisposable;
                    if (item != null)
                    {
                        item.Dispose();
                        this.items[i] = default(T);
                    }
                }
            }
            T[] items;
        }

        #endregion

        #region private methods and classes

        private AffineFusion2d Get2dPrimitive()
        {
            // Copies the group's matrices and blenders as arrays in tile order; when no group is
            // current they are left unset.
            var retValue = new AffineFusion2d();
            retValue.Interpolation = this.Interpolation;
            retValue.FusionMethod = this.fusionMethod;
            retValue.BackgroundPixel = this.bkgrnd;
            if (this.CurrentFusionItem != null)
            {
                var fdi = this.CurrentFusionItem;
                retValue.Matrices = fdi.Matrices.ToArray();
                retValue.Blenders = fdi.Blenders.ToArray();
            }
            return retValue;
        }

        private AffineFusion3d Get3dPrimitive()
        {
            // Built like the 2d primitive, but no background pixel is set.
            var retValue = new AffineFusion3d();
            retValue.Interpolation = this.Interpolation;
            retValue.FusionMethod = this.fusionMethod;
            if (this.CurrentFusionItem != null)
            {
                var fdi = this.CurrentFusionItem;
                retValue.Matrices = fdi.Matrices.ToArray();
                retValue.Blenders = fdi.Blenders.ToArray();
            }
            return retValue;
        }
        
        private void BaseExecuteImageAccessorArray(params object[] list)
        {
            // Adapts the composer's object-array delegate: element 0 is the input array and
            // element 1 the output array. An element of another type becomes null through the as
            // casts.
            base.ExecuteImageAccessorArray(list[0] as ImageAccessor[], list[1] as ImageAccessor[]);
        }

        private Int32Box IntersectWithFusionBounds(Int32Box box, SubsetBounds fusionBounds)
        {
            // Limits the box only on axes the limit marks valid, and takes the box's own start and
            // size on the others, so those axes pass through unchanged. Example: box X 10 width
            // 100 and a limit valid on X with start 30 and size 50 give X 30 width 50, while Y and
            // Z stay. A null limit returns the box as it is.
            if (fusionBounds != null)
            {
                int startX = fusionBounds.ValidX ? fusionBounds.StartX : box.X;
                int startY = fusionBounds.ValidY ? fusionBounds.StartY : box.Y;
                int startZ = fusionBounds.GetValid(this.ProcessingDimension) ? fusionBounds.GetStart(this.ProcessingDimension) : box.Z;
                int sizeX = fusionBounds.ValidX ? fusionBounds.SizeX : box.Width;
                int sizeY = fusionBounds.ValidY ? fusionBounds.SizeY : box.Height;
                int sizeZ = fusionBounds.GetValid(this.ProcessingDimension) ? fusionBounds.GetSize(this.ProcessingDimension) : box.Depth;
                var fusionBox = new Int32Box(startX, startY, startZ, sizeX, sizeY, sizeZ);
                return box.Intersect(fusionBox);
            }
            return box;
        }

        private Int32Rect IntersectWithFusionBounds(Int32Rect rect, SubsetBounds fusionBounds)
        {
            // Applies the same per-axis rule in 2d.
            if (fusionBounds != null)
            {
                int startX = fusionBounds.ValidX ? fusionBounds.StartX : rect.X;
                int startY = fusionBounds.ValidY ? fusionBounds.StartY : rect.Y;
                int sizeX = fusionBounds.ValidX ? fusionBounds.SizeX : rect.Width;
                int sizeY = fusionBounds.ValidY ? fusionBounds.SizeY : rect.Height;
                var fusionRect = new Int32Rect(startX, startY, sizeX, sizeY);
                return rect.Intersect(fusionRect);
            }
            return rect;
        }
        
        /// <summary>
        /// Holds one group of consecutive tiles. Its four lists are filled together in the first
        /// pass, so they have the same length and are aligned by tile.
        /// </summary>
        private class FusionDimensionItem
        {
            private ImageAccessorCollection imageAccessors;
            private List<Matrix> matrices;
            private List<Blender> blenders;
            private List<SubsetBounds> bounds;

            public FusionDimensionItem()
            {
            }
            
            public ImageAccessorCollection ImageAccessors
            {
                get
                {
                    // Each list is created on first access, so a group never returns a null list.
                    if (this.imageAccessors == null)
                    {
                        this.imageAccessors = new ImageAccessorCollection();
                    }

                    return this.imageAccessors;
                }
            }

            public List<Matrix> Matrices
            {
                get
                {
                    if (this.matrices == null)
                    {
                        this.matrices = new List<Matrix>();
                    }

                    return this.matrices;
                }
            }

            public List<Blender> Blenders
            {
                get
                {
                    if (this.blenders == null)
                    {
                        this.blenders = new List<Blender>();
                    }

                    return this.blenders;
                }
            }

            public List<SubsetBounds> Bounds
            {
                get
                {
                    if (this.bounds == null)
                    {
                        this.bounds = new List<SubsetBounds>();
                    }
                    return this.bounds;
                }
            }
        }

        /// <summary>
        /// Keeps the groups in the order they were created, which is the order the second pass
        /// fuses them.
        /// </summary>
        private class FusionDimensionItemCollection : Collection<FusionDimensionItem>
        {
            public FusionDimensionItemCollection()
            {
            }
        }
        #endregion
    }
}
