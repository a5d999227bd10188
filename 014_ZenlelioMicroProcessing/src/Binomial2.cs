/*
 * Smooths an image by running KernelSize / 2 binomial passes, each on the result of the one
 * before. PreExecuteOverride checks the images and builds an ExecutingBinomial, which takes a
 * snapshot of the settings and picks a 2D or 3D primitive, tiling strategy and image factory from
 * Dimension3rd. Execute splits the input into atomic sub-images, and every pass over one of them
 * cuts it into tiles that are smoothed in parallel and handed to an output assembler. With several
 * passes the data alternates between a temporary sub-block collection and the final output
 * accessor. Tile counters shared across threads feed GetProgressInfo until PostExecuteOverride
 * drops the executor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function implements a binomial smoothing filter. The input image is
    /// processed in <see cref="KernelSize"/> / 2 successive binomial passes, each
    /// pass working on the result of the previous one.
    /// </summary>
    [Function("Binomial (component-based)"),
    ImageProcessing(1, 1, // need 1 input image, produce 1 output image
        AffectedImageParts.Pixels, // change pixel values
        SupportedImageTypes = SupportedImageTypes.Image2d | SupportedImageTypes.IImage,
        CanProcessMultiBlockImages = true, // this function can process multi-block images
        CanProcessInPlace = false // this function cannot process in-place
    )]
    internal class Binomial2 : FunctionBase, IDynamicMetadata, IRequiresExplicitOutputInitialization
    {
        /// <summary>
        /// The minimal size of the binomial filter kernel.
        /// </summary>
        private const int MinKernelSize = 3;

        /// <summary>
        /// The kernel size that determines the number of binomial passes.
        /// </summary>
        private int kernelSize = MinKernelSize;

        /// <summary>
        /// Created in PreExecuteOverride, used by ExecuteCore and set back to null in
        /// PostExecuteOverride, so it is only non-null during a run.
        /// </summary>
        private ExecutingBinomial executingBinomial;

        #region Constructors
        /// <summary>
        /// Creates a new instance of the Binomial2 class.
        /// </summary>
        public Binomial2()
        {
            // The UI range runs from 3 to 49 in steps of 2, so it offers odd sizes giving 1 to 24
            // passes.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSize",
                new RangeMetadata(MinKernelSize, 49, 2), this.KernelSize, ShowAllMode.ShowAlways));

            // The choices come from the ThirdProcessingDimension enum and default to _2D, which
            // selects the 2D primitive path in ExecutingBinomial.
            var dim3Metadata = new ImageProcessingFunctionPropertyMetadata("Dimension3rd",
            MetadataListItemCollection.ForEnum(typeof(ThirdProcessingDimension)), ThirdProcessingDimension._2D, ShowAllMode.ShowAlways);
            this.Metadata.Add(dim3Metadata);
        }
        #endregion

        /// <summary>
        /// Selects the dimension on which the kernel is applied, if the input image is multi-dimensional.
        /// This parameter is ignored if the input data is 2D.
        /// </summary>

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ThirdProcessingDimension Dimension3rd { get; set; }

        #region Public properties
        /// <summary>
        /// The image to be smoothed.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input { get; set; }

        /// <summary>
        /// The size of the filter kernel.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize
        {
            get { return kernelSize; }
            set
            {
                // Only the lower limit is enforced here. Even values are accepted, and because the
                // pass count uses integer division, 6 gives 3 passes, the same as 7.
                if (value < MinKernelSize)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                kernelSize = value;
            }
        }

        /// <summary>
        /// The smoothed image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Output { get; set; }

        #region IRequiresExplicitOutputInitialization Members

        /// <summary>
        /// Initializes the output document from the input before the run, as
        /// <see cref="GetOutputBounds"/> maps it: the same bounds, with a clone of the input's
        /// metadata.
        /// </summary>
        public void InitializeOutputDocuments()
        {
            ImageProcessingComponents1In1OutBase.InitializeOutputDocuments(Input, Output, Name);
        }

        /// <summary>
        /// The output covers exactly the input bounds. BoundsTransform uses this mapping to place
        /// each sub-image and tile in the output.
        /// </summary>
        public SubsetBounds GetOutputBounds(SubsetBounds inputBounds)
        {
            return inputBounds.Clone();
        }

        #endregion
        #endregion

        #region Public methods
        #region FunctionBase
        /// <summary>
        /// The field is read once into a local so that the null check and the GetProgress call use
        /// the same instance even if PostExecuteOverride clears the field meanwhile.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            var result = base.GetProgressInfo();
            var exex = this.executingBinomial;
            if (exex != null)
            {
                var progress = exex.GetProgress();
                result = new ProgressInfo(progress, result.Message, result.TimeStarted, result.ExpectedRemainingTime, result.LastError);
            }
            return result;
        }
        #endregion

        #region IDynamicMetadata
        /// <summary>
        /// With no input there is nothing to pick a dimension from, so the Dimension3rd setting is
        /// hidden. Otherwise the updater adjusts it from a clone of the input bounds.
        /// </summary>
        void IDynamicMetadata.UpdateMetadata()
        {
            var input = Input;

            if (input == null)
            {
                Metadata["Dimension3rd"].Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            var updater = new Zenlelio.Micro.Processing.Reflection.Dimension3rdMetadataUpdater();
            updater.UpdateMetadata(this, input.Bounds.Clone());
        }
        #endregion
        #endregion

        #region Protected methods
        #region FunctionBase
        /// <summary>
        /// Relies on PreExecuteOverride having created the executor first.
        /// </summary>
        protected override void ExecuteCore()
        {
            executingBinomial.Execute();
        }

        /// <summary>
        /// Clearing the field after Cleanup makes GetProgressInfo fall back to the base progress
        /// once the run is over.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            executingBinomial.Cleanup(this.LastError);
            executingBinomial = null;
        }

        /// <summary>
        /// The data check runs before the executor is built, so invalid images fail before any
        /// strategy or image factory is set up. The executor copies Input, Output, KernelSize and
        /// Dimension3rd, so later property changes do not affect this run.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            ImageProcessingFunction.DataCheck.GetClassChecks(this).CheckData(this, new IImage[] { Input }, new IImage[] { Output });

            executingBinomial = new ExecutingBinomial(this);
        }
        #endregion
        #endregion

        #region Private methods
        /// <summary>
        /// Any exception from the sub-function is rethrown as a subroutine error that names both
        /// this function and the sub-function.
        /// </summary>
        private void ExecuteSubFunction(FunctionBase func)
        {
            RunSubFunction(func, delegate(Exception ex) { throw ProcessingExceptionHelper.SubroutineError(Name, func.Name, ex); });
        }
        #endregion

        #region Subclasses
        /// <summary>
        /// This class executes the filter.
        /// </summary>
        internal class ExecutingBinomial
        {
            #region Constructors
            /// <summary>
            /// The owner path passes no cancel callback, so checkCancel stays null and tiles do not
            /// poll for cancellation.
            /// </summary>
            public ExecutingBinomial(Binomial2 owner)
                : this(owner.Input, owner.Output, owner.KernelSize, owner.Dimension3rd,
                    null, owner.GetOutputBounds, owner.ExecuteSubFunction)
            { }

            internal ExecutingBinomial(IImage input, IImage output, int kernelSize, ThirdProcessingDimension dimensionThird,
                Action checkCancel, Func<SubsetBounds, SubsetBounds> getOutputBounds, Action<FunctionBase> executeSubFunction)
            {
                this.input = input;
                this.output = output;
                this.kernelSize = kernelSize;
                this.dimensionThird = dimensionThird;
                this.checkCancel = checkCancel;
                this.boundsTransform = new BoundsTransform(getOutputBounds, this.dimensionThird);
                this.executeSubFunction = executeSubFunction;

                // Strategies are layered: split by dimensionality, then skip scaled blocks, then
                // auto-crop each piece.
                var splittingStrategyFactory = SplittingStrategyFactory.Default;
                ISplittingStrategy splittingStrategy = splittingStrategyFactory.GetDimensionalitySplittingStrategy(this.dimensionThird);
                splittingStrategy = splittingStrategyFactory.WithIgnoreScaledBlocks(splittingStrategy);
                splittingStrategy = splittingStrategyFactory.WithAutoCropping(splittingStrategy);
                this.SplittingStrategy = splittingStrategy;

                var tilingStrategyFactory = TilingStrategyFactory.Default;
                // 2D uses cropped tiles and the 2D primitive. Any other dimension uses full 3D
                // tiles and the 3D primitive. The memory overhead is read from a throwaway
                // primitive instance.
                if (this.dimensionThird == ThirdProcessingDimension._2D)
                {
                    this.primitiveFactory = () => new BinomialPrimitive2d();
                    this.ImageFactory = new Image2dFactory();
                    this.TilingStrategy = tilingStrategyFactory.GetStandardTilingStrategy2d(Image2dTileMode.TiledCrop,
                        input.PixelType, maxMemory: int.MaxValue, memoryOverhead: primitiveFactory().MemoryOverhead,
                        concurrencyLevel: Environment.ProcessorCount);
                }
                else
                {
                    this.primitiveFactory = () => new BinomialPrimitive3d();
                    this.ImageFactory = new Image3dFactory(this.dimensionThird);
                    this.TilingStrategy = tilingStrategyFactory.GetStandardTilingStrategy3d(Image3dTileMode.TiledFull,
                        input.PixelType, maxMemory: int.MaxValue, memoryOverhead: primitiveFactory().MemoryOverhead,
                        concurrencyLevel: Environment.ProcessorCount);
                }
                // The manager does not recycle images, so RepeatedlyProcessAtomicImage asks the
                // output assemblers to copy pixels.
                this.ImageFactory.ImageXdManager = new MemoryLimitedImageXdManager(new SimpleImageXdManager());
            }
            #endregion

            #region Properties
            internal ISplittingStrategy SplittingStrategy { get; set; }
            internal ITilingStrategy TilingStrategy { get; set; }
            internal IImageXdFactory ImageFactory { get; set; }
            #endregion

            #region Public methods
            /// <summary>
            /// Progress is capped at 99 so the run never reports completion early. For example, 50
            /// of 200 tiles gives 24.75. Before the first tiling, totalTiles is 1 and
            /// completedTiles is 0, which gives 0.
            /// </summary>
            public double GetProgress()
            {
                return Math.Min(99.0 * completedTiles / totalTiles, 99.0);
            }

            public void Execute()
            {
                var splitSubImages = this.SplittingStrategy
                    .Split(input.CreateAccessor(input.Bounds)).ToArray();

                // For example, KernelSize 7 gives 3 passes. numImageAccessors, the number of
                // sub-images times passes, is used to estimate the total tile count.
                int lineRepetitions = this.kernelSize / 2;
                this.numImageAccessors = splitSubImages.Length * lineRepetitions;

                foreach (var atomicInputImage in splitSubImages)
                {
                    RepeatedlyProcessAtomicImage(lineRepetitions, atomicInputImage);
                }
            }

            internal void Cleanup(Exception lastError)
            {
                this.ImageFactory.Clear();
            }
            #endregion

            #region Privates
            /// <summary>
            /// Runs count passes over one sub-image and leaves the final result in the output
            /// accessor mapped from its bounds.
            /// </summary>
            private void RepeatedlyProcessAtomicImage(int count, ImageAccessor atomicInputImage)
            {
                bool copyPixelsIfPossible = !this.ImageFactory.IsRecycling;

                var inputImageBounds = atomicInputImage.GetBounds();
                var mappedBounds = boundsTransform.Transform(inputImageBounds);
                var finalOutputImage = output.CreateAccessor(mappedBounds);
                // Several passes alternate between the temporary collection and the final output.
                // After each swap, inputImage is the write target and outputImage is the read
                // source. With count 2 the last pass writes into finalOutputImage. With count 3 it
                // ends in the temporary collection and is copied out below.
                if (count > 1)
                {
                    var pixelType = finalOutputImage.PixelType;
                    var outputImages = new ImageSubBlockCollection();
                    try
                    {
                        IOutputAssembler outputAssembler = SubblockCreatingOutputAssembler.GetOutputAssembler(pixelType, outputImages, dimensionThird);
                        ProcessAtomicImage(atomicInputImage, outputAssembler);

                        var originalInput = outputImages.ToImageAccessor(mappedBounds);
                        var inputImage = originalInput;
                        var outputImage = finalOutputImage;
                        for (int i = 1; i < count; i++)
                        {
                            Swap(ref inputImage, ref outputImage);
                            outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(inputImage, copyPixelsIfPossible, dimensionThird);
                            ProcessAtomicImage(outputImage, outputAssembler);
                        }
                        if (!ReferenceEquals(inputImage, finalOutputImage))
                        {
                            var copyFunction = new CopyImage()
                            {
                                Input = inputImage,
                                Output = finalOutputImage
                            };
                            this.executeSubFunction(copyFunction);
                        }
                    }
                    finally
                    {
                        // The temporary sub-blocks are disposed even if a pass or the copy throws.
                        outputImages.DisposeAll();
                    }
                }
                else if (count == 1)
                {
                    this.boundsTransform.SetGlobalOffset(input.Bounds, output.Bounds);
                    IOutputAssembler outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(finalOutputImage, copyPixelsIfPossible, dimensionThird);
                    ProcessAtomicImage(atomicInputImage, outputAssembler);
                }
            }

            /// <summary>
            /// Each call tiles the given image, raises totalTiles to at least the estimate of
            /// numImageAccessors times this tile count, and smooths the tiles in parallel. Using
            /// Max means the estimate never shrinks. For example, 6 accessors and 10 tiles give 60.
            /// </summary>
            private void ProcessAtomicImage(ImageAccessor inputImage, IOutputAssembler outputAssembler)
            {
                this.TilingStrategy.Configure(inputImage);
                var bounds = inputImage.Bounds.Clone();
                var inputTiles = this.TilingStrategy.CreateTiles(bounds.ToBox(dimensionThird)).ToArray();
                totalTiles = Math.Max(totalTiles, (long)this.numImageAccessors * inputTiles.Length);
                inputTiles.ParallelForEach(inputTile =>
                {
                    ProcessTile(inputImage, outputAssembler, bounds, inputTile);
                    // Workers run in parallel, so the shared counter is incremented atomically.
                    System.Threading.Interlocked.Increment(ref completedTiles);
                });
            }

            /// <summary>
            /// Every tile gets its own primitive, so parallel tiles share no filter state. Images
            /// are allocated under allocationLock. Each input image is released right after its
            /// pass, and the output tiles are released once the assembler has taken them at their
            /// mapped bounds.
            /// </summary>
            private void ProcessTile(ImageAccessor inputImage,
                IOutputAssembler outputAssembler, SubsetBounds bounds, Int32Box inputTile)
            {
                IProcessingPrimitive primitive = this.primitiveFactory();
                // Each primitive overhead is counted twice: once for the input image and once for
                // the output image.
                float overhead = primitive.MemoryOverhead * 2; // 1 * input, 1 * output

                IEnumerable<IImageXd> inputTileContents;
                IImageXd[] outputTiles;
                lock (allocationLock)
                {
                    inputTileContents = ImageFactory.CreateInputImages(inputImage, inputTile, overhead,
                        primitive.SupportsInputPixelType, primitive.GetBorder());
                    outputTiles = ImageFactory.CreateOutputImages(inputTileContents,
                        Image3dInitializeModes.Empty);
                }

                foreach (var images in inputTileContents.Zip(outputTiles, Tuple.Create))
                {
                    var assignedInputTile = images.Item1;
                    if (checkCancel != null)
                    {
                        checkCancel();
                    }
                    primitive.Execute(assignedInputTile, images.Item2);
                    ImageFactory.Release(new[] { assignedInputTile });
                }
                // Update output of assembler
                SubsetBounds mappedBounds = boundsTransform.Transform(bounds, inputTile);
                outputAssembler.Add(outputTiles, mappedBounds);
                ImageFactory.Release(outputTiles);
            }

            /// <summary>
            /// This 2D overload casts to Binomial2d and Image2dFactory, so it only works with the
            /// 2D configuration. Unlike the box overload, it initializes the output tiles as copies
            /// of the input.
            /// </summary>
            private void ProcessTile(ImageAccessor inputImage,
                IOutputAssembler outputAssembler, SubsetBounds bounds, Int32Rect inputTile)
            {
                var primitive = (Binomial2d)this.primitiveFactory();
                float overhead = primitive.MemoryOverhead * 2; // 1 * input, 1 * output
                IEnumerable<Image2d> inputTileContents;
                Image2d[] outputTiles;
                var factory = (Image2dFactory)this.ImageFactory;
                lock (allocationLock)
                {
                    inputTileContents = factory.CreateInputImages(inputImage, inputTile, overhead,
                        primitive.SupportsInputPixelType, primitive.GetBorder2d());
                    outputTiles = factory.CreateOutputImages(inputTileContents,
                        Image2dInitializeModes.CopyContent);
                }

                foreach (var images in inputTileContents.Zip(outputTiles, Tuple.Create))
                {
                    var assignedInputTile = images.Item1;
                    primitive.Input = assignedInputTile;
                    primitive.Output = images.Item2;
                    if (checkCancel != null)
                    {
                        checkCancel();
                    }
                    primitive.Execute();
                    factory.Release(assignedInputTile);
                }
                // Update output of assembler
                SubsetBounds mappedBounds = boundsTransform.Transform(bounds, inputTile);
                outputAssembler.Add(outputTiles, mappedBounds);
                factory.Release(outputTiles);
            }

            /// <summary>
            /// Exchanges the two accessors through ref parameters so the caller's locals change
            /// roles between passes.
            /// </summary>
            private static void Swap(ref ImageAccessor inputImage, ref ImageAccessor outputImage)
            {
                ImageAccessor tempImage = inputImage;
                inputImage = outputImage;
                outputImage = tempImage;
            }

            #region Fields
            private readonly ThirdProcessingDimension dimensionThird;
            private readonly IImage input;
            private readonly int kernelSize;
            private readonly IImage output;
            private readonly Action checkCancel;

            private readonly BoundsTransform boundsTransform;
            private readonly Action<FunctionBase> executeSubFunction;
            private readonly Func<IProcessingPrimitive> primitiveFactory;

            /// <summary>
            /// Makes image allocation for parallel tiles happen one at a time.
            /// </summary>
            private readonly object allocationLock = new object();
            private int numImageAccessors;

            /// <summary>
            /// Updated from parallel workers through Interlocked only.
            /// </summary>
            private long completedTiles;
            /// <summary>
            /// Starts at 1 so GetProgress never divides by zero before the first tiling.
            /// </summary>
            private long totalTiles = 1;
            #endregion
            #endregion

            #region Subclasses
            /// <summary>
            /// This class executes a binomial filter in 3 dimensions.
            /// </summary>
            private sealed class BinomialPrimitive3d : Zenlelio.Micro.Processing.Primitives.Binomial3d, IProcessingPrimitive
            {
                #region Public methods
                #region IProcessingPrimitive
                /// <summary>
                /// The casts assume the 3D image factory configured for this primitive supplies
                /// Image3d instances.
                /// </summary>
                public void Execute(IImageXd input, IImageXd output)
                {
                    base.Execute((Image3d)input, (Image3d)output);
                }

                public Image3dBorder GetBorder()
                {
                    return this.GetBorder3d();
                }
                #endregion
                #endregion
            }

            /// <summary>
            /// This class executes a binomial filter in 2 dimensions.
            /// </summary>
            private sealed class BinomialPrimitive2d : Zenlelio.Micro.Processing.Primitives.Binomial2d, IProcessingPrimitive
            {
                #region Public methods
                #region IProcessingPrimitive
                /// <summary>
                /// Adapts the 2D primitive to the shared interface by processing only the first
                /// plane of each image, with its 2D border widened to a 3D border.
                /// </summary>
                public void Execute(IImageXd input, IImageXd output)
                {
                    base.Execute(input[0], output[0]);
                }

                public Image3dBorder GetBorder()
                {
                    return this.GetBorder2d().To3dBorder();
                }
                #endregion
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
