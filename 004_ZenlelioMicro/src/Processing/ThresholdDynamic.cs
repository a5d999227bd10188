/*
 * Segments adaptively by comparing each plane against a smoothed copy of itself. For every 2D
 * plane, a colour input is first converted to a single-component image. The plane is then smoothed
 * with a square lowpass kernel into a buffer of its own pixel type, and the inherited threshold step
 * receives that plane and the smoothed plane together. Execute2d subtracts the two into the
 * smoothed plane, and the base class then applies Threshold to that difference, which is stored as
 * the high threshold of all three channels. A composer that exists only during ExecuteCore runs these
 * steps and spreads progress across them.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("ThresholdDynamic", "Performs an adaptive gray level segmentation.")]
    public sealed class ThresholdDynamic : ThresholdBase
    {
        #region Fields

        /// <summary>
        /// The sub-function instances are reused for every plane; their Input, Output and settings
        /// are reassigned on each call.
        /// </summary>
        private readonly Lowpass lowpass = new Lowpass();

        private readonly ChangePixelType changePixelType = new ChangePixelType();

        /// <summary>
        /// Set only while ExecuteCore runs and null otherwise, which is why GetProgressInfo checks
        /// it before delegating.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// Set when the input changes and cleared once the slider range has been adapted, or after
        /// loading from XML so that stored settings are kept.
        /// </summary>
        private bool allowThresholdSliderUpdate;
        /// <summary>
        /// The share of total progress for one accessor of the collection; it is split further
        /// among the steps per plane.
        /// </summary>
        private double globalWeights;

        #endregion

        #region Constructors

        public ThresholdDynamic()
        {
            // adding properties
            Metadata.Add(new FunctionPropertyMetadata("KernelSize", new RangeMetadata(1, 255, 2), 3, ShowAllMode.ShowAlways));
            // -255..255 is only the starting range; UpdateThresholdDynamicUi widens or narrows it
            // to fit the input pixel type.
            Metadata.Add(new FunctionPropertyMetadata("Threshold", new RangeMetadata(-255, 255)));

            KernelSize = Metadata["KernelSize"].GetDefaultValue<int>();
            Threshold = Metadata["Threshold"].GetDefaultValue<double>();

            TileMode = Image2dTileMode.Interpolate;
            UseTiling = true;

            // The low thresholds start unbounded and are only moved to the bottom of the slider
            // range once an input is known.
            ThresholdLowB = double.NegativeInfinity;
            ThresholdLowG = double.NegativeInfinity;
            ThresholdLowR = double.NegativeInfinity;
        }

        #endregion

        #region Function-Properties

        [ScalesWith(ImageDimension.X | ImageDimension.Y)]
        [FunctionProperty]
        public int KernelSize { get; set; }

        [FunctionProperty]
        public double Threshold
        {
            // Reads only the blue high threshold; the setter keeps all three equal, so that one
            // value stands for every channel.
            get { return ThresholdHighB; }
            set
            {
                ThresholdHighB = value;
                ThresholdHighG = value;
                ThresholdHighR = value;
            }
        }

        #endregion

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            UpdateThresholdDynamicUi();
        }

        public override ProgressInfo GetProgressInfo()
        {
            return composer != null ? composer.GetProgressInfo(base.GetProgressInfo()) : base.GetProgressInfo();
        }

        #region Execution

        #region Parameter

        protected override void OnInputChanged()
        {
            allowThresholdSliderUpdate = true;
            base.OnInputChanged();
        }

        #endregion

        protected override void ExecuteCore()
        {
            composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
            }
        }

        /// <summary>
        /// Forces no splitting here; ExecuteImageAccessorArray splits by ImageAccessorSplitMode
        /// itself, so the weight can account for the split.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            var splitMode = ImageAccessorSplitMode;

            // For example, with TotalLoopCount 4 and a channel split over SizeM 3, each part gets
            // 1/(4*3) = 1/12 of the progress; without a channel split each part gets 1/4.
            globalWeights = 1.0 / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.Channel ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);

            inputImageAccessorCollection.ExecuteImageAccessorCollection(outputImageAccessorCollection, base.ExecuteImageAccessorArray);
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            var resources = new List<IDisposable>();

            try
            {
                // The weight is halved for the two steps on grey input (lowpass and threshold) and
                // divided by 1.5 more for colour input, which adds the conversion. With
                // globalWeights 0.24, that gives 0.12 per step for grey and 0.08 per step for
                // colour, and both add up to 0.24.
                var weight = globalWeights / 2;

                var input = inputImageAccessorArray[0];

                var inputPixelType = input.PixelType;

                if (inputPixelType.GetIsColor())
                {
                    weight /= 1.5;

                    var componentPixelType = inputPixelType.GetComponentPixelType();
                    if (inputPixelType.IsComplex())
                    {
                        // For complex colour input, the component type is replaced by 32-bit float
                        // grey.
                        componentPixelType = PixelType.Gray32Float;
                    }

                    changePixelType.Input = input;
                    var grayScale = ImageAccessor.CreateStandaloneInstance(input.Bounds, componentPixelType);

                    // The temporary blocks are collected so that the finally block disposes them
                    // even if a sub-function throws.
                    resources.AddRange(grayScale.GetAllSubBlocks());

                    changePixelType.Output = grayScale;
                    changePixelType.PixelType = componentPixelType;
                    changePixelType.ImageAccessorSplitMode = ImageAccessorSplitMode;

                    composer.ExecuteSubFunction(changePixelType, weight);

                    lowpass.Input = changePixelType.Output;
                }
                else
                {
                    lowpass.Input = input;
                }

                // The smoothed image takes the pixel type of the plane it smooths, so it keeps that
                // range and the subtraction below reads both planes alike.
                var output = ImageAccessor.CreateStandaloneInstance(input.Bounds, lowpass.Input.PixelType);

                resources.AddRange(output.GetAllSubBlocks());

                lowpass.Output = output;
                lowpass.KernelSizeX = KernelSize;
                lowpass.KernelSizeY = KernelSize;
                lowpass.Dimension3rd = ThirdProcessingDimension.None;
                lowpass.ImageAccessorSplitMode = ImageAccessorSplitMode;

                composer.ExecuteSubFunction(lowpass, weight);

                // The base step receives two inputs, which arrive in Execute2d as inputs2d[0]
                // (the plane that was smoothed, the converted one for colour input) and
                // inputs2d[1] (smoothed).
                composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { (ImageAccessor)lowpass.Input, output }, outputImageAccessorArray, weight);
            }
            finally
            {
                resources.DisposeAll();
            }
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Combines the original and smoothed planes by subtraction, writing into the smoothed
            // plane in place, so the base threshold acts on the local difference and not on raw
            // grey values.
            new DyadicArithmetic2d(inputs2d[1], inputs2d[0], inputs2d[1]) { Operation = DyadicArithmeticMode.Subtraction }.Execute();

            // The threshold tests its first plane and writes the second's values, so the
            // difference goes first and the original second.
            base.Execute2d(new[] { inputs2d[1], inputs2d[0] }, outputs2d, tileContext);
        }

        #endregion

        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // Clearing the flag after loading stops the next metadata update from overwriting the
            // stored slider range and low thresholds.
            allowThresholdSliderUpdate = false;
        }

        private void UpdateThresholdDynamicUi()
        {
            var input = Input as ImageDocument;
            if (input != null && allowThresholdSliderUpdate)
            {
                // For integer types the slider spans -max..max in steps of 1; if GetMaxValue
                // returns 255, the range is -255..255.
                var maxValue = (float)input.PixelType.GetMaxValue();
                var min = -maxValue;
                if (input.PixelType.GetIsInteger())
                {
                    SetSlider("Threshold", -maxValue, -min, 1);
                }
                else
                {
                    // For float types the real data range is used. With min -3 and max 2, the
                    // larger magnitude is 3, so the slider spans -3..3 in steps of 0.1.
                    GetMinMax(input, out min, out maxValue);
                    maxValue = Math.Max(Math.Abs(maxValue), Math.Abs(min));
                    min = -maxValue;
                    SetSlider("Threshold", -maxValue, -min, 0.1);
                }

                // The low thresholds move to the bottom of the slider range, replacing the
                // negative infinity set in the constructor.
                ThresholdLowB = -maxValue;
                ThresholdLowG = -maxValue;
                ThresholdLowR = -maxValue;

                allowThresholdSliderUpdate = false;
            }
        }

        private void SetSlider(string item, double setValLow, double setValHigh, double setChange)
        {
            // The range metadata object is changed in place, so the property's range in Metadata
            // picks up the new bounds directly.
            var range = Metadata.GetValueMetadata<RangeMetadata>(item);
            range.Maximum = setValHigh;
            range.Minimum = setValLow;
            range.SmallChange = setChange;

        }
    }
}
