/*
 * Computes a forward or inverse discrete Fourier transform over whole images in two or three
 * dimensions and hands each tile or block to a new FFT2d or FFT3d primitive. A run goes through
 * the checks in PreExecuteOverride, then ExecuteCore, which creates a FunctionComposer, then
 * per-accessor dispatch; PostExecuteOverride then tags the output. Without tiling, one primitive
 * call covers all axes. With tiling, the transform is split into one pass per axis, and the shared
 * pass field tells Execute2d and Execute3d which axis to transform and which pixel type to
 * allocate. A tiled inverse with Auto normalization and a real reference type first runs into a
 * float temporary to collect normMin and normMax, then writes the output.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Represents a Fourier Transform function that can calculate
	/// image -> complex and complex-> image as well as in-place,
	/// multidimensional and real windowing (Hanning, Welch, ...).
	/// </summary>
	public class FFT : MultiDimensionalIPFunction1In1Out
	{
		#region Private Fields

		/// <summary>
		/// Created for each ExecuteCore run and cleared afterwards; every per-pass delegate call
		/// goes through it with a progress weight, and GetProgressInfo merges its progress while it
		/// is set.
		/// </summary>
		private FunctionComposer composer;
		/// <summary>
		/// Pixel type that Execute2d and Execute3d allocate each output tile with. The accessor
		/// methods set it before each pass, because intermediate inverse passes keep the input's
		/// pixel type and only the last pass writes the output's.
		/// </summary>
		private PixelType currentPixelType;
		/// <summary>
		/// Running extremes handed to each primitive and widened with the values it reports back;
		/// they are reset to inverted extremes only on the auto-normalized tiled inverse path, so
		/// the first Math.Min and Math.Max take the primitive's values.
		/// </summary>
		private float normMin;
		private float normMax;
		/// <summary>
		/// Share of total progress for one ExecuteImageAccessorArray call, split further by the
		/// number of passes.
		/// </summary>
		private double progressWeight;
		/// <summary>
		/// Current pass, from 1 to 4. It selects the axis in Execute2d and Execute3d and the single
		/// final step in the accessor methods, and it switches primitive normalization off on pass
		/// 3 (2d) or pass 4 (3d).
		/// </summary>
		private int pass;
		#endregion

		#region Construction

		/// <summary>
		/// Construction
		/// </summary>
		public FFT()
		{
			// These are defaults only; tiled runs overwrite TileMode and BlockMode on every pass.
			TileMode = Image2dTileMode.TileIndependent;
			BlockMode = Image3dTileMode.BlockIndependent;

			// ExecuteImageAccessorArray still falls back to complete-image splitting whenever
			// RoiBounds is set.
			CanRoiProcessing = false;

			// Registers Window as a metadata property listing every DftWindowMode value with None
			// as default, and gives it a localized display text.
			this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Window", MetadataListItemCollection.ForEnum(typeof(DftWindowMode)), DftWindowMode.Rectangular));
			this.Metadata["Window"].Text = Localizer.Instance.GetString("DFTViewerPlugin_Window", "Window");

			ImageAccessorSplitMode = ImageSubsetSplitMode.ByCompleteImage;
			// Starting from the metadata default keeps the property and its metadata entry in
			// agreement.
			Window = this.Metadata["Window"].GetDefaultValue<DftWindowMode>();
			BlockShift = false;
			Dimension = ProcessingDimensions.XYZ;
			// The defaults give a forward, exactly normalized transform over XYZ without block
			// shift; because these properties are protected, only derived classes change them.
			IsInvers = false;
			Normalization = FTNormalization.Exact;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the window mode.
		/// </summary>
		[FunctionProperty]
		public DftWindowMode Window
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether block are shifted.
		/// </summary>
		protected bool BlockShift
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the transformation dimension.
		/// </summary>
		protected ProcessingDimensions Dimension
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to calculate the inverse transform.
		/// </summary>
		protected bool IsInvers
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the normalization strategy.
		/// </summary>
		protected FTNormalization Normalization
		{
			get;
			set;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns progress information.
		/// </summary>
		/// <returns>
		/// Instance of <see cref="ProgressInfo"/>.
		/// </returns>
		public override ProgressInfo GetProgressInfo()
		{
			// The field is read once because ExecuteCore clears it in a finally block; the local
			// copy keeps the null check and the call on the same instance.
			FunctionComposer currentComposer = composer;

			ProgressInfo currentInfo = base.GetProgressInfo();
			if (currentComposer != null)
			{
				return currentComposer.GetProgressInfo(currentInfo);
			}

			return currentInfo;
		}

		/// <summary>
		/// Invoked before the execution core is executed.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			var input = Input as ImageDocument;
			// An inverse needs input recognised as a Fourier transform; this runs before base
			// validation, so such input fails first.
			if (IsInvers && !FFTHelpers.IsValidFourierTransform(input))
			{
				throw new ImageProcessingException(Localizer.Instance.GetString("DFT_InvalidInput", "Please provide a valid DFT input image."));
			}

			base.PreExecuteOverride();

			// After base validation, an image that is not uniform in the processing dimension is
			// rejected.
			if (!input.IsUniform(ProcessingDimension))
			{
				throw new ImageProcessingException(Localizer.Instance.GetString("DFT_NonUniformInput", "Please provide an input image that is uniform in all processing dimensions."));
			}

			ProcessingDFTMetadata parameter = FFTHelpers.GetDFTParameter(input);
			// For an inverse whose stored reference pixel type is not an integer type, Auto
			// becomes Exact, so the min/max prepass in ExecuteImageAccessorArray, which requires
			// Auto, is skipped.
			if (IsInvers && parameter.HasRefPixelType)
			{
				var refPixelType = FFTHelpers.GetDFTReferencePixelType(input);
				if (!refPixelType.GetIsInteger() && Normalization == FTNormalization.Auto)
				{
					Normalization = FTNormalization.Exact;
				}
			}
		}

		/// <summary>
		/// Executes the core of the function.
		/// </summary>
		protected override void ExecuteCore()
		{
			// A fresh composer per run, so progress starts clean each execution.
			composer = new FunctionComposer(this);

			try
			{
				// Resetting pass keeps a previous run's final value from affecting axis choice or
				// primitive normalization.
				pass = 1;
				base.ExecuteCore();
			}
			finally
			{
				// Cleared even when execution throws, so GetProgressInfo stops delegating to it.
				composer = null;
			}
		}

		/// <summary>
		/// Invoked after the execution core is executed.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			base.PostExecuteOverride();

			// An inverse result clears the subtype, so it is no longer tagged as frequency data; a
			// forward result records the split mode in its DFT metadata and is tagged "DFT".
			if (IsInvers)
			{
				((ImageDocument)Output).DocumentSubType = null;
			}
			else
			{
				ProcessingDFTMetadata parameter = FFTHelpers.GetDFTParameter(Output);
				if (parameter != null)
				{
					parameter.RefSplitMode = ImageAccessorSplitMode;
				}

				((ImageDocument)Output).DocumentSubType = "DFT";
			}
		}

		/// <summary>
		/// Gets an array of <see cref="ImageAccessorCollection"/> for the input image.
		/// Each <see cref="ImageAccessorCollection"/> instance represents a subset of the input image.
		/// </summary>
		/// <param name="splitMode">
		/// The splitmode to be used instead of <see cref="ImageProcessingFunction.ImageAccessorSplitMode"/>
		/// </param>
		/// <returns>
		/// An array of <see cref="ImageAccessorCollection"/> instances.
		/// </returns>
		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			// Whatever mode is requested, input accessors always cover the complete image; plane
			// splitting is applied later in ExecuteImageAccessorArray.
			splitMode = ImageSubsetSplitMode.ByCompleteImage;
			return base.GetInputSubsetImageAccessors(splitMode);
		}

		/// <summary>
		/// Gets an array of <see cref="ImageAccessorCollection"/> for the output image.
		/// Each <see cref="ImageAccessorCollection"/> instance represents a subset of the output image.
		/// </summary>
		/// <param name="splitMode">
		/// The splitmode to be used instead of <see cref="ImageProcessingFunction.ImageAccessorSplitMode"/>
		/// </param>
		/// <returns>
		/// An array of <see cref="ImageAccessorCollection"/> instances.
		/// </returns>
		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			// Mirrors the input side so input and output accessors always have the same layout.
			splitMode = ImageSubsetSplitMode.ByCompleteImage;
			return base.GetOutputSubsetImageAccessors(splitMode);
		}

		/// <summary>
		/// Executes on array of <see cref="ImageAccessor"/> instances.
		/// </summary>
		/// <param name="inputImageAccessorArray">
		/// Input <see cref="ImageAccessor"/> array.
		/// </param>
		/// <param name="outputImageAccessorArray">
		/// Output <see cref="ImageAccessor"/> array.
		/// </param>
		protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// An ROI forces complete-image splitting; otherwise the configured split mode is used.
			ImageSubsetSplitMode splitMode = RoiBounds != null ? ImageSubsetSplitMode.ByCompleteImage : ImageAccessorSplitMode;
			// Example: TotalLoopCount 2 with ByPlane over SizeM 5 gives 1/10 per plane; any other
			// mode gives 1/2.
			progressWeight = 1d / (this.TotalLoopCount * (splitMode == ImageSubsetSplitMode.ByPlane ? inputImageAccessorArray[0].Bounds.SizeM : 1));

			ImageAccessorCollection[] inputImageAccessorCollectionArray = inputImageAccessorArray.GetImageAccessorCollection(splitMode, ProcessingDimension);
			ImageAccessorCollection[] outputImageAccessorCollectionArray = outputImageAccessorArray.GetImageAccessorCollection(splitMode, ProcessingDimension);

			var parameter = FFTHelpers.GetDFTParameter(Input);
			// A complex reference type means the inverse result stays complex, so only real
			// results take the min/max prepass.
			bool isComplex = parameter.HasRefPixelType && parameter.RefPixelType.Value.IsComplex();

			// Two runs: the first transforms into a float temporary and accumulates normMin and
			// normMax over all tiles, and the second writes the temporary into the real output.
			if (IsInvers && Normalization == FTNormalization.Auto && UseTiling && !isComplex)
			{
				normMax = float.MinValue;
				normMin = float.MaxValue;

				// Color output gets a three-float BGR buffer and anything else a single float,
				// whatever the final output type is.
				PixelType tempPixelType = Output.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
				ImageSubBlockCollection subBlocks = new ImageSubBlockCollection();

				// One sub-block per output collection entry with the same bounds, so the temporary
				// mirrors the output layout.
				for (int i = 0; i < outputImageAccessorCollectionArray[0].Count; i++)
				{
					ImageSubBlock subBlock = new ImageSubBlock();
					subBlock.Initialize(tempPixelType, outputImageAccessorCollectionArray[0][i].Bounds);
					subBlocks.Add(subBlock);
				}

				using (ImageAccessor tempImageAccessor = new ImageAccessor(subBlocks, outputImageAccessorArray[0].Bounds))
				{
					pass = 1;
					tempImageAccessor.SetContainerImageReference(outputImageAccessorArray[0].Container);

					ImageAccessorCollection tempImageAccessorCollection = tempImageAccessor.GetImageAccessorCollection(splitMode, ProcessingDimension);

					// In the first run each accessor method performs its own passes, which leaves
					// pass at 2 in 2d or 3 in 3d, with the extremes filled.
					inputImageAccessorCollectionArray.ExecuteImageAccessorCollections(new[] { tempImageAccessorCollection }, base.ExecuteImageAccessorArray);

					// The increment yields 3 or 4. The accessor methods treat that value as a
					// single final step from the temporary into the output, and the primitive
					// getters then set normalization to None.
					pass++;
					tempImageAccessorCollection.ExecuteImageAccessorCollection(outputImageAccessorCollectionArray[0], base.ExecuteImageAccessorArray);
				}
			}
			else
			{
				// Every other case transforms input straight into output.
				inputImageAccessorCollectionArray.ExecuteImageAccessorCollections(outputImageAccessorCollectionArray, base.ExecuteImageAccessorArray);
			}
		}

		/// <summary>
		/// Executes on a single 2d <see cref="ImageAccessor"/> instance.
		/// </summary>
		/// <param name="inputImageAccessorArray">
		/// Input 2d <see cref="ImageAccessor"/> instance.
		/// </param>
		/// <param name="outputImageAccessorArray">
		/// Output 2d <see cref="ImageAccessor"/> instance.
		/// </param>
		protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			ImageAccessor input = inputImageAccessorArray[0];
			ImageAccessor output = outputImageAccessorArray[0];

			// This default serves the non-tiled and forward cases; the inverse path overrides it
			// on each pass.
			this.currentPixelType = output.PixelType;

			if (!UseTiling)
			{
				// Without tiling, a single primitive call transforms both axes and takes the full
				// weight.
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { input }, new[] { output }, progressWeight);
			}
			else if (IsInvers)
			{
				// Under Auto the weight is split over three composer calls, two in the first run
				// and one in the final step, and otherwise over two; for example, progressWeight
				// 0.5 gives about 0.167 per call under Auto.
				double weight = progressWeight / (Normalization == FTNormalization.Auto ? 3 : 2);
				// Pass 3 only arrives from the second run in ExecuteImageAccessorArray.
				if (pass == 3)
				{
					TileMode = Image2dTileMode.TileComplete;
					composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { input }, new[] { output }, weight);
				}
				else
				{
					// The standalone clone holds the half-transformed image between passes and has
					// the input's pixel type.
					using (ImageAccessor tempImageAccessor = input.CloneAsStandaloneInstance())
					{
						pass = 1;
						TileMode = Image2dTileMode.TileRows;
						currentPixelType = input.PixelType;
						// Pass 1 works in row tiles, and Execute2d maps an inverse pass 1 to the Y
						// axis.
						composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { input }, new[] { tempImageAccessor }, weight);

						pass = 2;
						TileMode = Image2dTileMode.TileComplete;
						currentPixelType = output.PixelType;
						// Pass 2 uses complete tiles along X and allocates the output pixel type.
						composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { tempImageAccessor }, new[] { output }, weight);
					}
				}
			}
			else
			{
				// Forward order is X into the output first, then Y in place on the output, the
				// reverse of the inverse order.
				double weight = progressWeight / 2;

				pass = 1;
				TileMode = Image2dTileMode.TileComplete;
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { input }, new[] { output }, weight);

				pass = 2;
				TileMode = Image2dTileMode.TileRows;
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { output }, new[] { output }, weight);
			}
		}

		/// <summary>
		/// Executes on one 3d <see cref="ImageAccessor"/> instance.
		/// </summary>
		/// <param name="inputImageAccessorArray">
		/// Input 3d <see cref="ImageAccessor"/> instance.
		/// </param>
		/// <param name="outputImageAccessorArray">
		/// Output 3d <see cref="ImageAccessor"/> instance.
		/// </param>
		protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			ImageAccessor input = inputImageAccessorArray[0];
			ImageAccessor output = outputImageAccessorArray[0];

			this.currentPixelType = output.PixelType;

			if (!UseTiling)
			{
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { input }, new[] { output }, progressWeight);
			}
			else if (IsInvers)
			{
				// Under Auto the weight is split over four calls, three in the first run plus the
				// final step, and otherwise over three.
				double weight = progressWeight / (Normalization == FTNormalization.Auto ? 4 : 3);
				// Pass 4 only arrives from the second run in ExecuteImageAccessorArray.
				if (pass == 4)
				{
					BlockMode = Image3dTileMode.Plane;
					composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { input }, new[] { output }, weight);
				}
				else
				{
					using (ImageAccessor tempImageAccessor = input.CloneAsStandaloneInstance())
					{
						pass = 1;
						BlockMode = Image3dTileMode.Block;
						currentPixelType = input.PixelType;
						// Inverse passes run Z on blocks, then Y on rows, then X on planes; only
						// the last pass allocates the output pixel type.
						composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { input }, new[] { tempImageAccessor }, weight);

						pass = 2;
						BlockMode = Image3dTileMode.Row;
						// Pass 2 works in place on the temporary.
						composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { tempImageAccessor }, new[] { tempImageAccessor }, weight);

						pass = 3;
						BlockMode = Image3dTileMode.Plane;
						currentPixelType = output.PixelType;
						composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { tempImageAccessor }, new[] { output }, weight);
					}
				}
			}
			else
			{
				// Forward passes run X on planes, then Y and Z in place on the output.
				double weight = progressWeight / 3;

				pass = 1;
				BlockMode = Image3dTileMode.Plane;
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { input }, new[] { output }, weight);

				pass = 2;
				BlockMode = Image3dTileMode.Row;
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { output }, new[] { output }, weight);

				pass = 3;
				BlockMode = Image3dTileMode.Block;
				composer.ExecuteDelegateFunction(base.ExecuteImageAccessor3dArray, new[] { output }, new[] { output }, weight);
			}
		}

		/// <summary>
		/// Initializes the output image document.
		/// </summary>
		/// <param name="inputImageDocument">The input image document.</param>
		/// <param name="outputImageDocument">The output image document.</param>
		protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
		{
			// The primitive built for the current settings supplies metadata, scaling, display
			// setting and bounds, so the output takes the primitive's sizes rather than the
			// input's.
			ImageProcessingPrimitive primitive = GetPrimitive();

			outputImageDocument.SetMetadata(primitive.GetMetadata(inputImageDocument));

			// metadata node scaling and display setting
			outputImageDocument.Metadata.Scaling = primitive.GetScaling(inputImageDocument);
			outputImageDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(inputImageDocument);

			bool isColor = inputImageDocument.PixelType.GetIsColor();

			PixelType outputPixelType;
			// This is read from the output after SetMetadata, so the fields written below land in
			// the output document's DFT metadata.
			var metaData = FFTHelpers.GetDFTParameter(outputImageDocument);
			switch (FFTHelpers.GetProcessingKind(inputImageDocument, IsInvers))
			{
				case FourierTransformMode.RealToComplex:
					// Real input gives complex color or gray output and records the input pixel
					// type and third dimension as the reference.
					outputPixelType = isColor ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;
					metaData.RefPixelType = inputImageDocument.PixelType;
					metaData.ThirdDimension = Dimension3rd;
					break;
				case FourierTransformMode.ComplexToReal:
					// A complex-to-real inverse restores the pixel type stored as reference in the
					// input's DFT metadata.
					outputPixelType = FFTHelpers.GetDFTReferencePixelType(inputImageDocument);
					break;
				case FourierTransformMode.ComplexToComplex:
				case FourierTransformMode.ComplexToComplexInverse:
					{
						// Complex-to-complex in either direction also records the input type as
						// reference.
						outputPixelType = isColor ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;
						metaData.RefPixelType = inputImageDocument.PixelType;
						metaData.ThirdDimension = Dimension3rd;
						break;
					}
				default:
					throw new ArgumentException("Invalid processing kind");
			}

			SubsetBounds bounds = primitive.GetBounds(inputImageDocument);
			// Complete-image splitting gets a plain initialization with the primitive's bounds;
			// other modes copy the input's sub-block structure.
			if (ImageAccessorSplitMode == ImageSubsetSplitMode.ByCompleteImage)
			{
				outputImageDocument.Initialize(outputPixelType, bounds);
			}
			else
			{
				outputImageDocument.InitializeFrom(inputImageDocument, outputPixelType, bounds);

				if (bounds.IsTiles)
				{
					// RowHeight can change for tiles since the FFT length can be
					// different due to PowerOfTwo padding
					for (int i = 0; i < bounds.SizeM; i++)
					{
						{
							// single tile subset bounds
							SubsetBounds subsetBounds = new SubsetBounds() { StartM = i };

							// get output tile
							ImageSubBlockCollection outputSubBlocks = outputImageDocument.SubBlocks.GetSubset(subsetBounds);

							// get input tile
							ImageSubBlockCollection inputSubBlocks = inputImageDocument.SubBlocks.GetSubset(subsetBounds);

							// Bounds of this output tile as copied from the input.
							subsetBounds = outputSubBlocks.GetBounds();

							var accessor = new ImageAccessor(inputSubBlocks, inputSubBlocks.Bounds);
							// Wraps the input tile as its own document, so the primitive can
							// compute that tile's transform size.
							var tileInputDocument = accessor.CreateDocument(outputImageDocument);

							var inputBounds = primitive.GetBounds(tileInputDocument);
							// Example: if the primitive reports 128x64 for a tile whose output
							// bounds are 100x64, every sub-block of that tile is reinitialized to
							// 128x64 in the output pixel type; other dimensions are kept.
							if (inputBounds.SizeX != subsetBounds.SizeX || inputBounds.SizeY != subsetBounds.SizeY)
							{
								// resize each tile
								for (int m = 0; m < outputSubBlocks.Count; m++)
								{
									SubsetBounds bounds2 = outputSubBlocks[m].Bounds.Clone();

									bounds2.SizeX = inputBounds.SizeX;
									bounds2.SizeY = inputBounds.SizeY;

									outputSubBlocks[m].Initialize(outputPixelType, bounds2);
								}
							}
						}
					}

					// After the resizing, the document bounds are rebuilt from the sub-blocks.
					outputImageDocument.RecalculateBounds();
				}
			}

			// metadata node scaling and display setting
			outputImageDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(inputImageDocument);
		}

		/// <summary>
		/// Executes on 2d <see cref="TileContext"/> instance.
		/// </summary>
		/// <param name="input">
		/// <see cref="Image2d"/> instance.
		/// </param>
		/// <param name="output">
		/// Output <see cref="Image2d"/> instance.
		/// </param>
		/// <param name="tileContext">
		/// <see cref="TileContext"/> instance.
		/// </param>
		protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
			// Each output tile is allocated at the output rectangle size with the pixel type the
			// accessor method chose for this pass.
			output.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, this.currentPixelType);

			// A new primitive per tile reads the current pass, so normalization and kind match
			// that pass.
			FFT2d fourierTransform = Get2dPrimitive();

			if (IsInvers)
			{
				// An inverse uses Y on pass 1 and X on any later pass; a forward uses X on pass 1
				// and Y later; without tiling both axes go at once. For example, the final auto
				// step on pass 3 uses X.
				fourierTransform.TilingDimension = UseTiling ? pass == 1 ? ProcessingDimensions.Y : ProcessingDimensions.X : ProcessingDimensions.XY;
			}
			else
			{
				fourierTransform.TilingDimension = UseTiling ? pass == 1 ? ProcessingDimensions.X : ProcessingDimensions.Y : ProcessingDimensions.XY;
			}

			fourierTransform.TileContext = tileContext;
			// The extremes go in and are merged back, so across all tiles normMin and normMax
			// track the overall range.
			fourierTransform.NormMax = normMax;
			fourierTransform.NormMin = normMin;
			fourierTransform.ExecuteSite = ExecuteSite;
			fourierTransform.Execute(input, output);
			fourierTransform.ExecuteSite = null;

			normMax = Math.Max(normMax, fourierTransform.NormMax);
			normMin = Math.Min(normMin, fourierTransform.NormMin);
		}

		/// <summary>
		/// Executes on 3d <see cref="BlockContext"/> instance.
		/// </summary>
		/// <param name="input">
		/// <see cref="Image3d"/> instance.
		/// </param>
		/// <param name="output">
		/// Output <see cref="Image3d"/> instance.
		/// </param>
		/// <param name="blockContext">
		/// <see cref="BlockContext"/> instance.
		/// </param>
		protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
		{
			output.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, this.currentPixelType);

			FFT3d fourierTransform = Get3dPrimitive();

			if (IsInvers)
			{
				// An inverse uses Z, then Y, then X on pass 3 or 4; a forward uses X, Y, Z;
				// without tiling all three axes go at once.
				fourierTransform.TilingDimension = UseTiling ? pass == 1 ? ProcessingDimensions.Z : pass == 2 ? ProcessingDimensions.Y : ProcessingDimensions.X : ProcessingDimensions.XYZ;
			}
			else
			{
				fourierTransform.TilingDimension = UseTiling ? pass == 1 ? ProcessingDimensions.X : pass == 2 ? ProcessingDimensions.Y : ProcessingDimensions.Z : ProcessingDimensions.XYZ;
			}

			fourierTransform.BlockContext = blockContext;
			fourierTransform.NormMax = normMax;
			fourierTransform.NormMin = normMin;
			fourierTransform.ExecuteSite = ExecuteSite;
			fourierTransform.Execute(input, output);
			fourierTransform.ExecuteSite = null;

			// Merging after every block accumulates the range over the whole volume.
			normMax = Math.Max(normMax, fourierTransform.NormMax);
			normMin = Math.Min(normMin, fourierTransform.NormMin);
		}

		/// <summary>
		/// Returns the derived <see cref="ImageProcessingPrimitive"/> instance.
		/// </summary>
		/// <returns>
		/// Instance of <see cref="ImageProcessingPrimitive"/>
		/// </returns>
		protected override ImageProcessingPrimitive GetPrimitive()
		{
			// Multidimensional images use the 3d primitive for metadata, bounds and execution.
			if (this.IsMultiDimensional)
			{
				return Get3dPrimitive();
			}

			return Get2dPrimitive();
		}

		/// <summary>
		/// Builds a fresh FFT2d from the current settings on every call; the kind comes from the
		/// input document and direction, and normalization is forced to None on pass 3, the final
		/// step of the auto-normalized tiled inverse.
		/// </summary>
		private FFT2d Get2dPrimitive()
		{
			var primitive = new FFT2d
							 {
								 ProcessingDimension = Dimension,
								 ProcessingKind = FFTHelpers.GetProcessingKind(Input as ImageDocument, IsInvers),
								 Window = Window,
								 BlockShift = BlockShift,
								 Normalization = (pass == 3 ? FTNormalization.None : Normalization)
							 };

			return primitive;
		}

		/// <summary>
		/// Same as the 2d builder, with pass 4 as the final step that runs without normalization.
		/// </summary>
		private FFT3d Get3dPrimitive()
		{
			var primitive = new FFT3d
							 {
								 ProcessingDimension = Dimension,
								 ProcessingKind = FFTHelpers.GetProcessingKind(Input as ImageDocument, IsInvers),
								 Window = Window,
								 BlockShift = BlockShift,
								 Normalization = (pass == 4 ? FTNormalization.None : Normalization)
							 };

			return primitive;
		}

		#endregion
	}
}
