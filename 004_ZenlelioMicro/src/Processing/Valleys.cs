/*
 * Finds grey-level valleys in three stages per 2D plane, run through a composer that exists only
 * during ExecuteCore. First the input is smoothed with a second-order IIR filter of width Sigma
 * into an 8-bit buffer. Next the valley pass runs Valleys2d over every tile, writing a 16-bit
 * result into the output and a contour image into a temporary buffer, and it keeps the
 * largest gradient per pixel plane in curvMax. Finally the threshold pass runs ContourThreshold2d
 * on the contour and valley images, with a cut-off of curvMax times the Threshold fraction,
 * writing back into the output. The pass field tells Execute2d which stage to run.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Valleys", "Classic Haralick algorithm to detect grey level valleys and their compass direction.")]
    public class Valleys : ImageProcessingFunction1In1Out, IDynamicMetadata
    {
        #region Nested type: Pass

        /// <summary>
        /// Set by ExecuteImageAccessor2d just before each composer call, so the shared Execute2d
        /// knows which stage it is serving.
        /// </summary>
        private enum Pass
        {
            Valleys, Threshold
        }

        #endregion

        #region Fields

        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// The largest gradient seen so far for each pixel plane. It is filled during the valley
        /// pass and read by the threshold pass, so every valley tile must finish before
        /// thresholding starts.
        /// </summary>
        private float[] curvMax;
        private Pass pass;
        private double globalWeights;

        #endregion

        #region Constructors

        public Valleys()
        {
            // Hidden by default; UpdateMetadata shows it only when the input is tiled.
            Metadata.Add(new FunctionPropertyMetadata("ProcessTiles", null, false, ShowAllMode.ShowNever));
            Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0, 100, 0.01), 1.8, ShowAllMode.ShowAlways));
            // A fraction from 0 to 1 of the per-plane maximum gradient, not an absolute grey
            // value.
            Metadata.Add(new FunctionPropertyMetadata("Threshold", new RangeMetadata(0, 1, 0.01), 0.0, ShowAllMode.ShowAlways));

            ProcessTiles = Metadata["ProcessTiles"].GetDefaultValue<bool>();
            Sigma = Metadata["Sigma"].GetDefaultValue<double>();
            Threshold = Metadata["Threshold"].GetDefaultValue<double>();
            

            Metadata["ProcessTiles"].Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Execution - FunctionParameter

        [FunctionProperty]
        public double Sigma { get; set; }

        [FunctionProperty]
        public double Threshold { get; set; }

        [FunctionProperty]
        public bool ProcessTiles
        {
            // A second view of the split mode: true means a channel split and false means no
            // split, so setting one changes the other.
            get { return ImageAccessorSplitMode == ImageSubsetSplitMode.Channel; }
            set { ImageAccessorSplitMode = value ? ImageSubsetSplitMode.Channel : ImageSubsetSplitMode.None; }
        }

        public void UpdateMetadata()
        {
            var input = Input as ImageDocument;
            if (input != null && input.Bounds.IsTiles)
            {
                Metadata["ProcessTiles"].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata["ProcessTiles"].Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Defers to a fresh Valleys2d, so the pixel types accepted and the border size always
            // match the primitive that does the work.
            return new Valleys2d().SupportsInputPixelType(pixelType);
        }

        public override ProgressInfo GetProgressInfo()
        {
            return composer != null ? composer.GetProgressInfo(base.GetProgressInfo()) : base.GetProgressInfo();
        }

        #region Execution

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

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

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // When a ROI is set, the channel split is ignored and the image is processed as a
            // whole.
            var splitMode = RoiBounds != null ? ImageSubsetSplitMode.None : ImageAccessorSplitMode;

            // With TotalLoopCount 2 and no split, each accessor gets 1/2 of the progress; with a
            // channel split over SizeM 3 it gets 1/6.
            globalWeights = 1.0 / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.Channel ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);

            inputImageAccessorCollection.ExecuteImageAccessorCollection(outputImageAccessorCollection, base.ExecuteImageAccessorArray);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The output is 16-bit, with three components when the reference image is
            // colour.
            var pixelType = referenceImageDocument.PixelType.GetIsColor() ? PixelType.Bgr48 : PixelType.Gray16;

            if (ImageAccessorSplitMode == ImageSubsetSplitMode.None)
            {
                // Without a split, the bounds are copied with ValidM cleared before the output is
                // initialized from them.
                var bounds = referenceImageDocument.Bounds.Clone();
                bounds.ValidM = false;
                outputImageDocument.Initialize(pixelType, bounds);
            }
            else
            {
                outputImageDocument.InitializeFrom(referenceImageDocument, pixelType, referenceImageDocument.Bounds, false);
            }

            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());

            // graph/diagramm in ui
            outputImageDocument.Metadata.DisplaySetting.ResetDataMapping(0, 1);

            // A warning is logged only when a clearing ROI exterior is set, the pixel type changes
            // and the ROI does not cover the whole output.
            if (RoiBounds != null && RoiExterior == RoiExterior.Clear && referenceImageDocument.PixelType != pixelType)
            {
                var targetBounds = outputImageDocument.Bounds.Clone();
                targetBounds.Intersect(RoiBounds);
                if (!targetBounds.Matches(outputImageDocument.Bounds))
                {
                    var formatString = Localizer.Instance.GetString("RoiExteriorWarning_InvalidRoiExteriorText", "ROI exterior cannot be established.");
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, formatString));
                }
            }
        }

        protected override Image2dBorder GetBorder2d()
        {
            return new Valleys2d().GetBorder2d();
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Progress is divided equally among the three stages: smoothing, the valley pass and
            // the threshold pass.
            var weights = globalWeights / (3.0);

            // The smoothed image and the contour buffer are 8-bit, with three components for
            // colour input.
            var pixelType = inputImageAccessor.PixelType.GetIsColor() ? PixelType.Bgr24 : PixelType.Gray8;

            var imageAccessor = ImageAccessor.CreateStandaloneInstance(inputImageAccessor.Bounds, pixelType);
            var contour = ImageAccessor.CreateStandaloneInstance(inputImageAccessor.Bounds, pixelType);

            // A new array for each accessor, so maxima from one accessor never carry into the
            // next; it holds three slots for colour and two otherwise.
            curvMax = pixelType.GetIsColor() ? new float[3] : new float[2];

            var smoothingFilter = new IIRFilter
                                      {
                                          ImageAccessorSplitMode = ImageAccessorSplitMode,
                                          Sigma = Sigma,
                                          Input = inputImageAccessor,
                                          Output = imageAccessor,
                                          FilterType = IirFilterType.SmoothOrder2,
                                          Name = "SmoothingFilter".LocalizeFunctionName()
                                      };

            composer.ExecuteSubFunction(smoothingFilter, weights);

            pass = Pass.Valleys;
            // TileMode is set to Interpolate before the valley pass runs.
            TileMode = Image2dTileMode.Interpolate;

            // The valley result goes straight into the final output, and the contour goes into the
            // temporary buffer.
            composer.ExecuteImageAccessor2dArray(new[] { imageAccessor }, new[] { outputImageAccessor, contour }, weights);

            pass = Pass.Threshold;

            // The threshold pass reads the contour and the valley result and overwrites the output
            // with the thresholded valleys.
            composer.ExecuteImageAccessor2dArray(new[] { contour, outputImageAccessor }, new[] { outputImageAccessor }, weights);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // A negative PixelPlane is clamped to 0, so it still indexes the first slot of
            // curvMax.
            var pixelPlane = Math.Max(inputs2d[0].PixelPlane, 0);

            switch (pass)
            {
                case Pass.Valleys:

                    var function = new Valleys2d();

                    outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray16);
                    outputs2d[1].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray8);

                    function.MaxGradient = curvMax[pixelPlane];
                    function.ExecuteSite = ExecuteSite;
                    function.Execute(inputs2d[0], outputs2d[0], outputs2d[1]);
                    function.ExecuteSite = null;

                    curvMax[pixelPlane] = Math.Max(curvMax[pixelPlane], function.MaxGradient);

                    break;
                case Pass.Threshold:

                    var thershold = new ContourThreshold2d();
                    outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray16);

                    // For example, with curvMax 40 and Threshold 0.25 the cut-off is 10; with the
                    // default Threshold of 0 it is 0.
                    thershold.Threshold = curvMax[pixelPlane] * Threshold;
                    thershold.ExecuteSite = ExecuteSite;
                    thershold.Execute(inputs2d[0], inputs2d[1], outputs2d[0]);
                    thershold.ExecuteSite = null;

                    break;
            }
        }

        #endregion
    }
}
