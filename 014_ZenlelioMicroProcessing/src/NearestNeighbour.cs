/*
 * Deconvolves a 3D Z-stack in blocks of Z planes. ExecuteCore first runs a PSFAdaptation
 * sub-function, which turns the PSF input into an OTF written to the third input slot, and derives
 * the X/Y wrap margins from it. It then hands control to the base block loop. For each block,
 * Get3dPrimitive builds a fresh NearestNeighbour3d primitive from the parameters and the shared
 * state (margin, pass number, running normMin/normMax), and Execute3d runs it and folds its norm
 * extremes back into the fields. Progress from the composer and the PSF sub-function is merged
 * into this function's own progress report.
 */
using System;
using System.Linq;
using System.Text;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	// Takes an OTF or a PSF as input
	[Function("NearestNeighbour")]
	public class NearestNeighbour : ImageProcessingFunction, Zenlelio.Micro.Processing.Components.IDynamicMetadata
	{
		// internal state

		FunctionComposer composer;

		/// <summary>
		/// Reused across runs; RunPSFAdaptation replaces it only when it is missing or when its
		/// split mode no longer matches this function's.
		/// </summary>
		PSFAdaptation psfAdapter;

		/// <summary>
		/// Passed to every primitive; its mode is Wrapping from the constructor, and its sizes are
		/// set after PSF adaptation.
		/// </summary>
		Image3dBorder margin;
		ProcessingDimensions currentTilingDimension;
		FourierTransformMode currentProcessingKind;
		PixelType currentPixelType;
		Gray64ComplexFloatPixel[] currentZeroFrequencies;
		Image3d polarOTFImage;
		/// <summary>
		/// Running extremes over all blocks of a run; each primitive is seeded with them and
		/// Execute3d widens them with the primitive's results.
		/// </summary>
		float normMax, normMin;

		/// <summary>
		/// Drives pass-dependent behaviour: 0 shows no pass message, 5 shifts the input box in
		/// PreExecute3d and 6 switches normalization off.
		/// </summary>
		int currentPass;
		double progressWeight;

		/// <summary>
		/// Set from margin in RunPSFAdaptation with left and right cleared, so PreExecute3d applies
		/// only its Top offset to the input box.
		/// </summary>
		Image3dBorder deltaMargin = new Image3dBorder();

		bool useProxy;

		/// <summary>
		/// Three inputs are registered: the image, the PSF, and a third slot that RunPSFAdaptation
		/// uses as the output of the adapted OTF.
		/// </summary>
		public NearestNeighbour()
		{
			// Mandatory
			InputImages.Add(new ImageDocument());
			InputImages.Add(new ImageDocument());
			InputImages.Add(new ImageDocument());
			OutputImages.Add(new ImageDocument());

			RunCoreLoopOnIntersectedBounds = false;  // processing without using input image bounds
			CanRoiProcessing = false;                // No support for ROI processing

			margin.Mode = BorderMode.Periodic;

			// Set before the metadata below, which takes this value as its default.
			NumberOfNeighbours = 1;

			// GUI
			var normalizeOptions = new MetadataListItemCollection(
						NormalizeMode.Clip, "@Normalization_Clip|Clip",
						NormalizeMode.Auto, "@Normalization_Auto|Auto"
					);

			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Normalization",
				normalizeOptions, NormalizeMode.Auto, ShowAllMode.ShowNever));

			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Strength", 
				new RangeMetadata(0.0, 1.0, 0.05), 0.25));

			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Sharpness", 
				new Zenlelio.Micro.RangeMetadata(0.0, 10, 0.1), 1.0));

			var executionOptions = new MetadataListItemCollection(
				Zenlelio.Micro.Processing.Primitives.DcvExecutionOption.Copy, "@DcvExecutionOption_Copy|Copy",
				Zenlelio.Micro.Processing.Primitives.DcvExecutionOption.Execute, "@DcvExecutionOption_Execute|Execute",
				Zenlelio.Micro.Processing.Primitives.DcvExecutionOption.Skip, "@DcvExecutionOption_Skip|Skip"
				);
			Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ExecutionOption",
				executionOptions, DcvExecutionOption.Execute, ShowAllMode.ShowNever));
			// ExecutionOption stays settable from code but is hidden from the user interface.
			Metadata["ExecutionOption"].Visibility = System.Windows.Visibility.Collapsed;

			Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("NumberOfNeighbours",
					new Zenlelio.Micro.RangeMetadata(0, 5, 1),
					this.NumberOfNeighbours,
					ShowAllMode.ShowNever
			));

			// Limits the NumberOfNeighbours range to the Z size of the current input.
			this.UpdateNearestNeighbourUI();
		}

		#region Public interface

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public IImage Input
		{
			get
			{
				return InputImages[0];
			}
			set
			{
				InputImages[0] = value;
			}
		}

		/// <summary>
		/// Point spread function image.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public IImage PSF
		{
			get
			{
				return InputImages[1];
			}
			set
			{
				InputImages[1] = value;
			}
		}

		/// <summary>
		/// Output image.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public IImage Output
		{
			get
			{
				return this.OutputImages[0];
			}
			set
			{
				this.OutputImages[0] = value;
			}
		}

		/// <summary>
		/// Type of normalize mode.
		/// </summary>
		/// <returns>Normalize mode.</returns>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public NormalizeMode Normalization
		{
			get
			{
				return (NormalizeMode)GetCurrentChannelParameterValue("Normalization");
			}
			set
			{
				SetCurrentChannelParameterValue("Normalization", value);
			}
		}

		/// <summary>
		/// Amount of deconvolution strength.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public double Strength
		{
			get
			{
				return (double)this.GetCurrentChannelParameterValue("Strength");
			}
			set
			{
				this.SetCurrentChannelParameterValue("Strength", value);
			}
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public double Sharpness
		{
			get
			{
				return (double)this.GetCurrentChannelParameterValue("Sharpness");
			}
			set
			{
				this.SetCurrentChannelParameterValue("Sharpness", value);
			}
		}

		/// <summary>
		/// to be set by caller (DCV algorithm)
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public DcvExecutionOption ExecutionOption
		{
			get
			{
				return (DcvExecutionOption)this.GetCurrentChannelParameterValue("ExecutionOption");
			}
			set
			{
				this.SetCurrentChannelParameterValue("ExecutionOption", value);
			}
		}

		[FunctionProperty]
		public int NumberOfNeighbours
		{
			get;
			set;
		}


		public bool DisableSubblockProxy
		{
			get;
			set;
		}

		#endregion

        public virtual void UpdateMetadata()
        {
            this.UpdateNearestNeighbourUI();
        }

		/// <summary>
		/// Builds the pass text, for example "NearestNeighbour, Pass 2/5...", or "Pass 2/6" when
		/// Auto normalization runs with tiling; returns null while currentPass is 0, so no pass is
		/// shown.
		/// </summary>
		string CurrentMessage
		{
			get
			{
				if (currentPass == 0)
				{
					return null;
				}
				int totalPasses = 6 - 1;
				if (Normalization == NormalizeMode.Auto && UseTiling)
				{
					totalPasses += 1;
				}
				string processingName = Zenlelio.Micro.Localizer.Instance.GetString("DcvAlgorithm_NearestNeighbour", "NearestNeighbour");
				return string.Format("{0}, Pass {1}/{2}...", processingName, currentPass, totalPasses);
			}
		}

		/// <summary>
		/// Answers by building a primitive from the current parameters, so the supported pixel
		/// types are those of NearestNeighbour3d.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return Get3dPrimitive().SupportsInputPixelType(pixelType);
		}

		public override bool HasMultiChannelPropertiesOverride()
		{
			return true;
		}

		public override ProgressInfo GetProgressInfo()
		{
			ProgressMessage = CurrentMessage;
			// Read into a local because ExecuteCore sets composer to null when it ends; the local
			// keeps the null check and the call on the same object.
			FunctionComposer localComposer = composer;
			ProgressInfo localResult = base.GetProgressInfo();
			if (localComposer != null)
				return localComposer.GetProgressInfo(localResult);
			else
				return localResult;
		}

		/// <summary>
		/// Accepts only an ImageDocument that is a Z stack; the base PreExecuteOverride is not
		/// called here but at the end of RunPSFAdaptation, after the margins are known.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			ImageDocument inputDoc = Input as ImageDocument;
			if (inputDoc == null)
			{
				throw ProcessingExceptionHelper.MissingInput(Name);
			}
			if (!inputDoc.Bounds.IsZStack)
			{
				throw ProcessingExceptionHelper.WrongInputSize(
					Name,
					ImageDimension.CartesianXYZ,
					1,
					null,
					0,
					null
				);
			}
			ProcessingDimension = ImageDimension.CartesianXYZ;
		}

		protected override void ExecuteCore()
		{
			// Created before RunPSFAdaptation, which runs the PSF adapter through it.
			composer = new FunctionComposer(this);

			ProgressMessage = Localizer.Instance.GetString("DcvAlgorithm_NearestNeighbour", "NearestNeighbour...");
			try
			{
				currentPass = 0;
				normMax = normMin = default(float);

				// PSF adaptation gets 0.30 of the progress weight before the base class runs its
				// block loop.
				RunPSFAdaptation(0.30);

				base.ExecuteCore();
			}
			finally
			{
				// Cleared so that GetProgressInfo falls back to the base progress once the run
				// ends, even after an exception.
				composer = null;
				ProgressMessage = String.Empty;
			}

		}

		protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
		{
			base.ChangeDisplaySetting(displaySetting);

			// MultiChannelParameterIndex selects each channel in turn so that Normalization and
			// ExecutionOption read that channel's values; for Auto with Execute the display range
			// is reset to 0..1, and the index is restored to the channel selected before the loop
			// afterwards.
			int p = MultiChannelParameterIndex;
			for (int c = 0; c < displaySetting.Channels.Count; ++c)
			{
				MultiChannelParameterIndex = c;
				if (Normalization == NormalizeMode.Auto
					&& ExecutionOption == DcvExecutionOption.Execute)
				{
					displaySetting.Channels[c].Reset(0.0, 1.0);
				}
			}
			MultiChannelParameterIndex = p;
		}

		// Subset and accessor related

		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			// Always splits into Z planes, whatever split mode is requested; the output accessors
			// below do the same.
			return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.ZPlanes);
		}

		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.ZPlanes);
		}

		protected override void PreExecute3d(BlockContext blockContext)
		{
			NearestNeighbour3d prim = Get3dPrimitive();
			prim.TransformBlockContext(blockContext);
			// In pass 5 the input box is moved to X 0 and its Y is shifted by deltaMargin.Top; for
			// example, Y 0 with a top margin of 38 becomes 38.
			if (currentPass == 5)
			{
				blockContext.InputBox = new Int32Box(0, blockContext.InputBox.Y + this.deltaMargin.Top, blockContext.InputBox.Z, blockContext.InputBox.Width, blockContext.InputBox.Height, blockContext.InputBox.Depth);
			}
			base.PreExecute3d(blockContext);
		}

		protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
		{
			NearestNeighbour3d prim = Get3dPrimitive();

			// The proxy path runs into a temporary image and copies its layout into the output
			// with a zeroed margin; the other path runs directly into the output.
			if (this.useProxy)
			{
				var boxSize = blockContext.OutputBox;
				using (Image3d tempOut = new Image3d(boxSize.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth,
					currentPixelType, prim.OutputMargin))
				{
					prim.BlockContext = blockContext;
					prim.ExecuteSite = this.ExecuteSite;

					prim.Execute(inputs3d[0], tempOut);

					// ExecuteSite is attached to the primitive only for the duration of the run.
					prim.ExecuteSite = null;

					outputs3d[0].InitializeFrom(tempOut,
						Image3dInitializeModes.CopyLayout | Image3dInitializeModes.InitializeMarginToZero);
				}
			}
			else
			{
				outputs3d[0].Initialize(
					blockContext.OutputBox.Width,
					blockContext.OutputBox.Height,
					blockContext.OutputBox.Depth,
					currentPixelType,
					prim.OutputMargin);

				// A second block input is used as the transfer function when present, otherwise
				// the stored polar OTF image; TFIsPolar depends only on whether that stored image
				// exists.
				prim.TransferFunction = inputs3d.Length > 1 ? inputs3d[1] : polarOTFImage;
				prim.TFIsPolar = (polarOTFImage != null);

				prim.BlockContext = blockContext;
				prim.ExecuteSite = this.ExecuteSite;

				prim.Execute(inputs3d[0], outputs3d[0]);

				prim.ExecuteSite = null;
			}
			// keep track of overall normMin/normMax
			this.normMax = Math.Max(this.normMax, prim.NormMax);
			this.normMin = Math.Min(this.normMin, prim.NormMin);
		}

		protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
		{
			// In OTF mode the tiles are laid out on the output box; in any other mode they are
			// laid out on the input box.
			if (this.currentProcessingKind == FourierTransformMode.OTFMode)
			{
				return outputBoundingBox;
			}
			else
			{
				return inputBoundingBox;
			}
		}

		/// <summary>
		/// Taken from a primitive built with the current margin, so the border reflects the sizes
		/// set by RunPSFAdaptation.
		/// </summary>
		protected override Image3dBorder GetBorder3d()
		{
			var prim = Get3dPrimitive();
			return prim.GetBorder3d();
		}

		#region Subroutines

		/// <summary>
		/// Runs the PSF adaptation as a weighted sub-function, then derives margin from how far the
		/// adapted size exceeds the input size. When the adapter reports Skipped it returns before
		/// the margins and base.PreExecuteOverride are set up; any status other than Executed
		/// throws.
		/// </summary>
		void RunPSFAdaptation(double weight)
		{
			var inputDoc = (ImageDocument)this.Input;
			var inputBounds = inputDoc.Bounds;

			if (this.psfAdapter == null ||
				this.psfAdapter.ImageAccessorSplitMode != this.ImageAccessorSplitMode)
			{
				this.psfAdapter = new PSFAdaptation();
				this.psfAdapter.IsJobmanagerVisible = this.IsJobmanagerVisible;
			}

			this.psfAdapter.Input = PSFAdaptationHelper.GetForcedPSFImage(this.PSF);
			this.psfAdapter.ReferenceImage = this.Input;
			this.psfAdapter.Output = this.InputImages[2];
			this.psfAdapter.Dimension = PsfDimension.ThreeD;
			// Keeps only the Polar flag of the existing destination type and always adds OTF.
			this.psfAdapter.DestinationType = (this.psfAdapter.DestinationType & PsfTypes.Polar) | PsfTypes.Otf;
			// True with the Wrapping mode set in the constructor.
			this.psfAdapter.AddCircularizationMargin = (margin.Mode != BorderMode.Zero);



			composer.ExecuteSubFunction(psfAdapter, weight);
			if (this.psfAdapter.CompletionStatus == CompletionStatus.Skipped)
				return;
			else if (this.psfAdapter.CompletionStatus != CompletionStatus.Normal)
				throw new Exception("PSF adapter did not finish");

			// retrieve BFP

			var adaptedBounds = psfAdapter.CartesianDestinationBounds;
			// Save the provided X and Y margins after PSFAdaption for the condition of tile size is smaller than margin size patch
			margin.Left = Math.Max(0, (adaptedBounds.SizeX - inputBounds.SizeX) / 2);
			// The excess is split with the odd pixel on the right: an adapted X of 1101 and an
			// input X of 1024 give Left 38 and Right 39. A smaller adapted size gives 0 on both
			// sides; Top and Bottom follow the same rule.
			margin.Right = Math.Max(0, adaptedBounds.SizeX - inputBounds.SizeX - margin.Left);

			margin.Top = Math.Max(0, (adaptedBounds.SizeY - inputBounds.SizeY) / 2);
			margin.Bottom = Math.Max(0, adaptedBounds.SizeY - inputBounds.SizeY - margin.Top);

			// Save the provided X and Y margins after PSFAdaption for the condition of tile size is smaller than margin size patch
			deltaMargin = margin;
			// Only Top and Bottom remain in deltaMargin, and PreExecute3d uses only Top.
			deltaMargin.left = deltaMargin.right = 0;
			// Called last so that the base class prepares with the margins just computed.
			base.PreExecuteOverride();
		}

		/// <summary>
		/// Builds a new primitive on every call, so parameter changes take effect at the next block
		/// or query.
		/// </summary>
		NearestNeighbour3d Get3dPrimitive()
		{
			var prim = new NearestNeighbour3d(this.margin);

			prim.ProcessingDimension = ProcessingDimensions.XYZ;

			prim.TilingDimension = this.currentTilingDimension;
			prim.ProcessingKind = this.currentProcessingKind;
			prim.ZeroFrequencies = this.currentZeroFrequencies;
			prim.NumberOfNeighbours = this.NumberOfNeighbours;
			prim.Strength = this.Strength;
			prim.Sharpness = this.Sharpness;

			prim.NormMax = this.normMax;
			prim.NormMin = this.normMin;

			// Pass 6 disables normalization; every other pass casts the Normalization setting to
			// FTNormalization.
			prim.Normalization = this.currentPass == (5 + 1) ? FTNormalization.None : (FTNormalization)Normalization;


			return prim;
		}

		private void UpdateNearestNeighbourUI()
		{
			ImageDocument imageDocument = this.Input as ImageDocument;
			if (imageDocument != null)
			{
				// Maximum is SizeZ / 2 - 1 in integer division, so 10 planes allow 4 neighbours
				// and 3 planes allow 0.
				this.Metadata.GetValueMetadata<RangeMetadata>(
					"NumberOfNeighbours").Maximum = imageDocument.Bounds.SizeZ / 2 - 1;
			}
		}
		#endregion
	}
}
