/*
 * Removes or outputs a smooth background by fitting Zernike coefficients once per run and then
 * applying them tile by tile. Before execution, the source image (Input, or Input2 when Auto is
 * off) is scaled down so no side exceeds Precision. ZernikeCoefficients then runs on that copy,
 * and its table is held in resultCoefficients until post-execute drops it. During execution,
 * ExecuteImageAccessor2dArray records the current input bounds, and Execute2d uses them to pick
 * coefficients before running a freshly configured ZernikeCorrection2d. UpdateMetadata keeps the
 * Input2 visibility and the Offset range in line with Auto and the input's pixel type.
 */
#region Using directives

using System;
using System.Collections;
using Zenlelio.Micro.Algorithm;
using static Zenlelio.Micro.Algorithm.ZernikeFit;
using CyriTix;
using System.Windows;
using Image2d = CyriTix.Primitives.Image2d;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// ZernikeCorrection function.
    /// </summary>
    [Function("ZernikeCorrection", "Calculates a Zernike correction.")]
    public class ZernikeCorrection : ImageProcessingFunction2In1Out, IDynamicMetadata
    {
        #region member...

        /// <summary>
        /// Shared execution site helper for progress information.
        /// </summary>
        private ExecutionSiteHelper mySiteHelper;

        /// <summary>
        /// Stored Coefficients, differing by their subsettbounds.
        /// </summary>
        private Hashtable resultCoefficients;

        /// <summary>
        /// Subset bounds of input.
        /// </summary>
        private SubsetBounds inputSubsetBounds;

        #endregion

        #region Constructor...

        /// <summary>
        /// Initialize zernike correction function.
        /// </summary>
        public ZernikeCorrection()
        {
            #region Add metadata...

            // Each output mode value is followed by its display label; Additive is the default.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Mode",
                new MetadataListItemCollection(new object[]
                {
                    ZernikeCorrection2d.ZernikeCorrectionOutputMode.Additive, 
                    "@ZernikeCorrection_OutputModeBackgroundImage|Additive",
                    ZernikeCorrection2d.ZernikeCorrectionOutputMode.Multiplicative, 
                    "@ZernikeCorrection_OutputModeMultipliedBackground|Multiplicative",
                    ZernikeCorrection2d.ZernikeCorrectionOutputMode.BackgroundImage, 
                    "@ZernikeCorrection_AutomaticSubtractedBackground|BackgroundImage"
                }),
                ZernikeCorrection2d.ZernikeCorrectionOutputMode.Additive,
                default(ShowAllMode)));

            // The range of plus or minus 255 is only the starting value. UpdateOffsetMetadata
            // widens it to plus or minus 65535 for pixel types whose maximum exceeds 255.
            this.Metadata.Add(new FunctionPropertyMetadata("Offset", 
                              new RangeMetadata(-255, 255, 1)));
            this.Metadata.Add(new FunctionPropertyMetadata("Auto"));
            this.Metadata.Add(new FunctionPropertyMetadata("ExpansionDegree", new RangeMetadata(0, 4, 1)));
            // Precision is the largest side length, in pixels, of the copy the coefficients are
            // fitted on, from 5 to 2000 in steps of 5.
            this.Metadata.Add(new FunctionPropertyMetadata("Precision", new RangeMetadata(5, 2000, 5)));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "ZernikeRadius",
                new MetadataListItemCollection(new object[]
                {
                    AutomaticRadiusModes.Diagonal,
                    "@ZernikeCorrection_AutomaticRadiusDiagonal|Diagonal",
                    AutomaticRadiusModes.Maximum,
                    "@ZernikeCorrection_AutomaticRadiusMaximum|Maximum",
                    AutomaticRadiusModes.Minimum,
                    "@ZernikeCorrection_AutomaticRadiusMinimum|Minimum"
                }),
                AutomaticRadiusModes.Diagonal,
                default(ShowAllMode)));
            this.Metadata.Add(new FunctionPropertyMetadata("Input2"));

            #endregion

            // allow tiling methods
            TileMode = Image2dTileMode.TileBoth;
            // Tiling and ROI processing are enabled, so Execute2d runs per tile and must find
            // coefficients for each tile from its bounds.
            UseTiling = true;
            CanRoiProcessing = true;
            // Progress from this helper is reported through this function's ExecuteSite.
            mySiteHelper = new ExecutionSiteHelper(ExecuteSite);

            // Auto starts true, so Input2 follows Input until a caller turns Auto off.
            Auto = true;
            Precision = 300;
            ExpansionDegree = 2;
            ZernikeRadius = AutomaticRadiusModes.Diagonal;
            Mode = ZernikeCorrection2d.ZernikeCorrectionOutputMode.Additive;
        }

        #endregion
        #region Function properties...

        /// <summary>
        /// Gets or sets the input IImage.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public new IImage Input
        {
            get { return base.Input; }
            set
            {
                // When Auto is on, Input2 mirrors every new Input, so the background is fitted on
                // the image being corrected.
                base.Input = value;
                if (Auto)
                {
                    Input2 = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Offset to be added after corection.
        /// </summary>
        [FunctionProperty]
        public double Offset { get; set; }

        /// <summary>
        /// Gets or sets if input2 will be automatically configured using input.
        /// </summary>
        [FunctionProperty]
        public bool Auto { get; set; }

        /// <summary>
        /// Gets or sets precision of calculation.
        /// </summary>
        [FunctionProperty]
        public int Precision { get; set; }

        /// <summary>
        /// Gets or sets the expansion degree of the Zernike function.
        /// </summary>
        [FunctionProperty]
        public int ExpansionDegree { get; set; }

        /// <summary>
        /// Gets or sets the Zernikeradius.
        /// </summary>
        [FunctionProperty]
        public AutomaticRadiusModes ZernikeRadius { get; set; }

        /// <summary>
        /// Gets or sets the output mode.
        /// </summary>
        [FunctionProperty]
        public ZernikeCorrection2d.ZernikeCorrectionOutputMode Mode { get; set; }

        #endregion

        #region Public methods...

        #region IDynamicMetadata Members

        /// <summary>
        /// Updates the metadata: the visibility of <see cref="Input2"/> and
        /// the offset range, which depends on the pixel type of the input image.
        /// </summary>
        #pragma warning disable 108
        public virtual void UpdateMetadata()
        #pragma warning restore 108
        {
            // Input2 is handled first, then the Offset range is set from the current Input's pixel
            // type.
            UpdateInput2();
            UpdateOffsetMetadata();
        }

        #endregion // IDynamicMetadata Members

        #region ImageProcessingFunction Overrides...
        
        /// <summary>
        /// Determines whether this instance can process the specified pixel type.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Same pixel-type check as ZernikeCoefficients, so the fitting step and the correction
            // step agree.
            return new ZernikeCorrection2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Pre execute.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // init site helper
            mySiteHelper.Reset();
            // Progress runs on a scale of 0 to 10000, and 100 units are reported immediately.
            mySiteHelper.Maximum = 10000;
            mySiteHelper.Granulation = 1;
            mySiteHelper.IncreaseProgress(100);

            // get input image
            ImageDocument inputImage;
            // Input is used when Auto is on or no Input2 is set. Input2 is used only when Auto is
            // off and Input2 exists.
            if (Auto || Input2 == null)
            {
                inputImage = Input as ImageDocument;
            }
            else
            {
                inputImage = Input2 as ImageDocument;
            }

            // Without a document to fit on, the method returns before resampling, before fetching
            // coefficients and before the base pre-execute step.
            if (inputImage == null)
            {
                return;
            }

            // Each axis scale is Precision divided by that side's size, capped at 1, and the
            // smaller scale is used for both axes so the aspect ratio holds. Example: a 1200 by
            // 900 image with Precision 300 gives 0.25 and about 0.333. The copy is scaled by 0.25
            // to 300 by 225. An image under 300 on both sides keeps scale 1.
            double scaleX = (double) Math.Min(Precision, inputImage.Bounds.SizeX) / inputImage.Bounds.SizeX;
            double scaleY = (double) Math.Min(Precision, inputImage.Bounds.SizeY) / inputImage.Bounds.SizeY;
            double scale = Math.Min(scaleX, scaleY);

            // resample input image
            ImageDocument resampled = new ImageDocument();
            // Linear resampling by the same factor on both axes, with Dimension3rd set to AllZTHS,
            // written into a new document.
            Resample resampler = new Resample
            {
                ScaleX = scale,
                ScaleY = scale,
                Dimension3rd = ThirdProcessingDimension.AllZTHS,
                Interpolation = Interpolation.Linear,
                Input = inputImage,
                Output = resampled
            };
            RunSubFunction(resampler);
            // Bounds are recalculated after the resample run, before the coefficients function
            // reads the copy.
            resampled.RecalculateBounds();

            // create and run zernike coefficients function
            ZernikeCoefficients coefficientsFunction = new ZernikeCoefficients
            {
                Input = resampled,
                Output = new ImageDocument(),
                ExpansionDegree = ExpansionDegree
            };
            // The coefficients function finishes first. Its table is then taken by reference, not
            // copied, and its keys follow KeyFromSubsetBounds.
            RunSubFunction(coefficientsFunction);
            resultCoefficients = coefficientsFunction.ResultCoefficients;
            // The base pre-execute runs only after the coefficients are in place.
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Post execute.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // cleanup
            resultCoefficients = null;
            // The table lives only from pre-execute to post-execute.
            base.PostExecuteOverride();
        }

        /// <summary>
        /// Execute ImageAccessor, Store inputsubsetbounds.
        /// </summary>
        /// <param name="inputImageAccessor">Accessor for input images.</param>
        /// <param name="inputImageAccessor2">Another feedback accessor to Input.</param>
        /// <param name="outputImageAccessor">Accessor for output images.</param>
        protected override void ExecuteImageAccessor2d(
            ImageAccessor inputImageAccessor, ImageAccessor inputImageAccessor2, ImageAccessor outputImageAccessor)
        {
            // The first input accessor is passed for both inputs, so the second accessor is never
            // read here. Input2 affects only the fit made in pre-execute.
            base.ExecuteImageAccessor2d(inputImageAccessor, inputImageAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Execute ImageAccessor array, Store inputsubsetbounds.
        /// </summary>
        /// <param name="inputImageAccessorArray">Accessor for first input images.</param>
        /// <param name="outputImageAccessorArray">Accessor for output images.</param>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray,
                                                            ImageAccessor[] outputImageAccessorArray)
        {
            // Stores the bounds of the first input accessor, or null for a null or empty array.
            // Execute2d builds its lookup key from this field.
            inputSubsetBounds = (inputImageAccessorArray == null || inputImageAccessorArray.Length == 0)
                                    ? null : inputImageAccessorArray[0].Bounds;
            base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Executes two-dimensionally.
        /// </summary>
        protected override void Execute2d(Image2d input2d, Image2d input2d2, Image2d output2d, TileContext tileContext)
        {
            // Each tile gets a new primitive, configured below, so no settings carry over between
            // tiles.
            ZernikeCorrection2d primitive = Get2dPrimitive();
            primitive.ExecuteSite = ExecuteSite;

            // Uses the same key form as ZernikeCoefficients, so an exact match is used directly
            // without copying.
            string key = ZernikeCoefficients.KeyFromSubsetBounds(inputSubsetBounds);
            if (resultCoefficients.ContainsKey(key))
            {
                primitive.ZernikeCoefficients = (VectorND)resultCoefficients[key];
            }
            else
            {
                // Otherwise a one-element vector is the fallback, and the first stored entry whose
                // key is "*" or occurs inside this tile's key is cloned. Hashtable order is
                // unspecified, so when several entries match, any one of them may be taken.
                // Example: a stored "*" entry matches every tile.
                primitive.ZernikeCoefficients = new VectorND(1);
                IDictionaryEnumerator iterator = resultCoefficients.GetEnumerator();

                while (iterator.MoveNext())
                {
                    string inputSubsetBoundsString = iterator.Key.ToString();

                    if (inputSubsetBoundsString == "*" || key.Contains(inputSubsetBoundsString))
                    {
                        primitive.ZernikeCoefficients = (VectorND)((VectorND)iterator.Value).Clone();
                        break;
                    }
                }
            }
            
            try
            {
                // The output takes the input's layout without copying pixels, before the primitive
                // writes into it.
                output2d.InitializeFrom(input2d, Image2dInitializeModes.NoCopy);
                primitive.Offset = Offset;
                primitive.OutputMode = Mode;
                primitive.ExpansionDegree = ExpansionDegree;
                primitive.AutomaticRadiusMode = ZernikeRadius;
                // Tile geometry from the tile context is passed along with the other settings.
                primitive.InputBoundingRect = tileContext.InputBoundingRect;
                primitive.InputRect = tileContext.InputRect;   
                primitive.Execute(input2d, output2d);
                primitive.ExecuteSite = null;
            }
            catch (Exception ex)
            {
                // Failures are written to the console and then rethrown, so the run stops with
                // the error.
                System.Console.WriteLine("ZernikeCorrection.Execute2d failed: "+ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the border size.
        /// </summary>
        /// <returns></returns>
        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from an unconfigured primitive, because Get2dPrimitive sets no
            // parameters.
            return Get2dPrimitive().GetBorder2d();
        }

        #endregion

        #endregion
        #region Internal and private methods...

        /// <summary>
        /// Updates the metadata for the property <see cref="Offset"/>.
        /// </summary>
        private void UpdateOffsetMetadata()
        {
            RangeMetadata metadata = this.Metadata.GetValueMetadata<RangeMetadata>("Offset");
            IImage image = this.Input;

            if (image != null)
            {
                // Pixel types whose maximum exceeds 255 get plus or minus 65535, all others plus
                // or minus 255. With no Input the range is left unchanged. Example: a type with
                // maximum 65535 gives -65535 to 65535.
                metadata.Maximum = PixelHelper.GetMaxValue(image.PixelType) > 255 ? 65535 : 255;
                metadata.Minimum = -metadata.Maximum;
            }
        }

        /// <summary>
        /// Updates the visibility of the property <see cref="Input2"/>.
        /// </summary>
        private void UpdateInput2()
        {
            if (Auto)
            {
                // With Auto on, Input2 is hidden and set to Input again, so it stays in step even
                // when Auto is switched on after Input was set.
                this.Metadata["Input2"].Visibility = Visibility.Collapsed;
                Input2 = Input;
            }
            else
            {
                this.Metadata["Input2"].Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        ///Get two-dimensional image processing primitive with respect to parameter values.
        /// </summary>
        /// <returns></returns>
        private ZernikeCorrection2d Get2dPrimitive()
        {
            // Returns a primitive with default settings; Execute2d assigns all parameters before
            // executing it.
            return new ZernikeCorrection2d();
        }
        #endregion
    }
}
