/*
 * Generates an output image from a generator primitive with no input image, filling the output
 * accessor tile by tile, and may run once per instance. InitializeAndFreeze fills in the defaults
 * under a lock and then freezes the configuration. ExecuteCore splits the output into segments and
 * processes at most two segments at a time; within a segment the tiles run in parallel, each with
 * a new primitive built for that tile's output bounds. Each finished segment is queued in
 * completedImages, where a background task takes it off and calls MakeSpace on it. Meanwhile
 * CreateTile holds back new allocations while memory is low and either finished segments are still
 * queued or memory was just rising. Progress counters and Dispose, which frees the queue, round
 * out the class.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using JetBrains.Annotations;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;

#pragma warning disable 672

    /// <summary>
    /// Superseeded by GeneratorExecuter2d.
    /// </summary>
    [Obsolete("Superseeded by GeneratorExecuter2d")]
    public sealed class GeneratorExecuter : IDisposable
    {
        #region Content
        /// <summary>
        /// Guards IsFrozen and the defaults set in Initialize. It also serializes the
        /// AllocateMemory calls made by parallel tiles in CreateImage2ds.
        /// </summary>
        [NotNull]
        private readonly object syncObject = new object();

        /// <summary>
        /// Guards only totalTiles, which two concurrently processed segments may update at the same
        /// time.
        /// </summary>
        [NotNull]
        private readonly object syncObject3 = new object();

        /// <summary>
        /// This single transform is created eagerly with no offset set, and every segment's tile
        /// rectangles are mapped through it to output bounds.
        /// </summary>
        [NotNull]
        private readonly BoundsTransform boundsTransform = new BoundsTransform(ThirdProcessingDimension.None);

        /// <summary>
        /// ProcessAtomicImage is the producer and adds a segment once its tile loop returns;
        /// MakeSpace is the consumer. ExecuteCore marks adding complete after the last segment.
        /// CreateTile reads Count as a sign that memory may soon be freed and waits while it is
        /// above zero.
        /// </summary>
        [NotNull]
        private readonly BlockingCollection<ImageAccessor> completedImages = new BlockingCollection<ImageAccessor>();


        /// <summary>
        /// Called in MakeSpace, in the memory wait loop of CreateTile, and before and after the
        /// primitive runs of each tile.
        /// </summary>
        [NotNull]
        private readonly Action checkCancel;

        /// <summary>
        /// Receives a tile's output bounds. Initialize also calls it once with empty bounds, only
        /// to inspect the resulting primitive.
        /// </summary>
        [NotNull]
        private readonly Func<SubsetBounds, GeneratorPrimitive> primitiveFactory;

        /// <summary>
        /// Incremented with Interlocked by parallel tile workers and read without a lock by
        /// GetProgress.
        /// </summary>
        private long completedTiles;
        /// <summary>
        /// An estimate computed in ExecuteCore from the output bounds, not from the actual split.
        /// ProcessAtomicImage multiplies it by each segment's tile count.
        /// </summary>
        private int numImageAccessors;

        // Use 2 instead of 1 because it is not guaranteed that the last scheduled task will start last!
        private int makeSpaceLevel = Environment.Is64BitProcess ? (Environment.ProcessorCount > 1 ? 1 : -1) : 2;

        #region Optional input members

        // These input parameters are marked [CanBeNull] because this async infrastructure allows us to pass these parameters in any order!
        // This means that we may actually be running without all the required parameters set (an invalid asyn operation) when we are 
        // called for the first time and it is only our 'call again' mechanism that allows us to continue when all parameters are valid.

        // Note: not easily possible to detect that user has changed properties after calling Execute - we can only check that we don't
        // change these things during execution (i.e. from the threads called from within execute)

        [CanBeNull]
        private Image2dFactory imageFactory;

        /// <summary>
        /// Supplies the low-memory threshold and the available-memory readings that CreateTile
        /// throttles on.
        /// </summary>
        [CanBeNull]
        private IMemoryManager memoryManager;

        [CanBeNull]
        private ISplittingStrategy splittingStrategy;

        [CanBeNull]
        private IOutputAssembler outputAssembler;

        /// <summary>
        /// This is a factory rather than a strategy, so every segment configures whatever a fresh
        /// call returns; two segments may be configured at the same time.
        /// </summary>
        [CanBeNull]
        private Func<ITilingStrategy> tilingStrategy;

        #endregion
        #region Output member and output properties

        /// <summary>
        /// The output image accessor defines where the returned image will be copied to.
        /// </summary>
        [CanBeNull]
        private ImageAccessor Output
        {
            get;
            set;
        }

        #endregion
        #region Progress reporting

        /// <summary>
        /// The number of completed tiles is tracked using the Execute methods (despite this being a highly sub-optimial
        /// place to place this progress information).
        /// </summary>
        /// <remarks>Initial totalTiles = 1 ensures that GetProgress never reaches 99 (although it could if there was an actual output tile of size 1!).</remarks>
        private long totalTiles = 1;

        #endregion
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratorExecuter"/> class, using the generator primitive created by the given factory.
        /// </summary>
        /// <param name="primitiveFactory">The factory to create the primitive with. A factory is required because the primitive requires an output tile parameter.</param>
        /// <param name="checkCancel">The method to call to check for cancellation. If cancellation is requested, an OperationCanceledException will be thrown.</param>
        public GeneratorExecuter([Zenlelio.Micro.Reflection.NotNull] Func<SubsetBounds, GeneratorPrimitive> primitiveFactory, [Zenlelio.Micro.Reflection.NotNull] Action checkCancel)
        {
            if (primitiveFactory == null)
            {
                throw new ArgumentNullException("primitiveFactory");
            }
            if (checkCancel == null)
            {
                throw new ArgumentNullException("checkCancel");
            }

            this.primitiveFactory = primitiveFactory;
            this.checkCancel = checkCancel;
        }

        /// <summary>
        /// Gets or sets the image manager for allocating and releasing images. When set to <c>null</c> (also the 
        /// initial value) dummy image backings will be used.
        /// </summary>
        /// <exception cref="InvalidOperationException">The execution of this method is already ongoing or finished, and the property has been accessed from another thread (setter is thread-safe, getter is not, by design).</exception>
        [CanBeNull]
        public Image2dFactory ImageFactory
        {
            get
            {
                return imageFactory;
            }
            set
            {
                VerifyAccess();
                imageFactory = value;
            }
        }

        /// <summary>
        /// Gets or sets the level to which we try to make space using calls to <see cref="ImageAccessor.MakeSpace"/>.
        /// </summary>
        public int MakeSpaceLevel
        {
            get
            {
                return makeSpaceLevel;
            }
            set
            {
                // A negative level turns MakeSpace into a no-op. The default is 1 for a 64-bit
                // process with several processors, -1 for a 64-bit single-processor process and 2
                // for a 32-bit process.
                VerifyAccess();
                makeSpaceLevel = value;
            }
        }

        /// <summary>
        ///     Gets or sets the memory manager. If this is null and <see cref="ImageFactory"/> is set to a non-null value then
        ///     this will be set to <see cref="MemoryLimitedImageXdManager.MemoryManager"/> (if possible). Otherwise, the <see cref="DefaultMemoryManager"/>
        ///     will be used.
        /// </summary>
        [CanBeNull]
        public IMemoryManager MemoryManager
        {
            get
            {
                return memoryManager;
            }
            set
            {
                VerifyAccess();
                memoryManager = value;
            }
        }

        /// <summary>
        /// Gets or sets the input splitting strategy. Typically, this strategy splits the input into sub-images
        /// that can be processed independently in parallel.
        /// When set to <c>null</c> (also the initial value), a strategy will be selected automatically.
        /// </summary>
        [CanBeNull]
        public ISplittingStrategy SplittingStrategy
        {
            get
            {
                return splittingStrategy;
            }
            set
            {
                VerifyAccess();
                splittingStrategy = value;
            }
        }

        /// <summary>
        /// Gets or sets a factory which creates tiling strategies for parallelizing the computation. 
        /// The tiling strategy further splits the tiles created by the splitting
        /// strategy into parallelizable tiles.
        /// When set to <c>null</c> (also the initial value), a strategy will be selected automatically, 
        /// based on the chosen primitive.
        /// </summary>
        [CanBeNull]
        [Obsolete("Use this mainly to imitate old behaviour for tests and/or debugging. Otherwise, don't use it.")]
        public Func<ITilingStrategy> TilingStrategy
        {
            get
            {
                return tilingStrategy;
            }
            set
            {
                VerifyAccess();
                tilingStrategy = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is frozen, i.e., whether further
        /// changes of the configuration are forbidden.
        /// </summary>
        private bool IsFrozen
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the output assembler responsible for copying result tiles from a output images to the target <see cref="ImageAccessor"/>.
        /// When set to <c>null</c> (also the  initial value), a output assembler will be selected automatically.
        /// </summary>
        [CanBeNull]
        private IOutputAssembler OutputAssembler
        {
            get
            {
                return outputAssembler;
            }
            set
            {
                VerifyAccess();
                outputAssembler = value;
            }
        }

        /// <summary>
        /// Execute the primitive generator on the <see cref="GeneratorExecuter"/> and stores the resulting image in the <see cref="ImageAccessor"/> defined by the
        /// <paramref name="output"/> parameter.
        /// 
        /// This function can execute asynchronously and can call itself multiple times depending on the number of input segments 
        /// and output tiles for which the IGeneratorPrimitives need to be called.
        /// </summary>
        /// <param name="output">The output accessor which will finally contain the resulting image.</param>
        public void Execute([NotNull] ImageAccessor output)
        {
            // Output is assigned first because Initialize reads it for the pixel type and for the
            // default output assembler.
            this.Output = output;
            this.InitializeAndFreeze();
            this.ExecuteCore();
        }

        /// <summary>
        /// Get a progress value from [0...99].
        /// </summary>
        /// <returns>An double between 0 and 99.</returns>
        public double GetProgress()
        {
            // A progress of 99% means that we are finishing soon. Only Execute should
            // indicate a percentage of 100% via the Completed event of the async operation.
            // Additionally, 99% progress values are not displayed at the moment which means
            // that this operation is perceived to be 100% finished.
            return Math.Min(99d * this.completedTiles / this.totalTiles, 99d);
        }

        private void InitializeAndFreeze()
        {
            // Protect shared parts with IsFrozen
            lock (syncObject)
            {
                // Initialize runs inside the lock and before IsFrozen is set. Its setters call
                // VerifyAccess, which takes the same lock again; Monitor allows this for the
                // owning thread, and the check passes because the freeze has not happened yet.
                if (IsFrozen)
                {
                    throw new InvalidOperationException("Execute can only be called once.");
                }

                this.Initialize();
                IsFrozen = true;
            }
        }

        private void Initialize()
        { 
            var output = Output;
            // Built with empty bounds only to read its type attribute and MemoryOverhead. The same
            // instance is captured by the default tiling lambda for its overhead.
            var primitive = this.primitiveFactory(new SubsetBounds());

            // First find out whether primitive is a parallel filter (which requires special tiling)
            bool isParallelPrimitive = primitive.GetType().GetCustomAttributes(typeof(ParallelImageProcessingPrimitiveAttribute), false).Any();

            if (SplittingStrategy == null)
            {
                var factory = SplittingStrategyFactory.Default;
                var splittingStrategy = factory.GetClusterSplittingStrategy(ImageDimension.Stage, ImageDimension.Position);
                splittingStrategy = factory.WithAutoCropping(splittingStrategy);
                splittingStrategy = factory.WithIgnoreScaledBlocks(splittingStrategy);
                SplittingStrategy = splittingStrategy;
            }

            if (ImageFactory == null)
            {
                // Note, this intentionally does not call a public constructor in order to avoid warnings
                ImageFactory = new Image2dFactory { Image2dManager = new MemoryLimitedImageXdManager() };
            }
            if (this.MemoryManager == null)
            {
                var memoryManagerHolder = ImageFactory.Image2dManager as MemoryLimitedImageXdManager;
                // Falls back to the default memory manager whenever the image manager is not a
                // MemoryLimitedImageXdManager, for example when a caller supplied a different
                // Image2dManager.
                this.MemoryManager = memoryManagerHolder == null ? DefaultMemoryManager.Instance : memoryManagerHolder.MemoryManager;
            }

            if (TilingStrategy == null)
            {
                var tilingStrategyFactory = TilingStrategyFactory.Default;
                if (isParallelPrimitive)
                {
                    // Stored as a method group, so each segment calls GetNoTilingStrategy itself.
                    TilingStrategy = tilingStrategyFactory.GetNoTilingStrategy;
                }
                else
                {
                    // The lambda builds a new strategy on every call, planned from the output
                    // pixel type and the probe primitive's overhead.
                    TilingStrategy = () => tilingStrategyFactory.GetStandardTilingStrategy2d(Image2dTileMode.Stride, output.PixelType, int.MaxValue, primitive.MemoryOverhead, Environment.ProcessorCount);
                }
            }

            if (OutputAssembler == null)
            {
                // The assembler disposes the tile images only when the image factory does not recycle them.
                OutputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(output, !ImageFactory.IsRecycling);
            }
        }

        /// <summary>
        /// Verifies read access for this instance of <see cref="GeneratorExecuter"/>, i.e., because the instance is frozen, write access is no longer permitted.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown in case that write access is denied to the caller.</exception>
        private void VerifyAccess()
        {
            lock (syncObject)
            {
                if (IsFrozen)
                {
                    throw new InvalidOperationException("You may not modify any of the properties of this class after calling execute.");
                }
            }
        }

        #region Main Algorithm
        /// <summary>
        /// Execute the primitive generator on the <see cref="GeneratorExecuter"/> and stores the resulting image in the <see cref="ImageAccessor"/> defined by the
        /// output.
        /// 
        /// This function can execute asynchronously and can call itself multiple times depending on the number of input segments 
        /// and output tiles for which the IGeneratorPrimitives need to be called.
        /// </summary>
        /// <remarks>This function performs a Split on the input <see cref="ImageAccessor"/> and spawns an async function for each resulting segment (<see cref="ImageAccessor"/>).</remarks>
        private void ExecuteCore()
        {
            // NOTE: Output.Dimensions and Bounds could become different across calls - any change is probably an error or non-sensible DESIGN (apart from local startIndex/lastIndex of course)
            // If this happens we could still make sense out of the output, however (best-effort).
            var output = Output;
            // The count below multiplies the sizes of every dimension except Stage and Position.
            // Bounds with 2 channels and 15 Z planes give 30 no matter how many stages and
            // positions there are.
            var splitImages = SplittingStrategy.Split(output);

            // At most this number of atomic ImageAccessors is used. For an exact number we would have to Split, but this way we can avoid a problem in case 
            // we can never enter this method. See for example Image2dManager calling GeneratorExecuter.Execute with a null output image.
            this.numImageAccessors = output.GetBounds().Where(r => r.Dimension != ImageDimension.Stage && r.Dimension != ImageDimension.Position).Aggregate(1, (size, r) => size * r.Size);

            // The consumer starts before any segment is processed, so it can act on segments as
            // soon as they are queued.
            var makeSpace = Task.Factory.StartNew(new Action(this.MakeSpace));
            // At most two segments run at once, and each queues itself in completedImages after
            // its tile loop.
            splitImages.AsParallel().WithDegreeOfParallelism(2).ForAll(this.ProcessAtomicImage);
            // Marking the queue complete lets the consumer's loop end and rejects any further Add.
            this.completedImages.CompleteAdding();

            // Waiting keeps Execute from returning while MakeSpace still runs. It also rethrows a
            // failure there, such as a cancellation, wrapped in an AggregateException.
            makeSpace.Wait();
        }

        private void MakeSpace()
        {
            // The level is read once. It cannot change afterwards because its setter throws after
            // the freeze.
            var memSet = MakeSpaceLevel;
            if (memSet < 0)
            {
                // With a negative level nothing ever takes segments out of the queue.
                // completedImages.Count then stays above zero once one segment is done, and
                // CreateTile waits until memory rises above half the threshold.
                return;
            }

            // Blocks until a segment is queued or adding is marked complete.
            foreach (var outputImage in this.completedImages.GetConsumingEnumerable())
            {
                // After CompleteAdding, a segment still in the queue is taken without MakeSpace
                // being called on it, and the loop ends at once.
                if (this.completedImages.IsAddingCompleted)
                {
                    // Leave this loop as soon as all output images are available. Otherwise the images would first have to finish
                    // loading and extracting before the completion could be recognized.
                    return;
                }

                // this might take a while
                this.checkCancel();
                // Passes the configured level to the finished segment's MakeSpace.
                outputImage.MakeSpace(memSet);
            }
        }

        private void ProcessAtomicImage([NotNull] ImageAccessor outputImage)
        {
            // Each segment gets a fresh strategy from the factory, configured for this segment
            // before its tiles are created.
            var tiling = this.TilingStrategy();
            tiling.Configure(outputImage);
            var bounds = outputImage.GetBounds();
            var tiles = tiling.CreateTiles(bounds.ToRect()).ToArray();

            lock (this.syncObject3)
            {
                // Keeps the largest estimate of estimated segments times this segment's tile
                // count. For example, 30 × 4 gives 120, so 60 finished tiles report 99 × 60 / 120
                // = 49.5.
                this.totalTiles = Math.Max(this.totalTiles, (long)this.numImageAccessors * tiles.Length);
            }
            Action<Int32Rect> createTile = outputRect =>
            {
                this.CreateTile(bounds, outputRect);
                // A tile is counted only after its images reached the output assembler; a tile
                // that throws is never counted.
                Interlocked.Increment(ref this.completedTiles);
            };

            tiles.ParallelForEach(createTile);

            // Queued only after the tile loop returns, which makes the segment available to
            // MakeSpace.
            this.completedImages.Add(outputImage);
        }

        private void CreateTile([NotNull] SubsetBounds bounds, Int32Rect outputTile)
        {
            // Create totally ordered, glocally consistent offset mapping to avoid cases where we don't decrease memory pressure because the greedy FIFO example does not really fit the 
            // offset setup and thus nearly everything still has to be held in memory
            var outputBounds = this.boundsTransform.Transform(bounds, outputTile);

            // As described in the CreateTile method there is no coherence between a FIFO and greedily released and recycled memory on the
            // sizes of the memory blocks. Thus a situation will arise where we don't only have memory pressure, but also cannot decrease memory pressure
            // because all recyclable memory is actually to big. At that point we have to decide to allocate or to wait until memory pressure is released.

            var waited076 = false;
            // The previous reading starts at 0, so on the first pass any available memory larger
            // than one accuracy step counts as a rise.
            long availableMemoryPreviousShortfall = 0;

            // With a threshold of 1500, the accuracy step is 100 and the level at which waiting
            // stops is 750.
            var memoryShortfallAccuracy = this.MemoryManager.LowMemorySituationThreshold / 15;
            var halfMemory = this.MemoryManager.LowMemorySituationThreshold / 2;
            long availablePhysicalOrVirtualMemory;

            // NOTE: This loop is fail-safe, because allocation for largeImage2ds will also be fail-safe and except on failing. To protect actually 'eating' memory 
            // this makes this statements first (rough) security gate.
            while (this.completedImages.Count > 0 || waited076)
            {
                this.checkCancel();

                // Trace with a threshold of 1500. Readings of 400 and then 520 are rises of 400
                // and 120, both above 100, so waiting continues even with an empty queue. A next
                // reading of 560 rises only 40, so waiting continues only while finished segments
                // are queued. Any reading above 750 leaves the loop at once.
                availablePhysicalOrVirtualMemory = this.MemoryManager.GetAvailablePhysicalOrVirtualMemory();
                if (availablePhysicalOrVirtualMemory > halfMemory)
                {
                    break;
                }

                // waited076 records whether memory grew by more than one step since the last
                // reading. While it is true, the loop keeps polling even when no finished segment
                // is queued.
                waited076 = availablePhysicalOrVirtualMemory - availableMemoryPreviousShortfall > memoryShortfallAccuracy;
                availableMemoryPreviousShortfall = availablePhysicalOrVirtualMemory;

                // Polls every 100 ms, and cancellation is checked on each round.
                Thread.Sleep(100);
            }

            // The primitive and its images are created only after the wait, so nothing is
            // allocated for this tile while waiting.
            var primitive = this.primitiveFactory(outputBounds);
            // The tile's images match the tile's width and height and use the output's pixel type
            // or its fallback.
            var output2ds = this.CreateImage2ds(outputTile.Width, outputTile.Height, primitive.MemoryOverhead, primitive.GetBorder2d(), Output.PixelType, primitive.SupportsInputPixelType);
            try
            {
                foreach (var output2d in output2ds)
                {
                    this.checkCancel();
                    // There is one primitive run per image. When the pixel type was split into
                    // components, each run fills one plane.
                    primitive.Execute(output2d);
                }
                this.checkCancel();
                // Checking again after the last run keeps the results of a cancelled tile from
                // reaching the assembler.
                this.OutputAssembler.Add(output2ds, outputBounds);
            }
            finally
            {
                // Release runs even when a primitive run throws or cancellation fires, so the
                // tile's images go back to the factory either way.
                this.ImageFactory.Release(output2ds);
            }
        }

        [NotNull]
        private Image2d[] CreateImage2ds(int width, int height, float memoryOverhead, Image2dBorder border, PixelType pixelType, [NotNull] Func<PixelType, bool> isPixelTypeSupported)
        {
            Image2d[] output2ds;
            // The requested pixel type is kept when the primitive supports it; otherwise the
            // factory's fallback table picks a type the primitive accepts.
            var imageFactory = this.ImageFactory;

            // First do PixelType query, extraction can relay on this info
            var resultPixelType = isPixelTypeSupported(pixelType) ? pixelType : imageFactory.PixelTypeFallbacks.GetFallbackPixelType(pixelType, isPixelTypeSupported);

            // When the extractor supports converting the output type to the chosen type, one image
            // is made for each component it reports, and each image is tagged with its plane
            // index; 3 reported images give planes 0, 1 and 2. Otherwise a single image of the
            // chosen type is made.
            if (imageFactory.PixelComponentExtractor.SupportsConversion(pixelType, resultPixelType))
            {
                var components = imageFactory.PixelComponentExtractor.GetNumberOfImages(pixelType, resultPixelType);
                output2ds = new Image2d[components];
                for (var i = 0; i < components; i++)
                {
                    output2ds[i] = imageFactory.CreateImage(width, height, resultPixelType, border);
                    output2ds[i].PixelPlane = i;
                }
            }
            else
            {
                output2ds = new[] { imageFactory.CreateImage(width, height, resultPixelType, border) };
            }

            // Memory is reserved under syncObject so that parallel tiles allocate one at a time,
            // each image with the primitive's overhead.
            lock (syncObject)
            {
                // manages output images one after another
                foreach (var output2d in output2ds)
                {
                    imageFactory.Image2dManager.AllocateMemory((IImageXd)output2d, memoryOverhead);
                }
            }

            return output2ds;
        }

        /// <summary>
        /// Only the completed-segment queue holds resources. Call Dispose after Execute has
        /// returned, because the queue is in use until then.
        /// </summary>
        public void Dispose()
        {
            this.completedImages.Dispose();
        }
        #endregion
    }
#pragma warning restore 672
}
