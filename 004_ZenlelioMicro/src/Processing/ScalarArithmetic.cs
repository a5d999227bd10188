/*
 * Applies arithmetic with a constant to images, or reduces images to single values such as dot
 * product, norm, statistics, likelihoods and penalty terms. The static Execute overloads are the
 * entry points. Image2d inputs are handed straight to a ScalarArithmetic2d instance, while
 * documents and accessors go through the base processing pipeline. That pipeline calls
 * PreExecuteCoreOverride to reset the accumulators and then Execute2d once per tile or plane.
 * Execute2d runs a ScalarArithmetic2d on the tile and merges its partial result into shared fields
 * under a lock, and ScalarResult reads those fields out. Z-stack accessors are first copied into
 * in-memory 3D proxies when memory allows, and their planes are processed in parallel strata.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public class ScalarArithmetic : ImageProcessingFunction
    {
        /// <summary>
        /// Serialises the merging of partial results in Execute2d, which can run on several threads
        /// at once for different tiles or planes.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Configures the base pipeline to split accessor work per plane, allow up to 90 percent
        /// memory load and skip ROI processing.
        /// </summary>
        public ScalarArithmetic()
        {
            IsJobmanagerVisible = false;
            UseDirtyHandling = false;
            CanRoiProcessing = false;
            MaxMemoryLoadPercentage = 90;
            ImageAccessorSplitMode = ImageSubsetSplitMode.Plane;
        }

        public Operation Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        // If constant factor is a double it's used for same operations on pixels as single scalar;
        // for some operations it is needed anyway
        public object ScalarOperand
        {
            // Returns the double operand for the five pixel-wise arithmetic operations and the
            // untyped operand for all others.
            protected get
            {
                switch (operation)
                {
                    case Operation.Addition:
                    case Operation.Subtraction:
                    case Operation.Multiplication:
                    case Operation.Division:
                    case Operation.ConstrainedDivision:
                        return singleScalarOperand;
                    default:
                        return scalarOperand;
                }
            }
            // The switch reads the current operation, so Operation must be set before this
            // property. For the five arithmetic operations a boxed numeric value, such as a boxed
            // int 2, is kept as a double; any other value is stored as 0.0.
            set
            {
                switch (operation)
                {
                    case Operation.Addition:
                    case Operation.Subtraction:
                    case Operation.Multiplication:
                    case Operation.Division:
                    case Operation.ConstrainedDivision:
                        singleScalarOperand = ScalarArithmetic2d.NumberOr(value, 0.0);
                        break;
                    default:
                        scalarOperand = value;
                        break;
                }
            }
        }

        public object ScalarResult
        {
            get
            {
                switch (operation)
                {
                    case Operation.DotProduct:
                        // A dot product of complex inputs accumulates into the complex field; only
                        // when its magnitude is zero is the real accumulator returned instead.
                        if (singleScalarComplexResult.Abs() > 0)
                        {
                            return singleScalarComplexResult;
                        }
                        return singleScalarResult; case Operation.GDifferencePenalty:
                    case Operation.ConstrainedDivisionMerit:
                    case Operation.PoissonLikelihood:
                    case Operation.GaussLikelihood:
                    case Operation.PoissonProductionLikelihood:
                    case Operation.GaussProductionLikelihood:
                    case Operation.PeriaswamyProbability:
                        return singleScalarResult;
                    case Operation.Norm:
                        // The accumulated value is returned as its square root, so tiles summing
                        // to 25.0 give a norm of 5.0.
                        return Math.Sqrt(singleScalarResult);
                    case Operation.Statistics:
                        return statisticsResult;
                    case Operation.DPoissonL:
                    case Operation.DGaussL:
                    case Operation.DGDifferenceR:
                    case Operation.DGoodsRoughnessR:
                    case Operation.DTikhonovMillerR:
                    case Operation.PoissonProductionLikelihoodDGradientHessian:
                    case Operation.GaussProductionLikelihoodDGradientHessian:
                    case Operation.DeltaGammaSquareNorm:
                    case Operation.DeltaGammaGNorm:
                    case Operation.DeltaGammaHhNorm:
                        // The derivative operations return the two-element array summed across all
                        // tiles.
                        return multiScalarResult;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Derived from the current input images each time it is read, following the rules of
        /// GetOptimalResultPixelType.
        /// </summary>
        public PixelType ResultPixelType
        {
            get { return GetOptimalResultPixelType(InputImages); }
        }

        /// <summary>
        /// When true, 3D accessor input always goes through the base pipeline instead of in-memory
        /// proxies.
        /// </summary>
        public bool DisableSubblockProxy
        {
            get;
            set;
        }

        public static object Execute(object operation, object operand, params object[] inputs)
        {
            return Execute((Operation)operation, operand, inputs);
        }

        /// <summary>
        /// Wraps the typed output in an object so the general ref overload can replace it, then
        /// casts it back.
        /// </summary>
        public static object Execute(Operation operation, object operand, ref IImage outputImage, params object[] inputs)
        {
            object imageObject = outputImage;
            object result = Execute(operation, operand, ref imageObject, inputs);
            outputImage = (IImage)imageObject;
            return result;
        }

        /// <summary>
        /// Main dispatcher. It returns null when there are no inputs or output is null, so callers
        /// asking for a scalar must still pass a non-null placeholder.
        /// </summary>
        public static object Execute(Operation operation, object operand, ref object output, params object[] inputs)
        {
            if (inputs.Length < 1 || output == null)
            {
                return null;
            }

            var scalarArithmetic = new ScalarArithmetic();

            if (inputs[0] is ImageDocument || inputs[0] is ImageAccessor)
            {
                // Each input is cast to IImage, so an element that is not an IImage throws
                // InvalidCastException here.
                foreach (IImage input in inputs)
                {
                    scalarArithmetic.InputImages.Add(input);
                }

                // Scalar-only operations register no output image; every other operation writes
                // into the caller's output.
                switch (operation)
                {
                    case Operation.DotProduct:
                    case Operation.Statistics:
                    case Operation.PoissonLikelihood:
                    case Operation.GaussLikelihood:
                    case Operation.GDifferencePenalty:
                    case Operation.DPoissonL:
                    case Operation.DGaussL:
                    case Operation.DGDifferenceR:
                    case Operation.DGoodsRoughnessR:
                    case Operation.DTikhonovMillerR:
                    case Operation.PoissonProductionLikelihood:
                    case Operation.GaussProductionLikelihood:
                    case Operation.PoissonProductionLikelihoodDGradientHessian:
                    case Operation.GaussProductionLikelihoodDGradientHessian:
                    case Operation.DeltaGammaSquareNorm:
                    case Operation.DeltaGammaGNorm:
                    case Operation.DeltaGammaHhNorm:
                    case Operation.Norm:
                        break;
                    default:
                        scalarArithmetic.OutputImages.Add((IImage)output);
                        break;
                }
            }
            else if (inputs[0] is Image2d)
            {
                // Image2d inputs skip the pipeline entirely and run synchronously on a single
                // ScalarArithmetic2d instance.
                var scalarArithmetic2d = new ScalarArithmetic2d
                {
                    Operation = operation,
                    ScalarOperand = operand,
                };

                var inputs2d = new Image2d[inputs.Length];
                for (int i = 0; i < inputs.Length; i++)
                {
                    inputs2d[i] = inputs[i] as Image2d;
                }

                switch (operation)
                {
                    case Operation.DotProduct:
                    case Operation.Statistics:
                    case Operation.PoissonLikelihood:
                    case Operation.GaussLikelihood:
                    case Operation.GDifferencePenalty:
                    case Operation.DPoissonL:
                    case Operation.DGaussL:
                    case Operation.DGDifferenceR:
                    case Operation.DGoodsRoughnessR:
                    case Operation.DTikhonovMillerR:
                    case Operation.PoissonProductionLikelihood:
                    case Operation.GaussProductionLikelihood:
                    case Operation.PoissonProductionLikelihoodDGradientHessian:
                    case Operation.GaussProductionLikelihoodDGradientHessian:
                    case Operation.DeltaGammaSquareNorm:
                    case Operation.DeltaGammaGNorm:
                    case Operation.DeltaGammaHhNorm:
                    case Operation.Norm:
                        scalarArithmetic2d.Execute(inputs2d, null);
                        output = scalarArithmetic2d.ScalarResult;
                        // For Norm, output receives the raw 2D result while the returned value is
                        // its square root.
                        return operation == Operation.Norm ? Math.Sqrt((double)output) : output;
                    default:
                        scalarArithmetic2d.Execute(inputs2d, new[] { output as Image2d });
                        return scalarArithmetic2d.ScalarResult;
                }
            }
            else
            {
                throw new NotImplementedException("Invalid input object");
            }

            // Operation is assigned before ScalarOperand because the operand setter chooses its
            // storage by the current operation.
            scalarArithmetic.CanProcessInplace = true;
            scalarArithmetic.operation = operation;
            scalarArithmetic.ScalarOperand = operand;
            scalarArithmetic.Execute();

            if (scalarArithmetic.LastError != null)
            {
                // Turns an error recorded during execution into an exception for the caller.
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(ScalarArithmetic), scalarArithmetic);
            }

            return scalarArithmetic.ScalarResult;
        }

        /// <summary>
        /// Creates a suitable output before calling the ref overload. Scalar operations get a boxed
        /// 0.0 placeholder so the null check there passes. Image outputs get a new document, a
        /// standalone accessor, or an Image2d of the input's size and border, all in the derived
        /// result pixel type.
        /// </summary>
        public static object Execute(Operation operation, object operand, params object[] inputs)
        {
            object output = null;

            PixelType resultPixelType = GetOptimalResultPixelType(inputs);

            switch (operation)
            {
                case Operation.DotProduct:
                case Operation.Statistics:
                case Operation.PoissonLikelihood:
                case Operation.GaussLikelihood:
                case Operation.GDifferencePenalty:
                case Operation.DPoissonL:
                case Operation.DGaussL:
                case Operation.DGDifferenceR:
                case Operation.DGoodsRoughnessR:
                case Operation.DTikhonovMillerR:
                case Operation.PoissonProductionLikelihood:
                case Operation.GaussProductionLikelihood:
                case Operation.PoissonProductionLikelihoodDGradientHessian:
                case Operation.GaussProductionLikelihoodDGradientHessian:
                case Operation.DeltaGammaSquareNorm:
                case Operation.DeltaGammaGNorm:
                case Operation.DeltaGammaHhNorm:
                case Operation.Norm:
                    output = (double)0;
                    break;
                default:
                    if (inputs[0] is ImageDocument)
                    {
                        output = new ImageDocument();
                    }
                    else if (inputs[0] is ImageAccessor)
                    {
                        output = ImageAccessor.CreateStandaloneInstance(inputs[0] as ImageAccessor, resultPixelType);
                    }
                    else if (inputs[0] is Image2d)
                    {
                        Image2d inputImage = inputs[0] as Image2d;
                        output = new Image2d(inputImage.Width, inputImage.Height, resultPixelType, inputImage.Border);
                    }
                    // If the first input is none of the three image types, output stays null and
                    // the ref overload returns null.
                    break;
            }

            var execRes = Execute(operation, operand, ref output, inputs);

            switch (operation)
            {
                case Operation.DotProduct:
                case Operation.Statistics:
                case Operation.PoissonLikelihood:
                case Operation.GaussLikelihood:
                case Operation.GDifferencePenalty:
                case Operation.DPoissonL:
                case Operation.DGaussL:
                case Operation.DGDifferenceR:
                case Operation.DGoodsRoughnessR:
                case Operation.DTikhonovMillerR:
                case Operation.PoissonProductionLikelihood:
                case Operation.GaussProductionLikelihood:
                case Operation.PoissonProductionLikelihoodDGradientHessian:
                case Operation.GaussProductionLikelihoodDGradientHessian:
                case Operation.DeltaGammaSquareNorm:
                case Operation.DeltaGammaGNorm:
                case Operation.DeltaGammaHhNorm:
                case Operation.Norm:
                    // Scalar operations return only the computed value.
                    return execRes;
                case Operation.ConstrainedDivisionMerit:
                case Operation.PeriaswamyProbability:
                    // These two operations return a pair: the scalar result first, the written
                    // output image second.
                    return new object[] { execRes, output };
                default:
                    return output;
            }
        }

        /// <summary>
        /// Input support is decided by the 2D implementation, which does the per-pixel work on
        /// every path.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new ScalarArithmetic2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Any color input makes the result color and any complex input makes it complex. For
        /// example, gray and complex inputs give Complex64Float, while color and complex inputs
        /// give Color192Float. Because of the else-if, a type reported as color is not also tested
        /// for complex. Unrecognised objects count as pixel type 0, and with no color or complex
        /// input the result is Gray32Float.
        /// </summary>
        private static PixelType GetOptimalResultPixelType(object[] inputs)
        {
            bool colorPixel = false;
            bool complexPixel = false;

            foreach (object input in inputs)
            {
                PixelType pixelType = PixelType.Gray8;

                if (input is ImageAccessor)
                {
                    pixelType = (input as ImageAccessor).PixelType;
                }
                else if (input is ImageDocument)
                {
                    pixelType = (input as ImageDocument).PixelType;
                }
                else if (input is Image2d)
                {
                    pixelType = (input as Image2d).PixelType;
                }
                if (PixelHelper.GetIsColor(pixelType))
                {
                    colorPixel = true;
                }
                else if (PixelHelper.IsComplex(pixelType))
                {
                    complexPixel = true;
                }
            }

            if (colorPixel && !complexPixel)
            {
                return PixelType.Bgr96Float;
            }
            if ((colorPixel && complexPixel))
            {
                return PixelType.Bgr192ComplexFloat;
            }
            if (!colorPixel && complexPixel)
            {
                return PixelType.Gray64ComplexFloat;
            }
            return PixelType.Gray32Float;
        }

        // Return the optimal result pixel type to be used for this object.
        private static PixelType GetOptimalResultPixelType(ObservableCollection<IImage> inputs)
        {
            bool colorPixel = false;
            bool complexPixel = false;

            foreach (object input in inputs)
            {
                PixelType pixelType = PixelType.Gray8;

                if (input is ImageAccessor)
                {
                    pixelType = (input as ImageAccessor).PixelType;
                }
                else if (input is ImageDocument)
                {
                    pixelType = (input as ImageDocument).PixelType;
                }
                else if (input is Image2d)
                {
                    pixelType = (input as Image2d).PixelType;
                }
                if (PixelHelper.GetIsColor(pixelType))
                {
                    colorPixel = true;
                }
                else if (PixelHelper.IsComplex(pixelType))
                {
                    complexPixel = true;
                }
            }

            if (colorPixel && !complexPixel)
            {
                return PixelType.Bgr96Float;
            }
            if ((colorPixel && complexPixel))
            {
                return PixelType.Bgr192ComplexFloat;
            }
            if (!colorPixel && complexPixel)
            {
                return PixelType.Gray64ComplexFloat;
            }
            return PixelType.Gray32Float;
        }

        /// <summary>
        /// Compares proxy memory needs with 85 percent of available memory. For example, inputs
        /// needing 2 GB and outputs 1 GB fit when 4 GB is available (3.4 GB usable), but not when
        /// 3.5 GB is available (2.975 GB usable). The additional byte arguments are added once to
        /// each side, not per pixel.
        /// </summary>
        private bool CanRunProxy(ImageAccessor[] inputAccessorArray, ImageAccessor[] outputAccessorArray, int additionalInputPixelBytes = 0, int additionalOutputPixelBytes = 0)
        {
            double requiredInputMem = inputAccessorArray.RequiredProxyMemoryUsage() + additionalInputPixelBytes;
            double requiredOutputMem = outputAccessorArray.RequiredProxyMemoryUsage() + additionalOutputPixelBytes;

            double requiredProxyMem = requiredInputMem + requiredOutputMem;
            double freeMemory = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory * 0.85;

            if (freeMemory <= requiredProxyMem)
            {
                return false;
            }

            return true;
        }

        private void InternalExecute3dAccessor(ImageAccessor[] inputAccessorArray, ImageAccessor[] outputAccessorArray)
        {
            // Falls back to the base pipeline when proxies are disabled or memory is too tight.
            if (DisableSubblockProxy || !CanRunProxy(inputAccessorArray, outputAccessorArray))
            {
                base.ExecuteImageAccessor3dArray(inputAccessorArray, outputAccessorArray);
                return;
            }

            Image3d[] srcProxies = null;
            Image3d[] dstProxies = null;

            try
            {
                srcProxies = inputAccessorArray.CreateProxy(false, ImageDimension.Dimension3d);
                dstProxies = outputAccessorArray.CreateProxy(true, ImageDimension.Dimension3d);
            }
            catch
            {
                // If proxy creation throws, the whole volume is processed through the base path
                // instead, and the proxy variables are nulled so the proxy branch below is
                // skipped.
                if (srcProxies != null)
                {
                    srcProxies.DisposeAll();
                }
                inputAccessorArray.EnableSwap(true);
                outputAccessorArray.EnableSwap(true);
                base.ExecuteImageAccessor3dArray(inputAccessorArray, outputAccessorArray);
                dstProxies = null;
                srcProxies = null;
            }

            if (srcProxies != null)
            {
                int origThreadCount = MaxThreadCount;
                try
                {
                    // parallelization would not help, if each tile or each thread copies a 3D block from each accessor...
                    MaxThreadCount = 1;

                    // One block spans the full width, height and depth of the first input proxy.
                    BlockContext blockContext = new BlockContext(new Int32Box(0, 0, 0, srcProxies[0].Width, srcProxies[0].Height, srcProxies[0].Depth));

                    // With MaxThreadCount now 1, Execute3d splits the depth over all processor
                    // cores.
                    Execute3d(srcProxies, dstProxies, blockContext);
                }
                finally
                {
                    // Swap is re-enabled on every accessor, and the thread count restored, whether
                    // or not processing succeeded.
                    inputAccessorArray.EnableSwap(true);
                    outputAccessorArray.EnableSwap(true);
                    MaxThreadCount = origThreadCount;

                    // The proxies are disposed only after processing has completed or failed.
                    srcProxies.DisposeAll();
                    dstProxies.DisposeAll();
                }
            }
        }

        /// <summary>
        /// Runs before each execution, so results from a previous run do not carry over into the
        /// real, statistics or derivative accumulators.
        /// </summary>
        protected override void PreExecuteCoreOverride()
        {
            CanProcessInplace = true;
            TileMode = Image2dTileMode.RowChunks;
            BlockMode = Image3dTileMode.RowBlocks;
            base.PreExecuteCoreOverride();

            singleScalarResult = 0.0;
            singleScalarComplexResult = default(Gray64ComplexFloatPixel);

            statisticsResult = new Statistics();

            switch (operation)
            {
                case Operation.DPoissonL:
                case Operation.DGaussL:
                case Operation.DGDifferenceR:
                case Operation.DGoodsRoughnessR:
                case Operation.DTikhonovMillerR:
                case Operation.PoissonProductionLikelihoodDGradientHessian:
                case Operation.GaussProductionLikelihoodDGradientHessian:
                case Operation.DeltaGammaSquareNorm:
                case Operation.DeltaGammaGNorm:
                case Operation.DeltaGammaHhNorm:
                    // The two-element accumulator exists only for derivative operations, which are
                    // the only ones that index it in Execute2d.
                    multiScalarResult = new double[2];
                    break;
            }
        }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            if (referenceImage is ImageDocument)
            {
                SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

                var inputDocument = referenceImage as ImageDocument;
                var outputDocument = outputImage as ImageDocument;

                // The output document takes the input's full bounds, with the derived result pixel
                // type.
                outputDocument.InitializeFrom(inputDocument, ResultPixelType, inputDocument.Bounds, false);
            }
            else
            {
                base.InitializeOutputImageOverride(referenceImage, outputImage);
            }
        }

        protected override void PreExecuteOverride()
        {
            // Z-stack input is processed in 3D mode, which routes accessors through
            // ExecuteImageAccessor3dArray; all other input is processed per plane in 2D.
            ProcessingDimension = (InputImages[0].Bounds.IsZStack ? ImageDimension.Dimension3d : ImageDimension.Dimension2d);
            base.PreExecuteOverride();
        }

        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            InternalExecute3dAccessor(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Called once per tile or plane, possibly concurrently. It computes a partial result with
        /// a fresh ScalarArithmetic2d and then folds it into the shared accumulators.
        /// </summary>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            var scalarArithmetic2d = new ScalarArithmetic2d
            {
                Operation = operation,
                ScalarOperand = ScalarOperand,
                // no nesting & ensure signals/status requests evaluate correctly during processing
                ExecuteSite = ExecuteSite,
            };

            scalarArithmetic2d.Execute(inputs2d, outputs2d);
            // Detaches the shared site from the finished 2D instance.
            scalarArithmetic2d.ExecuteSite = null;

            lock (lockObject)
            {
                switch (operation)
                {
                    case Operation.DotProduct:
                        if (scalarArithmetic2d.ScalarResult is double)
                        {
                            // Real dot-product parts are summed: tiles giving 3.0 and 4.5 add up
                            // to 7.5.
                            singleScalarResult += (double)scalarArithmetic2d.ScalarResult;
                        }
                        else if (scalarArithmetic2d.ScalarResult is Gray64ComplexFloatPixel)
                        {
                            singleScalarComplexResult += (Gray64ComplexFloatPixel)scalarArithmetic2d.ScalarResult;
                        }
                        break;
                    case Operation.ConstrainedDivisionMerit:
                    case Operation.PoissonLikelihood:
                    case Operation.GaussLikelihood:
                    case Operation.PoissonProductionLikelihood:
                    case Operation.GaussProductionLikelihood:
                    case Operation.GDifferencePenalty:
                    case Operation.Norm:
                        singleScalarResult += (double)scalarArithmetic2d.ScalarResult;
                        break;
                    case Operation.PeriaswamyProbability:
                        // Keeps the largest partial value, so tiles giving 0.2, 0.7 and 0.4 leave
                        // 0.7.
                        singleScalarResult = singleScalarResult < (double)scalarArithmetic2d.ScalarResult ? (double)scalarArithmetic2d.ScalarResult : singleScalarResult;
                        break;
                    case Operation.Statistics:
                        // Statistics from every tile are merged into one result. A result that is
                        // not a Statistics array is ignored.
                        if (scalarArithmetic2d.ScalarResult != null && scalarArithmetic2d.ScalarResult is Statistics[])
                        {
                            foreach (var stats in scalarArithmetic2d.ScalarResult as Statistics[])
                            {
                                statisticsResult.Merge(stats);
                            }
                        }
                        break;
                    case Operation.DPoissonL:
                    case Operation.DGaussL:
                    case Operation.DTikhonovMillerR:
                    case Operation.PoissonProductionLikelihoodDGradientHessian:
                    case Operation.GaussProductionLikelihoodDGradientHessian:
                    case Operation.DeltaGammaSquareNorm:
                    case Operation.DeltaGammaGNorm:
                    case Operation.DeltaGammaHhNorm:
                    case Operation.DGoodsRoughnessR:
                    case Operation.DGDifferenceR:
                        // Both derivative components are summed separately across tiles.
                        multiScalarResult[0] += ((double[])scalarArithmetic2d.ScalarResult)[0];
                        multiScalarResult[1] += ((double[])scalarArithmetic2d.ScalarResult)[1];
                        break;
                }
            }
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // When MaxThreadCount is 1, as the proxy path sets it, the depth is split into one
            // stratum per processor core; otherwise one stratum covers the whole depth.
            int threadCountToUse = (MaxThreadCount > 1 ? 1 : Environment.ProcessorCount);
            int stratumSize = (inputs3d[0].Depth / threadCountToUse);
            Parallel.For(0, threadCountToUse, delegate (int j, ParallelLoopState loopState)
            {
                int begin = j * stratumSize;
                // The last stratum also takes the remainder. With depth 10 and 4 strata
                // (stratumSize 2), the ranges are 0–2, 2–4, 4–6 and 6–10. When the depth is
                // smaller than the stratum count, stratumSize is 0 and the last stratum processes
                // every plane.
                int end = (j == (threadCountToUse - 1)) ? inputs3d[0].Depth : (begin + stratumSize);

                for (int z = begin; z < end; z++)
                {
                    // On cancellation this stratum stops, and Break keeps iterations with higher
                    // indices from starting.
                    if (ExecuteSite.CancellationPending) { loopState.Break(); return; }
                    Image2d[] inputs2d = inputs3d.GetImage2dArray(z);
                    Image2d[] outputs2d = outputs3d.GetImage2dArray(z);
                    Execute2d(inputs2d, outputs2d, blockContext.GetTileContext());
                }
            });
        }

        private Operation operation = 0;
        private double singleScalarOperand = 0.0;
        private double singleScalarResult = 0;
        /// <summary>
        /// Starts as the default pixel value and is only added to by complex dot-product tiles.
        /// </summary>
        private Gray64ComplexFloatPixel singleScalarComplexResult;
        /// <summary>
        /// Stays null until PreExecuteCoreOverride allocates it for a derivative operation.
        /// </summary>
        private double[] multiScalarResult = null;
        private object scalarOperand;
        private Statistics statisticsResult = new Statistics();
    }
}
