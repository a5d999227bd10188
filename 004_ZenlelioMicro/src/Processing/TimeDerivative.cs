/*
 * Computes a first or second order derivative over time by convolving each pixel's time series
 * with a three-tap kernel, run through a TimeConvolution3d primitive. The three parameters live as
 * boxed values in one object array, indexed by property name through GetDataIndex. The constructor
 * registers their list and range metadata. Inputs need at least three time frames: a class-level
 * data check tests the whole document, and PreExecute3d tests each block before the primitive
 * adapts the block context. GetPrimitive chooses the kernel from the order and passes the
 * smoothing and normalization settings on.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
    [Function("TimeDerivative", "Performs an unweighted gliding average over time.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata,
        RequiredImageDimensions = Dimensions.T,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32,
        CanProcessMultiBlockImages = false,
        CanProcessRois = false
        )]
    public class TimeDerivative : TimelapseFunctionBase
    {
        /// <summary>
        /// Registered once per type, this check rejects any input document with fewer than 3 time
        /// frames, matching the three taps of both kernels.
        /// </summary>
        static TimeDerivative()
        {
            var check = DataCheck.GetClassChecks(typeof(TimeDerivative));
            check.AddInputCheck((index, document) => document.Bounds.SizeT >= 3,
                (name, indexed, document) => ProcessingExceptionHelper.WrongInputSize(name, ImageDimension.T, document.Bounds.SizeT, ">= 3"));
        }

        private const string OrderOfDerivativeName = "OrderOfDerivative";
        private const string InputSmoothingIterationsName = "InputSmoothingIterations";
        private const string NormalizationName = "Normalization";
        const int MinOrderOfDerivative = 1;
        const int MaxOrderOfDerivative = 2;
        private const int DefaultOrderOfDerivative = 1;

        const int MinInputSmoothingIterations = 0;
        const int MaxInputSmoothingIterations = 50;
        const int InputSmoothingIterationsStep = 1;
        private const int DefaultInputSmoothingIterations = 0;

        private const NormalizeMode DefaultNormalization = NormalizeMode.Clip;

        /// <summary>
        /// Holds order, smoothing iterations and normalization at indices 0, 1 and 2, as mapped by
        /// GetDataIndex; the getters unbox by casting, so each slot must keep its exact type.
        /// </summary>
        private readonly object[] data = new object[] { DefaultOrderOfDerivative, DefaultInputSmoothingIterations, DefaultNormalization };

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeDerivative"/> class.
        /// </summary>
        public TimeDerivative()
        {
            // Only orders 1 and 2 are offered, matching the setter's range and the two cases in
            // GetPrimitive.
            var derivatives = new MetadataListItemCollection
                                          {
                                              new MetadataListItem(1, "First", "TimeDerivative_FirstOrder"),
                                              new MetadataListItem(2, "Second", "TimeDerivative_SecondOrder")
                                          };
            var normalizations = new MetadataListItemCollection
                                          {
                                              MetadataListItem.ForEnum(NormalizeMode.Clip, NormalizationName),
                                              MetadataListItem.ForEnum(NormalizeMode.Absolute, NormalizationName)
                                          };

            // Smoothing iterations range from 0 to 50, with a small step of 1 and a large step of
            // 10; normalization offers just Clip and Absolute, defaulting to Clip.
            var properties = new FunctionPropertyMetadata[] {
                new ImageProcessingFunctionPropertyMetadata(OrderOfDerivativeName, derivatives, DefaultOrderOfDerivative),
                new ImageProcessingFunctionPropertyMetadata(InputSmoothingIterationsName, "TimeDerivative_InputSmoothingIterations", new RangeMetadata(MinInputSmoothingIterations, MaxInputSmoothingIterations, InputSmoothingIterationsStep, 10), DefaultInputSmoothingIterations),
                new FunctionPropertyMetadata(NormalizationName, normalizations, NormalizeMode.Clip)
                };

            foreach (var property in properties)
                Metadata.Add(property);
        }

        /// <summary>
        /// Gets or sets the order of derivative.
        /// </summary>
        /// <value>The order of derivative.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int OrderOfDerivative
        {
            get
            {
                return (int)GetValue(OrderOfDerivativeName);
            }
            set
            {
                // Values outside 1 to 2 are rejected here, so GetPrimitive only meets the orders
                // it has kernels for.
                if (value < MinOrderOfDerivative || value > MaxOrderOfDerivative)
                    throw new ArgumentOutOfRangeException("value");

                SetValue(OrderOfDerivativeName, value);
            }
        }

        /// <summary>
        /// Gets or sets the input smoothing iterations.
        /// </summary>
        /// <value>The input smoothing iterations.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int InputSmoothingIterations
        {
            get
            {
                return (int)GetValue(InputSmoothingIterationsName);
            }
            set
            {
                if (value < MinInputSmoothingIterations || value > MaxInputSmoothingIterations)
                    throw new ArgumentOutOfRangeException("value");

                SetValue(InputSmoothingIterationsName, value);
            }
        }

        /// <summary>
        /// Gets or sets the normalization.
        /// </summary>
        /// <value>The normalization.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                return (NormalizeMode)GetValue(NormalizationName);
            }
            set
            {
                // Only the two modes listed in the constructor's metadata are accepted; any other
                // enum value throws.
                if (value != NormalizeMode.Clip && value != NormalizeMode.Absolute)
                    throw new ArgumentException("Normalize must be either Clip or Absolute.", "value");

                SetValue(NormalizationName, value);
            }
        }

        /// <summary>
        /// Executes the time derivative function on an image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="orderOfDerivative">The order of derivative.</param>
        /// <param name="inputSmoothingIterations">The input smoothing iterations.</param>
        /// <param name="normalization">The normalization.</param>
        public static void Execute(IImage input, IImage output, int orderOfDerivative, int inputSmoothingIterations,
            NormalizeMode normalization)
        {
            // The setters validate each argument while the instance is built, so an out-of-range
            // value throws before any processing; a fault during the run is rethrown afterwards.
            var function = new TimeDerivative
                {
                    Input = input,
                    Output = output,
                    InputSmoothingIterations = inputSmoothingIterations,
                    OrderOfDerivative = orderOfDerivative,
                    Normalization = normalization,
                };
            function.Execute();
            ProcessingExceptionHelper.ThrowIfFaulted(typeof(TimeDerivative), function);
        }

        /// <summary>
        /// Pre-executes the 3d.
        /// </summary>
        /// <param name="blockContext">The block context.</param>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);

            int inputCount = blockContext.InputBox.Depth;
            // Checked per block too, because a block's depth can be smaller than the document's
            // time size checked by the class-level check.
            if (inputCount < 3)
                throw ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.T, inputCount, ">= 3");

            GetPrimitive().TransformBlockContext(blockContext);
        }

        /// <summary>
        /// Returns the specific timelapse primitive.
        /// </summary>
        /// <returns></returns>
        protected override TimelapsePrimitive GetPrimitive()
        {
            float[] convolutionKernel;
            switch (OrderOfDerivative)
            {
                // The middle weight is 0, so the result is the difference of the outer frames; for
                // frames 10, 14, 20 its magnitude is 10.
                case 1:
                    convolutionKernel = new[]{-1.0f, 0.0f, 1.0f};
                    break;
                // A symmetric second difference: frames 10, 14, 20 give 10 - 28 + 20 = 2, and a
                // linear ramp gives 0.
                case 2:
                    convolutionKernel = new[]{1.0f, -2.0f, 1.0f};
                    break;
                default:
                    // Guards any stored order other than 1 or 2.
                    throw ProcessingExceptionHelper.UnsupportedParameterValue(Name, OrderOfDerivativeName, OrderOfDerivative);
            }

            // A new primitive is built on each call, so smoothing and normalization always reflect
            // the current settings.
            return new TimeConvolution3d(convolutionKernel)
                    {
                        InputSmoothingIterations = InputSmoothingIterations,
                        NormalizationMode = Normalization
                    };
        }

        #region private members

        /// <summary>
        /// The switch matches the name constants, so any other name throws ArgumentException
        /// instead of reaching the array.
        /// </summary>
        private static int GetDataIndex(string name)
        {
            switch (name)
            {
                case OrderOfDerivativeName:
                    return 0;
                case InputSmoothingIterationsName:
                    return 1;
                case NormalizationName:
                    return 2;
                default:
                    throw new ArgumentException("Illegal value.", "name");
            }
        }

        private object GetValue(string name)
        {
            return data[GetDataIndex(name)];
        }

        private void SetValue(string name, object value)
        {
            int dataIndex = GetDataIndex(name);
            // Equals compares the boxed values, so storing the value already held leaves the slot
            // unchanged.
            if (!Equals(data[dataIndex], value))
            {
                data[dataIndex] = value;
            }
        }
        #endregion

    }
}
