/*
 * Aligns the overlapping tiles of a mosaic image and either moves them in place or writes copied,
 * shading-corrected or fused tiles to a separate output document. PreExecuteOverride validates the
 * inputs, optionally sets the search depths from an overlap estimate, and collects the unscaled
 * tiles into private buffers. ExecuteCore then splits the work into stitching planes, preprocesses
 * the tiles by copying or shading correction, builds tile overlaps, measures pairwise
 * displacements through a sub-function, solves for consistent positions, and finally shifts or
 * fuses the tiles. PostExecuteOverride moves the results into the target document, aligns bounds
 * to zero and releases the buffers, so the three steps must run in that order. Settings are stored
 * and restored through the nested Persister, and batch runs merge theirs through
 * MergeAndApplyParameters.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.BatchProcessing;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Processing.DataStructures;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;
    using GeneralizedFunction = Zenlelio.Micro.Processing.Reflection.GeneralizedFunction;
    using Vector = Zenlelio.Micro.Processing.Numerics.Vector;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Used for automatically inserting microscopy images in a mosaic structure
    /// </summary>
    [Function("Stitching", "Stitches a mosaic image.")]
    [ImageProcessing(AffectedImageParts.ImageStructure, SupportedImageTypes = SupportedImageTypes.Image2d, CanProcessMultiBlockImages = false, CanProcessRois = false)]
    public partial class Stitching : ImageProcessingFunction, IBatchableFunction, IXPersistable, IDynamicMetadata
    {
        /// <summary>
        /// Shared by all instances; ExecuteCore writes the parameter dump and per-plane progress
        /// messages to it at debug level.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(Stitching));
        /// <summary>
        /// Metadata tag name for memorizing an unprepared shade corrected image's bounds of already stitched subblocks
        /// </summary>
        public const string LastStitchingBounds = "LastStitchingBounds";
        /// <summary>
        /// Metadata tag name for memorizing a subblock's original bounds before shifting it for stitching
        /// </summary>
        public const string OriginalBounds = "OriginalBounds";
        /// <summary>
        /// Metadata tag holding the invariant text of true once ApplyShift has moved a subblock, so
        /// a later plane in the same run cannot shift that block a second time;
        /// CleanUpAlreadyMovedFlag clears it after the final plane.
        /// </summary>
        private const string AlreadyMoved = "AlreadyMoved";
        /// <summary>
        /// Passed unchanged to BuildUpTilesOverlapCollections next to MinimalMovingOverlap; unlike
        /// that property it is not exposed as a parameter.
        /// </summary>
        private const int MinimumOverlap = 0;
        /// <summary>
        /// Controls the visibility of the Output and Input2 entries in the function metadata and
        /// may clear Input2; it reads StitchingMode and ShadingCorrectionIsAutomatic, so it is
        /// created only after the constructor has set those defaults.
        /// </summary>
        private readonly MetadataHelper metadataHelper;

        /// <summary>
        /// Backing field of MaximalShiftVector. ComputePairwiseDisplacements reads this field
        /// directly, and because the indexer is assigned through the property getter elsewhere,
        /// Vector must be a reference type, so those writes change this same object.
        /// </summary>
        private Vector maximalShift = new Vector(10, 10);

        /// <summary>
        /// Set only when DoDebugging is on; PostExecuteOverride refreshes it after a run that ended
        /// without error.
        /// </summary>
        private ImageDocument debugImageDocument;

        /// <summary>
        /// Runs sub-functions such as the match finder and shading correction and combines their
        /// progress shares; it exists only between PreExecuteOverride and PostExecuteOverride, and
        /// GetProgressInfo falls back to the base progress while it is null.
        /// </summary>
        private ProgressHelper composer;

        /// <summary>
        /// Holds the unscaled subblocks of Input; plane splitting, progress weighting and
        /// preprocessing all read it, and ClearImageBuffers sets it back to null after every run.
        /// </summary>
        private ImageDocument inputBuffer;
        /// <summary>
        /// Collects result subblocks: copied or corrected tiles in the copy and shade modes, fused
        /// tiles in the fusing modes, nothing in the in-place mode. PostProcess moves its content
        /// into Output.
        /// </summary>
        private ImageDocument outputBuffer;
        /// <summary>
        /// Unscaled subblocks of Input2, created only when Input2 is set; passed to the shading
        /// correction as its second input.
        /// </summary>
        private ImageDocument inputBuffer2;

        /// <summary>
        /// Stored copy of the plane with ValidX and ValidY cleared by the setter; RunChecks and
        /// GetActualPrincipalStitchingPlane read this field directly rather than the cloning
        /// getter.
        /// </summary>
        [NotNull]
        private SubsetBounds principalStitchingPlane = new SubsetBounds();

        /// <summary>
        /// Initializes a new instance of the <see cref="Stitching"/> class.
        /// </summary>
        public Stitching()
        {
            // MaximalShift and MaximalShiftVector are given their defaults separately here, while
            // loading an empty storage rebuilds the vector from MaximalShift.
            UseDirtyHandling = false;
            BorderMode = BorderMode.Reflect;
            MinimalMovingOverlap = 5;
            MaximalShift = 10;
            MaximalShiftVector = new Vector(10, 10);
            ConfidenceThreshold = 80;
            SearchDepthTile2 = 5;
            SearchDepthTile1 = 15;
            PaddingPercentage = 10;

            StitchingOptimizationMode = StitchingOptimizationMode.MinimumSpanningTree;
            StitchingOverlaps = StitchingOverlapMode.NoCorners;
            StitchingComparer = StitchingComparer.NormalizedCorrelationIpp;
            StitchingMode = StitchingMode.StitchInplace;
            // Starts empty rather than null, so GetActualStitchDimensions uses the per-dimension
            // defaults for every dimension until modes are set.
            OffPrincipalPlaneStitchModes = new Dictionary<ImageDimension, OffPrincipalPlaneStitchMode>();

            // Created last because the helper immediately reads StitchingMode and
            // ShadingCorrectionIsAutomatic.
            metadataHelper = new MetadataHelper(this);
            // Adds the Output and Input2 entries and sets their visibility; with the default
            // in-place mode Output is collapsed, and Input2 is collapsed and set to null because
            // no shading correction is selected.
            metadataHelper.FillMetaDataInformation();
        }

        /// <summary>
        /// Gets or sets the input image document.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input { get; set; }

        /// <summary>
        /// Gets or sets a second input image document, used for shading correction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public ImageDocument Input2 { get; set; }

        /// <summary>
        /// Gets or sets the output image document.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public ImageDocument Output { get; set; }

        /// <summary>
        /// Gets or sets which correction mode shall be used for stitching.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 0, ShowAll = ShowAllMode.ShowAlways)]
        public StitchingMode StitchingMode { get; set; }

        /// <summary>
        /// Gets or sets the heuristic search area to locate matching candidates for tiles on the second mosaic-level (the center agents).
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 1), ValueRange(MinInclusive = 0, MaxInclusive = 100, SmallStep = 5, LargeStep = 10)]
        public double SearchDepthTile2 { get; set; }

        /// <summary>
        /// Gets or sets the heuristic search area to locate matching candidates for tiles on the first mosaic-level.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 2), ValueRange(MinInclusive = 0, MaxInclusive = 100, SmallStep = 5, LargeStep = 10)]
        public double SearchDepthTile1 { get; set; }

        /// <summary>
        /// Gets or sets the threshold for correlation confidence.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 3, ShowAll = ShowAllMode.ShowAlways), ValueRange(MinInclusive = -100, MaxInclusive = 100, SmallStep = 5, LargeStep = 10)]
        public double ConfidenceThreshold { get; set; }

        /// <summary>
        /// Gets or sets which method shall be used to find the optimal configuration of the stitching.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 4, ShowAll = ShowAllMode.ShowAlways)]
        public StitchingOptimizationMode StitchingOptimizationMode { get; set; }

        /// <summary>
        /// Gets or sets which overlaps shall be considered for stitching.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 5, ShowAll = ShowAllMode.ShowAlways)]
        public StitchingOverlapMode StitchingOverlaps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if debugging should be done. Intermediate and composite results shall be shown.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 6)]
        public bool DoDebugging { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if a sobel filter shall be applied before analysing the matches.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 7, ShowAll = ShowAllMode.ShowAlways)]
        public bool DoSobel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the search depths shall be set automatically.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 8, ShowAll = ShowAllMode.ShowAlways)]
        public bool SetSearchDepthsAutomatically { get; set; }

        /// <summary>
        /// Gets or sets what padding shall be used.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 9, ShowAll = ShowAllMode.ShowAlways)]
        public int PaddingPercentage { get; set; }

        /// <summary>
        /// Gets or sets the maximal shift, the image shall be optimized up to.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 10, ShowAll = ShowAllMode.ShowAlways)]
        public Vector MaximalShiftVector
        {
            get
            {
                return maximalShift;
            }

            set
            {
                maximalShift = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimal overlap shall be used in moving direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 11, ShowAll = ShowAllMode.ShowAlways)]
        public int MinimalMovingOverlap { get; set; }

        /// <summary>
        /// Gets or sets what similarity comparer to use.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 12, ShowAll = ShowAllMode.ShowAlways)]
        public StitchingComparer StitchingComparer { get; set; }

        /// <summary>
        /// Gets or sets the maximal shift value.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 13, ShowAll = ShowAllMode.ShowAlways)]
        public int MaximalShift { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image shall be computed single threaded.
        /// </summary>
        [FunctionProperty]
        public bool SingleThreaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image shall be shading corrected automatically.
        /// </summary>
        [FunctionProperty]
        public bool ShadingCorrectionIsAutomatic { get; set; }

        /// <summary>
        /// Gets or sets the border treatment, the image shall be computed with.
        /// </summary>
        [FunctionProperty]
        public BorderMode BorderMode { get; set; }

        /// <summary>
        /// Gets or sets the principal stitching plane, the input image is composed of.
        /// </summary>
        [NotNull]
        [FunctionProperty]
        public SubsetBounds PrincipalStitchingPlane
        {
            get
            {
                // Returns a clone, so changing the returned bounds never alters the stored plane
                // or bypasses the setter's check.
                return principalStitchingPlane.Clone();
            }

            set
            {
                // A null plane is rejected outright rather than treated as the whole image.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                SubsetBounds newValue = value;
                // Rejects a plane that spans more than one position in any dimension other than X,
                // Y or M; for example bounds with SizeZ 3 throw, while bounds spanning many M
                // positions pass.
                var throwArgumentException = newValue.Any(range => range.Size > 1 && range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y && range.Dimension != ImageDimension.M);
                if (throwArgumentException)
                {
                    throw new ArgumentException("PrincipalStitchingPlane must describe a 2D image.", "value");
                }

                // Stores a clone, so later changes to the caller's object cannot bypass the check
                // above; ValidX and ValidY are cleared only on that copy.
                newValue = newValue.Clone(true);
                newValue.ValidX = false;
                newValue.ValidY = false;
                principalStitchingPlane = newValue;
            }
        }

        /// <summary>
        /// Gets the modes for stitching non-xy dimensions off principal plane.
        /// </summary>
        [FunctionProperty]
        [CanBeNull]
        public Dictionary<ImageDimension, OffPrincipalPlaneStitchMode> OffPrincipalPlaneStitchModes { get; set; }

        /// <summary>
        /// Gets the batch info block with the corresponding context is a WkfBatch file is currently being executed.
        /// </summary>
        /// <remarks>
        /// Is always <c>NULL</c> outside of a batch context.
        /// </remarks>
        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }

        /// <summary>
        /// Gets the computer's consistency info
        /// </summary>
        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }

        /// <summary>
        /// True for the two modes whose preprocessing runs SubblockShadingCorrection; it also adds
        /// a shading share to the progress weights and decides whether Input2 is shown.
        /// </summary>
        private bool HasShadingCorrection
        {
            get
            {
                return StitchingMode == StitchingMode.ShadeAndStitch || StitchingMode == StitchingMode.ShadeAndStitchAndFuse;
            }
        }

        /// <summary>
        /// True for the two fusing modes; these write new subblocks to outputBuffer instead of
        /// moving existing ones, and BuildTilesOverlapCollections then skips saving bounds tags.
        /// </summary>
        private bool HasFusion
        {
            get
            {
                return StitchingMode == StitchingMode.ShadeAndStitchAndFuse || StitchingMode == StitchingMode.StitchAndFuse;
            }
        }

        /// <summary>
        /// Only this mode edits Input; every other mode requires a separate Output that RunChecks
        /// verifies.
        /// </summary>
        private bool IsInplace
        {
            get
            {
                return StitchingMode == StitchingMode.StitchInplace;
            }
        }

        /// <summary>
        /// Effective mode per dimension for the current run, built from Input's bounds at the start
        /// of ExecuteCore and reset to null in PostExecuteOverride; plane splitting, block
        /// selection and the fusion choice all read it, so they may only run inside ExecuteCore.
        /// </summary>
        private Dictionary<ImageDimension, OffPrincipalPlaneStitchMode> ActualOffPrincipalPlaneStitchModes { get; set; }

        /// <summary>
        /// Determines whether a stitch operation may achieved multiple on a given dimension.
        /// </summary>
        /// <param name="dimension">The dimension in question.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        /// <remarks>These dimensions are not by-reference-stitchable.</remarks>
        public static bool CanStitchMultiple(ImageDimension dimension)
        {
            // Dimensions listed here can never form separate stitching passes, so
            // SetOffPrincipalPlaneStitchMode rejects any mode for them.
            switch (dimension)
            {
                case ImageDimension.None:
                case ImageDimension.B:
                case ImageDimension.M:
                case ImageDimension.X:
                case ImageDimension.Y:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Determines whether a stitch operation may achieved ByReference on a given dimension.
        /// </summary>
        /// <param name="dimension">The dimension in question.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        public static bool CanStitchByReference(ImageDimension dimension)
        {
            // Only C, T and Z may take the shifts computed on another plane;
            // GetActualStitchDimensions turns a ByReference request on any other dimension into
            // Individually.
            switch (dimension)
            {
                case ImageDimension.C:
                case ImageDimension.T:
                case ImageDimension.Z:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets the principal Stitching plane. The principal stitching plane is the plane in which the input tiles are arranged.
        /// </summary>
        /// <param name="planeBounds">The Stitching Plane.</param>
        [Obsolete("Use the PrincipalStitchingPlane property instead.")]
        public void SetPrincipalStitchingPlane(SubsetBounds planeBounds)
        {
            // Goes through the property setter, so the same dimension check and cloning apply.
            PrincipalStitchingPlane = planeBounds;
        }

        /// <summary>
        /// Estimate an overlap ratio by analyzing 20 subblocks of the current stitching plane. The Tiles neighboors
        /// in X and Y are analyzed to compute an ratio.
        /// </summary>
        /// <returns>The overlap in percent.</returns>
        public float EstimateOverlap()
        {
            // Stays 0 when inputBuffer is null or gives no accessor, so callers receive 0 rather
            // than an exception in that case.
            float estimatedOverlap = 0;
            if (inputBuffer != null)
            {
                ImageAccessor input = inputBuffer.CreateAccessor();
                if (input != null)
                {
                    SubsetBounds actualPrincipalStitchingPlane = GetActualPrincipalStitchingPlane(input.Bounds);

                    // Only the first twenty tiles of the plane are measured, but every tile goes
                    // into the tree below so each of them can still be found as a neighbour.
                    ImageSubBlockCollection subBlocks = input.GetSubBlocks(actualPrincipalStitchingPlane);
                    var n = subBlocks.Count();
                    ImageSubBlockCollection subBlockArray = new ImageSubBlockCollection();
                    for (int i = 0; i < Math.Min(20, n); i++)
                    {
                        subBlockArray.Add(subBlocks[i]);
                    }

                    // Two-dimensional tree keyed by tile centre, used for the neighbour range
                    // queries in the loop below.
                    KDTree<ImageSubBlock> kdtree = new KDTree<ImageSubBlock>(2);

                    // ********build up KDTree, as if the actual image had not been moved yet.***********************
                    foreach (ImageSubBlock subBlock in subBlocks)
                    {
                        // Centre key from start plus half the size; a tile at StartX 1000 with
                        // SizeX 512 gets x 1256.
                        var x0 = subBlock.Bounds.StartX + (subBlock.Bounds.SizeX / 2);
                        var y0 = subBlock.Bounds.StartY + (subBlock.Bounds.SizeY / 2);

                        Vector v0 = new Vector(x0, y0);

                        // A second tile with an identical centre is not inserted, so only the
                        // first tile at a position takes part in the queries.
                        if (!kdtree.HasKey(v0))
                        {
                            try
                            {
                                kdtree.Insert(v0, subBlock);
                            }
                            catch
                            {
                            }
                        }
                    }

                    int count = 0;
                    foreach (ImageSubBlock subBlockI in subBlockArray)
                    {
                        var x0 = subBlockI.Bounds.StartX + (subBlockI.Bounds.SizeX / 2);
                        var y0 = subBlockI.Bounds.StartY + (subBlockI.Bounds.SizeY / 2);

                        // The query box reaches one tile size beyond the centre in each direction;
                        // for a 512-wide tile centred at 1256 it spans 744 to 1768 in x, which
                        // covers the direct and diagonal neighbours.
                        Vector v1 = new Vector(x0 - subBlockI.Bounds.SizeX, y0 - subBlockI.Bounds.SizeY);
                        Vector v2 = new Vector(x0 + subBlockI.Bounds.SizeX, y0 + subBlockI.Bounds.SizeY);

                        ImageSubBlock[] nearest = kdtree.Range(v1, v2);

                        foreach (ImageSubBlock subBlockJ in nearest)
                        {
                            // Skips the tile itself, which the range query returns as well,
                            // recognised by matching bounds.
                            if (subBlockJ.Bounds.Matches(subBlockI.Bounds))
                            {
                                continue;
                            }

                            // Overlap is computed on a clone so the tile's own bounds stay
                            // unchanged.
                            SubsetBounds intersectionAccessor = subBlockI.Bounds.Clone();

                            intersectionAccessor.Intersect(subBlockJ.Bounds);
                            double x1 = subBlockJ.Bounds.StartX + (subBlockJ.Bounds.SizeX / 2);
                            double y1 = subBlockJ.Bounds.StartY + (subBlockJ.Bounds.SizeY / 2);
                            double angle = (180 * Math.Atan2(y0 - y1, x0 - x1)) / Math.PI;
                            while (angle < 0)
                            {
                                angle += 360;
                            }

                            // Neighbours within 10 degrees of vertical add their Y overlap as a
                            // percentage of the tile height; 51 shared rows of a 512-row tile add
                            // about 9.96. Diagonal neighbours fall in neither branch and add
                            // nothing.
                            if (Math.Abs(angle - 270.0) < 10.0 || Math.Abs(angle - 90.0) < 10.0)
                            {
                                if (intersectionAccessor.SizeY > 0)
                                {
                                    estimatedOverlap += (intersectionAccessor.SizeY * 100f) / subBlockI.Bounds.SizeY;
                                    count++;
                                }
                            }
                            else if (Math.Abs(angle - 180.0) < 10.0 || Math.Abs(angle - 0.0) < 10.0)
                            {
                                if (intersectionAccessor.SizeX > 0)
                                {
                                    estimatedOverlap += (intersectionAccessor.SizeX * 100f) / subBlockI.Bounds.SizeX;
                                    count++;
                                }
                            }
                        }
                    }

                    // Averages over all counted neighbour pairs and rounds to a whole percent; a
                    // tile seen from both sides is counted once per pair.
                    if (count > 0)
                    {
                        estimatedOverlap /= count;
                    }

                    estimatedOverlap = (float)Math.Round(estimatedOverlap);
                }
            }

            return estimatedOverlap;
        }

        /// <summary>
        /// Gets the undo action for a stitching function execution.
        /// </summary>
        /// <returns>
        /// The UndoStitching.
        /// </returns>
        public UndoStitching GetUndo()
        {
            // The undo action is given only the Input document; no settings are passed to it.
            return new UndoStitching { Input = Input };
        }

        /// <summary>
        /// Gets the redo action for a stitching function execution.
        /// </summary>
        /// <returns>The RedoStitching.</returns>
        public RedoStitching GetRedo()
        {
            // The redo action likewise receives only Input.
            return new RedoStitching { Input = Input };
        }

        /// <summary>
        /// Sets the off-principal-plane stitching mode for a given imaging dimension.
        /// </summary>
        /// <param name="dimension">The dimension in question.</param>
        /// <param name="offPrincipalPlaneStitchMode">The processing mode.</param>
        /// <exception cref="ArgumentOutOfRangeException">If a stitching multiple is not allowed on a given dimension.</exception>
        public void SetOffPrincipalPlaneStitchMode(ImageDimension dimension, OffPrincipalPlaneStitchMode offPrincipalPlaneStitchMode)
        {
            // Checks run in order: a dimension that can never be a separate pass fails first, then
            // ByReference is allowed only for C, T and Z, so S with ByReference passes the first
            // check and throws at the second.
            if (!CanStitchMultiple(dimension))
            {
                throw new ArgumentOutOfRangeException("dimension", "Cannot stitch multiple " + dimension);
            }

            if (offPrincipalPlaneStitchMode == OffPrincipalPlaneStitchMode.ByReference)
            {
                if (!CanStitchByReference(dimension))
                {
                    throw new ArgumentOutOfRangeException("offPrincipalPlaneStitchMode", "ByReference is not allowed for " + dimension);
                }
            }

            // Created on demand because the property may be null, for instance after loading a
            // storage without the element.
            if (OffPrincipalPlaneStitchModes == null)
            {
                OffPrincipalPlaneStitchModes = new Dictionary<ImageDimension, OffPrincipalPlaneStitchMode>();
            }

            // Overwrites any earlier mode for the same dimension.
            OffPrincipalPlaneStitchModes[dimension] = offPrincipalPlaneStitchMode;
        }

        /// <summary>
        /// Clears the set of off-principal-plane stitching modes.
        /// </summary>
        public void ClearSetOffPrincipalPlaneStitchModes()
        {
            // Replaces the dictionary instead of clearing it, so a reference a caller still holds
            // keeps its old entries.
            OffPrincipalPlaneStitchModes = new Dictionary<ImageDimension, OffPrincipalPlaneStitchMode>();
        }

        /// <summary>
        /// Gets all images this function modifies.
        /// </summary>
        /// <returns>All the images this function modifies.</returns>
        public override IEnumerable<IImage> GetModifiedImages()
        {
            // Matches the split in PostExecuteOverride: the in-place mode changes Input, every
            // other mode writes to Output.
            var image = StitchingMode == StitchingMode.StitchInplace ? Input : Output;
            return image != null ? new[] { image } : Enumerable.Empty<IImage>();
        }

        /// <inheritdoc/>
        public override ProgressInfo GetProgressInfo()
        {
            var baseProgressInfo = base.GetProgressInfo();
            // While a run is active the composer folds the running sub-function's progress into
            // the base value.
            return composer != null ? composer.GetProgressInfo(baseProgressInfo) : baseProgressInfo;
        }

        /// <summary>
        /// Updates the metadata properties visibility regarding the operation flags (i.e., CDotNotation) without executing the function.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            // Call after changing StitchingMode or ShadingCorrectionIsAutomatic; it may also set
            // Input2 to null.
            metadataHelper.UpdateInputOutputVisibility();
        }

        /// <summary>
        /// Checks the consistency of state, inputs/outputs and parameters.
        /// </summary>
        /// <returns>The consistency result.</returns>
        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            // Always returns a general result; no inputs or parameters are examined here.
            return new ConsistencyInfoGeneral();
        }

        /// <summary>
        /// Merges the batch function's parameters with the computer's parameters.
        /// </summary>
        /// <param name="storage">The storage containing the batch function information.</param>
        /// <returns><c>True</c> if everything works as expected. <c>False</c> if exceptions are registered.</returns>
        bool IBatchableFunction.MergeAndApplyParameters(IXStorage storage)
        {
            // Each read passes the current value as the fallback, so a batch storage only needs to
            // name the settings it overrides.
            DoSobel = storage.GetElementValue("DoSobel", DoSobel);
            MinimalMovingOverlap = storage.GetElementValue("MinimalMovingOverlap", MinimalMovingOverlap);
            // Components are written into the existing vector object, which is the same field the
            // match finder reads.
            MaximalShiftVector[0] = storage.GetElementValue("MaximalShiftX", MaximalShiftVector[0]);
            MaximalShiftVector[1] = storage.GetElementValue("MaximalShiftY", MaximalShiftVector[1]);
            // MaximalShift is read on its own and does not rebuild the vector.
            MaximalShift = storage.GetElementValue("MaximalShift", MaximalShift);
            StitchingComparer = storage.GetConvertedElementValue("StitchingComparer", StitchingComparer);
            StitchingOptimizationMode = storage.GetConvertedElementValue("StitchingOptimizationMode", StitchingOptimizationMode);
            StitchingOverlaps = storage.GetConvertedElementValue("StitchingOverlaps", StitchingOverlaps);
            StitchingMode = storage.GetConvertedElementValue("StitchingMode", StitchingMode);

            // The batch storage is used without a null check, so it must contain this element; its
            // entries are applied one at a time on top of the existing modes.
            IXStorage offPrincipalPlaneStitchModesStorage = storage.GetElement("OffPrincipalPlaneStitchModes");
            IXStorage[] dimensionStorageArray = offPrincipalPlaneStitchModesStorage.GetElements("Dimension");
            // Entries with a missing or unknown dimension name or mode are skipped; valid ones go
            // through SetOffPrincipalPlaneStitchMode, so an entry for X, or ByReference on S,
            // throws instead of being skipped.
            foreach (IXStorage dimensionStorage in dimensionStorageArray)
            {
                string name = dimensionStorage.GetAttributeValue("Name", null);
                if (String.IsNullOrEmpty(name) == false)
                {
                    ImageDimension dimension;
                    if (Enum.TryParse(name, out dimension))
                    {
                        string valueString = dimensionStorage.GetAttributeValue("StitchMultipleDimensions", null);
                        if (String.IsNullOrEmpty(valueString) == false)
                        {
                            OffPrincipalPlaneStitchMode mode;
                            if (Enum.TryParse(valueString, out mode))
                            {
                                SetOffPrincipalPlaneStitchMode(dimension, mode);
                            }
                        }
                    }
                }
            }

            // The plane is loaded into fresh bounds and passed through the property setter, so a
            // stored plane spanning several Z or T positions makes the merge throw rather than
            // return false.
            var stitchingPlane = new SubsetBounds();
            {
                IXStorage stitchingPlaneStorage = storage.GetElement("PrincipalStitchingPlane");
                stitchingPlane.LoadFromXml(stitchingPlaneStorage);
                PrincipalStitchingPlane = stitchingPlane;
                return true;
            }
        }

        /// <summary>
        /// Called when the input changes.
        /// </summary>
        protected virtual void OnInputChanged()
        {
        }

        /// <inheritdoc/>
        protected override void PreExecuteOverride()
        {
            // Validation runs before any buffer or output is prepared, so an invalid setup leaves
            // Output untouched.
            RunChecks();

            if (IsInplace == false)
            {
                // Output is prepared from Input's subblocks and metadata before results arrive;
                // the in-place mode has no Output to prepare.
                Output.InitializeFrom(Input, ImageInitializeModes.SubBlocks | ImageInitializeModes.Metadata);
            }

            if (DoDebugging)
            {
                ImageDocument document = ImageDebugger.AddImageDocumentToContainerArea();
                debugImageDocument = document;
            }

            // only subblocks with optical contents
            inputBuffer = new ImageDocument();
            // Scaled subblocks are left out, so only unscaled tiles are stitched and counted.
            inputBuffer.SubBlocks.Add(Input.SubBlocks.Where(b => !b.IsScaled));
            inputBuffer.RecalculateBounds();

            if (SetSearchDepthsAutomatically)
            {
                // Overwrites both search depths with values derived from the overlap estimate.
                DetermineOverlapsAutomatically();
            }

            if (Input2 != null)
            {
                inputBuffer2 = new ImageDocument();
                inputBuffer2.SubBlocks.Add(Input2.SubBlocks.Where(b => !b.IsScaled));
                inputBuffer2.RecalculateBounds();
            }

            outputBuffer = new ImageDocument();
            // Every sub-function error is rethrown as a subroutine error naming this function and
            // the failing sub-function.
            composer = new ProgressHelper(f => RunSubFunction(f, ex => { throw ProcessingExceptionHelper.SubroutineError(Name, f.Name, ex); }));
        }

        /// <inheritdoc/>
        protected override void ExecuteCore()
        {
            // Effective modes must exist before planes are split or blocks selected, since both
            // read them.
            ActualOffPrincipalPlaneStitchModes = GetActualStitchDimensions(Input.Bounds);

            // Adds zero-filled tiles where a slice lacks them, then recalculates bounds so the
            // principal plane below is cut from the completed buffer.
            ImageUtilities.Homogenize(inputBuffer);
            inputBuffer.RecalculateBounds();

            LogParameters();

            SubsetBounds actualPrincipalStitchingPlane = GetActualPrincipalStitchingPlane(inputBuffer.Bounds);

            // One plane when no dimension is Individually, otherwise one plane per position of
            // those dimensions.
            IList<SubsetBounds> stitchingPlanes = GetStitchingPlanes(actualPrincipalStitchingPlane);
            ProgressWeights progressWeights = GetProgressWeights(actualPrincipalStitchingPlane, stitchingPlanes.Count);

            log.Debug("Preprocessing input.");
            // Depending on the mode this is the buffer itself, outputBuffer filled with copies or
            // corrected tiles, or a separate corrected document used as the fusion source.
            ImageDocument processingInput = PreProcessInput(inputBuffer, stitchingPlanes, StitchingMode, progressWeights);

            // Indeterminate match progress is allowed only when there is a single plane.
            var isSinglePlaneStitching = stitchingPlanes.Count == 1;

            // Planes are handled from last to first; the already-moved flags that prevent double
            // shifts stay in place until index 0, the final pass, has finished.
            for (int i = stitchingPlanes.Count - 1; i >= 0; i--)
            {
                SubsetBounds currentPlane = stitchingPlanes[i];
                log.DebugFormat("Stitching plane {0} with bounds {1}...", i, currentPlane);

                CheckCancel();
                // Subblocks are taken from the preprocessed document, so in copy and shade modes
                // the copies are moved, not Input's tiles.
                ImageSubBlockCollection subBlocks = processingInput.CreateAccessor().GetSubBlocks(currentPlane);

                TransformationTileOverlapManager tileOverlapper = BuildTilesOverlapCollections(subBlocks);
                // Null means no overlaps or no tiles were found; the plane is then left without
                // shifts and no error is raised.
                if (tileOverlapper != null)
                {
                    CheckCancel();
                    // Each plane receives an equal part of the stitching weight; a weight of 0.6
                    // over 3 planes gives 0.2 to each.
                    float stitchingPercentage = progressWeights.Stitching / stitchingPlanes.Count;

                    ComputePairwiseDisplacements(tileOverlapper, isSinglePlaneStitching, stitchingPercentage);

                    CheckCancel();
                    ConsistentSolutionFinder optimizer = GetOptimizer(StitchingOptimizationMode);
                    // The confidence threshold is handed to the optimizer, and Initialize,
                    // EliminateOutliers and GetSolution are called in this fixed order before the
                    // tiles are read for shifting or fusion.
                    optimizer.Initialize(tileOverlapper, ConfidenceThreshold);
                    optimizer.EliminateOutliers();
                    optimizer.GetSolution();

                    CheckCancel();

                    if (!HasFusion)
                    {
                        // Moves every subblock of the document by the offset of the tile nearest
                        // its centre.
                        ApplyShifts(currentPlane, processingInput, tileOverlapper.KDTree);

                        processingInput.SetModified();
                    }
                    else
                    {
                        // Fusion writes new subblocks built from the tiles instead of moving the
                        // existing ones.
                        DoFusion(tileOverlapper.Tiles, processingInput, currentPlane, stitchingPlanes.Count, progressWeights.Fusion);
                    }

                    if (i == 0)
                    {
                        // After the last plane the flags are removed so a later run can shift the
                        // tiles again.
                        SubblockUtilities.CleanUpAlreadyMovedFlag(processingInput.SubBlocks);
                    }
                }
            }

            if (StitchingMode == StitchingMode.ShadeAndStitchAndFuse)
            {
                processingInput.Dispose();
            }
        }

        /// <inheritdoc/>
        protected override void PostExecuteOverride()
        {
            // Cleared first so progress queries after the run return only the base value.
            composer = null;
            // Results are transferred only when the run ended without an error; the buffers and
            // effective modes are released in either case.
            if (LastError == null)
            {
                if (IsInplace)
                {
                    PostProcessInplace(Input);
                }
                else
                {
                    PostProcess(Input, Output);
                }

                if (debugImageDocument != null)
                {
                    ImageDebugger.RefreshImageDocument(debugImageDocument);
                }
            }

            ClearImageBuffers();

            // Reset so the effective modes of one run are never reused by the next.
            ActualOffPrincipalPlaneStitchModes = null;
        }

        private void PostProcess(ImageDocument input, ImageDocument output)
        {
            // Transfers the result tiles; outputBuffer itself is emptied and disposed later in
            // ClearImageBuffers.
            output.SubBlocks.Add(outputBuffer.SubBlocks);
            // Metadata is a clone of Input's, so removing channels below changes only the output's
            // copy.
            output.SetMetadata(input.Metadata.Clone(true));

            RemoveEmptyChannels(output);

            // Bounds are recalculated both before and after the zero alignment so the origin comes
            // from the final set of tiles.
            output.SubBlocks.SortByScale();
            output.RecalculateBounds();
            output.SubBlocks.AlignBoundsToZero(true);
            output.RecalculateBounds();

            // For these two document subtypes a change in the H size clears the subtype and
            // recomputes every channel's display range.
            if (output.DocumentSubType == "SIM" || output.DocumentSubType == "Elnerio")
            {
                if (output.Bounds.SizeH != input.Bounds.SizeH)
                {
                    output.DocumentSubType = string.Empty;
                    DisplaySetting displaySetting = output.Metadata.DisplaySetting;
                    for (int index = 0; index < displaySetting.Channels.Count; index++)
                    {
                        ChannelSetting channelSetting = displaySetting.Channels[index];
                        // Each channel's range is taken from that channel alone, and at the middle
                        // Z position when the output has Z; SizeZ 9 gives StartZ 4.
                        SubsetBounds bounds = new SubsetBounds { StartC = index };
                        if (bounds.SizeZ > 1 || (!bounds.ValidZ && output.Bounds.ValidZ))
                        {
                            bounds.StartZ = output.Bounds.SizeZ / 2;
                        }

                        channelSetting.SetCurrentImageAccessor(output.CreateAccessor(bounds));
                        channelSetting.SetMinMax();
                    }
                }
            }
        }

        private void PostProcessInplace(ImageDocument input)
        {
            ImageDocument theDocument;
            // For a wrapper, both the wrapper and the wrapped document are recalculated, and the
            // remaining steps act on the wrapped document.
            ImageDocumentWrapper wrapper = input as ImageDocumentWrapper;
            if (wrapper == null)
            {
                theDocument = input;
            }
            else
            {
                wrapper.RecalculateBounds();
                theDocument = wrapper.WrappedDocument;
            }

            theDocument.RecalculateBounds();
            // Moved tiles make the current pyramid obsolete, so it is marked for recalculation.
            theDocument.SetPyramidRecalculationNeeded(true);

            // Tiles without an original-bounds tag get one now; tiles already tagged keep the
            // value saved first.
            SubblockUtilities.SaveOriginalBounds(theDocument.SubBlocks);

            // Shifts all tiles so the mosaic starts at zero; this runs after the original bounds
            // are saved, so those tags hold positions from before the alignment.
            theDocument.SubBlocks.AlignBoundsToZero(true);
            theDocument.RecalculateBounds();
        }

        private void RemoveEmptyChannels(IImageContainer output)
        {
            // Groups the output tiles by channel index.
            var subBlockTable = output.SubBlocks.ToLookup(b => b.Bounds.StartC);
            int[] outputCIndizes = subBlockTable.Select(g => g.Key).ToArray();
            Array.Sort(outputCIndizes);
            ChannelSettingCollection inputChannels = Input.Metadata.DisplaySetting.Channels;
            // When some input channels have no output tiles, their entries are removed by id; with
            // 4 input channels and tiles only on 0, 2 and 3, channel 1 is removed.
            if (outputCIndizes.Length != inputChannels.Count)
            {
                IEnumerable<string> channelsToRemove = Enumerable.Range(0, inputChannels.Count).Where(index => outputCIndizes.Contains(index) == false).Select(index => inputChannels[index].Id);
                foreach (string id in channelsToRemove)
                {
                    output.Metadata.RemoveChannel(id);
                }
            }

            // Channel indices are then packed to match the shortened list: with 0, 2 and 3, the
            // tiles of channel 2 become 1 and those of channel 3 become 2.
            for (var i = 0; i < outputCIndizes.Length; i++)
            {
                int originalChannelIndex = outputCIndizes[i];
                if (originalChannelIndex != i)
                {
                    foreach (ImageSubBlock subblock in subBlockTable[originalChannelIndex])
                    {
                        subblock.Bounds.StartC = i;
                    }
                }
            }
        }

        private void ClearImageBuffers()
        {
            // Each buffer's list is emptied before disposal, and the field is set to null through
            // the reference so the next run starts fresh.
            ImageUtilities.ClearBuffer(ref inputBuffer);
            ImageUtilities.ClearBuffer(ref inputBuffer2);
            ImageUtilities.ClearBuffer(ref outputBuffer);
        }

        /// <summary>
        /// Loads Function from an xml storage.
        /// </summary>
        /// <param name="st">The xml storage to load from.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Parameters are read generically except the vector and the mode dictionary, which the
            // Persister handles itself.
            Persister.Load(this, st);
        }

        /// <summary>
        /// Saves Function to an xml storage.
        /// </summary>
        /// <param name="st">The xml storage to save to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Writes the same layout that LoadFromXmlCore reads.
            Persister.Save(this, st);
        }

        [NotNull]
        private static ConsistentSolutionFinder GetOptimizer(StitchingOptimizationMode optimizationMode)
        {
            ConsistentSolutionFinder optimizer;
            // Any other mode throws, so an unlisted stored mode fails only when the function
            // executes.
            switch (optimizationMode)
            {
                case StitchingOptimizationMode.Pseudoglobal:
                    optimizer = new PseudoGlobalSolutionFinder();
                    break;
                case StitchingOptimizationMode.MinimumSpanningTree:
                    optimizer = new MinimumSpanningTreeSolutionFinder();
                    break;
                default:
                    throw new NotSupportedException("Unsupported Stitching Optimization Mode: " + optimizationMode);
            }

            return optimizer;
        }

        private TransformationTileOverlapManager BuildTilesOverlapCollections(ImageSubBlockCollection subblocks)
        {
            var tileOverlapper = new TransformationTileOverlapManager();

            // The overlap mode, maximal shift and both minimal overlaps decide which tile pairs
            // are compared later.
            tileOverlapper.BuildUpTilesOverlapCollections(subblocks, StitchingOverlaps, MaximalShiftVector, MinimalMovingOverlap, MinimumOverlap, ExecuteSite);

            // With no pairs or no tiles, non-fusing modes still tag every subblock with original
            // and stitching bounds, so they carry the same tags as moved tiles.
            if (tileOverlapper.Overlaps.Count <= 0 || tileOverlapper.Tiles.Count <= 0)
            {
                if (!HasFusion)
                {
                    foreach (var subblock in subblocks)
                    {
                        SubblockUtilities.SaveOriginalBounds(subblock);
                        SubblockUtilities.SaveStitchingBounds(subblock);
                    }
                }

                // no solution could be found. this is not an error!
                tileOverlapper = null;
            }

            return tileOverlapper;
        }

        private void ComputePairwiseDisplacements(TransformationTileOverlapManager overlapManager, bool allowShowIndeterminateProgress, float percentage)
        {
            var matchFinder = new MatchFinder(overlapManager);
            // Reads the maximalShift field, the same object exposed as MaximalShiftVector.
            matchFinder.SetParameters(BorderMode, StitchingComparer, PaddingPercentage, maximalShift, DoSobel);

            var matchFinderFunction = new MatchFinderFunction
            {
                MatchFinder = matchFinder,
                AllowShowIndeterminateProgress = allowShowIndeterminateProgress,
            };

            // Without the flag MaxThreadCount keeps its default value.
            if (SingleThreaded)
            {
                matchFinderFunction.MaxThreadCount = 1;
            }

            // Runs through the composer so its progress counts toward this function's share and
            // its errors are wrapped.
            composer.ExecuteSubFunction(matchFinderFunction, percentage);
        }

        private void LogParameters()
        {
            // Debug-level record of the settings that shape matching, for tracing a run.
            log.Debug("Filename: " + Input.FileName);
            log.Debug("SearchDepthTile1: " + SearchDepthTile1);
            log.Debug("SearchDepthTile2: " + SearchDepthTile2);
            log.Debug("MaximalShift[0]: " + MaximalShiftVector[0]);
            log.Debug("MaximalShift[1]: " + MaximalShiftVector[1]);
            log.Debug("StitchingComparer: " + StitchingComparer);
            log.Debug("StitchingOptimizationMode: " + StitchingOptimizationMode);
            log.Debug("ConfidenceThreshold: " + ConfidenceThreshold);
            log.Debug("PaddingPercentage: " + PaddingPercentage);
            log.Debug("DoSobel: " + DoSobel);
        }

        private ProgressWeights GetProgressWeights(SubsetBounds actualPrincipalStitchingPlane, int numberOfStitchingPlanes)
        {
            // Work is weighted by tile count times plane count.
            float numberOfSubblocks = inputBuffer.CreateAccessor(actualPrincipalStitchingPlane).GetSubBlocks().Count();
            float calculationWeight = numberOfSubblocks * numberOfStitchingPlanes;
            float fusionWeight = HasFusion ? calculationWeight : 0;
            float shadingWeight = HasShadingCorrection ? calculationWeight : 0;
            // The two fixed 1 shares stay outside the returned weights. With 10 tiles, 2 planes,
            // shading and fusion on: weights are 20 each and copy is 2, the sum is 1+20+20+20+1+2
            // = 64, so stitching gets 20/64, about 0.31. The copy share follows the shading weight
            // and is 0 when shading is off.
            float progressSum = 1 + shadingWeight + calculationWeight + fusionWeight + 1 + (shadingWeight / 10);
            return new ProgressWeights { Shading = shadingWeight / progressSum, Stitching = calculationWeight / progressSum, Fusion = fusionWeight / progressSum, Copy = (shadingWeight / 10) / progressSum };
        }

        private ImageDocument PreProcessInput(ImageDocument input, IList<SubsetBounds> stitchingPlanes, StitchingMode mode, ProgressWeights progressWeights)
        {
            ImageDocument result;
            switch (mode)
            {
                // Copies of the plane's blocks go to outputBuffer and are shifted there, leaving
                // Input's tiles in place.
                case StitchingMode.CopyAndStitch:
                    result = outputBuffer;
                    Copy(input, result, stitchingPlanes, progressWeights.Copy);
                    break;
                // Corrected tiles are written straight into outputBuffer and shifted there.
                case StitchingMode.ShadeAndStitch:
                    result = outputBuffer;
                    DoShadingCorrection(input, result, stitchingPlanes, progressWeights.Shading);
                    break;
                // Corrected tiles go to a temporary document that serves only as the fusion
                // source; fusion fills outputBuffer.
                case StitchingMode.ShadeAndStitchAndFuse:
                    result = new ImageDocument();
                    DoShadingCorrection(input, result, stitchingPlanes, progressWeights.Shading);
                    break;
                // These modes use the buffer itself as processing input.
                case StitchingMode.StitchInplace:
                case StitchingMode.StitchAndFuse:
                    result = input;
                    break;
                default:
                    throw new NotSupportedException("Unsupported stitching mode: " + mode);
            }

            return result;
        }

        private void DoShadingCorrection(ImageDocument input, ImageDocument result, IList<SubsetBounds> stitchingPlanes, float shadingPercentage)
        {
            ImageDocument stitchingImage = new ImageDocument();
            try
            {
                // Only blocks belonging to one of the stitching planes are passed to the
                // correction.
                stitchingImage.SubBlocks.Add(GetStitchingBlocks(input, stitchingPlanes));
                stitchingImage.RecalculateBounds();

                SubblockShadingCorrection fixIllumination = new SubblockShadingCorrection();
                fixIllumination.Input = stitchingImage;
                fixIllumination.Input2 = inputBuffer2;
                // The correction runs automatically when requested, and always when a batch
                // context is present.
                fixIllumination.Auto = ShadingCorrectionIsAutomatic || (this as IBatchableFunction).BatchContext != null;
                fixIllumination.Output = result;

                composer.ExecuteSubFunction(fixIllumination, shadingPercentage);
            }
            finally
            {
                // The temporary document's list is emptied before it is disposed, so the blocks
                // taken from the input are no longer in it when it is disposed.
                stitchingImage.SubBlocks.Clear();
                stitchingImage.Dispose();
            }
        }

        private void Copy(ImageDocument input, ImageDocument result, IList<SubsetBounds> stitchingPlanes, float copyPercentage)
        {
            result.SubBlocks.Add(GetStitchingBlocks(input, stitchingPlanes).Select(SubblockUtilities.CopyImageSubBlock));
            result.RecalculateBounds();
            // No sub-function runs here, so the copy share is added to the base progress directly.
            this.composer.BaseProgress += copyPercentage;
        }

        private IEnumerable<ImageSubBlock> GetStitchingBlocks(ImageDocument input, IList<SubsetBounds> stitchingPlanes)
        {
            foreach (ImageSubBlock subBlock in input.SubBlocks)
            {
                // A block is yielded once, at the first matching plane counting from the end, even
                // if it matches several; the sequence is lazy and evaluated by the caller.
                for (int i = stitchingPlanes.Count - 1; i >= 0; i--)
                {
                    if (DiffersOnlyInReferencedDimensions(subBlock, stitchingPlanes[i]))
                    {
                        yield return subBlock;
                        break;
                    }
                }
            }
        }

        [NotNull]
        private List<SubsetBounds> GetStitchingPlanes([NotNull] SubsetBounds imageAccessor2dBounds)
        {
            // Dimensions marked Individually each need their own plane.
            var individualDimensions = new HashSet<ImageDimension>(ActualOffPrincipalPlaneStitchModes.Where(pair => pair.Value == OffPrincipalPlaneStitchMode.Individually).Select(pair => pair.Key));
            List<SubsetBounds> images = new List<SubsetBounds>();
            if (individualDimensions.Count < 1)
            {
                // With none, the principal plane alone is stitched.
                images.Add(imageAccessor2dBounds);
            }
            else
            {
                var accessors = new ImageAccessorCollection();
                // Splits the whole buffer along the Individually dimensions, producing one
                // accessor per piece.
                inputBuffer.CreateAccessor().AddImageAccessors(accessors, inputBuffer.Bounds.Clone(), individualDimensions.ToArray(), 0, null);
                foreach (var accessor in accessors)
                {
                    SubsetBounds theBounds = accessor.Bounds.Clone();

                    // Every other dimension is set to the principal plane's start with size 1, so
                    // the planes differ from the principal plane only in the Individually
                    // dimensions.
                    var remainingDimensions = accessor.Bounds.GetContainedDimensions(false).Where(dimension => !individualDimensions.Contains(dimension));
                    foreach (var remainingDimension in remainingDimensions)
                    {
                        theBounds.SetStart(remainingDimension, imageAccessor2dBounds.GetStart(remainingDimension));
                        theBounds.SetSize(remainingDimension, 1); // to ease debugging, we do this
                    }

                    images.Add(theBounds.Clone()); // the console under some circumstances messes up the bounds
                }
            }

            return images;
        }

        private void DoFusion(IList<TransformationTile> transformationTiles, ImageDocument stitchingImage, SubsetBounds currentPlane, int numberOfFusionPlanes, float fusionPercentage)
        {
            // With one plane fusion writes straight into outputBuffer; with several, each plane
            // fuses into its own document whose tiles are appended afterwards.
            ImageDocument fusionImage = numberOfFusionPlanes > 1 ? new ImageDocument() : outputBuffer;

            CheckCancel();
            // The variant depends on whether any dimension is ByReference; each call receives its
            // plane's equal part of the fusion weight.
            if (HaveReferencedDimensions())
            {
                DoMultiDimensionalFusion(stitchingImage.CreateAccessor(), currentPlane, fusionImage, transformationTiles, fusionPercentage / numberOfFusionPlanes);
            }
            else
            {
                DoSingleDimensionalFusion(stitchingImage.CreateAccessor(), fusionImage, transformationTiles, fusionPercentage / numberOfFusionPlanes);
            }

            if (numberOfFusionPlanes > 1)
            {
                outputBuffer.SubBlocks.Add(fusionImage.SubBlocks);
                ImageUtilities.ClearBuffer(ref fusionImage);
            }

            outputBuffer.RecalculateBounds();
        }

        private bool IsSubPixelTransform(TransformableItems ti)
        {
            // True as soon as one matrix has a non-integer value; an empty collection gives false.
            foreach (var v in ti)
            {
                if (!v.Matrix.IsInteger())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calculates the intersection of the principal stitching plane with a given accessor.
        /// </summary>
        /// <param name="bounds1">The first bounds.</param>
        /// <returns>The actual principal stitching plane.</returns>
        [NotNull]
        private SubsetBounds GetActualPrincipalStitchingPlane([NotNull] SubsetBounds bounds1)
        {
            // Clips a clone of the bounds to the stored plane, then sets each dimension returned
            // by GetContainedDimensions(false) to size 1.
            var actualStitchingPlane = bounds1.Clone();
            actualStitchingPlane.Intersect(principalStitchingPlane);
            var dimensions = actualStitchingPlane.GetContainedDimensions(false);
            foreach (var dimension in dimensions)
            {
                actualStitchingPlane.SetSize(dimension, 1);
            }

            return actualStitchingPlane;
        }

        /// <summary>
        /// Only dimensions other than B with size above 1 get an entry, so a single Z slice
        /// produces none. Stored choices then replace the defaults for those dimensions only;
        /// ByReference on a dimension outside C, T and Z, such as S, becomes Individually, and
        /// choices for dimensions absent from the image are ignored.
        /// </summary>
        [NotNull]
        private Dictionary<ImageDimension, OffPrincipalPlaneStitchMode> GetActualStitchDimensions(SubsetBounds bounds)
        {
            // the initial collection with the default values
            var actualDimensions = bounds.GetContainedDimensions(false).Where(d => d != ImageDimension.B && bounds.GetSize(d) > 1).ToDictionary(d => d, GetDefaultStitchDimension);

            // now, let the user have his way
            if (OffPrincipalPlaneStitchModes != null)
            {
                foreach (ImageDimension dimension in actualDimensions.Keys.ToArray())
                {
                    OffPrincipalPlaneStitchMode userChoice;
                    if (OffPrincipalPlaneStitchModes.TryGetValue(dimension, out userChoice))
                    {
                        OffPrincipalPlaneStitchMode mode;

                        // if user stated ByReference, but it is not allowed, we change it to Individually
                        if (userChoice == OffPrincipalPlaneStitchMode.ByReference && !CanStitchByReference(dimension))
                        {
                            mode = OffPrincipalPlaneStitchMode.Individually;
                        }
                        else
                        {
                            mode = userChoice;
                        }

                        actualDimensions[dimension] = mode;
                    }
                }
            }

            return actualDimensions;
        }

        /// <summary>
        /// C, T and Z share a plane's shifts by default, S gets its own pass and the listed others
        /// are skipped; any dimension not listed throws.
        /// </summary>
        private static OffPrincipalPlaneStitchMode GetDefaultStitchDimension(ImageDimension dimension)
        {
            OffPrincipalPlaneStitchMode mode;
            switch (dimension)
            {
                case ImageDimension.None:
                case ImageDimension.B:
                case ImageDimension.H:
                case ImageDimension.I:
                case ImageDimension.M:
                case ImageDimension.R:
                case ImageDimension.V:
                case ImageDimension.X:
                case ImageDimension.Y:
                    mode = OffPrincipalPlaneStitchMode.Skip;
                    break;
                case ImageDimension.C:
                case ImageDimension.T:
                case ImageDimension.Z:
                    mode = OffPrincipalPlaneStitchMode.ByReference;
                    break;
                case ImageDimension.S:
                    mode = OffPrincipalPlaneStitchMode.Individually;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("dimension");
            }

            return mode;
        }

        private void DetermineOverlapsAutomatically()
        {
            float autoEstimatedOverlapX = EstimateOverlap();
            // An estimate of 20 gives SearchDepthTile2 15 and SearchDepthTile1 30; 40 gives 30 and
            // 60, which is clamped to 50; an estimate of 0 gives 1 for both.
            SearchDepthTile2 = Math.Min(Math.Max(1, autoEstimatedOverlapX * (1 - 0.25)), 50);
            SearchDepthTile1 = Math.Min(Math.Max(1, autoEstimatedOverlapX * (1 + 0.5)), 50);
        }

        private void ApplyShifts(SubsetBounds currentBounds, ImageDocument stitchingImage, KDTree<TransformationTile> kdtree)
        {
            // Every subblock of the document is visited, not only those of the current plane.
            ImageSubBlockCollection subblocks = stitchingImage.CreateAccessor().GetAllSubBlocks();
            if (subblocks.Count > 0)
            {
                List<ImageSubBlock> subblocksToRemove = new List<ImageSubBlock>(20);
                foreach (ImageSubBlock subblock in subblocks)
                {
                    // On cancellation the loop stops early, but the blocks collected so far are
                    // still removed below.
                    if (CancellationPending)
                    {
                        break;
                    }

                    // Macro pyramid blocks are collected and removed after the loop rather than
                    // during it.
                    if (subblock.PyramidType == PyramidType.MacroPyramid)
                    {
                        subblocksToRemove.Add(subblock);
                        continue;
                    }

                    subblock.BeginImageMetadataAccess();
                    // Blocks already moved by an earlier plane in this run are skipped, so a block
                    // is moved at most once per run.
                    string alreadyMoved = subblock.Metadata.Tags[AlreadyMoved];
                    var isAlreadyMoved = !String.IsNullOrEmpty(alreadyMoved) && Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToBoolean(alreadyMoved);
                    if (!isAlreadyMoved)
                    {
                        // Stitching bounds from an earlier run are cleared, and original bounds
                        // are saved only if none exist yet.
                        subblock.Metadata.Tags[LastStitchingBounds] = null;
                        SubblockUtilities.SaveOriginalBounds(subblock);
                        // Blocks that match this plane in every non-ByReference dimension take the
                        // shift of the tile whose centre is nearest; a block at Z 3 of a plane
                        // computed at Z 0 gets the same offset as its counterpart at Z 0.
                        if (kdtree != null && DiffersOnlyInReferencedDimensions(subblock, currentBounds))
                        {
                            Vector v0 = new Vector((subblock.Bounds.StartX + (subblock.Bounds.SizeX / 2)), (subblock.Bounds.StartY + (subblock.Bounds.SizeY / 2)));
                            TransformationTile item = kdtree.Nearest(v0);
                            SubblockUtilities.ApplyShift(subblock, item);
                        }
                        else
                        {
                            // Blocks outside the plane record their current bounds as stitching
                            // bounds; a later plane can still move them and overwrite this tag.
                            subblock.Metadata.Tags[LastStitchingBounds] = null;
                            SubblockUtilities.SaveStitchingBounds(subblock);
                        }
                    }
                }

                foreach (var subblock in subblocksToRemove)
                {
                    stitchingImage.SubBlocks.Remove(subblock);
                }
            }
        }

        private bool DiffersOnlyInReferencedDimensions(ImageSubBlock subblock, SubsetBounds stitchingBounds)
        {
            // Dimensions without an effective mode are not compared at all.
            return ActualOffPrincipalPlaneStitchModes.Where(pair => pair.Value != OffPrincipalPlaneStitchMode.ByReference).All(pair => subblock.Bounds.GetStart(pair.Key) == stitchingBounds.GetStart(pair.Key));
        }

        private bool HaveReferencedDimensions()
        {
            // True if at least one dimension takes its shifts from another plane.
            return ActualOffPrincipalPlaneStitchModes.Values.Any(x => x == OffPrincipalPlaneStitchMode.ByReference);
        }

        private void RunChecks()
        {
            if (Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            // An input that is not a mosaic is reported as having a wrong size in M.
            if (ImageUtilities.IsTiled(Input) == false)
            {
                throw ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.M, 1);
            }

            // The plane must lie inside the input bounds.
            if (!principalStitchingPlane.GetIsIncluded(Input.Bounds))
            {
                string message = Localizer.Instance.GetStringFormat("Stitching_PrincipalStitchingPlaneOutsideImage", "The principal stitching plane {0} is not contained within the input bounds {1}.", principalStitchingPlane, Input.Bounds);
                throw new ImageProcessingParameterException("PrincipalStitchingPlane", Name, message);
            }

            // Modes other than in-place need a distinct, non-null Output.
            if (StitchingMode != StitchingMode.StitchInplace)
            {
                if (Output == Input)
                {
                    throw ProcessingExceptionHelper.InputAndOutputMayNotBeTheSameImage(Name);
                }

                if (Output == null)
                {
                    throw ProcessingExceptionHelper.MissingOutput(Name);
                }
            }
        }

        /// <summary>
        /// Wraps the match finder as a sub-function so the composer can run it, track its progress
        /// and wrap its errors.
        /// </summary>
        private sealed class MatchFinderFunction : FunctionBase
        {
            /// <summary>
            /// Written by reference by the match finder while it runs and reported through
            /// GetProgressInfo.
            /// </summary>
            private double progress;

            [PublicAPI]
            public MatchFinder MatchFinder { get; set; }

            [PublicAPI]
            public bool AllowShowIndeterminateProgress { get; set; }

            [PublicAPI]
            public int MaxThreadCount { get; set; }

            protected override void ExecuteCore()
            {
                // The first argument is fixed at 1 and the thread limit comes from MaxThreadCount.
                MatchFinder.ComputePairwiseDisplacements(1, this.AllowShowIndeterminateProgress, ExecuteSite, MaxThreadCount, ref this.progress);
            }

            public override ProgressInfo GetProgressInfo()
            {
                return new ProgressInfo(this.progress, base.GetProgressInfo());
            }
        }

        /// <summary>
        /// Shares of the whole run as fractions; together with the two fixed shares in
        /// GetProgressWeights they add up to 1.
        /// </summary>
        private struct ProgressWeights
        {
            public float Shading
            {
                get;
                set;
            }

            public float Copy
            {
                get;
                set;
            }

            public float Stitching
            {
                get;
                set;
            }

            public float Fusion
            {
                get;
                set;
            }
        }

        private static class Persister
        {
            public static void Load(Stitching stitching, IXStorage st)
            {
                if (!st.IsEmpty)
                {
                    // All parameter properties are loaded generically except the vector and the
                    // mode dictionary, which are stored in their own element formats.
                    var pros = new GeneralizedFunction(stitching).FunctionProperties.Where(p => p.IsParameter());
                    foreach (var p in pros.Where(p => p.Name != "OffPrincipalPlaneStitchModes" && p.Name != "MaximalShiftVector"))
                    {
                        p.LoadFromXmlChild(st);
                    }

                    // Vector components are separate elements, and each falls back to the current
                    // value.
                    stitching.MaximalShiftVector[0] = st.GetElementValue("MaximalShiftX", stitching.MaximalShiftVector[0]);
                    stitching.MaximalShiftVector[1] = st.GetElementValue("MaximalShiftY", stitching.MaximalShiftVector[1]);

                    // A storage without the element yields null, which
                    // SetOffPrincipalPlaneStitchMode later replaces with a new dictionary.
                    stitching.OffPrincipalPlaneStitchModes = ReadOffPrincipalPlaneStitchModes(st.GetElement("OffPrincipalPlaneStitchModes"));
                }
                else
                {
                    // An empty storage resets only these settings to their metadata defaults; the
                    // vector is rebuilt square from MaximalShift, so 10 gives (10, 10), and all
                    // other settings keep their values.
                    stitching.DoSobel = (bool)stitching.Metadata["DoSobel"].DefaultValue;
                    stitching.MinimalMovingOverlap = (int)stitching.Metadata["MinimalMovingOverlap"].DefaultValue;
                    stitching.MaximalShift = (int)stitching.Metadata["MaximalShift"].DefaultValue;
                    stitching.MaximalShiftVector = new Vector(stitching.MaximalShift, stitching.MaximalShift);
                    stitching.StitchingComparer = (StitchingComparer)stitching.Metadata["StitchingComparer"].DefaultValue;
                    stitching.StitchingOverlaps = (StitchingOverlapMode)stitching.Metadata["StitchingOverlaps"].DefaultValue;
                }
            }

            public static void Save(Stitching stitching, IXStorage st)
            {
                var pros = new GeneralizedFunction(stitching).FunctionProperties.Where(p => p.IsParameter());
                foreach (var p in pros.Where(p => p.Name != "OffPrincipalPlaneStitchModes" && p.Name != "MaximalShiftVector"))
                {
                    p.SaveToXmlChild(st);
                }

                // Invariant formatting keeps the stored numbers independent of the current
                // culture.
                st.AddElementValue("MaximalShiftX", PropertyConverter.GetInvariantStringFromDouble(stitching.MaximalShiftVector[0]));
                st.AddElementValue("MaximalShiftY", PropertyConverter.GetInvariantStringFromDouble(stitching.MaximalShiftVector[1]));

                WriteOffPrinciplePlaneStitchModes(st, stitching.OffPrincipalPlaneStitchModes);
            }

            private static void WriteOffPrinciplePlaneStitchModes(IXStorage st, Dictionary<ImageDimension, OffPrincipalPlaneStitchMode> stitchDimensions)
            {
                // A null dictionary still writes an empty element, so loading it back gives an
                // empty dictionary rather than null.
                if (stitchDimensions == null)
                {
                    st.AddElement("OffPrincipalPlaneStitchModes");
                    return;
                }

                IXStorage stitchStorage = st.AddElement("OffPrincipalPlaneStitchModes");
                foreach (KeyValuePair<ImageDimension, OffPrincipalPlaneStitchMode> pair in stitchDimensions)
                {
                    var info = stitchStorage.AddElement("Dimension");
                    info.SetAttributeValue("Name", pair.Key);
                    info.SetAttributeValue("StitchMultipleDimensions", pair.Value);
                }
            }

            private static Dictionary<ImageDimension, OffPrincipalPlaneStitchMode> ReadOffPrincipalPlaneStitchModes(IXStorage st1)
            {
                // A missing element returns null instead of an empty dictionary.
                if (st1 == null)
                {
                    return null;
                }

                var stitchDimensions = new Dictionary<ImageDimension, OffPrincipalPlaneStitchMode>();
                IXStorage[] infoCollection = st1.GetElements("Dimension");
                // Entries with a missing or unparsable name or mode are skipped, and a repeated
                // dimension keeps its last value; ByReference is not checked here but adjusted by
                // GetActualStitchDimensions at run time.
                foreach (IXStorage info in infoCollection)
                {
                    var name = info.GetAttributeValue("Name", null);
                    if (string.IsNullOrEmpty(name) == false)
                    {
                        ImageDimension dimension;
                        if (Enum.TryParse(name, out dimension))
                        {
                            var valueString = info.GetAttributeValue("StitchMultipleDimensions", null);
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                OffPrincipalPlaneStitchMode mode;
                                if (Enum.TryParse(valueString, out mode))
                                {
                                    stitchDimensions[dimension] = mode;
                                }
                            }
                        }
                    }
                }

                return stitchDimensions;
            }
        }

        private static class ImageUtilities
        {
            public static void ClearBuffer(ref ImageDocument buffer)
            {
                if (buffer != null)
                {
                    // Empties the list before disposing the document and sets the caller's field
                    // to null; a null buffer is ignored.
                    buffer.SubBlocks.Clear();
                    buffer.Dispose();
                    buffer = null;
                }
            }

            public static bool IsTiled(IImageContainer imageDocument)
            {
                SubsetBounds bounds = imageDocument.Bounds;
                // A valid M range of more than one position counts as tiled right away.
                if (bounds.SizeM > 1 && bounds.ValidM)
                {
                    return true;
                }

                ImageDimension[] dimensions = bounds.GetContainedDimensions(false);
                IEqualityComparer<SubsetBounds> comparer = new BoundsStartEqualityComparer(dimensions);
                var buckets = new HashSet<SubsetBounds>(comparer);
                // Otherwise only unscaled, non-pyramid blocks are examined; HashSet.Add returns
                // false on the first block whose start the comparer finds equal to an earlier one,
                // which also counts as tiled.
                var tileBounds = imageDocument.SubBlocks.Where(b => !b.IsScaled && b.PyramidType == PyramidType.None).Select(b => b.Bounds);
                return tileBounds.Any(item => !buckets.Add(item));
            }

            public static void Homogenize(ImageDocument doc)
            {
                // Splits into slices along B and S and each slice into XY clusters; every cluster
                // without tiles gets a zero-filled tile.
                ISplittingStrategy sliceStrategy = new SliceSplittingStrategy(new[] { ImageDimension.B, ImageDimension.S }).WithAutoCropping();
                ISplittingStrategy clusterStrategy = SplittingStrategyFactory.Default.GetClusterSplittingStrategy(new[] { ImageDimension.X, ImageDimension.Y });
                foreach (ImageAccessor slice in sliceStrategy.Split(doc.CreateAccessor()))
                {
                    ImageSubBlockCollection sliceSubBlocks = slice.GetSubBlocks(null, 1, 0.01);
                    foreach (ImageAccessor cluster in clusterStrategy.Split(slice))
                    {
                        if (!cluster.GetSubBlocks(null, 1, 0.01).Any())
                        {
                            // The filler keeps the cluster's bounds but takes the XY position and
                            // size of the slice's tile with the same M start.
                            int mosaicIndex = cluster.Bounds.StartM;
                            ImageSubBlock template = sliceSubBlocks.FirstOrDefault(b => b.Bounds.StartM == mosaicIndex);
                            // No filler is added when the slice has no tile with that start.
                            if (template != null)
                            {
                                SubsetBounds fillBounds = cluster.Bounds.Clone();
                                SubsetBounds templateBounds = template.Bounds;
                                fillBounds.StartX = templateBounds.StartX;
                                fillBounds.StartY = templateBounds.StartY;
                                fillBounds.SizeX = templateBounds.SizeX;
                                fillBounds.SizeY = templateBounds.SizeY;
                                var filler = new ImageSubBlock(template.PixelType, fillBounds);
                                filler.Fill(0f);
                                doc.SubBlocks.Add(filler);
                            }
                        }
                    }
                }
            }

            public static ImageDimension FindFreeDimensionForFusion(IImage stitchingImage)
            {
                // Finds the first dimension, other than Unknown, B, X and Y, that the image does
                // not use, meaning size at most 1 and start 0.
                var freeDimensions = Enum.GetValues(typeof(ImageDimension)).Cast<ImageDimension>().Where(dimension =>
                {
                    switch (dimension)
                    {
                        case ImageDimension.None:
                        case ImageDimension.B:
                        case ImageDimension.X:
                        case ImageDimension.Y:
                            return false;
                        default:
                            return stitchingImage.Bounds.GetSize(dimension) <= 1 && stitchingImage.Bounds.GetStart(dimension) == 0;
                    }
                });
                // Returns Unknown when every dimension is in use.
                return freeDimensions.FirstOrDefault(ImageDimension.None);
            }
        }

        private static class SubblockUtilities
        {
            public static void CleanUpAlreadyMovedFlag(IEnumerable<ImageSubBlock> subBlocks)
            {
                foreach (var subBlock in subBlocks)
                {
                    // Removes the flag only where it is set.
                    subBlock.BeginImageMetadataAccess();
                    var alreadyMoved = subBlock.Metadata.Tags[AlreadyMoved];
                    if (!String.IsNullOrEmpty(alreadyMoved))
                    {
                        subBlock.Metadata.Tags[AlreadyMoved] = null;
                    }
                }
            }

            public static ImageSubBlock CopyImageSubBlock(ImageSubBlock block)
            {
                var newBlock = new ImageSubBlock();
                // The new block is initialised from the source's pixels and metadata, so copy mode
                // can move it while the source block keeps its position.
                newBlock.InitializeFrom(block, ImageSubBlockInitializeModes.Pixels | ImageSubBlockInitializeModes.Metadata);

                return newBlock;
            }

            public static void SaveOriginalBounds([NotNull] IEnumerable<ImageSubBlock> subBlocks)
            {
                if (subBlocks == null)
                {
                    throw new ArgumentNullException("subBlocks");
                }

                // Null entries are skipped; a null collection throws.
                foreach (ImageSubBlock subBlock in subBlocks.WhereNotNull())
                {
                    SaveOriginalBounds(subBlock);
                }
            }

            public static void SaveOriginalBounds([NotNull] ImageSubBlock subblock)
            {
                if (subblock == null)
                {
                    throw new ArgumentNullException("subblock");
                }

                subblock.BeginImageMetadataAccess();

                // Written once: an existing tag is never overwritten, so the first saved position
                // survives later runs.
                if (string.IsNullOrEmpty(subblock.Metadata.Tags[OriginalBounds]))
                {
                    subblock.Metadata.Tags[OriginalBounds] = subblock.Bounds.GetXmlString(OriginalBounds);
                }
            }

            public static void SaveStitchingBounds(ImageSubBlock subBlock)
            {
                subBlock.BeginImageMetadataAccess();
                // Overwritten on every call, so it always holds the most recent stitching
                // position.
                subBlock.Metadata.Tags[LastStitchingBounds] = subBlock.Bounds.GetXmlString(LastStitchingBounds);
            }

            public static void ApplyShift(ImageSubBlock subblock, TransformationTile item)
            {
                // Offset between the tile's old and new bounds; old StartX 1000 and new StartX
                // 1007 give deltaX 7.
                var deltaX = item.NewBounds.StartX - item.OldBounds.StartX;
                var deltaY = item.NewBounds.StartY - item.OldBounds.StartY;

                ApplyShift(subblock, deltaX, deltaY);
            }

            private static void ApplyShift(ImageSubBlock subblock, int deltaX, int deltaY)
            {
                subblock.BeginImageMetadataAccess();

                // Bounds move first so the saved stitching bounds hold the shifted position; the
                // flag then stops a second move in this run.
                subblock.Bounds.StartX += deltaX;
                subblock.Bounds.StartY += deltaY;
                SaveStitchingBounds(subblock);
                subblock.Metadata.Tags[AlreadyMoved] = true.ToString(CultureInfo.InvariantCulture);
            }
        }

        private sealed class MetadataHelper
        {
            private readonly Stitching owner;

            public MetadataHelper(Stitching owner)
            {
                this.owner = owner;
            }

            private FunctionMetadataDictionary Metadata
            {
                get
                {
                    // Forwards to the owner's metadata dictionary, so changes here are seen by the
                    // owning function.
                    return owner.Metadata;
                }
            }

            public void FillMetaDataInformation()
            {
                // Both entries must exist before the visibility update, which looks them up by
                // name.
                Metadata.Add(new FunctionPropertyMetadata("Output"));
                Metadata.Add(new FunctionPropertyMetadata("Input2"));
                UpdateInputOutputVisibility();
            }

            public void UpdateInputOutputVisibility()
            {
                UpdateInputOutputVisibility(owner.IsInplace, owner.HasShadingCorrection, owner.ShadingCorrectionIsAutomatic);
            }

            private void UpdateInputOutputVisibility(bool isInplace, bool hasShadingCorrection, bool shadingCorrectionIsAutomatic)
            {
                // Input2 is shown only for manual shading correction; in every other case it is
                // hidden and set to null.
                if (hasShadingCorrection && shadingCorrectionIsAutomatic == false)
                {
                    Metadata["Input2"].Visibility = Visibility.Visible;
                }
                else
                {
                    Metadata["Input2"].Visibility = Visibility.Collapsed;
                    owner.Input2 = null;
                }

                // Output is hidden for in-place stitching, which writes into Input.
                Metadata["Output"].Visibility = isInplace ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
