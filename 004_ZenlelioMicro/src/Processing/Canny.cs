/*
 * Runs Canny edge detection on each 2D plane as a chain of passes: IIR smoothing into a float
 * buffer, X and Y gradients into two more buffers, a Canny2d pass giving a byte image plus a float
 * image, then a ContourThreshold2d pass that writes the final byte output. ExecuteImageAccessor2d
 * sets the private pass field before each composer call, and Execute2d switches on it to pick the
 * primitive, so that field and the call order act as one state machine. Per-plane gradient maxima
 * gathered in the Canny pass scale the relative threshold in the last pass. The composer exists
 * only while ExecuteCore runs.
 */
using System;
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
	[Function("Canny", "Classic Canny edge detection algorithm.")]
	public class Canny : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		#region Constructor

		/// <summary>
		/// Registers the property metadata and copies each default into its property; ProcessTiles
		/// stays hidden until UpdateMetadata sees tiled input.
		/// </summary>
		public Canny()
		{
			Metadata.Add(new FunctionPropertyMetadata("ProcessTiles", null, false, ShowAllMode.CurrentLevel));
			Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0, 100, 0.01), 1.80, ShowAllMode.ShowAlways));
			Metadata.Add(new FunctionPropertyMetadata("Threshold", new RangeMetadata(0, 1.0, 0.01), 0.00, ShowAllMode.ShowAlways));


			ProcessTiles = Metadata["ProcessTiles"].GetDefaultValue<bool>();
			Sigma = Metadata["Sigma"].GetDefaultValue<double>();
			Threshold = Metadata["Threshold"].GetDefaultValue<double>();

			Metadata["ProcessTiles"].Visibility = Visibility.Collapsed;
		}

		#endregion

		#region Function Properties

		[FunctionProperty]
		public double Sigma { get; set; }

		[FunctionProperty]
		public double Threshold { get; set; }

		/// <summary>
		/// Not stored: it maps onto ImageAccessorSplitMode, so true selects tile-wise splitting and
		/// false selects none.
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
			return new Canny2d().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// While ExecuteCore runs, the composer folds sub-step progress into the base report;
		/// otherwise the base report is returned unchanged.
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
		/// Both overrides ignore the requested mode and ask the base for an unsplit collection,
		/// leaving any tile splitting to ExecuteImageAccessorArray.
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
		/// The composer is created here and cleared in finally, so ExecuteImageAccessor2d can only
		/// run inside this call and a failed run leaves no stale composer.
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
			// An ROI disables splitting, so tiles are only iterated for whole images.
			ImageSubsetSplitMode subsetSplitMode = RoiBounds == null ? ImageAccessorSplitMode : ImageSubsetSplitMode.None;
			// Each loop, times the tile count when tiling, gets an equal share of progress; e.g.
			// TotalLoopCount 2 with SizeM 4 tiles gives 1/8.
			this.globalWeights = 1.0 / (TotalLoopCount * (subsetSplitMode == ImageSubsetSplitMode.Tiles ? inputImageAccessorArray[0].Bounds.SizeM : 1));

			var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(subsetSplitMode, ProcessingDimension);
			var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(subsetSplitMode, ProcessingDimension);

			ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, base.ExecuteImageAccessorArray);
		}

		protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
		{
			// Output is 8-bit: Bgr24 for colour input, GrayU8 otherwise.
			PixelType pixelType = referenceImageDocument.PixelType.GetIsColor() ? PixelType.Bgr24 : PixelType.Gray8;
			if (ImageAccessorSplitMode == ImageSubsetSplitMode.None)
			{
				SubsetBounds subsetBounds = referenceImageDocument.Bounds.Clone();
				// Without tiling the cloned bounds have ValidM cleared; with tiling the reference
				// bounds are kept as they are.
				subsetBounds.ValidM = false;
				outputImageDocument.Initialize(pixelType, subsetBounds);
			}
			else
				outputImageDocument.InitializeFrom(referenceImageDocument, pixelType, referenceImageDocument.Bounds);
			
			outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
			outputImageDocument.Metadata.DisplaySetting.ResetDataMapping(0, 1.0);

			// A warning is logged only when exterior mode is requested, the pixel type changes and
			// the ROI does not cover the whole output.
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

		protected override Image2dBorder GetBorder2d()
		{
			return new Gradient2d().GetBorder2d();
		}

		protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// Five sub-steps follow (smoothing, X and Y gradients, Canny, threshold), each given a
			// fifth of the per-subset weight.
			double weight = globalWeights / 5;

			PixelType pixelType = inputImageAccessor.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
			var tmp = ImageAccessor.CreateStandaloneInstance(inputImageAccessor.Bounds, pixelType);
			var grad = outputImageAccessor;

			// One running maximum per plane, reset on every call; Execute2d indexes it with the
			// pixel plane, clamped to 0 when the plane is negative.
			this.gradMax = inputImageAccessor.PixelType.GetIsColor() ? new float[3] : new float[2];

			IIRFilter filter = new IIRFilter { ImageAccessorSplitMode = ImageAccessorSplitMode, Sigma = Sigma, Input = inputImageAccessor, Output = tmp, FilterType = IirFilterType.SmoothOrder2, Name = "SmoothingFilter".LocalizeFunctionName() };
			composer.ExecuteSubFunction(filter, weight);

			// pass must be set before each composer call because Execute2d branches on it;
			// TileMode changes with it for each pass.
			pass = Pass.GradientX; TileMode = Image2dTileMode.Range;
			var tmpX = ImageAccessor.CreateStandaloneInstance(tmp);
			composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { tmp }, new ImageAccessor[] { tmpX }, weight);

			pass = Pass.GradientY; TileMode = Image2dTileMode.Overlap;
			var tmpY = ImageAccessor.CreateStandaloneInstance(tmp);
			composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { tmp }, new ImageAccessor[] { tmpY }, weight);

			pass = Pass.Canny; TileMode = Image2dTileMode.Range;
			var cached = ImageAccessor.CreateStandaloneInstance(tmp);

			// grad is the output accessor itself and holds the Canny pass's byte result until the
			// threshold pass writes the final image; cached keeps the float result.
			composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { tmpX, tmpY }, new ImageAccessor[] { grad, cached }, weight);

			pass = Pass.Threshold;
			composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { cached, grad }, new ImageAccessor[] { outputImageAccessor }, weight);
		}

		protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
		{
			int partition = Math.Max(inputs2d[0].PixelPlane, 0);
			switch (pass)
			{
				case Pass.GradientX:
					Gradient2d gradientX = new Gradient2d();
					outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.Preserve);
					gradientX.Dimension = ProcessingDimensions.X;
					// ExecuteSite is handed to each primitive only for the length of its call and
					// cleared afterwards.
					gradientX.ExecuteSite = ExecuteSite;
					gradientX.Execute(inputs2d[0], outputs2d[0]);
					gradientX.ExecuteSite = null;
					break;
				case Pass.GradientY:
					Gradient2d gradientY = new Gradient2d();
					outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.Preserve);
					gradientY.Dimension = ProcessingDimensions.Y;
					gradientY.ExecuteSite = ExecuteSite;
					gradientY.Execute(inputs2d[0], outputs2d[0]);
					gradientY.ExecuteSite = null;
					break;
				case Pass.Canny:
					Canny2d canny = new Canny2d();
					outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray8);
					outputs2d[1].InitializeFrom(inputs2d[0], Image2dInitializeModes.Preserve);
					// The primitive starts from the maximum found so far for this plane and the
					// larger value is kept, so over successive Execute2d calls gradMax ends as the
					// plane's maximum before the threshold pass reads it.
					canny.MaximumGradient = gradMax[partition];
					canny.ExecuteSite = ExecuteSite;
					canny.Execute(inputs2d[0], inputs2d[1], outputs2d[0], outputs2d[1]);
					canny.ExecuteSite = null;
					gradMax[partition] = Math.Max(gradMax[partition], canny.MaximumGradient);
					break;
				case Pass.Threshold:
					ContourThreshold2d threshold = new ContourThreshold2d();
					outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray8);
					// Threshold is relative: e.g. gradMax 200 and Threshold 0.25 give an absolute
					// 50, and the default 0 gives 0.
					threshold.Threshold = gradMax[partition] * Threshold;
					threshold.ExecuteSite = ExecuteSite;
					threshold.Execute(inputs2d[0], inputs2d[1], outputs2d[0]);
					threshold.ExecuteSite = null;
					break;

			}
		}

		#endregion

		#region Private Members

		private FunctionComposer composer;
		/// <summary>
		/// Per-plane running gradient maxima, reallocated on each ExecuteImageAccessor2d call.
		/// </summary>
		private float[] gradMax;
		private Pass pass;
		private double globalWeights;

		#endregion

		#region Nested Enums

		private enum Pass { GradientX, GradientY, Canny, Threshold }

		#endregion
	}
}
