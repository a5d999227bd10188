/*
 * Rebuilds an image from stored wavelet coefficients by running a reconstruction primitive once
 * per level, from the coarsest level (Levels - 1) down to level 0, over 2d tiles or 3d blocks. The
 * 2d and 3d accessor methods drive that level loop. Each step sets shared fields (currentLevel,
 * tilingDimension, filter, paddingBorder, currentOutputPixelType, pass), and Get2dPrimitive or
 * Get3dPrimitive reads them whenever the tiling framework calls back into GetTilingReference,
 * PreExecute or Execute. Intermediate steps write into a working accessor, and only the final step
 * targets the real output. A composer, alive only during ExecuteCore, runs every step and reports
 * progress in shares derived from Levels and Dimension.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Properties;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Numerics;


namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Property setters and the UI helpers keep Stationary, Dimension and Levels consistent with
	/// the chosen wavelet and with the current input image.
	/// </summary>
	[Function("WaveletReconstruction", "Performs a fast 1-3 dimensional discrete reconstruction of various wavelet types and reconstruction methods including dual tree complex and undecimated schemes.")]
	public class WaveletReconstruction : MultiDimensionalIPFunction1In1Out
	{
		#region constructor

		public WaveletReconstruction()
		{
			// The list offers only X, Y and XY here; UpdateDimensionMetadata later hands the list
			// to ManageDimensionListItems together with Dimension3rd, and the returned value
			// replaces Dimension.
			var dims = new MetadataListItemCollection()
				{
					new MetadataListItem( ProcessingDimensions.X, "@ProcessingDimension_X|X"),
					new MetadataListItem( ProcessingDimensions.Y, "@ProcessingDimension_Y|Y"),
					new MetadataListItem( ProcessingDimensions.XY, "@ProcessingDimension_XY|XY"),
				};

			// ProcessTiles starts hidden; UpdateProcessingTilesUI shows it only when the input
			// image has tiled bounds.
			Metadata.Add(new FunctionPropertyMetadata(ReflectionHelper.GetMemberName(() => ProcessTiles), null, false, ShowAllMode.ShowNever));
			Metadata.Add(new FunctionPropertyMetadata(ReflectionHelper.GetMemberName(() => Wavelet)));
			Metadata.Add(new FunctionPropertyMetadata(ReflectionHelper.GetMemberName(() => Levels), new RangeMetadata(1, 10, 1), 1, ShowAllMode.ShowAlways));
			Metadata.Add(new FunctionPropertyMetadata(ReflectionHelper.GetMemberName(() => Dimension), dims, ProcessingDimensions.XY, ShowAllMode.ShowAlways));
			Metadata[ReflectionHelper.GetMemberName(() => Dimension)].Text = "Wavelet dimension";
			Metadata.Add(new FunctionPropertyMetadata(ReflectionHelper.GetMemberName(() => Stationary)));
			// Reading the defaults back from the metadata makes the initial property values match
			// what the UI shows: Levels 1 and Dimension XY.
			Levels = Metadata[ReflectionHelper.GetMemberName(() => Levels)].GetDefaultValue<int>();
			Dimension = Metadata[ReflectionHelper.GetMemberName(() => Dimension)].GetDefaultValue<ProcessingDimensions>();
			Dimension3rd = ThirdProcessingDimension.None;
			old3rdDim = ThirdProcessingDimension.None;
			// Must run after the defaults above, because the UI helpers read Dimension,
			// Dimension3rd, Wavelet and Levels.
			UpdateUI();
		}

		#endregion constructor


		#region public

		[FunctionProperty]
		public Wavelet Wavelet
		{
			get
			{
				return wavelet;
			}
			set
			{
				// Wavelets from DualTreeComplex10 onward in enum order cannot be combined with
				// Stationary. Both setters enforce this, so switching to such a wavelet requires
				// setting Stationary to false first, whatever the assignment order.
				if (value >= Wavelet.DualTreeComplex10 && Stationary == true)
				{
					throw new ImageProcessingException("Stationary must be set to false for using this wavelet");
				}
				
				wavelet = value;
			}
		}

		[FunctionProperty]
		public int Levels { get; set; }

		[FunctionProperty]
		public ProcessingDimensions Dimension { get; set; }

		[FunctionProperty]
		public bool Stationary
		{
			get
			{
				return stationary;
			}
			set
			{
				// Mirror of the check in the Wavelet setter; setting false is always accepted.
				if (wavelet >= Wavelet.DualTreeComplex10)
				{
					if (value == true)
					{
						throw new ImageProcessingException("The current wavelet property requires stationary to be false");
					}
				}
				stationary = value;
			}
		}

		[FunctionProperty]
		public bool ProcessTiles
		{
			get
			{
				// ProcessTiles is not stored separately: true maps to tile splitting and false to
				// dimension splitting of the accessors.
				return ImageAccessorSplitMode == ImageSubsetSplitMode.Tile;
			}
			set
			{
				ImageAccessorSplitMode = value ? ImageSubsetSplitMode.Tile : ImageSubsetSplitMode.Dimension;
			}
		}

		public override void UpdateMetadata()
		{
			base.UpdateMetadata();
			UpdateUI();
		}

		public override ProgressInfo GetProgressInfo()
		{
			// Copied to a local because ExecuteCore sets the field to null in its finally block;
			// the local cannot change between the null check and the call.
			var localComposer = composer;
			var pi = base.GetProgressInfo();
			if (localComposer != null)
			{
				return localComposer.GetProgressInfo(pi);
			}
			return pi;
		}

		#endregion public


		#region protected

		protected override void PreExecuteOverride()
		{
			// Dimension3rd is saved and, for the purely 2d choices X, Y and XY, forced to None for
			// the run; PostExecuteOverride restores the saved value. Other Dimension values leave
			// it as it is.
			old3rdDim = Dimension3rd;

			switch (Dimension)
			{
				case ProcessingDimensions.X:
				case ProcessingDimensions.Y:
				case ProcessingDimensions.XY:
					Dimension3rd = ThirdProcessingDimension.None;
					break;
			}
			base.PreExecuteOverride();
		}

		protected override void PostExecuteOverride()
		{
			base.PostExecuteOverride();
			if (Dimension3rd != old3rdDim)
			{
				Dimension3rd = old3rdDim;
			}
		}

		protected override void ExecuteCore()
		{
			// The composer exists only for the duration of this call. Every private step that
			// calls composer therefore depends on being reached from inside base.ExecuteCore.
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
		/// <summary>
		/// The requested split mode is ignored at this level; the choice between tile and dimension
		/// splitting is made in ExecuteImageAccessorArray.
		/// </summary>
		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Dimension);
		}

		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Dimension);
		}

		protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// With an ROI, dimension splitting is forced. Each sub-run gets the share 1 /
			// (TotalLoopCount × tile count). Example: TotalLoopCount 2 with tile splitting over
			// SizeM 4 gives 1/8.
			var splitMode = RoiBounds != null ? ImageSubsetSplitMode.Dimension : ImageAccessorSplitMode;
			globalWeights = 1.0 / (TotalLoopCount * (splitMode == ImageSubsetSplitMode.Tile ? inputImageAccessorArray[0].Bounds.SizeM : 1));

			//in case of roi processing, no macro parallelization is performed
			var inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
			var outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
			// Each matching input/output sub-accessor pair is passed back into the base array
			// execution, which eventually reaches the 2d or 3d accessor methods below.
			inputImageAccessorCollection.ExecuteImageAccessorCollection(outputImageAccessorCollection, base.ExecuteImageAccessorArray);
		}

		//initializes the output image with propper resolution given the input image and the function parameters
		protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
		{
			// Only ImageDocument references get custom initialization; any other reference type
			// falls through to the base implementation.
			if (referenceImage is ImageDocument)
			{
				base.SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage); //update ChannelArgMin and ChannelArgMax if reference image has Lambda-Z dimension
				var inputImageDocument = referenceImage as ImageDocument;
				var outputImageDocument = outputImage as ImageDocument;
				var primitive = GetPrimitive();
				var bounds = primitive.GetBounds(inputImageDocument);
				// The output pixel type comes from WaveletHelper, based on the input pixel type
				// and the selected wavelet.
				var newPixelType = WaveletHelper.GetOutputPixelType(inputImageDocument.PixelType, Wavelet, true);

				if (ImageAccessorSplitMode == ImageSubsetSplitMode.Dimension)
				{
					outputImageDocument.Initialize(newPixelType, bounds);
				}
				else
				{
					// In tile mode the sub-blocks are rebuilt from the input. A block is kept only
					// if its scale is 1 within a tolerance of 0.01 and its start along
					// ProcessingDimension lies inside the new size; the document bounds are then
					// recalculated from the kept blocks.
					outputImageDocument.SubBlocks.Clear();
					var iSize = bounds.GetSize(ProcessingDimension);
					foreach (var sb in inputImageDocument.SubBlocks)
					{
						if (IpMath.Compare(sb.Scale, 1, 0.01))
						{
							var subBounds = primitive.GetBounds(sb.Bounds);

							if (subBounds.GetStart(ProcessingDimension) < iSize)
							{
								outputImageDocument.SubBlocks.Add(new ImageSubBlock(newPixelType, subBounds));
							}
						}
					}
					outputImageDocument.RecalculateBounds();
				}

				// The whole metadata is cloned first, and then the scaling and the display setting
				// are replaced with the values computed by the primitive.
				outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
				outputImageDocument.Metadata.Scaling = primitive.GetScaling(inputImageDocument.Metadata.Scaling);
				outputImageDocument.DocumentSubType = inputImageDocument.DocumentSubType;
				outputImageDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(inputImageDocument);
			}
			else
			{
				base.InitializeOutputImageOverride(referenceImage, outputImage);
			}
		}

		protected override ImageProcessingPrimitive GetPrimitive()
		{
			// IsMultiDimensional decides whether all bounds and tiling work go through the 3d or
			// the 2d primitive.
			if (IsMultiDimensional)
			{
				return Get3dPrimitive();
			}
			return Get2dPrimitive();
		}

		protected override void OnInputChanged()
		{
			base.OnInputChanged();
			UpdateProcessingTilesUI();
		}

		#endregion protected


		#region private

		/// <summary>
		/// Called only in the shear stage of ExecuteImageAccessor3d and only has an effect for XYZ.
		/// It runs in place on the merged subband with the filter cleared. With tiling, it makes
		/// two passes (ZY, then ZX), each at half weight, so together they consume one progress
		/// share.
		/// </summary>
		void DownSampleQuad3d(ImageAccessor[] quadArray, double weight)
		{
			filter = null;
			var subband = WaveletHelper.GetSubband(quadArray);
			if (Dimension == ProcessingDimensions.XYZ)
			{
				#region spatial
				if (UseTiling)
				{
					weight *= 0.5;
					BlockMode = Image3dTileMode.ZY;
					tilingDimension = ProcessingDimensions.Y;
					composer.ExecuteImageAccessor3dArray(new[] { subband }, new[] { subband }, weight);
					BlockMode = Image3dTileMode.ZX;
					tilingDimension = ProcessingDimensions.Z;
					composer.ExecuteImageAccessor3dArray(new[] { subband }, new[] { subband }, weight);
				}
				else
				{
					tilingDimension = ProcessingDimensions.YZ;
					composer.ExecuteImageAccessor3dArray(new[] { subband }, new[] { subband }, weight);
				}
				#endregion spatial
			}
		}

		/// <summary>
		/// Counterpart of DownSampleQuad3d for pairs of subbands: YZ and XZ run one in-place pass
		/// along Z, XY runs one along Y, and every other dimension does nothing.
		/// </summary>
		void DownSampleDuo2d(ImageAccessor[] duoArray, double weight)
		{
			filter = null;
			var subband = WaveletHelper.GetSubband(duoArray);

			switch (Dimension)
			{
				case ProcessingDimensions.YZ:
				case ProcessingDimensions.XZ:
					BlockMode = Image3dTileMode.ZX;
					tilingDimension = ProcessingDimensions.Z;
					composer.ExecuteImageAccessor3dArray(new[] { subband }, new[] { subband }, weight);
					break;
				case ProcessingDimensions.XY:
					BlockMode = Image3dTileMode.ZY;
					tilingDimension = ProcessingDimensions.Y;
					composer.ExecuteImageAccessor3dArray(new[] { subband }, new[] { subband }, weight);
					break;
			}
		}

		#endregion private


		#region private 2d

		/// <summary>
		/// Counts the composer runs that ExecuteImageAccessor2d will make and gives each an equal
		/// share. Per level this is one run, or with tiling one per axis in Dimension. Example:
		/// Levels 3, tiling, XY gives 6 runs, each weighted globalWeights / 6.
		/// </summary>
		double GetProgressWeight2d()
		{
			var i = 0d;
			for (var level = Levels - 1; level >= 0; level--)
			{
				if (UseTiling)
				{
					if ((Dimension & ProcessingDimensions.X) != 0)
					{
						i += 1;
					}
					if ((Dimension & ProcessingDimensions.Y) != 0)
					{
						i += 1;
					}
				}
				else
				{
					i += 1;
				}
			}

			// Accounts for the extra final run that ExecuteImageAccessor2d makes in the untouchedY
			// case.
			if (Dimension == ProcessingDimensions.Y && wavelet >= Wavelet.DualTreeComplex10)
			{
				i++;
			}

			return globalWeights / i;
		}
	
		/// <summary>
		/// A new primitive is built on every call from the current shared fields, so its behaviour
		/// depends on when it is called. The level loop must set currentLevel, tilingDimension,
		/// filter and paddingBorder before each composer run. Only the slice part of the padding
		/// border is passed in 2d.
		/// </summary>
		Processing.Primitives.WaveletReconstruction2d Get2dPrimitive()
		{
			var allLevels = Levels;

			return new Processing.Primitives.WaveletReconstruction2d
			{
				Wavelet = Wavelet,
				ProcessingDimension = Dimension,
				TilingDimension = tilingDimension,
				Level = currentLevel,
				AllLevels = allLevels,
				Stationary = Stationary,
				CoordLookupX = coordLookupX,
				CoordLookupY = coordLookupY,
				PaddingBorder = paddingBorder.BorderSlice,
				Filter = filter
			};
		}

		#endregion private 2d


		#region private 3d

		/// <summary>
		/// Mirrors ExecuteImageAccessor3d. For wavelets from DualTreeComplex10 onward, each level adds
		/// 14 runs for XYZ (7 octants, each with a slice run and a downsample share) or 6 for
		/// two-axis dimensions (3 quadrants × 2). It then adds the axis runs, plus one per level in
		/// the Y, Z, YZ or XZ cases. Example: Levels 2, XYZ, tiling gives 2 × (14 + 3) = 34.
		/// </summary>
		double GetProgressWeight3d()
		{
			var i = 0d;
			for (var level = Levels - 1; level >= 0; level--)
			{
				if (Wavelet >= Wavelet.DualTreeComplex10)
				{
					//the reserve for adjusting dimensions after decoding
					switch (Dimension)
					{
						case ProcessingDimensions.XYZ:
							i += 14;
							break;
						case ProcessingDimensions.XY:
						case ProcessingDimensions.XZ:
						case ProcessingDimensions.YZ:
							i += 6;
							break;
					}
				}

				if (UseTiling)
				{
					if ((Dimension & ProcessingDimensions.X) != 0)
					{
						i += 1;
					}
					if ((Dimension & ProcessingDimensions.Y) != 0)
					{
						i += 1;
					}
					if ((Dimension & ProcessingDimensions.Z) != 0)
					{
						i += 1;
					}
				}
				else
				{
					i += 1;
				}

				//the reserve for adjusting dimensions after decoding
				var untouched = Wavelet >= Wavelet.DualTreeComplex10;
				var dualY = Dimension == ProcessingDimensions.Y && untouched;
				var dualZ = Dimension == ProcessingDimensions.Z && untouched;
				var dualYZ = Dimension == ProcessingDimensions.YZ && untouched;
				var dualXZ = Dimension == ProcessingDimensions.XZ && untouched;
				var dual = dualY || dualZ || dualYZ || dualXZ;
				if (dual)
				{
					i++;
				}
			}
			return globalWeights / i;
		}

		/// <summary>
		/// Same construction as Get2dPrimitive, but it also passes the Z lookup, the full 3d
		/// padding border and UsedImageDimension as the third axis.
		/// </summary>
		Primitives.WaveletReconstruction3d Get3dPrimitive()
		{
			var allLevels = Levels;

			return new Primitives.WaveletReconstruction3d
				{
					Wavelet = Wavelet,
					ProcessingDimension = Dimension,
					TilingDimension = tilingDimension,
					Level = currentLevel,
					AllLevels = allLevels,
					Stationary = Stationary,
					CoordLookupX = coordLookupX,
					CoordLookupY = coordLookupY,
					CoordLookupZ = coordLookup3rd,
					PaddingBorder = paddingBorder,
					Filter = filter,
					ThirdDimension = UsedImageDimension
				};
		}

		#endregion private 3d


		#region private function variables

		/// <summary>
		/// Non-null only while ExecuteCore runs; GetProgressInfo reads it from a local copy.
		/// </summary>
		private FunctionComposer composer;

		/// <summary>
		/// These lookups are captured from the primitive in GetTilingReference2d or
		/// GetTilingReference3d, then handed to every primitive built later for the same run.
		/// </summary>
		private CoordinateLookup coordLookupX;
		private CoordinateLookup coordLookupY;
		private CoordinateLookup coordLookup3rd;

		/// <summary>
		/// The axis of the current composer run. None marks the final run of the untouched cases,
		/// and PreExecute2d treats that run specially.
		/// </summary>
		private ProcessingDimensions tilingDimension;
		/// <summary>
		/// The Dimension3rd value saved by PreExecuteOverride and restored by PostExecuteOverride.
		/// </summary>
		private ThirdProcessingDimension old3rdDim;

		Image3dBorder paddingBorder = Image3dBorder.Empty;
		/// <summary>
		/// Set before every composer run so that Execute2d and Execute3d can size their output
		/// tiles with the pixel type of that run's target accessor.
		/// </summary>
		PixelType currentOutputPixelType;
		/// <summary>
		/// Picks the stationary band that the current run writes into. Axis runs within a level go
		/// in the order Z, Y, X, and only the last axis of the level moves the output to
		/// currentLevel - 1. Example: XY with currentLevel 2 gives 2 for the Y run and 1 for the X
		/// run.
		/// </summary>
		int GetPreviousLevel()
		{
			var prevLevel = currentLevel - 1;
			switch (Dimension)
			{
				case ProcessingDimensions.XY:
					return tilingDimension == ProcessingDimensions.Y ? currentLevel : prevLevel;
				case ProcessingDimensions.XZ:
				case ProcessingDimensions.YZ:
					return tilingDimension == ProcessingDimensions.Z ? currentLevel : prevLevel;
				case ProcessingDimensions.XYZ:
					return tilingDimension == ProcessingDimensions.Z || tilingDimension == ProcessingDimensions.Y ? currentLevel : prevLevel;
				default:
					return prevLevel;
			}
		}

		#endregion private function variables


		#region private function properties
		/// <summary>
		/// Filter object from the current primitive. The downsample helpers clear it so that their
		/// runs build primitives without it.
		/// </summary>
		private object filter;
		private int currentLevel;
		/// <summary>
		/// 2 during the shear stage of ExecuteImageAccessor3d and 1 otherwise (0 before the first
		/// run). Values below 2 enable the custom tiling reference and the stationary offsets.
		/// </summary>
		int pass;

		Wavelet wavelet;
		bool stationary;
		/// <summary>
		/// Share of total progress for one accessor run, computed in ExecuteImageAccessorArray and
		/// divided further by the GetProgressWeight methods.
		/// </summary>
		double globalWeights;

		#endregion private function properties





		#region 2d processing

		protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			var weight = GetProgressWeight2d();
			var untouchedY = Dimension == ProcessingDimensions.Y && Wavelet >= Wavelet.DualTreeComplex10;

			var inputAccessor = inputImageAccessor;
			var outputAccessor = outputImageAccessor;
			// For stationary processing or wavelets from DualTreeComplex10 onward, intermediate
			// levels go into a fresh copy of the input. Otherwise the input is copied into the
			// real output, and intermediate levels write there directly.
			if (Stationary || Wavelet >= Wavelet.DualTreeComplex10)
			{
				outputAccessor = inputImageAccessor.CreateCopy();
			}
			else
			{
				outputAccessor.CopyPixelsFromOtherAccessor(inputImageAccessor);
			}

			for (currentLevel = Levels - 1; currentLevel >= 0; currentLevel--)
			{
				var primitive = Get2dPrimitive();
				var lastDim = primitive.LastDimension;
				// Padding is recomputed for every level from the bounds of the accessor being read
				// at that level.
				paddingBorder = primitive.GetPaddingBorder(inputAccessor.Bounds);
				filter = primitive.GetFilter();

				if (UseTiling)
				{
					// Y is processed before X, matching the order that GetPreviousLevel expects.
					if ((Dimension & ProcessingDimensions.Y) != 0)
					{
						TileMode = Image2dTileMode.Vertical;
						tilingDimension = ProcessingDimensions.Y;
						// At level 0 the run for the primitive's last axis writes straight into
						// the real output. The untouchedY case is the exception: its result stays
						// in the copy until the final run below.
						if (currentLevel == 0 && lastDim == ProcessingDimensions.Y && !untouchedY)
						{
							outputAccessor = outputImageAccessor;
						}
						currentOutputPixelType = outputAccessor.PixelType;
						composer.ExecuteImageAccessor2dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
						// The following X run reads the result of this Y run.
						inputAccessor = outputAccessor;
					}
					if ((Dimension & ProcessingDimensions.X) != 0)
					{
						TileMode = Image2dTileMode.Horizontal;
						tilingDimension = ProcessingDimensions.X;
						if (currentLevel == 0 && lastDim == ProcessingDimensions.X)
						{
							outputAccessor = outputImageAccessor;
						}
						currentOutputPixelType = outputAccessor.PixelType;
						composer.ExecuteImageAccessor2dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
					}
				}
				else
				{
					tilingDimension = Dimension;
					if (currentLevel == 0 && !untouchedY)
					{
						outputAccessor = outputImageAccessor;
					}
					currentOutputPixelType = outputAccessor.PixelType;
					composer.ExecuteImageAccessor2dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
				}
				// The next, finer level reads what this level produced.
				inputAccessor = outputAccessor;
			}

			// Final run with tilingDimension None moves the result from the working copy into the
			// real output; PreExecute2d sets the input width of this run to half the output width.
			if (untouchedY)
			{
				TileMode = Image2dTileMode.Horizontal;
				tilingDimension = ProcessingDimensions.None;
				currentOutputPixelType = outputImageAccessor.PixelType;
				composer.ExecuteImageAccessor2dArray(new[] { outputAccessor }, new[] { outputImageAccessor }, weight);
			}
		}

		/// <summary>
		/// Besides returning the reference rectangle, this captures the primitive's coordinate
		/// lookups so that later primitives for this run reuse them.
		/// </summary>
		protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
		{
			var primitive = Get2dPrimitive();
			var retVal = primitive.GetTilingReference(inputBoundingRectangle, outputBoundingRectangle);
			coordLookupX = primitive.CoordLookupX;
			coordLookupY = primitive.CoordLookupY;
			return retVal;
		}

		/// <summary>
		/// Stationary data keeps Levels bands of equal height stacked along Y. The input is shifted
		/// to the band of currentLevel and the output to the band from GetPreviousLevel, and the
		/// output is halved along the axes processed in this run. Example: height 1200, Levels 3,
		/// XY X run at level 2 gives tileHeight 400, input Y + 800, output Y + 400 and width
		/// halved.
		/// </summary>
		protected override void PreExecute2d(TileContext tileContext)
		{
			if (Stationary && currentLevel > 0)
			{
				var outputBoundingRect = tileContext.OutputBoundingRect;
				var tileHeight = outputBoundingRect.Height / Levels;

				var previousLevel = GetPreviousLevel();
				var previousOutOffset = tileHeight * previousLevel;
				var offsetInput = tileHeight * currentLevel;

				var inRect = tileContext.InputRect;
				inRect.Y += offsetInput;
				tileContext.InputRect = inRect;

				var outRect = tileContext.OutputRect;
				outRect.Y += previousOutOffset;

				// Without tiling, tilingDimension equals Dimension, so for XY both width and
				// height are halved in one run.
				var dims = tilingDimension & Dimension;
				if ((dims & ProcessingDimensions.X) != 0)
				{
					outRect.Width /= 2;
				}
				if ((dims & ProcessingDimensions.Y) != 0)
				{
					outRect.Height /= 2;
				}

				tileContext.OutputRect = outRect;
			}

			// Applies only to the final untouched run, where the input is narrowed to half the
			// output width.
			if (tilingDimension == ProcessingDimensions.None)
			{
				var inRect = tileContext.InputRect;
				inRect.Width = tileContext.OutputRect.Width / 2;
				tileContext.InputRect = inRect;
			}
			base.PreExecute2d(tileContext);
		}

		protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
		{
			var primitive = Get2dPrimitive();
			// Color types collapse to Color or ColorComplex, depending on whether they are
			// complex; all other pixel types are used unchanged.
			var pt = currentOutputPixelType.GetIsColor() ? currentOutputPixelType.IsComplex() ? PixelType.Bgr192ComplexFloat : PixelType.Color : currentOutputPixelType;

			output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, pt);

			// The primitive receives this tile's context and the execute site only for the
			// duration of the call.
			primitive.TileContext = tileContext;
			primitive.ExecuteSite = ExecuteSite;
			primitive.Execute(input2d, output2d);
			primitive.ExecuteSite = null;
		}

		#endregion 2d processing


		#region 3d processing

		/// <summary>
		/// Same level loop as the 2d path. Adapt wavelets (DualTreeComplex10 onward) add a shear stage
		/// before each level, and the tile size is tuned for the run, then restored at the end.
		/// </summary>
		protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			var weight = GetProgressWeight3d();

			var memBlockOrig = TileSize;
			// Despite its name, this sums pixel count times bytes per pixel for input and output,
			// giving their combined byte size. The primitive derives an optimal tile size from it,
			// with a floor of 10000.
			var bytesPerPixel = (double)inputImageAccessor.Bounds.GetTotalSize() * inputImageAccessor.PixelType.GetBytesPerPixel();
			bytesPerPixel += (double)outputImageAccessor.Bounds.GetTotalSize() * outputImageAccessor.PixelType.GetBytesPerPixel();
			TileSize = Math.Max(10000, Get3dPrimitive().GetOptimalTileSize(bytesPerPixel, MaxThreadCount));
			try
			{
			var applyAutoPadding = Wavelet >= Wavelet.DualTreeComplex10;
			// Untouched cases are these wavelets along Y, Z, YZ or XZ. Their level 0 result stays
			// in the working copy for the final run after the loop.
			var untouchedY = Dimension == ProcessingDimensions.Y ? applyAutoPadding : false;
			var untouchedZ = Dimension == ProcessingDimensions.Z ? applyAutoPadding : false;
			var untouchedYZ = Dimension == ProcessingDimensions.YZ ? applyAutoPadding : false;
			var untouchedXZ = Dimension == ProcessingDimensions.XZ ? applyAutoPadding : false;
			var untouchedProcessed = untouchedY || untouchedZ || untouchedYZ || untouchedXZ;

			var inputAccessor = inputImageAccessor;
			var outputAccessor = outputImageAccessor;
			if (Stationary || Wavelet >= Wavelet.DualTreeComplex10)
			{
				outputAccessor = inputImageAccessor.CreateCopy();
			}
			else
			{
				outputAccessor.CopyPixelsFromOtherAccessor(inputImageAccessor);
			}

			for (currentLevel = Levels - 1; currentLevel >= 0; currentLevel--)
			{
				if (Wavelet >= Wavelet.DualTreeComplex10) //shears
				{
					currentOutputPixelType = outputAccessor.PixelType;
					// Sizes are first reduced to the current level, then halved per sub-band.
					// Example: SizeX 512, SizeY 512, level 1, with X and Y processed: szX 256,
					// hszX 128; szY 256, hszY 128, hhszY 64. The box used is 128 wide by 64 high.
					var bounds = inputImageAccessor.Bounds.Clone();
					var sx = bounds.StartX;
					var sy = bounds.StartY;
					var stM = bounds.GetStart(UsedImageDimension);
					var szX = (Dimension & ProcessingDimensions.X) != 0 ? bounds.SizeX >> currentLevel : bounds.SizeX;
					var szY = (Dimension & ProcessingDimensions.Y) != 0 ? bounds.SizeY >> currentLevel : bounds.SizeY;
					var szM = (Dimension & ProcessingDimensions.Z) != 0 ? bounds.GetSize(UsedImageDimension) >> currentLevel : bounds.GetSize(UsedImageDimension);
					var hszX = szX >> 1;
					var hszY = szY >> 1;
					var hhszY = hszY >> 1;
					var hszM = szM >> 1;
					var hhszM = hszM >> 1;
					bounds.SizeX = hszX;
					bounds.SizeY = hhszY;
					bounds.SetSize(UsedImageDimension, hhszM);
					
					// While pass is 2, GetTilingReference3d and PreExecute3d fall back to base
					// behaviour: no primitive lookups and no stationary offsets.
					pass = 2;
					switch (Dimension)
					{
						case ProcessingDimensions.XYZ:
							// Visits the 8 octants of this level's region along X, Y and the third
							// axis. Seven of them run one slice pass on the quad array, followed
							// by the in-place downsample.
							for (int k = 0; k < 2; k++)
							{
								bounds.SetStart(UsedImageDimension, k * hszM + stM);
								for (int j = 0; j < 2; j++)
								{
									bounds.StartY = j * hszY + sy;
									for (int i = 0; i < 2; i++)
									{
										if (i == 0 && j == 0 && k == 0)
										{
											continue; //skip even x even x even since it will be done in next loop
										}
										bounds.StartX = i * hszX + sx;
										var quadArray = WaveletHelper.GetQuadSubbandArray(outputAccessor, bounds, UsedImageDimension);
										BlockMode = Image3dTileMode.Slice;
										composer.ExecuteImageAccessor3dArray(quadArray, quadArray, weight);
										DownSampleQuad3d(quadArray, weight);
									}
								}
							}
							inputAccessor = outputAccessor;
							break;
						case ProcessingDimensions.YZ:
							// YZ spans the full X size and visits 3 of the 4 Y/third-axis
							// quadrants.
							bounds.SizeX = szX;
							for (int k = 0; k < 2; k++)
							{
								bounds.SetStart(UsedImageDimension, k * hszM + stM);
								for (int j = 0; j < 2; j++)
								{
									bounds.StartY = j * hszY + sy;
									if (j == 0 && k == 0)
									{
										continue; //skip even x even x even since it will be done in next loop
									}

									var duoArray = WaveletHelper.GetDuoSubbandArray(outputAccessor, bounds, Dimension, UsedImageDimension);
									BlockMode = Image3dTileMode.Slice;
									composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
									DownSampleDuo2d(duoArray, weight);
								}
							}
							inputAccessor = outputAccessor;
							break;
						case ProcessingDimensions.XZ:
							// XZ spans the full Y size and steps the quadrants along X and the
							// third axis.
							bounds.SizeY = szY;
							for (int k = 0; k < 2; k++)
							{
								bounds.SetStart(UsedImageDimension, k * hszM + stM);
								for (int j = 0; j < 2; j++)
								{
									bounds.StartX = j * hszX + sx;
									if (j == 0 && k == 0)
									{
										continue; //skip even x even x even since it will be done in next loop
									}

									var duoArray = WaveletHelper.GetDuoSubbandArray(outputAccessor, bounds, Dimension, UsedImageDimension);
									BlockMode = Image3dTileMode.Slice;
									composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
									DownSampleDuo2d(duoArray, weight);
								}
							}
							inputAccessor = outputAccessor;
							break;
						case ProcessingDimensions.XY:
							// XY spans the full third-axis size and steps the quadrants along X
							// and Y.
							bounds.SetSize(UsedImageDimension, szM);
							for (int k = 0; k < 2; k++)
							{
								bounds.StartY = k * hszY + sy;
								for (int j = 0; j < 2; j++)
								{
									if (j == 0 && k == 0)
									{
										continue; //skip even x even x even since it will be done in next loop
									}

									bounds.StartX = j * hszX + sx;
									var duoArray = WaveletHelper.GetDuoSubbandArray(outputAccessor, bounds, Dimension, UsedImageDimension);
									BlockMode = Image3dTileMode.Slice;
									composer.ExecuteImageAccessor3dArray(duoArray, duoArray, weight);
									DownSampleDuo2d(duoArray, weight);
								}
							}
							inputAccessor = outputAccessor;
							break;
					}

					// Back to normal runs: the tiling callbacks use the primitive's reference and
					// stationary offsets again.
					pass = 1;
				}

				var primitive = Get3dPrimitive();
				var lastDim = primitive.LastDimension;
				filter = primitive.GetFilter();

				if (UseTiling)
				{
					// Axes run in the order Z, Y, X. Padding is recomputed before each run because
					// the accessor being read changes.
					if ((Dimension & ProcessingDimensions.Z) != 0)
					{
						BlockMode = Image3dTileMode.ZX;
						tilingDimension = ProcessingDimensions.Z;
						paddingBorder = primitive.GetPaddingBorder(inputAccessor.Bounds);
						// Like in 2d, only the last axis at level 0 writes to the real output,
						// unless an untouched case involving Z keeps the result in the working
						// copy.
						if (currentLevel == 0 && lastDim == ProcessingDimensions.Z && !(untouchedZ || untouchedYZ || untouchedXZ))
						{
							outputAccessor = outputImageAccessor;
						}
						currentOutputPixelType = outputAccessor.PixelType;
						composer.ExecuteImageAccessor3dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
						inputAccessor = outputAccessor;
					}
					if ((Dimension & ProcessingDimensions.Y) != 0)
					{
						BlockMode = Image3dTileMode.ZY;
						tilingDimension = ProcessingDimensions.Y;
						paddingBorder = primitive.GetPaddingBorder(inputAccessor.Bounds);
						if (currentLevel == 0 && lastDim == ProcessingDimensions.Y && !(untouchedY || untouchedYZ))
						{
							outputAccessor = outputImageAccessor;
						}
						currentOutputPixelType = outputAccessor.PixelType;
						composer.ExecuteImageAccessor3dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
						inputAccessor = outputAccessor;
					}
					if ((Dimension & ProcessingDimensions.X) != 0)
					{
						BlockMode = Image3dTileMode.XY;
						tilingDimension = ProcessingDimensions.X;
						paddingBorder = primitive.GetPaddingBorder(inputAccessor.Bounds);
						if (currentLevel == 0 && lastDim == ProcessingDimensions.X && !untouchedXZ)
						{
							outputAccessor = outputImageAccessor;
						}
						currentOutputPixelType = outputAccessor.PixelType;
						composer.ExecuteImageAccessor3dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
					}
				}
				else
				{
					tilingDimension = Dimension;
					paddingBorder = primitive.GetPaddingBorder(inputAccessor.Bounds);
					if (currentLevel == 0 && !untouchedProcessed)
					{
						outputAccessor = outputImageAccessor;
					}
					currentOutputPixelType = outputAccessor.PixelType;
					composer.ExecuteImageAccessor3dArray(new[] { inputAccessor }, new[] { outputAccessor }, weight);
				}
				inputAccessor = outputAccessor;
			}

			// Final copy into the real output for the untouched cases, run slice by slice with
			// tilingDimension None.
			if (untouchedProcessed)
			{
				BlockMode = Image3dTileMode.Slice;
				tilingDimension = ProcessingDimensions.None;
				currentOutputPixelType = outputImageAccessor.PixelType;
				composer.ExecuteImageAccessor3dArray(new[] { outputAccessor }, new[] { outputImageAccessor }, weight);
			}
			}
			finally
			{
				// Restores the tile size saved at the start so that later runs of this function start
				// from the same setting.
				pass = 1;
				TileSize = memBlockOrig;
			}
		}

		/// <summary>
		/// In normal runs the primitive supplies the reference box and its X, Y and Z lookups are
		/// captured; during the shear stage the base reference is used.
		/// </summary>
		protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
		{
			if (pass < 2)
			{
				var primitive = Get3dPrimitive();
				var retVal = primitive.GetTilingReference(inputBoundingBox, outputBoundingBox);
				coordLookupX = primitive.CoordLookupX;
				coordLookupY = primitive.CoordLookupY;
				coordLookup3rd = primitive.CoordLookupZ;
				return retVal;
			}
			return base.GetTilingReference3d(inputBoundingBox, outputBoundingBox);
		}

		protected override void PreExecute3d(BlockContext blockContext)
		{
			// The 2d pre-step is reused on a tile view of the block and merged back. Stationary
			// runs at a level above 0 also halve the output depth when Z is processed.
			if (pass < 2)
			{
				var tileContext = blockContext.GetTileContext();
				PreExecute2d(tileContext);
				blockContext.Merge(tileContext);

				if (currentLevel > 0 && Stationary)
				{
					var outputBoundingBox = blockContext.OutputBox;
					var dims = tilingDimension & Dimension;
					if ((dims & ProcessingDimensions.Z) != 0)
					{
						outputBoundingBox.Depth /= 2;
					}
					blockContext.OutputBox = outputBoundingBox;
				}
			}		
			base.PreExecute3d(blockContext);
		}
		
		protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
		{
			// Several inputs come from the quad or duo subband arrays of the shear stage and are
			// combined by MakeReal; a single image takes the base path.
			if (inputs3d.Length > 1)
			{
				Primitives.WaveletReconstruction3d.MakeReal(inputs3d, outputs3d);
			}
			else
			{
				base.Execute3d(inputs3d, outputs3d, tileContext);
			}
		}

		protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
		{
			var primitive = Get3dPrimitive();
			// Same pixel-type rule as Execute2d. The output block is allocated without a border,
			// at the size of the output box.
			var pt = currentOutputPixelType.GetIsColor() ? currentOutputPixelType.IsComplex() ? PixelType.Bgr192ComplexFloat : PixelType.Color : currentOutputPixelType;
			output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, pt, Image3dBorder.Empty);
			
			primitive.BlockContext = blockContext;
			primitive.ExecuteSite = ExecuteSite;
			primitive.Execute(input3d, output3d);
			primitive.ExecuteSite = null;
		}
		
		#endregion 3d processing

		#region UI

		/// <summary>
		/// Stationary is settled first, then Dimension, because the level maximum computed last
		/// depends on Dimension and Dimension3rd.
		/// </summary>
		void UpdateUI()
		{
			UpdateProcessingTilesUI();
			UpdateStationaryMetadata();
			UpdateDimensionMetadata();
			UpdateLevelsMetadata();
		}

		void UpdateProcessingTilesUI()
		{
			// Any input that is not an ImageDocument with tiled bounds hides ProcessTiles.
			var inputImage = Input as ImageDocument;
			if (inputImage != null && inputImage.Bounds.IsTiles == true)
			{
				Metadata[ReflectionHelper.GetMemberName(() => ProcessTiles)].Visibility = Visibility.Visible;
				return;
			}
			Metadata[ReflectionHelper.GetMemberName(() => ProcessTiles)].Visibility = Visibility.Collapsed;
		}
		void UpdateDimensionMetadata()
		{
			var dimensions = Metadata.GetValueMetadata<MetadataListItemCollection>(ReflectionHelper.GetMemberName(() => Dimension));
			if (dimensions != null)
			{
				Dimension = dimensions.ManageDimensionListItems(Dimension, Dimension3rd);
			}
		}

		void UpdateStationaryMetadata()
		{
			// For these wavelets Stationary is forced to false and hidden; the setter always
			// accepts false, so this cannot throw.
			if (Wavelet >= Wavelet.DualTreeComplex10)
			{
				Stationary = false;
				Metadata[ReflectionHelper.GetMemberName(() => Stationary)].Visibility = Visibility.Collapsed;
				return;
			}
			Metadata[ReflectionHelper.GetMemberName(() => Stationary)].Visibility = Visibility.Visible;
		}

		void UpdateLevelsMetadata()
		{
			// Without an ImageDocument input, the slider and Levels stay unchanged. Otherwise the
			// range becomes 1 to the primitive's maximum and Levels is lowered to fit. Example:
			// Levels 6 with maxLevel 4 becomes 4.
			var inputImage = Input as ImageDocument;
			if (inputImage != null)
			{
				var bounds = inputImage.Bounds;
				var maxLevel = Dimension3rd == ThirdProcessingDimension.None ? Get2dPrimitive().GetMaxDecimationLevel(bounds) : Get3dPrimitive().GetMaxDecimationLevel(bounds);
				SetSlider(ReflectionHelper.GetMemberName(() => Levels), 1, maxLevel, 1);
				Levels = Math.Min(Levels, maxLevel);
			}
		}

		/// <summary>
		/// Rewrites the range metadata attached to the named property in place: its minimum,
		/// maximum and small step.
		/// </summary>
		void SetSlider(string item, double setValLow, double setValHigh, double setChange)
		{
			var metasliders = Metadata.GetValueMetadata<RangeMetadata>(item);
			metasliders.Maximum = setValHigh;
			metasliders.Minimum = setValLow;
			metasliders.SmallChange = setChange;
		}

		#endregion UI
	}
}
