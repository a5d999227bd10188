/*
 * Runs Marr-Hildreth edge detection on each 2D plane. An IIR Laplacian-of-Gaussian result and an
 * IIR first-order smoothing of the same input go into two float buffers, then Marr2d combines them
 * into an 8-bit output whose content follows Mode. ExecuteImageAccessor2d drives the three steps
 * through a composer that exists only while ExecuteCore runs, and Execute2d performs the last step
 * for each plane or tile. With ProcessTiles on and no ROI, a tiled image is processed tile by
 * tile, and each tile gets an equal share of progress.
 */
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Marr", "Classic Marr-Hildreth edge detection algorithm.")]
	public partial class Marr : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		#region Constructor

		/// <summary>
		/// Copies the ProcessTiles and Sigma defaults into their properties; ProcessTiles stays
		/// hidden until UpdateMetadata sees tiled input.
		/// </summary>
		public Marr()
        {
            Metadata.Add(new FunctionPropertyMetadata("ProcessTiles", null, false, ShowAllMode.CurrentLevel));
			Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0, 100, 0.01), 1.80, ShowAllMode.ShowAlways));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Mode", MetadataListItemCollection.ForEnum(typeof(ContourMode), "ContourModes"), ContourMode.Edges, ShowAllMode.ShowAlways));

			ProcessTiles = Metadata["ProcessTiles"].GetDefaultValue<bool>();
			Sigma = Metadata["Sigma"].GetDefaultValue<double>();

			Metadata["ProcessTiles"].Visibility = Visibility.Collapsed;
		}

		#endregion

		#region Function Properties

		[FunctionProperty]
		public double Sigma { get; set; }

		[FunctionProperty]
		public ContourMode Mode { get; set; }

		/// <summary>
		/// Maps onto ImageAccessorSplitMode: true selects tile-wise splitting, false selects none.
		/// </summary>
		[FunctionProperty]
		public bool ProcessTiles
		{
			get { return ImageAccessorSplitMode == ImageSubsetSplitMode.Tiles ? true : false; }
			set { ImageAccessorSplitMode = (value == true) ? ImageSubsetSplitMode.Tiles : ImageSubsetSplitMode.None; }
		}
		#endregion

		#region Public Methods

		public void UpdateMetadata()
		{
			// Find out if the input image is tilescan or not to enable auto processing switch
			ImageDocument tmpInput = this.Input as ImageDocument;
			if (tmpInput != null && tmpInput.Bounds.IsTiles == true)
			{ Metadata["ProcessTiles"].Visibility = Visibility.Visible; }
			else
			{ Metadata["ProcessTiles"].Visibility = Visibility.Collapsed; }
		}

        /// <summary>
        /// Informs the caller (e.g. GuiGetSetSystem) if the type of the input image can be processed by the function.
        /// <see cref="Zenlelio.Micro.Reflection.BatchGuiAdapter"/>
        /// </summary>
        /// <param name="pixelType">Pixel type of the input image</param>
        /// <returns>Returns true, if supported else false</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
			return new Marr2d().SupportsInputPixelType(pixelType);
		}

        /// <summary>
        /// Sub-step progress is folded in only while the composer exists during ExecuteCore.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            ProgressInfo ci = base.GetProgressInfo();
            if (composer != null)
                return composer.GetProgressInfo(ci);
            return ci;
        }

        #endregion

        #region Protected Member Methods

        /// <summary>
        /// Both subset overrides request unsplit collections whatever mode is passed, leaving
        /// splitting to ExecuteImageAccessorArray.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
        }

        /// <summary>
        /// composer is cleared in finally so no run leaves it set; ExecuteImageAccessor2d depends
        /// on it being present.
        /// </summary>
        protected override void ExecuteCore()
        {
            composer = new FunctionComposer(this);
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
            // An ROI forces unsplit processing.
            ImageSubsetSplitMode subsetSplitMode = RoiBounds == null ? ImageAccessorSplitMode : ImageSubsetSplitMode.None;
            // Progress share per subset: e.g. TotalLoopCount 3 without tiling gives 1/3, and with
            // 5 tiles it gives 1/15.
            this.globalWeights = 1.0 / (TotalLoopCount * (subsetSplitMode == ImageSubsetSplitMode.Tiles ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(subsetSplitMode, ProcessingDimension);
            var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(subsetSplitMode, ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, base.ExecuteImageAccessorArray);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Output is 8-bit, Bgr24 for colour and GrayU8 otherwise, and its display mapping is
            // reset to 0..1 below.
            PixelType pixelType = referenceImageDocument.PixelType.GetIsColor() ? PixelType.Bgr24 : PixelType.Gray8;
            if (ImageAccessorSplitMode == ImageSubsetSplitMode.None)
            {
                SubsetBounds subsetBounds = referenceImageDocument.Bounds.Clone();
                // Unsplit output gets cloned bounds with ValidM cleared; tiled output keeps the
                // reference bounds.
                subsetBounds.ValidM = false;
                outputImageDocument.Initialize(pixelType, subsetBounds);
            }
            else
                outputImageDocument.InitializeFrom(referenceImageDocument, pixelType, referenceImageDocument.Bounds);
			
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
            outputImageDocument.Metadata.DisplaySetting.ResetDataMapping(0, 1.0);

            // Warns only when exterior mode is on, the pixel type changes and the ROI does not
            // span the whole output.
            if (this.RoiBounds != null && this.RoiExterior == RoiExterior.Exterior && referenceImageDocument.PixelType != pixelType)
            {
                SubsetBounds subSetBounds = outputImageDocument.Bounds.Clone();
                subSetBounds.Intersect(this.RoiBounds);
                if (subSetBounds.Matches(outputImageDocument.Bounds) == false)
                {
                    string messageText = Localizer.Instance.GetString("RoiExteriorWarning_InvalidRoiExteriorText", "ROI exterior cannot be established.");
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, messageText));
                }
            }
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Three sub-steps (LoG, smoothing, Marr2d) each get a third of the subset's weight.
            double weight = globalWeights / 3;

            PixelType pixelType = inputImageAccessor.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
            // Both intermediates are float (Bgr96f for colour, Gray32f otherwise) and sized to the
            // input bounds.
            var tmp = ImageAccessor.CreateStandaloneInstance(inputImageAccessor.Bounds, pixelType);
            var cached = ImageAccessor.CreateStandaloneInstance(inputImageAccessor.Bounds, pixelType);

            IIRFilter filter = new IIRFilter { ImageAccessorSplitMode = ImageAccessorSplitMode, Sigma = Sigma, Input = inputImageAccessor, Output = tmp, FilterType = IirFilterType.LaplaceOfGauss, Name = "LaplaceOfGaussFilter".LocalizeFunctionName() };
            composer.ExecuteSubFunction(filter, weight);
            // The same filter object is reused: only output, type and name change, so input, Sigma
            // and split mode stay as for the LoG step.
            filter.Output = cached; filter.FilterType = IirFilterType.SmoothOrder1; filter.Name = "SmoothingFilter".LocalizeFunctionName();
            composer.ExecuteSubFunction(filter, weight);

            TileMode = Image2dTileMode.Range;
            // Input order matters: Execute2d passes the smoothed image first and the LoG result
            // second to Marr2d.
            composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { cached, tmp }, new ImageAccessor[] { outputImageAccessor }, weight);
        }
		
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            PixelType pixelType = inputs2d[0].PixelType.GetIsColor() ? PixelType.Bgr24 : PixelType.Gray8;
            // The output keeps the input's geometry but switches to the 8-bit type that matches
            // colour or gray.
            outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.Preserve, pixelType);

			Marr2d marr = new Marr2d();
			marr.Mode = Mode;
			// ExecuteSite is lent to the primitive only for this call.
			marr.ExecuteSite = ExecuteSite;
            marr.Execute(inputs2d[0], inputs2d[1], outputs2d[0]);
			marr.ExecuteSite = null;
        }

		/// <summary>
		/// The border comes from a Marr2d set to the current Mode, so Mode must be set before the
		/// border is requested.
		/// </summary>
		protected override Image2dBorder GetBorder2d()
		{
			return new Marr2d() { Mode = Mode }.GetBorder2d();
        }
		#endregion
    }
}
