/*
 * Runs a 2D filter primitive over every plane of an input image accessor and writes the results
 * into an output accessor, once per instance. Execute first fills in any configuration left null
 * (bounds transform, splitting, image factory, tiling and output assembler) and then freezes the
 * instance, so every later property setter throws. The input is split into sub-images that are
 * handled one after another. Each sub-image is cut into tiles that run in parallel, and each tile
 * gets its own primitive, its own input and output images and its own hand-off to the output
 * assembler. Finished tiles are counted for GetProgress, and a static helper prepares an output
 * document to mirror an input document's block layout and metadata.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using JetBrains.Annotations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;

#pragma warning disable 612, 618
    [Obsolete("Superseeded by FilterExecuter2d")]
    public sealed class Filter2dExecuter
    {
        #region Content

        /// <summary>
        /// Guards IsFrozen across Execute and the property setters. ProcessTile also locks it so
        /// that parallel tiles create their images one at a time.
        /// </summary>
        [NotNull]
        private readonly object syncObject = new object();

        /// <summary>
        /// Called once in Initialize when no tiling strategy is set, only to inspect the
        /// primitive's type and memory overhead. It is also called once per tile, so concurrently
        /// running tiles never share a primitive's Input and Output.
        /// </summary>
        [NotNull]
        private readonly Func<ImageProcessingPrimitive2d1In1Out> primitiveFactory;

        /// <summary>
        /// Invoked before each primitive run. It signals cancellation by throwing, which ends that
        /// tile's work before the primitive executes.
        /// </summary>
        [NotNull]
        private readonly Action checkCancel;

        /// <summary>
        /// Incremented with Interlocked by parallel tile workers and read without a lock by
        /// GetProgress.
        /// </summary>
        private long completedTiles;
        /// <summary>
        /// Number of sub-images produced by the split. It is set before any tile runs so that
        /// ProcessAtomicImage can scale its tile count up to an estimated total.
        /// </summary>
        private int numImageAccessors;

        #region Optional input members

        // These input parameters are marked [CanBeNull] because this async infrastructure allows us to pass these parameters in any order!
        // This means that we may actually be running without all the required parameters set (an invalid asyn operation) when we are 
        // called for the first time and it is only our 'call again' mechanism that allows us to continue when all parameters are valid.

        // Note: not easily possible to detect that user has changed properties after calling Execute - we can only check that we don't
        // change these things during execution (i.e. from the threads called from within execute)

        [CanBeNull]
        private BoundsTransform boundsTransform;

        [CanBeNull]
        private ITilingStrategy tilingStrategy;

        [CanBeNull]
        private Image2dFactory imageFactory;

        /// <summary>
        /// Receives each tile's output images together with their transformed bounds. The image
        /// factory releases those images as soon as Add returns.
        /// </summary>
        [CanBeNull]
        private IOutputAssembler outputAssembler;

        #endregion

        #region Progress reporting

        /// <summary>
        /// The number of completed tiles is tracked using the Execute methods (despite this being a highly sub-optimial
        /// place to place this progress information).
        /// </summary>
        /// <remarks>Initial totalTiles = 1 ensures that GetProgress never reaches 99 (although it could if there was an actual input tile of size 1!).</remarks>
        private long totalTiles = 1;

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
            return Math.Min(99d * completedTiles / totalTiles, 99d);
        }

        #endregion
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Filter2dExecuter"/> class, using the 2d filter primitive created by the given factory.
        /// </summary>
        /// <param name="primitiveFactory">The factory to generate 2d filter primitives with.</param>
        /// <param name="checkCancel">The method to call to check for cancellation. If cancellation is requested, an OperationCanceledException will be thrown.</param>
        public Filter2dExecuter([NotNull] Func<ImageProcessingPrimitive2d1In1Out> primitiveFactory, [NotNull] Action checkCancel)
        {
            this.primitiveFactory = primitiveFactory;
            this.checkCancel = checkCancel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Filter2dExecuter"/> class, using the 2d filter primitive created by the given factory.
        /// </summary>
        /// <param name="primitiveFactory">The factory to generate 2d filter primitives with.</param>
        /// <param name="checkCancel">The token to check for cancellation. If cancellation is requested, an OperationCanceledException will be thrown.</param>
        public Filter2dExecuter([NotNull] Func<ImageProcessingPrimitive2d1In1Out> primitiveFactory, CancellationToken checkCancel)
            : this(primitiveFactory, checkCancel.ThrowIfCancellationRequested)
        {
        }

        #region Input properties
        #region Initialzation

        /// <summary>
        /// Gets or sets a value indicating whether this instance is frozen, i.e., whether further
        /// changes of the configuration are forbidden.
        /// </summary>
        private bool IsFrozen { get; set; }

        #endregion
        #region Preprocessing

        /// <summary>
        /// Gets or sets the input splitting strategy. Typically, this strategy splits the input into sub-images
        /// that can be processed independently in parallel.
        /// When set to <c>null</c> (also the initial value), a strategy will be selected automatically.
        /// </summary>
        [CanBeNull]
        public ISplittingStrategy SplittingStrategy { get; set; }

        /// <summary>
        /// Gets or sets the tiling strategy for parallelizing the computation. 
        /// The tiling strategy further splits the segments created by the splitting
        /// strategy into parallelizable tiles.
        /// When set to <c>null</c> (also the initial value), a strategy will be selected automatically, 
        /// based on the chosen primitive.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The execution of this method is already ongoing or finished, and the property has been accessed from another thread (setter is thread-safe, getter is not, by design).</exception>
        [CanBeNull]
        public ITilingStrategy TilingStrategy
        {
            get
            {
                return tilingStrategy;
            }
            set
            {
                // Throws InvalidOperationException once Execute has frozen the instance. The
                // getter takes no lock.
                VerifyAccess();
                tilingStrategy = value;
            }
        }

        /// <summary>
        /// Gets or sets the image manager for allocating and releasing images. When set to <c>null</c> (also the
        /// initial value), a image manager will be selected automatically.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The execution of this method is already ongoing or finished, and the property has been accessed from another thread (setter is thread-safe, getter is not, by design).</exception>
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
        /// Gets or sets the output assembler responsible for copying result tiles from a output images to the target
        /// <see cref="ImageAccessor"/>. When set to <c>null</c> (also the initial value), a
        /// standard output assembler will be selected automatically.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The execution of this method is already ongoing or finished, and the property has been accessed from another thread (setter is thread-safe, getter is not, by design).</exception>
        [CanBeNull]
        public IOutputAssembler OutputAssembler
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
        /// Assigned only by Initialize when it is null. It maps a sub-image's bounds and a tile
        /// rectangle to the output bounds the assembler writes to.
        /// </summary>
        [CanBeNull]
        private BoundsTransform BoundsTransform
        {
            get
            {
                return boundsTransform;
            }
            set
            {
                VerifyAccess();
                boundsTransform = value;
            }
        }

        #endregion

        #region Postprocessing

        /// <summary>
        /// Checks that an image document can be used to store processing results for another image 
        /// document and prepares the image document accordingly.
        /// </summary>
        /// <param name="inputDoc">The input image document that serves as the base for later processing.</param>
        /// <param name="outputDoc">The output image document to store the results in.</param>
        public static void InitializeOutputDocument([NotNull] ImageDocument inputDoc, [NotNull] ImageDocument outputDoc)
        {
            // Both documents are required, because everything below reads one and mutates the
            // other directly.
            if (inputDoc == null)
            {
                throw new ArgumentNullException("inputDoc");
            }
            if (outputDoc == null)
            {
                throw new ArgumentNullException("outputDoc");
            }

            // Compare subblock structures
            if (!outputDoc.Bounds.Matches(inputDoc.Bounds) || !outputDoc.CompareSubblockStructure(inputDoc))
            {
                // Discarding the existing blocks keeps anything from an output whose bounds or
                // block layout differed from the input's from being merged below.
                outputDoc.SubBlocks.Clear();
            }

            // Transfer bounds, pixel type and pixel format
            outputDoc.InitializeFrom(inputDoc);

            // This is a deferred query, so the unscaled input blocks are enumerated only when the
            // zip below runs, in their stored order.
            var inputBlocks = inputDoc.SubBlocks.Where(b => !b.IsScaled);
            var outputBlocks = outputDoc.SubBlocks;

            // Remove scaled image blocks, these are computed automatically
            outputBlocks.Remove(b => b.IsScaled);

            // Pairs output and input blocks by position. Zip stops at the shorter sequence, so
            // with 5 unscaled input blocks and 3 output blocks only the first 3 pairs get merged
            // metadata.
            foreach (var blocks in outputBlocks.Zip(inputBlocks, (outputBlock, inputBlock) => new { Output = outputBlock, Input = inputBlock }))
            {
                // Both blocks enter metadata access before the merge reads the input's metadata
                // and writes into the output's.
                blocks.Input.BeginImageMetadataAccess();
                blocks.Output.BeginImageMetadataAccess();
                blocks.Output.Metadata.Merge(blocks.Input.Metadata);
            }
            outputDoc.SetMetadata(inputDoc.Metadata.Clone());
        }

        #endregion
        #endregion

        #region Main Algorithm

        /// <summary>
        /// Execute the primitive filter on the input <see cref="ImageAccessor"/> and store the resulting image in the <see cref="ImageAccessor"/> defined by the
        /// <paramref name="output"/> parameter.
        /// </summary>
        /// <param name="input">The input image accessor.</param>
        /// <param name="output">The output image accessor.</param>
        /// <exception cref="InvalidOperationException">If Execute is called more than once.</exception>
        public void Execute([NotNull] ImageAccessor input, [NotNull] ImageAccessor output)
        {
            // Initialize runs before the freeze because it assigns defaults through setters that
            // call VerifyAccess, which would throw once IsFrozen is set. On a second call every
            // property is already non-null, so Initialize assigns nothing and the frozen check
            // below throws.
            this.Initialize(input, output);

            // Protect critical part with IsFrozen
            lock (syncObject)
            {
                if (IsFrozen)
                {
                    throw new InvalidOperationException("Execute can only be called once.");
                }

                // From here on every setter throws, so ExecuteCore and its parallel workers read a
                // fixed configuration.
                IsFrozen = true;
            }

            this.ExecuteCore(input);
        }

        private void Initialize([NotNull] ImageAccessor input, [NotNull] ImageAccessor output)
        {
            // Input & output setup
            if (this.BoundsTransform == null)
            {
                // The offset is fixed once from the full input and output bounds, not per
                // sub-image or per tile.
                this.BoundsTransform = new BoundsTransform(ThirdProcessingDimension.None);
                this.BoundsTransform.SetGlobalOffset(input.GetBounds(), output.GetBounds());
            }

            //fallback initialization in order to support legacy users
            if (SplittingStrategy == null)
            {
                // The default split follows the input's 2D sub-blocks and skips scaled blocks,
                // matching how InitializeOutputDocument drops scaled output blocks.
                var factory = SplittingStrategyFactory.Default;
                var splittingStrategy = factory.GetSubblockSplittingStrategy2d();
                splittingStrategy = factory.WithIgnoreScaledBlocks(splittingStrategy);
                SplittingStrategy = splittingStrategy;
            }

            if (ImageFactory == null)
            {
                // Note, this intentionally does not call a public constructor in order to avoid warnings
                ImageFactory = new Image2dFactory
                {
                    Image2dManager = new MemoryLimitedImageXdManager(memoryFlushingEnabled: false)
                };
            }

            if (TilingStrategy == null)
            {
                // This primitive is a throwaway, created only to read its attribute and its
                // MemoryOverhead.
                var primitive = this.primitiveFactory();

                // First find out whether primitive is a parallel filter (which requires special tiling)
                bool isParallelPrimitive = primitive.GetType().GetCustomAttributes(typeof(ParallelImageProcessingPrimitiveAttribute), false).Any();

                var tilingFactory = TilingStrategyFactory.Default;
                // GetCustomAttributes is called with inherit set to false, so only an attribute
                // declared on the primitive's concrete type selects the no-tiling path.
                if (isParallelPrimitive)
                {
                    TilingStrategy = tilingFactory.GetNoTilingStrategy();
                }
                else
                {
                    // Otherwise stride-mode tiles are planned from the input pixel type, the
                    // primitive's memory overhead and the processor count.
                    TilingStrategy = tilingFactory.GetStandardTilingStrategy2d(Image2dTileMode.Stride, input.PixelType, int.MaxValue, primitive.MemoryOverhead, Environment.ProcessorCount);
                }
            }

            if (OutputAssembler == null)
            {
                // useBounds is true only when the image factory does not recycle images.
                OutputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(output, useBounds: !ImageFactory.IsRecycling);
            }
        }

        private void ExecuteCore([NotNull] ImageAccessor input)
        {
            // Splitting (input structure)
            var splitImages = SplittingStrategy.Split(input).ToArray();
            // ToArray fixes the split once, so the count is known before any tile runs.
            this.numImageAccessors = splitImages.Count();

            // Scheduling of threads
            foreach (var atomicImageAccessor in splitImages)
            {
                // Sub-images run sequentially, and parallelism happens only across the tiles of
                // one sub-image.
                this.ProcessAtomicImage(atomicImageAccessor);
            }
        }

        #endregion
        #region Auxiliary Methods

        /// <summary>
        /// Process an atomic <see cref="ImageAccessor"/> (i.e. a view into the data without different data settings across the dimensions) into a tile for the target.
        /// </summary>
        /// <param name="inputImage">The image to process.</param>
        private void ProcessAtomicImage([NotNull] ImageAccessor inputImage)
        {
            // input tiling & spawning threads
            this.TilingStrategy.Configure(inputImage);
            // The same sub-image bounds go to every tile so that the transform can place each tile
            // rectangle relative to its sub-image.
            var bounds = inputImage.GetBounds();
            var tiles = this.TilingStrategy.CreateTiles(bounds.ToRect()).ToArray();
            // Estimates the total as sub-image count times this sub-image's tile count and keeps
            // the largest estimate seen. With 4 sub-images of 6 tiles the total becomes 24, so
            // after 12 tiles GetProgress returns 99 × 12 / 24 = 49.5.
            this.totalTiles = Math.Max(this.totalTiles, (long)this.numImageAccessors * tiles.Length);
            Action<Int32Rect> parallelFilter2D =
                inputTile =>
                {
                    this.ProcessTile(inputImage, bounds, inputTile);
                    // A tile is counted only after its results were handed to the assembler, and a
                    // tile that throws is never counted.
                    Interlocked.Increment(ref this.completedTiles);
                };
            tiles.ParallelForEach(parallelFilter2D);
        }

        private void ProcessTile([NotNull] ImageAccessor inputImage, [NotNull] SubsetBounds bounds, Int32Rect inputTile)
        {
            // Each tile builds a new primitive because Input and Output are set on the instance
            // while tiles run concurrently.
            var primitive = this.primitiveFactory();
            IEnumerable<Image2d> inputs;
            Image2d[] outputs;
            // Twice the primitive's declared overhead is passed when the input images are created.
            var memoryOverhead = primitive.MemoryOverhead * 2.0f;
            var imageFactory = this.ImageFactory;

            // Image creation is serialized across all tiles on syncObject, while the primitive
            // runs below happen outside the lock.
            lock (syncObject)
            {
                inputs = imageFactory.CreateInputImages(inputImage, inputTile, memoryOverhead, primitive.SupportsInputPixelType, primitive.GetBorder2d());
                outputs = imageFactory.CreateOutputImages(inputs, Image2dInitializeModes.Extent);
            }

            // Inputs and outputs are paired by position. One primitive serves every pair, with its
            // Input and Output replaced each round.
            foreach (var io in inputs.Zip(outputs, Tuple.Create))
            {
                var input = io.Item1;
                primitive.Input = input;
                primitive.Output = io.Item2;
                // A cancellation throws here before the next run starts, so no new primitive run
                // begins after cancellation is requested.
                checkCancel(); //checking for cancellation should be done very often
                primitive.Execute();

                // Recyling the input has to be possible here because it is only added somewhere further down the chain
                imageFactory.Release(input);
            }

            // Converts the tile rectangle within this sub-image into output bounds before the
            // results are added.
            var outputBounds = this.BoundsTransform.Transform(bounds, inputTile);
            this.OutputAssembler.Add(outputs, outputBounds);
            // The outputs are released right after Add, so the assembler must have taken what it
            // needs by the time Add returns.
            imageFactory.Release(outputs);
        }

        /// <summary>
        /// Verifies read access for this instance of <see cref="Filter2dExecuter"/>, i.e., because the instance is frozen, write access is no longer permitted.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown in case that write access is denied to the caller.</exception>
        private void VerifyAccess()
        {
            // This is the same lock that Execute uses for the freeze, so a setter cannot run
            // between the frozen check and the freeze.
            lock (syncObject)
            {
                if (IsFrozen)
                {
                    throw new InvalidOperationException("You may not modify any of the properties of this class after calling execute.");
                }
            }
        }
        #endregion
    }
#pragma warning restore 612, 618
}
