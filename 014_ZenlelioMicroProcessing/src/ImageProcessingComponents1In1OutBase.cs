/*
 * Runs a 2D primitive over an image in parallel tiles. ExecuteCore splits the input into
 * sub-blocks along the channel dimension, skipping scaled blocks, and hands each block to
 * ProcessAtomicImage. ProcessAtomicImage opens the matching output region, cuts the block into
 * matrix tiles based on the processor count, and processes the tiles in parallel. For each tile,
 * ProcessTile fetches a primitive, allocates input and output tile images under a lock, runs the
 * primitive on each pair, and copies the results into the output through an assembler. Progress is
 * completedTiles over totalTiles, and PostExecuteOverride resets both counters.
 */
using System;
using System.Linq;
using System.Threading;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [ImageProcessing(1, 1, AffectedImageParts.All, SupportedImageTypes = SupportedImageTypes.IImage)]
    internal abstract class ImageProcessingComponents1In1OutBase : FunctionBase, IRequiresExplicitOutputInitialization
    {
        protected abstract ImageProcessingPrimitive2d1In1Out GetPrimitive();

        /// <summary>
        /// Serializes allocations from the shared imageFactory, because ProcessTile runs
        /// concurrently for many tiles.
        /// </summary>
        private readonly object allocationLock = new object();

        private ISplittingStrategy splittingStrategy;

        private ITilingStrategy tilingStrategy;

        /// <summary>
        /// This is an estimate raised with Math.Max, so it never shrinks during a run.
        /// </summary>
        private double totalTiles;

        private int numImageAccessors;

        /// <summary>
        /// Incremented with Interlocked from the parallel tile workers, and read by GetProgressInfo
        /// while they run.
        /// </summary>
        private int completedTiles;

        private Image2dFactory imageFactory;

        private BoundsTransform boundsTransform;

        protected ImageProcessingComponents1In1OutBase()
        {
            imageFactory = new Image2dFactory();
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output { get; set; }

        public override ProgressInfo GetProgressInfo()
        {
            return ProgressInfo.GetProgressInfo(completedTiles, totalTiles, base.GetProgressInfo());
        }

        protected override void ExecuteCore()
        {
            var ssf = SplittingStrategyFactory.Default;
            splittingStrategy = ssf.GetSubblockSplittingStrategy(ThirdProcessingDimension.C);
            splittingStrategy = ssf.WithIgnoreScaledBlocks(splittingStrategy);

            boundsTransform = new BoundsTransform(GetOutputBounds, ThirdProcessingDimension.C);

            // The blocks are materialized first so their count is known before any tile is
            // processed, because totalTiles needs it.
            var inputAccessors = splittingStrategy.Split(Input.CreateAccessor(Input.Bounds)).ToArray();
            numImageAccessors = inputAccessors.Length;
            foreach (var atomicInputImage in inputAccessors)
            {
                ProcessAtomicImage(atomicInputImage);
            }
        }

        protected virtual void ProcessAtomicImage(ImageAccessor atomicInputImage)
        {
            // GetOutputBounds clones its argument, so each output block has the same bounds as its
            // input block.
            var atomicOutputBounds = boundsTransform.Transform(atomicInputImage.GetBounds());
            var atomicOutputImage = Output.CreateAccessor(atomicOutputBounds);
            // The offset between this input block and its output block is stored on the shared
            // transform, and ProcessTile uses it to place tile results.
            boundsTransform.SetGlobalOffset(atomicInputImage.GetBounds(), atomicOutputImage.GetBounds());

            var outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(atomicOutputImage, false, ThirdProcessingDimension.C);
            tilingStrategy = new StandardTilingStrategy2d(Image2dTileMode.Matrix, int.MaxValue, 0f, Environment.ProcessorCount);
            tilingStrategy.Configure(atomicInputImage);
            var inputBounds = atomicInputImage.GetBounds();
            var inputTiles = tilingStrategy.CreateTiles(inputBounds.ToBox(ThirdProcessingDimension.C)).ToArray();

            // The estimate assumes every block has as many tiles as this one. For example, 3
            // blocks with 8 tiles each gives 24. Math.Max keeps a larger earlier estimate.
            totalTiles = Math.Max(totalTiles, (long)numImageAccessors * inputTiles.Length);

            inputTiles.ParallelForEach(inputTile => 
            {
                ProcessTile(atomicInputImage, outputAssembler, inputBounds, inputTile);
                // A tile is counted only after its output has been added to the assembler.
                Interlocked.Increment(ref completedTiles);
            });
        }

        private void ProcessTile(ImageAccessor atomicInputImage, IOutputAssembler outputAssembler, SubsetBounds inputBounds, Int32Box inputTile)
        {
            // Each tile asks for its own primitive, because Input and Output are assigned on it
            // below while other tiles run in parallel.
            var primitive = GetPrimitive();

            Tuple<Image2d, Image2d>[] inputOutputTilePairs;
            Image2d[] outputImages;
            // Twice the primitive's TempMemFactor is passed to the factory when creating the input
            // tile images.
            var f = primitive.MemoryOverhead * 2;

            lock (allocationLock)
            {
                // The primitive's border and pixel-type check shape the input tiles that are
                // created for the rectangle of this tile.
                var inputImages = imageFactory.CreateInputImages(atomicInputImage, inputTile.ToRect(), f, primitive.SupportsInputPixelType, primitive.GetBorder2d());
                outputImages = imageFactory.CreateOutputImages(inputImages, Image2dInitializeModes.Extent);

                // Input and output images are paired by position, so both arrays must have the
                // same order.
                inputOutputTilePairs = inputImages.Zip(outputImages, Tuple.Create).ToArray();
            }

            foreach (var inputOutputTile in inputOutputTilePairs)
            {
                var inputTile2d = inputOutputTile.Item1;
                primitive.Input = inputTile2d;
                primitive.Output = inputOutputTile.Item2;
                primitive.Execute();
                // Input tiles are released right after use, but outputs are kept until they are
                // assembled below.
                imageFactory.Release(inputTile2d);
            }

            {
                var outputTileOffset = boundsTransform.Transform(inputBounds, inputTile);

                outputAssembler.Add(outputImages, outputTileOffset);
                // The output tile images are released only after the assembler has taken their
                // pixels.
                imageFactory.Release(outputImages);
            }
        }

        /// <summary>
        /// Initializes the output document from the input before the run, as
        /// <see cref="GetOutputBounds"/> maps it: the same bounds, with a clone of the input's
        /// metadata.
        /// </summary>
        public void InitializeOutputDocuments()
        {
            InitializeOutputDocuments(Input, Output, Name);
        }

        /// <summary>
        /// Initializes the output document of a one-in, one-out function from its input.
        /// </summary>
        internal static void InitializeOutputDocuments(IImage inputImage, IImage outputImage, string name)
        {
            ImageDocument output = outputImage as ImageDocument;
            ImageDocument input = inputImage as ImageDocument;
            if (input == null)
            {
                throw new ImageProcessingInputException(0, name, "Input is not set or not an ImageDocument.", null, null);
            }
            if (output == null)
            {
                throw new ImageProcessingOutputException(0, name, "Output is not set or not an ImageDocument.", null, null);
            }
            output.InitializeFrom(input);
            output.SetMetadata(input.Metadata.Clone());
        }

        public SubsetBounds GetOutputBounds(SubsetBounds inputBounds)
        {
            return inputBounds.Clone();
        }

        protected override void PostExecuteOverride()
        {
            // Resets for the next run, whose Math.Max estimate then starts from 1.
            totalTiles = 1;
            completedTiles = 0;
        }

        protected override void PreExecuteOverride()
        {
            // Validates Input and Output against the class's data checks before ExecuteCore runs.
            ImageProcessingFunction.DataCheck.GetClassChecks(this).CheckData(this, new[] { Input }, new[] { Output });
        }

        protected void ExecuteSubFunction(FunctionBase func)
        {
            // Any failure in the sub-function is rethrown wrapped with both this function's name
            // and the sub-function's name.
            RunSubFunction(func, ex => { throw ProcessingExceptionHelper.SubroutineError(Name, func.Name, ex); });
        }
    }
}
