/*
 * Reconstructs structured-illumination raw images, whose phases lie along the H dimension, into
 * sectioned, widefield, complex or copied raw-data output. Settings are function properties; some
 * of them pass straight through to the shared normalization record or to the grating filter. At
 * run time ExecuteCore creates the helper functions and a composer, and the base class calls the
 * accessor methods. Each block is then copied, converted, or split into phase accessors and
 * handed, through proxy images or the composer, to Execute2d, where a fresh primitive reconstructs
 * it. With auto normalization on a z-stack, a first pass only gathers min/max and a second pass
 * writes output; an optional grating filter then runs in place on the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	[Function("ApoTomeProcessing", "This function processes ApoTome raw data into sectioned and widefield images.")]
	[ImageProcessing(AffectedImageParts.Pixels, CanProcessMultiBlockImages = true)]
	public partial class ApoTomeProcessing : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		/// <summary>
		/// The composer, copy and chgPixelType exist only while ExecuteCore runs and are set back
		/// to null in its finally block, so the execute methods that use them must not be called
		/// outside a run.
		/// </summary>
		ImageProcessingFunction.FunctionComposer composer;
		CopyImage copy;
		ChangePixelType chgPixelType;
		GratingFilter gratingFilter;
		/// <summary>
		/// Guards the min/max merges into normalizationInfo, which come from slices processed in
		/// parallel by Execute3d.
		/// </summary>
		object lockObj = new object();
		/// <summary>
		/// Backs the Normalization and SaturationThreshold properties; PreExecuteOverride also sets
		/// its clip value from the image bit depth.
		/// </summary>
		SimNormalizationInfo normalizationInfo;
		/// <summary>
		/// Correction derived from the current input; it stays null when the input reports no
		/// grating phases, and GratingInfo and UpdateMetadata read it.
		/// </summary>
		SimCorrection correction;
		double globalWeights;
		/// <summary>
		/// True only during the first of the two auto-normalization passes, when reconstructions
		/// collect min/max instead of writing output; GetPrimitive copies it into each primitive.
		/// </summary>
		bool minMaxMode;
		/// <summary>
		/// Set to true only when Execute2d or Execute3d receives proxy images over the real output
		/// memory, so the complex-mode reallocation is skipped in that case.
		/// </summary>
		bool useProxy;
		bool resetAllZT;
		SubsetBounds roiBoundsOrg;
		RoiExterior roiExteriorOrg;

		public ApoTomeProcessing()
		{
			// Must exist before FilterSize is assigned below, because FilterSize and
			// FilterComponents read and write this object.
			gratingFilter = new GratingFilter();

			MetadataListItemCollection processingModes = new MetadataListItemCollection(
				Primitives.ApoTomeProcessingMode.Sectioned, "@ApoTomeProcessingMode_Sectioned|Sectioned",
				Primitives.ApoTomeProcessingMode.Widefield, "@ApoTomeProcessingMode_Widefield|Widefield",
				Primitives.ApoTomeProcessingMode.RawData, "@ApoTomeProcessingMode_RawData|RawData",
				Primitives.ApoTomeProcessingMode.Complex, "@ApoTomeProcessingMode_Complex|Complex");
			Metadata.Add(new FunctionPropertyMetadata("ProcessingMode", processingModes, Primitives.ApoTomeProcessingMode.Sectioned));

			MetadataListItemCollection simCorrectionModes = new MetadataListItemCollection(
				Primitives.SimCorrectionMode.None, "@SimCorrectionMode_None|None",
				Primitives.SimCorrectionMode.LocalIntensity, "@SimCorrectionMode_LocalIntensity|LocalIntensity",
				Primitives.SimCorrectionMode.GlobalIntensity, "@SimCorrectionMode_GlobalIntensity|GlobalIntensity",
				Primitives.SimCorrectionMode.GlobalPhase, "@SimCorrectionMode_GlobalPhase|GlobalPhase",
				Primitives.SimCorrectionMode.GlobalPhaseAndIntensity, "@SimCorrectionMode_GlobalPhaseAndIntensity|GlobalPhaseAndIntensity",
				Primitives.SimCorrectionMode.GlobalPhaseAndLocalIntensity, "@SimCorrectionMode_GlobalPhaseAndLocalIntensity|GlobalPhaseAndLocalIntensity");
			Metadata.Add(new FunctionPropertyMetadata("CorrectionMode", simCorrectionModes, Primitives.SimCorrectionMode.LocalIntensity));

			MetadataListItemCollection normalizationModes = new MetadataListItemCollection(
				NormalizeMode.Clip, "@Normalization_Clip|Clip",
				NormalizeMode.Auto, "@Normalization_Auto|Auto");
			Metadata.Add(new FunctionPropertyMetadata("Normalization", normalizationModes, NormalizeMode.Clip));

			Metadata.Add(new FunctionPropertyMetadata("SectionedOrder", new RangeMetadata(1, 3, 1), 1));
			Metadata.Add(new FunctionPropertyMetadata("SABCEpsilon", new RangeMetadata(0.0, 0.5, 0.01), 0.05));
			Metadata.Add(new FunctionPropertyMetadata("SaturationThreshold", new RangeMetadata(0, 20, 1), 5));
			Metadata.Add(new FunctionPropertyMetadata("UseGratingFilter"));
			Metadata.Add(new FunctionPropertyMetadata("FilterComponents"));
			Metadata.Add(new FunctionPropertyMetadata("FilterSize", new RangeMetadata(0.0, 50.0, 0.1), 20.0));

			// Defaults are read back from the metadata just registered, so the properties start
			// with the same values the metadata advertises.
			this.Normalization = this.Metadata["Normalization"].GetDefaultValue<NormalizeMode>();
			this.ProcessingMode = this.Metadata["ProcessingMode"].GetDefaultValue<Primitives.ApoTomeProcessingMode>();
			this.CorrectionMode = this.Metadata["CorrectionMode"].GetDefaultValue<Primitives.SimCorrectionMode>();
			this.SABCEpsilon = this.Metadata["SABCEpsilon"].GetDefaultValue<double>();
			this.SaturationThreshold = this.Metadata["SaturationThreshold"].GetDefaultValue<int>();
			this.SectionedOrder = this.Metadata["SectionedOrder"].GetDefaultValue<int>();
			this.FilterSize = this.Metadata["FilterSize"].GetDefaultValue<double>();
			this.UseGratingFilter = false;

			this.Metadata["CorrectionMode"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["SectionedOrder"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["SABCEpsilon"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["SaturationThreshold"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["UseGratingFilter"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["FilterComponents"].ShowAll = ShowAllMode.ShowInAdvMode;
			this.Metadata["FilterSize"].ShowAll = ShowAllMode.ShowInAdvMode;

			// Each spacetime becomes one block; the phases along H and the slices along Z stay
			// together, so the reconstruction sees every phase of a slice.
			this.ImageAccessorSplitMode = ImageSubsetSplitMode.SplitToSpacetimes;
			// Passed to every SimCorrection built in GetSimCorrection.
			this.Tolerance = 1e-4f;
			this.resetAllZT = true;
		}


		[FunctionProperty]
		public Primitives.ApoTomeProcessingMode ProcessingMode { get; set; }


		[FunctionProperty]
		public Primitives.SimCorrectionMode CorrectionMode { get; set; }


		[FunctionProperty]
		public NormalizeMode Normalization
		{
			get { return this.normalizationInfo.NormalizationMode; }
			set { this.normalizationInfo.NormalizationMode = value; }
		}


		[FunctionProperty]
		public int SectionedOrder { get; set; }


		[FunctionProperty]
		public double SABCEpsilon { get; set; }


		[FunctionProperty]
		public int SaturationThreshold
		{
			get { return this.normalizationInfo.SaturationThreshold; }
			set { this.normalizationInfo.SaturationThreshold = value; }
		}


		[FunctionProperty]
		public FourierFilterComponents FilterComponents
		{
			get { return this.gratingFilter.FilterComponents; }
			set { this.gratingFilter.FilterComponents = value; }
		}


		[FunctionProperty]
		public double FilterSize
		{
			get { return this.gratingFilter.FilterSize; }
			set { if (this.gratingFilter.FilterSize != value)	this.gratingFilter.FilterSize = value; }
		}


		[FunctionProperty]
		public bool UseGratingFilter { get; set; }


		/// <summary>
		/// Used only as the tolerance argument when a SimCorrection is built.
		/// </summary>
		public float Tolerance { get; set; }


		/// <summary>
		/// Null until OnInputChanged has found reported grating phases on the input.
		/// </summary>
		protected GratingInfo GratingInfo
		{
			get { return this.correction != null ? this.correction.GratingInfo : null; }
		}



		#region Public Functions

		/// <summary>
		/// Asks a freshly built primitive with the current settings, so the answer can change with
		/// ProcessingMode and the other options.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return GetPrimitive().SupportsInputPixelType(pixelType);
		}


		public override ProgressInfo GetProgressInfo()
		{
			// Copies the field to a local first, because ExecuteCore sets it to null in its
			// finally block and that can happen between the null check and the call.
			ImageProcessingFunction.FunctionComposer composer = this.composer;
			ProgressInfo progressInfo = base.GetProgressInfo();
			return composer == null ? progressInfo : composer.GetProgressInfo(progressInfo);
		}


		public virtual void UpdateMetadata()
		{
			// Raw-data output is a plain copy, so every reconstruction option is hidden in that
			// mode.
			bool visible = ProcessingMode != Primitives.ApoTomeProcessingMode.RawData;

			Metadata["SABCEpsilon"].Visibility = visible && (CorrectionMode == Primitives.SimCorrectionMode.LocalIntensity || CorrectionMode == Primitives.SimCorrectionMode.GlobalPhaseAndLocalIntensity) ? Visibility.Visible : Visibility.Collapsed;
			RangeMetadata rangeMetadata = Metadata["SectionedOrder"].ValueMetadata as RangeMetadata;
			if (rangeMetadata != null && this.GratingInfo != null && this.GratingInfo.ReportedPhases != null)
			{
				// The highest sectioned order is half the number of reported phases, rounded down:
				// 5 phases give 2, while 3 phases give 1 and leave the option hidden.
				rangeMetadata.Maximum = this.GratingInfo.ReportedPhases.Length >> 1;
				Metadata["SectionedOrder"].Visibility = visible && rangeMetadata.Maximum > 1 ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				Metadata["SectionedOrder"].Visibility = Visibility.Collapsed;
			}
			Metadata["FilterComponents"].Visibility = visible && this.UseGratingFilter ? Visibility.Visible : Visibility.Collapsed;
			Metadata["FilterSize"].Visibility = visible && this.UseGratingFilter ? Visibility.Visible : Visibility.Collapsed;
			Metadata["Normalization"].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			Metadata["CorrectionMode"].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			Metadata["SaturationThreshold"].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			Metadata["UseGratingFilter"].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

		}

		public void ResetAllZT()
		{
			this.resetAllZT = true;
		}

		#endregion



		#region Protected Functions

		protected override Image2dBorder GetBorder2d()
		{
			return GetPrimitive().GetBorder2d();
		}


		/// <summary>
		/// Rebuilds the correction whenever the input changes, so GratingInfo and UpdateMetadata
		/// follow the new data.
		/// </summary>
		protected override void OnInputChanged()
		{
			base.OnInputChanged();

			this.correction = null;
			if (Input != null)
			{
				this.correction = GetSimCorrection(Input);
			}
		}


		protected override void PreExecuteOverride()
		{
			// Reads metadata from the input as an ImageDocument; slices are processed along Z only
			// when the image has more than one slice.
			var inputDocument = this.Input as ImageDocument;
			var metadata = inputDocument.Metadata;
			if (metadata != null)
			{
				this.ProcessingDimension = metadata.Information.Image.SizeZ > 1 ? ImageDimension.Z : ImageDimension.None;
				int componentBitCount = metadata.Information.Image.ComponentBitCount;
				// Sets the clip value to the largest value the component bit depth can hold; for
				// 12 bits this is (1 << 12) - 1 = 4095.
				this.normalizationInfo.ClipValue = componentBitCount >= 31 ? int.MaxValue : (1 << componentBitCount) - 1;
			}

			this.roiExteriorOrg = this.RoiExterior;
			if (this.RoiBounds != null)
			{
				// Cut is handled as ExteriorLimits, so only Mask and ExteriorLimits reach the
				// branch below and every other exterior throws.
				if (this.RoiExterior == RoiExterior.Cut)				this.RoiExterior = RoiExterior.ExteriorLimits;
				if (this.RoiExterior == RoiExterior.Mask || this.RoiExterior == RoiExterior.ExteriorLimits)
				{
					// Keeps a clone of the caller's bounds before they are changed, then widens H
					// to the whole input so every phase is read even when the ROI limits H.
					this.roiBoundsOrg = this.RoiBounds.Clone();
					this.RoiBounds.SizeH = inputDocument.Bounds.SizeH;
					this.RoiBounds.StartH = 0;
				}
				else
					throw new ImageProcessingParameterException(this.RoiExterior.ToString(), this.Name, "This ROI exterior is not supported.");
			}
			base.PreExecuteOverride();
		}


		protected override void ExecuteCore()
		{
			// Helpers are created for each run with job-manager visibility off, so they run as
			// hidden sub-steps of this function.
			this.copy = new CopyImage { IsJobmanagerVisible = false };
			this.chgPixelType = new ChangePixelType { IsJobmanagerVisible = false };
			this.composer = new ImageProcessingFunction.FunctionComposer(this) { NoExceptionOnCancellation = true };
			try
			{
				StopwatchTracer stopwatch = new StopwatchTracer();
				base.ExecuteCore();
				DebugTracer.WriteLine("SIM " + stopwatch.StopMessage(string.Empty));
			}
			finally
			{
				this.composer = null;
				this.copy = null;
				this.chgPixelType = null;
			}
		}


		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
		{
			if (this.InputImages.Count == 0) return null;

			// Only the first input is used; a ROI replaces every accessor with one that spans the
			// ROI bounds.
			ImageAccessorCollection[] imageAccessors = base.GetInputSubsetImageAccessors(0);

			if (this.RoiBounds != null)
			{
				SubsetBounds bounds = this.RoiBounds.Clone();

				// For tiled input, the ROI keeps its other dimensions but covers the full XY
				// extent of the input.
				if (this.Input.Bounds.IsTiles)
				{
					bounds.StartX = bounds.StartY = 0;
					bounds.SizeX = this.Input.Bounds.SizeX;
					bounds.SizeY = this.Input.Bounds.SizeY;
				}
				for (int i = 0; i < imageAccessors[0].Count; i++)
				{
					imageAccessors[0][i] = new ImageAccessor((IImageContainer)this.Input, bounds, BoundsOrigin.Absolute);
				}
				// Rechecked here because the ROI bounds can hold a single slice even when the
				// image has several.
				this.ProcessingDimension = imageAccessors[0].Any(x => x.Bounds.SizeZ > 1) ? ImageDimension.Z : ImageDimension.None;
			}
			// Splits the accessors along the processing dimension while keeping H whole, so each
			// piece still holds all phases.
			return DimensionSplitter.CreateImageAccessors4d(imageAccessors, ProcessingDimension, ImageDimension.H);
		}


		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			ImageAccessorCollection[] inputImageAccessors = this.GetInputSubsetImageAccessors();

			ImageAccessorCollection[] outputImageAccessors = new ImageAccessorCollection[] { new ImageAccessorCollection() };
			// Builds one output accessor for each input accessor, with matching bounds, so input
			// and output blocks pair up by index.
			foreach (ImageAccessor imageAccessor in inputImageAccessors[0])
			{
				SubsetBounds sb = imageAccessor.Bounds.Clone();
				sb.ValidH = this.ProcessingMode == Primitives.ApoTomeProcessingMode.RawData;	// Only rawdata output has meaningful H dim.
				outputImageAccessors[0].Add(new ImageAccessor((IImageContainer)this.Output, sb, BoundsOrigin.Absolute));
			}

			return outputImageAccessors;
		}


		protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// Raw-data mode only copies the block, so the copy helper is always wired to this
			// input and output pair first.
			double progWeight = this.GetProgWeight();
			this.copy.Input = inputImageAccessor;
			this.copy.Output = outputImageAccessor;
			if (this.ProcessingMode == Primitives.ApoTomeProcessingMode.RawData)
			{
				this.composer.ExecuteSubFunction(this.copy, progWeight);
			}
			else
			{
				// Tiling is switched off because the reconstruction needs all phases of a whole
				// image at once.
				this.UseTiling = false;

				SimCorrection correction = this.GetSimCorrection(inputImageAccessor);
				// No reported phases means the block cannot be reconstructed, so it is copied as
				// is, or converted when the output pixel type differs.
				if (correction == null)
				{
					if (outputImageAccessor != null)
					{
						if (outputImageAccessor.PixelType == inputImageAccessor.PixelType)
						{
							this.composer.ExecuteSubFunction(this.copy, progWeight);
						}
						else
						{
							this.chgPixelType.Input = inputImageAccessor;
							this.chgPixelType.Output = outputImageAccessor;
							this.chgPixelType.PixelType = outputImageAccessor.PixelType;
							this.composer.ExecuteSubFunction(this.chgPixelType, progWeight);
						}
					}
				}
				else
				{
					// Stores the block's correction so GratingInfo reflects the data just
					// processed.
					this.correction = correction;
					if (!this.minMaxMode)
					{
						// Outside the first auto pass, the normalization state is reset for each
						// block before reconstruction.
						this.normalizationInfo.Initialize();
					}
					ImageAccessorCollection phaseAccessors = inputImageAccessor.Split3d(ImageDimension.Z);
					if (inputImageAccessor.Bounds.IsZStack)
					{
						// Auto normalization on a z-stack runs twice: the first pass has no output
						// and only merges min/max through Execute2d, UpdateFactorOffset turns
						// these into scaling, and the second pass writes the scaled output.
						if (!this.minMaxMode && this.Normalization == NormalizeMode.Auto)
						{
							this.minMaxMode = true;
							this.InternalExecute3dAccessor(phaseAccessors, null, progWeight);
							this.normalizationInfo.UpdateFactorOffset();
							this.minMaxMode = false;
							this.InternalExecute3dAccessor(phaseAccessors, outputImageAccessor, progWeight);
						}
						else
						{
							this.InternalExecute3dAccessor(phaseAccessors, outputImageAccessor, progWeight);
						}
					}
					else
					{
						this.InternalExecute2dAccessor(phaseAccessors, outputImageAccessor, progWeight);
					}

					// outputImageAccessor is null in case of normalization (see above)
					if (outputImageAccessor != null && this.UseGratingFilter && this.ProcessingMode != Primitives.ApoTomeProcessingMode.Complex)
					{
						// Converts the sectioned order into the filter harmonic as 2 × order − 1:
						// order 1 gives 1, order 2 gives 3, order 3 gives 5; the grating period is
						// divided by this.
						double filterOrder = (this.SectionedOrder << 1) - 1;
						
						// Without correction, grating data is measured here from the input,
						// because the correction's grating info was built without those settings;
						// a NaN rotation is treated as 0.
						if (this.CorrectionMode == Primitives.SimCorrectionMode.None)
						{
							GratingInfo gratingInfo = new GratingInfo(inputImageAccessor, false, true);
							double gratingRotation = gratingInfo.GratingRotation;
							this.gratingFilter.GratingPeriod = gratingInfo.GratingPeriod / filterOrder;
							this.gratingFilter.GratingRotation = double.IsNaN(gratingRotation) ? 0.0 : gratingRotation;
						}
						else
						{
							double gratingRotation = correction.GratingInfo.GratingRotation;
							this.gratingFilter.GratingPeriod = correction.GratingInfo.GratingPeriod / filterOrder;
							this.gratingFilter.GratingRotation = double.IsNaN(gratingRotation) ? 0.0 : gratingRotation;
						}

						// The filter reads and writes the same output accessor, so it works on the
						// reconstructed image in place.
						this.gratingFilter.Input = outputImageAccessor;
						this.gratingFilter.Output = outputImageAccessor;
						this.composer.ExecuteSubFunction(this.gratingFilter, progWeight);
					}
				}
			}
		}


		protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// The 2d path can only copy or convert; input that reports grating phases is rejected
			// here instead of being reconstructed.
			SimCorrection correction = this.GetSimCorrection(inputImageAccessor);

			if (correction == null)
			{
				this.copy.Input = inputImageAccessor;
				if (outputImageAccessor != null)
				{
					if (outputImageAccessor.PixelType == inputImageAccessor.PixelType)
					{
						this.copy.Output = outputImageAccessor;
						this.composer.ExecuteSubFunction(this.copy, GetProgWeight());
					}
					else
					{
						this.chgPixelType.Input = inputImageAccessor;
						this.chgPixelType.Output = outputImageAccessor;
						this.chgPixelType.PixelType = outputImageAccessor.PixelType;
						this.composer.ExecuteSubFunction(this.chgPixelType, GetProgWeight());
					}
				}
			}
			else
				throw new ImageProcessingException(Name, "Image not suitable.");
		}


		protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
		{
			// A new primitive is built on each call, so concurrent slice calls from Execute3d each
			// get their own reconstruction settings.
			Primitives.ApoTomeProcessing2d apoTomeProcessingPrimitive = GetPrimitive();
			SimCorrection correction = this.GetSimCorrection(inputs2d);
			apoTomeProcessingPrimitive.Reconstruction = correction.SimReconstruction;
			apoTomeProcessingPrimitive.GratingInfo = correction.GratingInfo;

			// Points the reconstruction at the shared normalization record, except in complex
			// mode, where a fresh record is used so complex output stays unnormalized.
			apoTomeProcessingPrimitive.Reconstruction.NormalizationInfo = this.normalizationInfo;
			if (this.ProcessingMode == Primitives.ApoTomeProcessingMode.Complex && outputs2d != null)
			{
				// don't normalize output complex image
				apoTomeProcessingPrimitive.Reconstruction.NormalizationInfo = new SimNormalizationInfo();

				// Note that the "raw" output is complex at least in the y dim, hence we simply re-allocate it given the appropriate pixel type only if we don't otherwise know.
				if (!this.useProxy)
				{
					// Colour input gets a complex BGR pixel type and grey input a complex grey
					// one; the output image is re-initialised from the first input with that type.
					PixelType complexPixelType = PixelHelper.GetIsColor(inputs2d[0].PixelType) ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;
					outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.Extent, complexPixelType);
				}
			}

			// The execute site is attached only for this call so the primitive can see
			// cancellation, then it is detached again.
			apoTomeProcessingPrimitive.ExecuteSite = this.ExecuteSite;
			apoTomeProcessingPrimitive.Execute(inputs2d, outputs2d);
			apoTomeProcessingPrimitive.ExecuteSite = null;

			// A null output marks the min/max pass; each slice's extremes are merged into the
			// shared record under the lock, because slices run in parallel.
			if (outputs2d == null)
			{
				lock (this.lockObj)
				{
					this.normalizationInfo.UpdateMinMax(apoTomeProcessingPrimitive.Reconstruction.NormalizationInfo);
				}
			}
		}



		// We override Execute3d to check the ExecuteSite for aborts, etc.
		protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
		{

			// Splits the Z range into one stratum per processor, and the last stratum takes the
			// remainder: depth 10 on 4 processors gives stratum size 2, so the workers get slices
			// 0–1, 2–3 and 4–5, and the last worker gets 6–9.
			int threadCount = Environment.ProcessorCount;
			int stratumSize = inputs3d[0].Depth / threadCount;

			Parallel.For(0, threadCount, (j, loopState) =>
			{
				int zFrom = j * stratumSize;
				int zTo = j == threadCount - 1 ? inputs3d[0].Depth : zFrom + stratumSize;

				for (int z = zFrom; z < zTo; z++)
				{
					// Cancellation ends this worker's loop and asks the parallel loop to stop;
					// other workers stop at their own next check.
					if (ExecuteSite.CancellationPending)
					{
						loopState.Break();
						break;
					}
					// Each slice gets its own arrays holding the z-th plane of every phase input
					// and output, with outputs left null during the min/max pass.
					Image2d[] inputs2d = new Image2d[inputs3d.Length];
					Image2d[] outputs2d = outputs3d == null ? null : new Image2d[outputs3d.Length];
					for (int i = 0; i < inputs3d.Length; i++)
					{
						inputs2d[i] = inputs3d[i][z];
					}
					if (outputs3d != null)
					{
						for (int i = 0; i < outputs3d.Length; i++)
						{
							outputs2d[i] = outputs3d[i][z];
						}
					}
					Execute2d(inputs2d, outputs2d, null);
				}
			});
		}


		protected SimCorrection GetSimCorrection(IImage imageAccessor)
		{
			// Returns null when the input reports no phases; callers treat that as "copy or
			// convert instead of reconstruct".
			GratingInfo gratingInfo = new GratingInfo(imageAccessor, false, false);
			if (gratingInfo.ReportedPhases == null)
			{
				return null;
			}

			// Raw-data mode always uses order 2; other modes use one more than SectionedOrder, so
			// the default order 1 gives 2.
			int order = this.ProcessingMode == Primitives.ApoTomeProcessingMode.RawData ? 2 : this.SectionedOrder + 1;
			return new SimCorrection(gratingInfo, this.CorrectionMode, order, this.Tolerance);
		}


		void InternalExecute2dAccessor(ImageAccessorCollection inputPhaseAccessors, ImageAccessor outputImageAccessor, double weight)
		{
			this.useProxy = false;
			// A null output means the min/max pass, so the composer and Execute2d receive no
			// output.
			ImageAccessor[] imageAccessors = outputImageAccessor != null ? new ImageAccessor[] { outputImageAccessor } : null;

			// When the ROI limits X or Y, the composer cuts the regions; otherwise proxies over
			// the first subblock of each accessor give direct memory access.
			if (RoiBoundsInvolveXY())
			{
				this.composer.ExecuteImageAccessor2dArray(inputPhaseAccessors.ToArray(), imageAccessors, weight);
			}
			else
			{
				Image2d[] im2dsInput = null;
				Image2d[] im2dsOutput = null;
				try
				{
					im2dsInput = new Image2d[inputPhaseAccessors.Count];
					ImageSubBlockCollection imageSubBlocks = outputImageAccessor != null ? outputImageAccessor.GetSubBlocks() : null;
					// Write access is requested on the output subblocks before proxy images are
					// created over them.
					this.SetWriteAccess(imageSubBlocks);
					im2dsOutput = imageSubBlocks != null ? new Image2d[] { Image2d.CreateProxy(imageSubBlocks[0]) } : null;

					for (int i = 0; i < im2dsInput.Length; i++)
					{
						im2dsInput[i] = Image2d.CreateProxy(inputPhaseAccessors[i].GetSubBlocks()[0]);
					}
				}
				catch
				{
					// Don't throw exception because a subblock couldn't be accessed.

					// Instead, fallback: Use composer.
					this.composer.ExecuteImageAccessor2dArray(inputPhaseAccessors.ToArray(), imageAccessors, weight);
					// After the fallback has already done the work through the composer, clearing
					// the arrays keeps the proxy path below from running a second time.
					im2dsOutput = null;
					im2dsInput = null;
				}

				// Execute 2d versions.
				if (im2dsInput != null)
				{
					// The proxy path advances progress by hand because it bypasses the composer,
					// which otherwise counts progress.
					this.useProxy = true;
					Execute2d(im2dsInput, im2dsOutput, null);
					this.composer.IncrementProgress(weight);
				}
			}
		}


		void InternalExecute3dAccessor(ImageAccessorCollection inputPhaseAccessors, ImageAccessor outputImageAccessor, double weight)
		{
			this.useProxy = false;
			ImageAccessor[] imageAccessors = outputImageAccessor != null ? new ImageAccessor[] { outputImageAccessor } : null;

			// Same choice as the 2d variant, but each proxy spans all Z subblocks, and Execute3d
			// then spreads the slices over processors.
			if (RoiBoundsInvolveXY())
			{
				this.composer.ExecuteImageAccessor3dArray(inputPhaseAccessors.ToArray(), imageAccessors, weight);
			}
			else
			{
				Image3d[] im3dsInput = null;
				Image3d[] im3dsOutput = null;
				try
				{
					im3dsInput = new Image3d[inputPhaseAccessors.Count];
					ImageSubBlockCollection imageSubBlocks = outputImageAccessor != null ? outputImageAccessor.GetSubBlocks() : null;
					this.SetWriteAccess(imageSubBlocks);
					im3dsOutput = imageSubBlocks != null ? new[] { Image3d.CreateProxy(imageSubBlocks, ImageDimension.Z) } : null;

					for (int i = 0; i < im3dsInput.Length; i++)
					{
						im3dsInput[i] = Image3d.CreateProxy(inputPhaseAccessors[i].GetSubBlocks(), ImageDimension.Z);
					}
				}
				catch
				{
					// Don't throw exception because a subblock couldn't be accessed.

					// Instead, fallback: Use composer.
					this.composer.ExecuteImageAccessor3dArray(inputPhaseAccessors.ToArray(), imageAccessors, weight);
					// Cleared so the composer fallback is not followed by a second run through the
					// proxy path below.
					im3dsOutput = null;
					im3dsInput = null;
				}

				// Execute 3d versions.
				if (im3dsInput != null)
				{
					this.useProxy = true;	// Now use proxy dims for Execute2dX callbacks instead of accessor itself.
					Execute3d(im3dsInput, im3dsOutput, null);
					// Counts the whole stack once, however many slices Execute3d processed.
					this.composer.IncrementProgress(weight);
				}
			}
		}


		/// <summary>
		/// Runs a write-flagged memory operation with an empty callback on each non-null subblock;
		/// null entries and a null collection are skipped.
		/// </summary>
		void SetWriteAccess(ImageSubBlockCollection subblocks)
		{
			if (subblocks != null)
			{
				foreach (ImageSubBlock sb in subblocks)
				{
					if (sb != null)
					{
						// This is a trial to work around a "memory is R/O" error.
						sb.DoMemoryOperation((parameter, data, count) => { }, null, 0, 1, 1, MemoryAccessFlags.Write);
					}
				}
			}
		}


		/// <summary>
		/// Builds a new primitive from the current settings each time, so it must be called after
		/// minMaxMode and the other options have their final values for the pass.
		/// </summary>
		Primitives.ApoTomeProcessing2d GetPrimitive()
		{
			return new Primitives.ApoTomeProcessing2d()
				{				
					UseTPL = true,		// Turn on thread parallelization.
					ProcessingMode = this.ProcessingMode,
					SectionedOrder = this.SectionedOrder,
					Epsilon = this.SABCEpsilon,
					MinMaxMode = this.minMaxMode
				};
		}
		

		/// <summary>
		/// Divides the block weight by the number of passes the block will run: one base pass, one
		/// more for auto normalization on a z-stack, and one more for a grating filter on
		/// non-complex output; with both options this gives a divisor of 3.
		/// </summary>
		double GetProgWeight()
		{
			int weight = 1;

			if (ProcessingMode != Primitives.ApoTomeProcessingMode.RawData)
			{
				if (this.Normalization == NormalizeMode.Auto && this.Input.Bounds.IsZStack)
					weight++;
				if (UseGratingFilter && ProcessingMode != Primitives.ApoTomeProcessingMode.Complex)
					weight++;
			}

			return this.globalWeights / weight;
		}
		#endregion
	}
}
