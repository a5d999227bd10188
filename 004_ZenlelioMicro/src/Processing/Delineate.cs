/*
 * Sharpens edges one colour component at a time. Each component is dilated and eroded with a
 * square element of Size steps. DelineateCombiner then builds the output from the original,
 * dilated and eroded images using Threshold. Colour input is split into component images with
 * SplitRgb, processed one by one, and joined again with CombineRgb; grey input goes straight
 * through. ExecuteCore creates the sub-functions and a FunctionComposer, copies the region of
 * interest to them and clears them all afterwards, and every method in between relies on that
 * setup.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Delineate", "Performs a Delineate operation.")]
    [ImageProcessing(1, 1, AffectedImageParts.Unspecified)]
    public class Delineate : ImageProcessingFunction1In1Out, IDynamicMetadata
    {
        /// <summary>
        /// The erode and dilate instances are recreated by each ExecuteCore and set to null when it
        /// ends. In between they are reconfigured and reused for every component.
        /// </summary>
        private Erode erode;

        private Dilate dilate;

        #region Constants

        private const string ThresholdId = "Threshold";

        private const string SizeId = "Size";

        /// <summary>
        /// These are the positions of the blue, green and red component images in the collections
        /// built by SplitRgb and read by CombineRgb.
        /// </summary>
        private const int B = 0;

        private const int G = 1;

        private const int R = 2;

        #endregion Constants

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the Delineate class.
        /// </summary>
        public Delineate()
        {
            // ExecuteCore replaces these instances at the start of every run, so settings placed
            // on them here never reach a run.
            this.erode = new Erode();
            this.dilate = new Dilate();
            
            this.TileMode = Image2dTileMode.ShrinkOnBorder;

            // Threshold defaults to 0 within 0..255 in steps of 1. UpdateMetadata raises the
            // maximum for deeper pixel types.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                  ThresholdId,
                    new RangeMetadata(0, 255, 1),
                    0));

            // Size steps by 2 from 1, so the offered values stay odd, from 1 to 49, with default
            // 3. It becomes the Count of both the dilation and the erosion.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                SizeId,
                  new RangeMetadata(1, 49, 2),
                    3));

            // Splitting by components is requested here, but ExecuteImageAccessorArray applies it
            // only when no region of interest is set.
            this.ImageAccessorSplitMode = ImageSubsetSplitMode.ByComponents;
        }
        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the threshold.
        /// </summary>
        /// <value>
        /// The threshold.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Threshold
        {
            // The value is read and written for the currently selected channel, so each channel
            // keeps its own threshold.
            get { return (int)this.GetCurrentChannelParameterValue(ThresholdId); }

            set { this.SetCurrentChannelParameterValue(ThresholdId, value); }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.Z | ImageDimension.X | ImageDimension.Y)]
        public int Size
        {
            get { return (int)this.GetCurrentChannelParameterValue(SizeId); }

            set { this.SetCurrentChannelParameterValue(SizeId, value); }
        }
        #endregion Public Properties

        /// <summary>
        /// Supports the input pixel types.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts exactly the pixel types that a fresh DelineateCombiner accepts.
            return new DelineateCombiner().SupportsInputPixelType(pixelType);
        }

        private FunctionComposer composer;

        /// <summary>
        /// This is the share of total progress for one accessor. ExecuteImageAccessorArray sets it
        /// and GetProgWeight divides it further.
        /// </summary>
        private double globalWeights;

        #region Public Methods
        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local so that the null check and the call use the same
            // instance, even if ExecuteCore's finally block clears it in between. Outside a run
            // the base progress is returned unchanged.
            FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            if (composer != null) { return composer.GetProgressInfo(progressInfo); }
            return progressInfo;
        }

        public virtual void UpdateMetadata()
        {
            RangeMetadata threshMd = this.Metadata.GetValueMetadata<RangeMetadata>(ThresholdId);
            if (Input != null)
            {
                // A pixel type whose maximum exceeds 255 gets a threshold ceiling of 65535;
                // otherwise the ceiling is 255. With no input the current maximum stays.
                threshMd.Maximum = (Input.PixelType.GetMaxValue() > 255) ? 65535 : 255;
            }
        }

        #endregion Public Methods

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        protected override void ExecuteCore()
        {
            this.erode = new Erode();
            this.dilate = new Dilate();
            // Fresh sub-functions and a fresh composer per run keep state from an earlier run out
            // of this one. The composer tracks this run's weighted progress.
            this.composer = new FunctionComposer(this);

            this.ProgressMessage = Localizer.Instance.GetString("ImageProcessing_Delineate_ProgressMessage", "Delineating...");
            try
            {
                // Dilation and erosion get the same region of interest and exterior handling as
                // this function.
                this.dilate.RoiBounds = this.RoiBounds;
                this.dilate.RoiExterior = this.RoiExterior;
                this.erode.RoiBounds = this.RoiBounds;
                this.erode.RoiExterior = this.RoiExterior;

                base.ExecuteCore();
            }
            finally
            {
                // Everything is cleared even on failure. GetProgressInfo then stops delegating to
                // the composer, and the split and combine functions are created again on next use.
                this.ProgressMessage = string.Empty; this.composer = null;
                this.erode = null; this.dilate = null; this.splitRgb = null; this.combineRgb = null;
            }
        }

        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested mode is ignored and the whole accessor is passed on, because
            // ExecuteImageAccessorArray does its own splitting.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // With a region of interest nothing is split. Otherwise the configured mode is used,
            // which is by components after construction. Dilation and erosion follow the same
            // choice.
            ImageSubsetSplitMode mode = (RoiBounds == null) ? ImageAccessorSplitMode : ImageSubsetSplitMode.None;

            this.dilate.ImageAccessorSplitMode = mode;
            this.erode.ImageAccessorSplitMode = mode;
            // Each loop gets 1/TotalLoopCount of the progress, shared among the components when
            // splitting by them. Example: TotalLoopCount 2 and SizeM 3 give 1/6 per component.
            this.globalWeights = 1.0 / (TotalLoopCount * ((mode == ImageSubsetSplitMode.ByComponents) ? inputImageAccessorArray[ 0 ].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[ 0 ].GetImageAccessorCollection(mode, this.ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[ 0 ].GetImageAccessorCollection(mode, this.ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, this.Executer);
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Every step below advances progress by this same unit: one for the split, three per
            // component and one for the combine.
            double progWeight = this.GetProgWeight();

            var splittedImageAccessors = this.SplitRgb(inputImageAccessor, outputImageAccessor, progWeight);

            using (var splitted = splittedImageAccessors.Item1)
            using (var combine = splittedImageAccessors.Item2)
            {
                // Two scratch images shaped like the first component hold the dilated and eroded
                // results. They are reused for every component and disposed once all components
                // are done.
                using (var store0 = ImageAccessor.CreateStandaloneInstance(splitted[ 0 ]))
                using (var store1 = ImageAccessor.CreateStandaloneInstance(splitted[ 0 ]))
                {
                    for (int i = 0; i < splitted.Count; i++)
                    {
                        ImageAccessor inImgAcc = splitted[ i ];
                        ImageAccessor outImgAcc = combine[ i ];

                        // Dilation runs for Size steps of a square element in grey-value mode
                        // rather than binary mode.
                        this.ProgressMessage = Localizer.Instance.GetString("ImageProcessing_Dilate_ProgressMessage", "Dilating...");
                        this.dilate.Count = this.Size;
                        this.dilate.StructureElement = StructureElement.Square;
                        this.dilate.Binary = false;
                        this.dilate.Input = inImgAcc;
                        this.dilate.Output = store0;
                        this.composer.ExecuteSubFunction(this.dilate, progWeight);

                        this.ProgressMessage = Localizer.Instance.GetString("ImageProcessing_Erode_ProgressMessage", "Eroding...");
                        this.erode.Count = this.Size;
                        this.erode.StructureElement = StructureElement.Square;
                        this.erode.Binary = false;
                        // Erosion reads the same component as dilation, not the dilated result, so
                        // both extremes come from the original.
                        this.erode.Input = inImgAcc;
                        this.erode.Output = store1;
                        this.composer.ExecuteSubFunction(this.erode, progWeight);

                        this.ProgressMessage = Localizer.Instance.GetString("ImageProcessing_Delineate_ProgressMessage", "Delineating...");
                        // The order original, dilated, eroded matches how Execute2d reads
                        // inputs2d[0], [1] and [2]. The result goes to this component's output
                        // image.
                        this.composer.ExecuteImageAccessor2dArray(new[] { inImgAcc, store0, store1 }, new[] { outImgAcc }, progWeight);
                    }
                }

                splittedImageAccessors = null;
                // Joins the component outputs into the final image, or only advances progress for
                // grey input.
                this.CombineRgb(combine, outputImageAccessor, progWeight);
            }
        }

        protected override void Execute2d(Image2d[ ] inputs2d, Image2d[ ] outputs2d, TileContext tileContext)
        {
            // The output starts as a copy of the original, and then the combiner runs on it with
            // the current channel's Threshold.
            outputs2d[ 0 ].InitializeFrom(inputs2d[ 0 ], Image2dInitializeModes.All);
            var combiner = new DelineateCombiner();
            combiner.Threshold = this.Threshold;
            combiner.ExecuteSite = this.ExecuteSite;
            combiner.Execute(inputs2d[ 0 ], inputs2d[ 1 ], inputs2d[ 2 ], outputs2d[ 0 ]);
            // The site is detached after the call so the combiner keeps no reference to it.
            combiner.ExecuteSite = null;
        }

        private double GetProgWeight()
        {
            // There are three units per component plus one each for splitting and combining.
            // Example: grey input gives 5, so each step adds globalWeights/5; a three-component
            // colour image gives 3*3+2 = 11.
            int sum = 3;
            if (Input.PixelType.GetIsColor())
            {
                sum *= Input.PixelType.GetComponentCount();
            }

            sum += 2;

            return this.globalWeights / sum;
        }

        private void Executer(ImageAccessor[ ] inputImageAccessorArray, ImageAccessor[ ] outputImageAccessorArray)
        {
            // Weight zero is passed here because the progress for this work is added by the
            // weighted steps of ExecuteImageAccessor2d.
            this.composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, 0);
        }

        private CombineRgb combineRgb;

        private void CombineRgb(ImageAccessorCollection inputImageAccessors, ImageAccessor outputImageAccessor, double progWeight)
        {
            // One entry means grey data was already written to the real output, so only progress
            // advances. Three or four entries are joined from the blue, green and red images. Any
            // other count throws.
            switch (inputImageAccessors.Count)
            {
                case 1: this.composer.IncrementProgress(progWeight); break;

                case 2:
                default: throw new ArgumentException("outputs must have length 1, 3 or 4.");

                case 3:
                case 4: 
                    {
                        // Created on first use and kept until ExecuteCore ends.
                        if (this.combineRgb == null) { this.combineRgb = new CombineRgb(); }

                        this.combineRgb.InputBlue = inputImageAccessors[ B ];
                        this.combineRgb.InputGreen = inputImageAccessors[ G ];
                        this.combineRgb.InputRed = inputImageAccessors[ R ];

                        this.combineRgb.OutputPixelType = outputImageAccessor.PixelType;
                        this.combineRgb.Output = outputImageAccessor;

                        this.combineRgb.RoiBounds = this.RoiBounds;
                        this.composer.ExecuteSubFunction(this.combineRgb, progWeight);
                    }
                    break;
            }
        }

        private Tuple<ImageAccessorCollection,ImageAccessorCollection> SplitRgb(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor, double progWeight)
        {
            ImageAccessorCollection inputs = new ImageAccessorCollection();
            ImageAccessorCollection outputs = new ImageAccessorCollection();

            if (inputImageAccessor.PixelType.GetIsColor())
            {
                // One standalone image is created per component: inputs use the input's component
                // type and outputs the output's. The split steps below fill them.
                int count = inputImageAccessor.PixelType.GetComponentCount();
                PixelType compInPixType = inputImageAccessor.PixelType.GetComponentPixelType();
                PixelType compOutPixType = outputImageAccessor.PixelType.GetComponentPixelType();
                for (int i = 0; i < count; i++)
                {
                    inputs.Add(ImageAccessor.CreateStandaloneInstance(inputImageAccessor, compInPixType));
                    outputs.Add(ImageAccessor.CreateStandaloneInstance(inputImageAccessor, compOutPixType));
                }

                if (this.splitRgb == null) { this.splitRgb = new SplitRgb(); }

                if (this.RoiBounds != null)
                {
                    // With a region of interest, the existing output is split first into the
                    // output components, so those images start from the current output content.
                    // Because the split then runs twice, each run gets half a unit.
                    progWeight /= 2; // counting twice for combinations
                    this.splitRgb.Input = outputImageAccessor;
                    this.splitRgb.OutputBlue = outputs[ B ];
                    this.splitRgb.OutputGreen = outputs[ G ];
                    this.splitRgb.OutputRed = outputs[ R ];
                    this.splitRgb.OutputPixelType = compOutPixType;
                    this.splitRgb.RoiBounds = this.RoiBounds;
                    this.composer.ExecuteSubFunction(this.splitRgb, progWeight);
                }
                
                // The input split produces images in the input component type.
                this.splitRgb.Input = inputImageAccessor;
                this.splitRgb.OutputBlue = inputs[ B ];
                this.splitRgb.OutputGreen = inputs[ G ];
                this.splitRgb.OutputRed = inputs[ R ];
                this.splitRgb.OutputPixelType = compInPixType;
                this.splitRgb.RoiBounds = this.RoiBounds;
                this.composer.ExecuteSubFunction(this.splitRgb, progWeight);
            }
            else
            {
                // Grey data needs no split, so the real images are used directly. One unit of
                // progress stands in for the skipped split.
                inputs.Add(inputImageAccessor);
                outputs.Add(outputImageAccessor);
                this.composer.IncrementProgress(progWeight);
            }

            return Tuple.Create(inputs, outputs);
        }
        private SplitRgb splitRgb;

    }
}
