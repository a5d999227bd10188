/*
 * Builds a reduced-resolution pyramid for each image plane. GetPyramidTrees cuts the base-level
 * blocks into planes with a power-of-three square extent, and each PyramidTreeNode splits its
 * square into nine thirds. PyramidBuilder then walks the nodes from finest to coarsest, so each
 * level is filtered down from the blocks of the level below. Execute keeps the live counters in
 * progress and the results in generatedBlocks, while a monitor task turns the job's cancel handle
 * into a token for queued MakeSpace work. PostExecuteOverride must run afterwards: on success it
 * replaces the document's old pyramid blocks with the new ones, and on error it disposes them.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Components;
    using Imaging;
    using Imaging.Primitives;
    using Reflection;
    using Utilities;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Adds down-sampled subblocks to the input image to speed up zooming.
    /// </summary>
    [Function("MultipleResolutionRecursivePyramid", "Adds down-sampled subblocks to the input image to speed up zooming.")]
    [ImageProcessing(1, 0, AffectedImageParts.ImageStructure, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = true, CanProcessRois = false, SuppressPyramid = true)]
    public class MultipleResolutionRecursivePyramid : FunctionBase
    {
        /// <summary>
        /// Edge length, in base-level pixels, of the smallest pyramid node. It is 3^7, so it equals
        /// a value CalculatePyramidBaseLength can return. Every node that gets a block is this
        /// length or a power-of-three multiple of it.
        /// </summary>
        private const int PyramidTileLength = 2187;

        /// <summary>
        /// Live counters for the run. Execute creates it, GetProgressInfo and BuilderCallbacks read
        /// it, and PostExecuteOverride sets it back to null, so it is null outside a run.
        /// </summary>
        private ProgressHelper progress;

        /// <summary>
        /// Blocks from a successful Execute, held until PostExecuteOverride either adds them to the
        /// document or disposes them; a failed Execute leaves it untouched.
        /// </summary>
        private IList<ImageSubBlock> generatedBlocks;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleResolutionRecursivePyramid" /> class.
        /// </summary>
        public MultipleResolutionRecursivePyramid()
        {
            // Default values
            AvoidTileBorderArtifacts = true;
            // These defaults select the border-aware filter, which runs multi-threaded unless
            // ForceSingleThreadedExecution is set later.
            ForceSingleThreadedExecution = false;
        }

        /// <summary>
        /// Background modes.
        /// </summary>
        [LocalizedEnum(GroupKey = "BackgroundMode")]
        public enum BackgroundMode
        {
            /// <summary>
            /// Automatically chooses the mode depending on the content of the image.
            /// </summary>
            Auto,

            /// <summary>
            /// Reduces areas with black background.
            /// </summary>
            Black,

            /// <summary>
            /// Reduces areas with white background.
            /// </summary>
            White
        }

        /// <summary>
        /// Gets or sets the input image document.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input { get; set; }

        /// <summary>
        /// Gets or sets the background mode. Image areas with a
        /// white or black background are merged into one value
        /// to decrease the amount of subblocks.
        /// </summary>
        [FunctionProperty]
        public BackgroundMode Background { get; set; }

        /// <summary>
        /// When true, GetResamplingPrimitive returns the filter that reports a border, and
        /// CalculateNewBlock widens its read region by that border.
        /// </summary>
        protected internal bool AvoidTileBorderArtifacts { get; set; }

        /// <summary>
        /// Only GetResamplingPrimitive reads this, and it only affects the border-aware filter.
        /// </summary>
        protected internal bool ForceSingleThreadedExecution { get; set; }

        /// <inheritdoc />
        public override ProgressInfo GetProgressInfo()
        {
            // The base info supplies start time and last error, which the helper carries into its
            // own report.
            var baseInfo = base.GetProgressInfo();

            // The field is copied once, so a concurrent PostExecuteOverride that nulls it cannot
            // take effect between the check and the call.
            var pg = progress;
            return pg == null ? baseInfo : pg.GetProgressInfo(baseInfo);
        }

        /// <inheritdoc />
        protected override void ExecuteCore()
        {
            Execute(Input);
            // The work left after the build happens in PostExecuteOverride, so progress stops
            // showing block counts.
            IsProgressIndeterminate = true;
        }

        /// <inheritdoc />
        protected override void PostExecuteOverride()
        {
            // Clearing progress first makes GetProgressInfo fall back to the base info for the
            // rest of this method.
            progress = null;

            var document = Input;
            if (LastError == null && document != null)
            {
                // Old pyramid blocks are removed even when the new list is empty, so a document
                // whose planes are all too small ends up with none.
                document.RemovePyramidSubblocks(true, true);

                if (generatedBlocks != null)
                {
                    // Ownership of the new blocks passes to the document here.
                    document.SubBlocks.Add(generatedBlocks);
                    generatedBlocks = null;
                }

                // SortByScale orders the collection after the additions, and SetModified flags the
                // document as changed.
                document.SubBlocks.SortByScale();
                document.SetModified();
            }
            else if (generatedBlocks != null)
            {
                // On error, or without a document, the new blocks are never attached, so they are
                // disposed here.
                generatedBlocks.DisposeAll();
            }

            generatedBlocks = null;
        }

        /// <summary>
        /// BuilderCallbacks.GetPrimitive calls this once to read the border and once to run the
        /// filter for each block, so every call returns a fresh instance.
        /// </summary>
        private ImageProcessingPrimitive2d1In1Out GetResamplingPrimitive()
        {
            if (!AvoidTileBorderArtifacts)
            {
                return new FastThirdsSubsample5x5Filter2d();
            }

            return new FastThirdsSubsample5x5Filter2dWithBorder
            {
                IsMultiThreaded = !ForceSingleThreadedExecution,
            };
        }

        /// <summary>
        /// Yields one PyramidTree per in-plane subset of each slice, skipping planes too small for
        /// a pyramid. Slices are split lazily, but each slice's in-plane subsets are materialised
        /// so their sizes can be compared before any tree is built.
        /// </summary>
        private static IEnumerable<PyramidTree> GetPyramidTrees(ImageAccessor inputAccessor)
        {
            var splittingStrategyFactory = SplittingStrategyFactory.Default;

            var sliceStrategy = new SliceSplittingStrategy(ImageDimension.B);
            var sliceSplittingStrategy = splittingStrategyFactory.WithAutoCropping(sliceStrategy);

            foreach (var baseLevel in sliceSplittingStrategy.Split(inputAccessor))
            {
                // 2D-plane is an image with a pyramid subset tree
                //
                var inPlaneSplit = new SliceSplittingStrategy(baseLevel.Bounds.GetContainedDimensions(false));
                var inPlaneSplitStrategy = splittingStrategyFactory.WithAutoCropping(inPlaneSplit);
                var inPlaneAccessors = inPlaneSplitStrategy.Split(baseLevel).ToArray();

                // Calculate pyramid size
                //
                const int none = 0;
                // Zero means no shared length was chosen, so each plane computes its own length
                // below.
                int pyramidBaseLength = none;
                var bounds = baseLevel.Bounds;
                // When the slice spans more than one S position, all its planes share one base
                // length, taken from the largest side among them. Example: planes of 5000 and 1500
                // pixels both get 6561.
                if (bounds.SizeS > 1 && bounds.ValidS)
                {
                    // The pyramid base level currently uses a universal size for all planes.
                    // Therefore, we have to watch out for the largest planes
                    //
                    var bounds2d = inPlaneAccessors.Select(baseLevel2 => new { baseLevel2, bounds = baseLevel2.Bounds }).Select(a2 => Math.Max(a2.bounds.SizeX, a2.bounds.SizeY));
                    var maxSize = bounds2d.Max();
                    pyramidBaseLength = CalculatePyramidBaseLength(maxSize);
                }

                // Traverse all in-plane subsets
                //
                foreach (var inPlaneAccessor in inPlaneAccessors)
                {
                    var rectangle = inPlaneAccessor.Bounds;
                    // tileSize is the smallest power of three that is at least the plane's longer
                    // side. Example: a 2500 x 900 plane gives 6561, an 800-pixel plane gives 2187
                    // and a 700-pixel plane gives 729.
                    var tileSize = pyramidBaseLength == none ?
                        CalculatePyramidBaseLength(Math.Max(rectangle.SizeX, rectangle.SizeY)) : pyramidBaseLength;
                    rectangle.SizeX = tileSize;
                    rectangle.SizeY = tileSize;

                    // This assumes that there is an optimal tile size to use as pyramid base level.
                    // If the in-plane dimensions are smaller, this image is nor processed here.
                    if (tileSize < PyramidTileLength)
                    {
                        // Powers of three below 2187 are at most 729, so only planes whose longer
                        // side is 729 pixels or less are skipped.
                        continue;
                    }

                    yield return new PyramidTree(inPlaneAccessor);
                }
            }
        }

        private void Execute(ImageDocument inputDocument)
        {
            // Original base level images don't have a pyramid type defined
            var blocks = inputDocument.SubBlocks
                .Where(blk => !blk.IsScaled && blk.PyramidType == PyramidType.None);

            // Only unscaled blocks without a pyramid type form the base level, so pyramid blocks
            // from an earlier run are never used as input.
            var inputSubBlocks = new ImageSubBlockCollection { blocks };

            var baseAccessor = new ImageAccessor(inputSubBlocks, blocks.GetBounds());

            // The trees are materialised first because the progress total is summed over all of
            // them before any block is built.
            var pyramids = GetPyramidTrees(baseAccessor).ToArray();

            progress = new ProgressHelper
            {
                BlockTotal = pyramids.Sum(p => p.BlockCount),
            };

            // Auto asks the document. The other modes force the colour used to pad areas without
            // data.
            var backgroundMode = Background;
            bool hasWhiteBackground;
            switch (backgroundMode)
            {
                case BackgroundMode.Auto:
                    hasWhiteBackground = inputDocument.HasWhiteBackground();
                    break;

                case BackgroundMode.Black:
                    hasWhiteBackground = false;
                    break;

                case BackgroundMode.White:
                    hasWhiteBackground = true;
                    break;

                default:
                    // Any other enum value is rejected before building starts.
                    throw new ArgumentOutOfRangeException();
            }

            // One builder serves all pyramids. BuildPyramid refuses a new pyramid until the
            // previous result has been enumerated, which the ToArray call below does.
            var builder = new PyramidBuilder(new BuilderCallbacks(this))
            {
                HasWhiteBackground = hasWhiteBackground,
            };

            var generatedBlocksHelper = new List<ImageSubBlock>();

            // The finally block waits for the monitor inside both using scopes, so the queue and
            // the token source are disposed only after the monitor task has ended.
            using (var queue = new Components.BlockingQueueWorker(2))
            using (var cts = new CancellationTokenSource())
            {
                var cancelToken = cts.Token;
                // The monitor cancels cts when the job's cancel handle is signalled, and it exits
                // once cts is cancelled from anywhere.
                var task = MonitorCancelHandle(cts, cancelToken);

                try
                {
                    foreach (var pyramid in pyramids)
                    {
                        // ToArray runs the whole build for this pyramid now and returns all level
                        // builders to idle.
                        var blocksArray = builder.BuildPyramid(pyramid)
                            .ToArray();

                        var queueBaseLevel = pyramid.BaseLevelAccessor.GetSubBlocks();
                        // Queued work calls MakeSpace on the base-level blocks and then on the new
                        // blocks, and it stops early once the token is cancelled.
                        queue.Enqueue(() => MakeSpace(queueBaseLevel, cancelToken), cancelToken);
                        queue.Enqueue(() => MakeSpace(blocksArray, cancelToken), cancelToken);

                        generatedBlocksHelper.AddRange(blocksArray);
                    }

                    // Cancelling after success ends the monitor loop; queued MakeSpace passes that
                    // are still running stop at their next block check.
                    cts.Cancel();
                }
                catch
                {
                    // On any error, including OperationCanceledException from the builders, the
                    // queue is drained before the new blocks are disposed, so no queued MakeSpace
                    // call touches a disposed block. The exception is then rethrown.
                    cts.Cancel();
                    queue.Wait();
                    generatedBlocksHelper.DisposeAll();
                    throw;
                }
                finally
                {
                    // cts is always cancelled before this point, so the monitor leaves its loop
                    // within one 300 ms wait and this wait returns.
                    task.Wait();
                }
            }

            // Only a run that completes publishes its blocks for PostExecuteOverride.
            generatedBlocks = generatedBlocksHelper;
        }

        /// <summary>
        /// Polls in 300 ms slices instead of waiting indefinitely, so the loop can notice the
        /// token. A signalled handle cancels cts, which also ends the loop at the next check.
        /// </summary>
        private static void Monitor(
            [NotNull] WaitHandle handle,
            [NotNull] CancellationTokenSource cts,
            CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (handle.WaitOne(300))
                {
                    cts.Cancel();
                }
            }
        }

        private Task MonitorCancelHandle([NotNull] CancellationTokenSource cts, CancellationToken token)
        {
            var handle = ((IGetJobHandles)this).GetCancelHandle();
            // LongRunning is used because the task blocks in Monitor for the whole build.
            return Task.Factory.StartNew(() => Monitor(handle, cts, token), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Skips the remaining blocks once cancellation is seen; blocks already processed are left
        /// as they are.
        /// </summary>
        private static void MakeSpace(IEnumerable<ImageSubBlock> blocks, CancellationToken token)
        {
            foreach (var block in blocks)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                block.MakeSpace();
            }
        }

        /// <summary>
        /// Returns the smallest power of three not below side, and 1 for a side of 1 or less.
        /// Example: 5000 steps through 1, 3, 9 ... 2187, 6561 and returns 6561. Clamping to
        /// int.MaxValue / 3 caps the result at 3^19, which still fits in an int.
        /// </summary>
        private static int CalculatePyramidBaseLength(int side)
        {
            side = Math.Min(side, int.MaxValue / 3);
            var pyramidBaseLength = 1;
            while (pyramidBaseLength < side)
            {
                pyramidBaseLength *= 3;
            }

            return pyramidBaseLength;
        }

        /// <summary>
        /// Holds mutable counters that BuilderCallbacks writes during the build and GetProgressInfo
        /// reads. Reports are made from a copy, so one report uses one consistent set of values.
        /// </summary>
        private sealed class ProgressHelper
        {
            private int blockTotal, inverseScale;

            public int BlockIndex { get; set; }

            public int BlockTotal { [PublicAPI] get { return blockTotal; } set { blockTotal = value; } }

            public int InverseScale { [PublicAPI] get { return inverseScale; } set { inverseScale = value; } }

            public ProgressInfo GetProgressInfo(ProgressInfo progressInfo)
            {
                return GetProgressInfo(Clone(), progressInfo);
            }

            private ProgressHelper Clone()
            {
                return new ProgressHelper
                {
                    InverseScale = InverseScale,
                    BlockTotal = BlockTotal,
                    BlockIndex = BlockIndex,
                };
            }

            private static ProgressInfo GetProgressInfo(ProgressHelper pg, ProgressInfo progressInfo)
            {
                double newPercentage;
                string newPhase;

                // BlockIndex counts blocks already started, so block 1 gives 0 percent, which the
                // floor raises to 1. Example: block 11 of 21 gives 10 / 21 = 0.476, times 95,
                // truncated to 45. Within the total, the value stays below 95.
                if (pg.BlockIndex <= pg.BlockTotal)
                {
                    newPhase = Localizer.Instance.GetString("Pyramid_ProgressMessageFormat", "Calculating block {0} of {1} at scale 1/{2}.");
                    newPhase = string.Format(newPhase, pg.BlockIndex, pg.BlockTotal, pg.InverseScale);

                    newPercentage = (pg.BlockIndex - 1d) / pg.BlockTotal;
                    newPercentage = (int)(newPercentage * 95);

                    if (newPercentage < 1)
                    {
                        newPercentage = 1;
                    }
                }
                else
                {
                    // An index past the total gives no percentage and an empty phase.
                    newPercentage = double.NaN;
                    newPhase = string.Empty;
                }

                return new ProgressInfo(newPercentage, newPhase, progressInfo.TimeStarted, null, progressInfo.LastError);
            }
        }

        /// <summary>
        /// Pairs one plane's accessor with its root node and a block estimate that only feeds the
        /// progress total.
        /// </summary>
        private sealed class PyramidTree
        {
            private readonly ImageAccessor baseLevelAccessor;
            private readonly int blockCount;
            private readonly PyramidTreeNode root;

            public PyramidTree(ImageAccessor baseLevelAccessor)
            {
                this.baseLevelAccessor = baseLevelAccessor;
                this.blockCount = CalculateBlockCount(baseLevelAccessor);
                this.root = new PyramidTreeNode(baseLevelAccessor);
            }

            public PyramidTreeNode Root
            {
                get
                {
                    return this.root;
                }
            }

            public int BlockCount
            {
                get
                {
                    return this.blockCount;
                }
            }

            public ImageAccessor BaseLevelAccessor
            {
                get
                {
                    return this.baseLevelAccessor;
                }
            }

            /// <summary>
            /// Counts PyramidTileLength tiles per level over the area that actually holds data,
            /// dividing both sides by three per level until both are under a third of a tile.
            /// Example: 5000 x 3000 data gives 3 x 2 = 6, then 0.76 x 0.46 rounds up to 1, then
            /// 0.25 x 0.15 ends the loop, for a total of 7.
            /// </summary>
            private static int CalculateBlockCount(ImageAccessor baseLevelAccessor)
            {
                var count = 0;

                var bounds = baseLevelAccessor.GetSubBlocks().Bounds.Clone();
                bounds.Intersect(baseLevelAccessor.Bounds);

                var sizeX = bounds.SizeX / (double)PyramidTileLength;
                var sizeY = bounds.SizeY / (double)PyramidTileLength;

                while (sizeX >= 1 / 3d || sizeY >= 1 / 3d)
                {
                    count += (int)Math.Ceiling(sizeX) * (int)Math.Ceiling(sizeY);

                    sizeX /= 3;
                    sizeY /= 3;
                }

                return count;
            }
        }

        /// <summary>
        /// A square region of a plane. Its children are the ninths that are at least
        /// PyramidTileLength tall and overlap stored data, so empty areas get no nodes and no
        /// blocks.
        /// </summary>
        private sealed class PyramidTreeNode
        {
            private readonly SubsetBounds[] xyboundses;

            private readonly ImageAccessor baseLevelAccessor;

            private readonly int inverseBaseScale;

            private readonly int level;

            public PyramidTreeNode(ImageAccessor baseLevelAccessor)
            {
                // Children shorter than PyramidTileLength are dropped, which makes a node of
                // exactly that length a leaf, because 2187 / 3 = 729 fails the test.
                var smalls = from smallRect in Roi3Divider(baseLevelAccessor.Bounds.GetRoi())
                             where smallRect.Height >= PyramidTileLength
                             select new SubsetBounds(smallRect);

                // A child is kept only if the base level has blocks inside it whose combined
                // bounds have a nonzero size.
                smalls = from xybounds in smalls
                         select new
                         {
                             xybounds,
                             baseLevelBlocks = baseLevelAccessor.GetSubBlocks(xybounds),
                         }
                         into a
                         where a.baseLevelBlocks.Any()
                         select new
                         {
                             a,
                             affectedBounds = a.baseLevelBlocks.GetBounds(),
                         }
                         into a
                         where a.affectedBounds.GetTotalSize() != 0
                         select a.a.xybounds;

                this.xyboundses = smalls.ToArray();

                this.baseLevelAccessor = baseLevelAccessor;
                // inverseBaseScale is the number of base pixels spanned by one pixel of this
                // node's input level. A 2187 node reads the base at 1:1, and a 6561 node gets 3.
                this.inverseBaseScale = this.baseLevelAccessor.Bounds.SizeX / PyramidTileLength;

                // level is the number of divisions by three needed to reach zero, minus one.
                // Example: 9 steps through 9, 3 and 1, giving level 2, and 1 gives level 0.
                var levelIndex = 0;
                var baseScale1 = this.inverseBaseScale;
                while (baseScale1 != 0)
                {
                    levelIndex++;
                    baseScale1 /= 3;
                }

                this.level = levelIndex - 1;
            }

            public int Level
            {
                get
                {
                    return this.level;
                }
            }

            public SubsetBounds Bounds
            {
                // Returns a copy, so callers can change it without altering the accessor's bounds.
                get { return this.baseLevelAccessor.Bounds.Clone(); }
            }

            public int InverseBaseScale
            {
                get
                {
                    return this.inverseBaseScale;
                }
            }

            [PublicAPI]
            public IEnumerable<PyramidTreeNode> ChildNodes
            {
                get
                {
                    // Child nodes are created anew on every enumeration, each with an accessor
                    // narrowed to its third.
                    return from item in this.xyboundses
                           select new PyramidTreeNode(this.baseLevelAccessor.CreateAccessor(item));
                }
            }

            public override string ToString()
            {
                return string.Format("Node {0} {1}", Level, Bounds.ToRect());
            }

            /// <summary>
            /// Children are yielded before their parent (post-order). TraverseTree sorts by scale
            /// but keeps this order among nodes of equal scale.
            /// </summary>
            public IEnumerable<PyramidTreeNode> DescendantsAndSelf()
            {
                foreach (var pyramidTreeNode in this.ChildNodes)
                {
                    foreach (var treeNode in pyramidTreeNode.DescendantsAndSelf())
                    {
                        yield return treeNode;
                    }
                }

                yield return this;
            }

            /// <summary>
            /// Splits the region into a 3 x 3 grid of equal cells using integer division, so any
            /// remainder at the right and bottom edges is left out. The cells are not yielded row
            /// by row.
            /// </summary>
            private static IEnumerable<System.Windows.Int32Rect> Roi3Divider(System.Windows.Int32Rect getRoi)
            {
                var x = getRoi.X;
                var y = getRoi.Y;
                var newHeight = getRoi.Height / 3;
                var newWidth = getRoi.Width / 3;

                yield return new System.Windows.Int32Rect(x, y, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x, y + newHeight, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + newWidth, y, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + (2 * newWidth), y, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + newWidth, y + newHeight, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x, y + (2 * newHeight), newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + newWidth, y + (2 * newHeight), newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + (2 * newWidth), y + newHeight, newWidth, newHeight);
                yield return new System.Windows.Int32Rect(x + (2 * newWidth), y + (2 * newHeight), newWidth, newHeight);
            }
        }

        /// <summary>
        /// Keeps one LevelBuilder per level, and each level's finished blocks become the input
        /// accessor for the next level.
        /// </summary>
        private sealed class PyramidBuilder
        {
            private readonly BuilderCallbacks callbacks;

            private readonly List<LevelBuilder> builders = new List<LevelBuilder>();

            public PyramidBuilder(BuilderCallbacks callbacks)
            {
                this.callbacks = callbacks;
            }

            [PublicAPI]
            public bool HasWhiteBackground { get; set; }

            public IEnumerable<ImageSubBlock> BuildPyramid(PyramidTree pyramid)
            {
                // A builder stays non-idle until its result is taken, which only happens when the
                // sequence from the previous call is enumerated.
                if (this.builders.Any(b => !b.IsIdle))
                {
                    throw new InvalidOperationException("You must first enumerate the last result.");
                }

                this.builders.Clear();

                var inputSubBlocks = pyramid.BaseLevelAccessor.GetAllSubBlocks();

                var dataBounds = inputSubBlocks.Bounds;
                var inputAccessor = new ImageAccessor(inputSubBlocks, dataBounds);

                // int.MaxValue ensures the first node never triggers the level switch below.
                var lastLevel = int.MaxValue;

                try
                {
                    foreach (var node in TraverseTree(pyramid.Root))
                    {
                        // check cancel flag
                        this.callbacks.ThrowIfCancellationRequested();

                        var level = node.Level;

                        // Nodes arrive sorted by scale, so a higher level means all nodes of lastLevel
                        // are done, and their blocks become the input. The accessor keeps dataBounds,
                        // so every level uses the base coordinate range.
                        if (level > lastLevel)
                        {
                            var blocks = this.builders[lastLevel].GetResult();
                            inputAccessor = new ImageAccessor(blocks, dataBounds);
                        }

                        // Adds builders for levels not seen yet. The list was cleared and grows one at
                        // a time, so each builder's index equals its level.
                        while (this.builders.Count <= level)
                        {
                            this.builders.Add(new LevelBuilder(this.builders.Count, this.callbacks)
                            {
                                HasWhiteBackground = this.HasWhiteBackground,
                            });
                        }

                        this.builders[level].StartBlock(node, inputAccessor);

                        // Progress advances after StartBlock, which has already computed the block.
                        this.callbacks.OnBlockStarted(node);

                        lastLevel = level;
                    }
                }
                catch
                {
                    // Blocks of the pyramid in progress are released before the exception leaves.
                    foreach (var levelBuilder in this.builders)
                    {
                        levelBuilder.GetResult().DisposeAll();
                    }

                    throw;
                }

                // SelectMany is lazy: each builder's GetResult, including levels already fetched
                // above, runs only when the caller enumerates, and only then do the builders
                // become idle. Each level contributes its blocks once.
                var allBlocks = this.builders.SelectMany(builder => builder.GetResult(), (builder, block) => block);

                allBlocks = Crop(allBlocks, dataBounds);

                return allBlocks;
            }

            private static IEnumerable<PyramidTreeNode> TraverseTree(PyramidTreeNode pyramidTreeNode)
            {
                // OrderBy is stable, so the finest nodes come first and nodes of equal scale keep
                // their post-order.
                return pyramidTreeNode.DescendantsAndSelf().OrderBy(node1 => node1.InverseBaseScale);
            }

            /// <summary>
            /// maxX and maxY are exclusive ends of the data area. Blocks reaching past either end
            /// are trimmed, and all others pass through unchanged.
            /// </summary>
            private static IEnumerable<ImageSubBlock> Crop(IEnumerable<ImageSubBlock> pyramidBlocks, SubsetBounds dataBounds)
            {
                var maxX = dataBounds.SizeX + dataBounds.StartX;
                var maxY = dataBounds.SizeY + dataBounds.StartY;

                foreach (var imageSubBlock in pyramidBlocks)
                {
                    if (imageSubBlock.Bounds.StartX + imageSubBlock.Bounds.SizeX > maxX ||
                        imageSubBlock.Bounds.StartY + imageSubBlock.Bounds.SizeY > maxY)
                    {
                        yield return Crop(imageSubBlock, maxX, maxY);
                    }
                    else
                    {
                        yield return imageSubBlock;
                    }
                }
            }

            /// <summary>
            /// Cuts the logical extent to the data, shrinks the pixel size by the same ratio
            /// rounding up, then derives the logical size back from the pixels. Example: a
            /// 729-pixel block 6561 units wide at 0 with maxX 5000 gives 729 x 5000 / 6561 = 555.6,
            /// so 556 pixels, and with Scale 1/9 a logical width of 5004.
            /// </summary>
            private static ImageSubBlock Crop(ImageSubBlock imageSubBlock, int maxX, int maxY)
            {
                var physBounds = imageSubBlock.PixelBounds;

                var oldBounds = imageSubBlock.Bounds.Clone();
                oldBounds.SizeX = Math.Min(oldBounds.SizeX, maxX - oldBounds.StartX);
                oldBounds.SizeY = Math.Min(oldBounds.SizeY, maxY - oldBounds.StartY);

                var scale = imageSubBlock.Scale;

                var newScaleFactorX = (double)oldBounds.SizeX / imageSubBlock.Bounds.SizeX;
                var newScaleFactorY = (double)oldBounds.SizeY / imageSubBlock.Bounds.SizeY;

                var newWidth = (int)Math.Ceiling(physBounds.SizeX * newScaleFactorX);
                var newHeight = (int)Math.Ceiling(physBounds.SizeY * newScaleFactorY);
                var newPhysBounds = physBounds.Clone();
                newPhysBounds.SizeX = newWidth;
                newPhysBounds.SizeY = newHeight;

                var newLogSizeX = (int)Math.Round(newWidth / scale);
                var newLogSizeY = (int)Math.Round(newHeight / scale);
                oldBounds.SizeX = newLogSizeX;
                oldBounds.SizeY = newLogSizeY;

                // If rounding gives back the original sizes, the block is returned unchanged.
                if (oldBounds.SizeX == imageSubBlock.Bounds.SizeX &&
                    oldBounds.SizeY == imageSubBlock.Bounds.SizeY)
                {
                    return imageSubBlock;
                }

                ImageSubBlock newBlock;
                using (var oldImage = new Image2d(newWidth, newHeight, imageSubBlock.PixelType))
                {
                    // Retrieve old pixels
                    imageSubBlock.Bounds.Clear();
                    imageSubBlock.Bounds.Merge(physBounds);
                    Image2dBasics.DoUnsafe(
                        img1 => imageSubBlock.CopyPixelsToBuffer(
                        new SubsetBounds(0, 0, newWidth, newHeight),
                        System.Windows.Int32Rect.Empty,
                        img1.GetDataBuffer(),
                        img1.BufferSize,
                        img1.Stride,
                        img1.PixelType,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Int32Rect.Empty,
                        null,
                        BoundsOrigin.Logical),
                        oldImage);

                    // Create new, smaller block
                    newBlock = new ImageSubBlock(oldImage.PixelType, newPhysBounds);

                    Image2dBasics.DoUnsafe(
                        img2 => newBlock.CopyPixelsFromBuffer(
                        new SubsetBounds(0, 0, newWidth, newHeight),
                        System.Windows.Int32Rect.Empty,
                        img2.GetDataBuffer(),
                        img2.BufferSize,
                        img2.Stride,
                        img2.PixelType,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Int32Rect.Empty,
                        BoundsOrigin.Logical),
                        oldImage);
                }

                // The new block keeps the pyramid type and takes the trimmed logical bounds. The
                // original is disposed, so callers must use only the returned block.
                newBlock.PyramidType = imageSubBlock.PyramidType;
                newBlock.Bounds.Clear();
                newBlock.Bounds.Merge(oldBounds);

                imageSubBlock.Dispose();

                return newBlock;
            }

            /// <summary>
            /// Collects one pyramid level's blocks. IsIdle is false from the first StartBlock until
            /// GetResult.
            /// </summary>
            private sealed class LevelBuilder
            {
                // Sample kernel on a 3x3 matrix
                private const int SampleRadius = 1;

                private readonly int level;

                private readonly BuilderCallbacks builderCallbacks;

                private readonly List<ImageSubBlock> blocks = new List<ImageSubBlock>();

                public LevelBuilder(int level, BuilderCallbacks builderCallbacks)
                {
                    this.level = level;
                    this.builderCallbacks = builderCallbacks;
                    this.IsIdle = true;
                }

                [PublicAPI]
                public int Level
                {
                    get { return this.level; }
                }

                [PublicAPI]
                public bool HasWhiteBackground { get; set; }

                [PublicAPI]
                public bool IsIdle { get; private set; }

                public ImageSubBlockCollection GetResult()
                {
                    // The list is never cleared, so repeated calls return the same blocks.
                    var result = new ImageSubBlockCollection { this.blocks };
                    this.IsIdle = true;

                    return result;
                }

                public void StartBlock(PyramidTreeNode node, ImageAccessor previousLevelAccessor)
                {
                    this.IsIdle = false;

                    // The block is computed right here. Null means the node lies outside the
                    // input, and then nothing is added.
                    var block = BlockBuilder.CalculateNewBlock(node, previousLevelAccessor, this.builderCallbacks, this.HasWhiteBackground);
                    if (block != null)
                    {
                        this.blocks.Add(block);
                    }
                }

                public override string ToString()
                {
                    return "LevelBuilder at level " + this.Level;
                }

                private static class BlockBuilder
                {
                    public static ImageSubBlock CalculateNewBlock(
                        PyramidTreeNode node,
                        ImageAccessor imageAccessor,
                        BuilderCallbacks builderCallbacks,
                        bool hasWhiteBackground)
                    {
                        {
                            // A node that does not intersect the input gives no block.
                            if (!imageAccessor.Bounds.IntersectsWith(node.Bounds))
                            {
                                return null;
                            }

                            // Example: a 2187 node has baseScale 1, previousScale 3 and scale 1/3,
                            // so it yields a 729 x 729 block. A 6561 node has baseScale 3 and
                            // scale 1/9, which again gives 729 pixels.
                            var baseScale = node.InverseBaseScale;
                            var previousScale = baseScale * 3;
                            var scale = 1d / previousScale;

                            // check cancel flag
                            builderCallbacks.ThrowIfCancellationRequested();

                            var pixelType = imageAccessor.PixelType;

                            var primitive1 = builderCallbacks.GetPrimitive();
                            var border = primitive1.GetBorder2d();

                            Image2d img1 = null, img2 = null;
                            var targetrect = node.Bounds.ToRect().RescaleSize(scale, scale);
                            CreateWorkingImages(targetrect, pixelType, border, ref img1, ref img2);

                            img1.BeginAccess();
                            img2.BeginAccess();

                            try
                            {
                                // Copy rectangle into img1
                                var roi = node.Bounds.Clone();
                                // The border is measured in previous-level pixels, each spanning
                                // baseScale base units, so the region grows by baseScale times the
                                // border on each side.
                                if (!border.IsEmpty)
                                {
                                    roi.StartX -= baseScale * border.Left;
                                    roi.StartY -= baseScale * border.Top;

                                    roi.SizeX += baseScale * border.TotalWidth;
                                    roi.SizeY += baseScale * border.TotalHeight;
                                }

                                // check cancel flag
                                builderCallbacks.ThrowIfCancellationRequested();

                                // img1 is filled with the maximum or minimum pixel value, so the
                                // border and any area without data read as background.
                                var padValue = hasWhiteBackground
                                    ? PixelHelper.GetMaxValue(img1.PixelType)
                                    : PixelHelper.GetMinValue(img1.PixelType);
                                img1.Clear((float)padValue);

                                // Sources are requested at resolution 1 / baseScale: the base
                                // image for a 2187 node, and the previous level's blocks for
                                // larger nodes.
                                foreach (var source in imageAccessor.GetSubBlocks(roi, 1d / baseScale, scale * 0.1))
                                {
                                    // calculate intersection
                                    var intersection = roi.Clone();
                                    intersection.Intersect(source.Bounds);
                                    if (intersection.SizeX == 0 || intersection.SizeY == 0)
                                    {
                                        continue;
                                    }

                                    // calculate offset of intersection with roi
                                    var refX = intersection.StartX - roi.StartX;
                                    var refY = intersection.StartY - roi.StartY;
                                    refX /= baseScale;
                                    refY /= baseScale;

                                    var subBlock = source.ShallowClone();
                                    subBlock.Bounds.StartX = 0;
                                    subBlock.Bounds.StartY = 0;

                                    // bounds must be zoomed below, because at the end the
                                    // ImageAccessor will apply the factor one more time
                                    subBlock.Bounds.SizeY /= baseScale;
                                    subBlock.Bounds.SizeX /= baseScale;

                                    // mySource is the intersection relative to the source block,
                                    // converted the same way into previous-level pixels.
                                    var mySource = intersection;
                                    mySource.OffsetNegative(source.Bounds);

                                    mySource.SizeX /= baseScale;
                                    mySource.SizeY /= baseScale;
                                    mySource.StartX /= baseScale;
                                    mySource.StartY /= baseScale;

                                    subBlock.CopyPixelsToBuffer(
                                        mySource,
                                        System.Windows.Int32Rect.Empty,
                                        img1.GetDataBuffer(),
                                        img1.BufferSize,
                                        img1.Stride,
                                        pixelType,
                                        new System.Windows.Int32Rect(refX, refY, mySource.SizeX, mySource.SizeY),
                                        System.Windows.Int32Rect.Empty,
                                        null,
                                        BoundsOrigin.Logical);
                                }

                                // check cancel flag
                                builderCallbacks.ThrowIfCancellationRequested();

                                // Process img1 -> img2
                                var primitive2 = builderCallbacks.GetPrimitive();
                                // img2 receives the result of filtering img1, which is three times
                                // its size.
                                primitive2.Execute(img1, img2);

                                // check cancel flag
                                builderCallbacks.ThrowIfCancellationRequested();

                                // Build new block from img2
                                var newBounds = new SubsetBounds(img2.Width, img2.Height);
                                // The block first gets physical bounds equal to img2's size, so
                                // the physical copy fills it 1:1. Its logical bounds are then
                                // replaced by the node's square.
                                var newBlock = new ImageSubBlock(pixelType, newBounds)
                                {
                                    PyramidType = PyramidType.SubSampleZoomLevel,
                                };
                                newBlock.CopyPixelsFromBuffer(
                                    newBlock.Bounds,
                                    System.Windows.Int32Rect.Empty,
                                    img2.GetDataBuffer(),
                                    img2.BufferSize,
                                    img2.Stride,
                                    pixelType,
                                    System.Windows.Int32Rect.Empty,
                                    System.Windows.Int32Rect.Empty,
                                    BoundsOrigin.Physical);

                                newBlock.Bounds.Clear();
                                newBlock.Bounds.Merge(node.Bounds);

                                return newBlock;
                            }
                            finally
                            {
                                // EndAccess runs even when a cancellation check throws, balancing
                                // the BeginAccess calls.
                                img1.EndAccess();
                                img2.EndAccess();
                                img1.Dispose();
                                img2.Dispose();
                            }
                        }
                    }

                    /// <summary>
                    /// img1 is 1 + 2 * SampleRadius = 3 times the target size on each side, plus
                    /// the filter border, and img2 has the target size. Example: a 729 target gives
                    /// a 2187 x 2187 img1 before the border.
                    /// </summary>
                    private static void CreateWorkingImages(System.Windows.Int32Rect targetrect, PixelType pixelType, Image2dBorder inputBorder, ref Image2d img1, ref Image2d img2)
                    {
                        var roi = targetrect.RescaleSize(
                            1 + (2 * SampleRadius),
                            1 + (2 * SampleRadius));
                        // The caller passes null, so both images are always created here.
                        if (img1 == null)
                        {
                            img1 = new Image2d();
                        }

                        img1.Initialize(roi.Width, roi.Height, pixelType, inputBorder);

                        if (img2 == null)
                        {
                            img2 = new Image2d();
                        }

                        img2.Initialize(targetrect.Width, targetrect.Height, pixelType);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the nested builders access to the owner's progress counters, cancellation flag and
        /// filter settings.
        /// </summary>
        private sealed class BuilderCallbacks
        {
            private readonly MultipleResolutionRecursivePyramid owner;

            public BuilderCallbacks(MultipleResolutionRecursivePyramid owner)
            {
                this.owner = owner;
            }

            public void OnBlockStarted(PyramidTreeNode node)
            {
                // Relies on Execute having created progress. InverseScale shows the output scale,
                // for example 3 for a 2187 node.
                this.owner.progress.BlockIndex += 1;
                this.owner.progress.InverseScale = node.InverseBaseScale * 3;
            }

            public void ThrowIfCancellationRequested()
            {
                // The exception unwinds through BuildPyramid into Execute's catch, which disposes
                // the blocks of pyramids already finished.
                if (this.owner.CancellationPending)
                {
                    throw new OperationCanceledException();
                }
            }

            public Imaging.Primitives.ImageProcessingPrimitive2d1In1Out GetPrimitive()
            {
                var primitive = this.owner.GetResamplingPrimitive();
                // Each primitive gets the owner's ExecuteSite.
                primitive.ExecuteSite = this.owner.ExecuteSite;
                return primitive;
            }
        }
    }
}
