/*
 * Removes Gaussian noise from Gray32Float or complex-float images by wavelet shrinkage, and also
 * provides a 2D filter that reduces an image to a third of its width and height. ExecuteCore
 * builds the decomposition, reconstruction and pixel-type conversion subfunctions and a composer,
 * then lets the base class drive the other overrides. Oversized sub-blocks are first copied into a
 * mosaic held in tmpTiledInput. Executer decomposes each accessor set, estimates the noise
 * variance per image, and shrinks each level's subbands against the next level through DenoiseReal
 * or DenoiseComplex. It then reconstructs the image and converts it back to the input pixel type.
 * All shared fields are set in ExecuteCore and cleared in its finally block.
 */
using System;
using System.Linq;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing
{
	#region FastThirds5x5

	internal unsafe sealed partial class FastThirdsSubsample5x5Filter2dWithBorder : ImageProcessingPrimitive2d1In1Out
	{
		/// <summary>
		/// Integer division drops the remainder, e.g. 10 becomes 3 and 2 becomes 0.
		/// </summary>
		public static int CalcNewSize(int size) { return size / 3; }

		#region IsMultiThreaded

		/// <summary>
		/// Defaults to true, so rows go through Parallel.For unless a caller turns this off.
		/// </summary>
		private bool isMultiThreaded = true;
		public bool IsMultiThreaded
		{
			get { return isMultiThreaded; }
			set { isMultiThreaded = value; }
		}
		#endregion

		public override void Execute()
		{
			// Both images stay locked until every row has run, and the using block releases them
			// even if a row throws.
			using (new ImageDataLock(Input, Output))
			{
				ExecuteUnsafe(Input, Output);
			}
		}

		private void ExecuteUnsafe(Image2d inputImage, Image2d outputImage)
		{
			int ysize = 0;

			Action<int> action;


			// Width and row count come from the output image, whose size GetBounds derives as a
			// third of the input.
			int xend = outputImage.Width;
			ysize = outputImage.Height;
			IntPtr ppOut = outputImage.GetDataLines();
			IntPtr ppInp = inputImage.GetDataLines();
			// Each case captures the line-pointer tables cast to the matching pixel type, so the
			// row delegate is bound once rather than switching on every row.
			switch (inputImage.PixelType)
			{
				case PixelType.Gray16: action = y => CalculateRow(y, xend, (ushort**)ppInp, (ushort**)ppOut); break;
				case PixelType.Gray8: action = y => CalculateRow(y, xend, (byte**)ppInp, (byte**)ppOut); break;
				case PixelType.Gray32Float: action = y => CalculateRow(y, xend, (float**)ppInp, (float**)ppOut); break;
				case PixelType.Bgr24: action = y => CalculateRow(y, xend, (Bgr24Pixel**)ppInp, (Bgr24Pixel**)ppOut); break;
				case PixelType.Bgra32: action = y => CalculateRow(y, xend, (Bgra32Pixel**)ppInp, (Bgra32Pixel**)ppOut); break;
				case PixelType.Bgr48: action = y => CalculateRow(y, xend, (Bgr48Pixel**)ppInp, (Bgr48Pixel**)ppOut); break;
				case PixelType.Bgr96Float: action = y => CalculateRow(y, xend, (Bgr96FloatPixel**)ppInp, (Bgr96FloatPixel**)ppOut); break;
				// Any type outside the SupportsInputPixelType list ends here with an exception.
				default: throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputImage.PixelType);
			}
			if (IsMultiThreaded)
			{
				System.Threading.Tasks.Parallel.For(0, ysize, action);
			}
			else
			{
				// With multithreading off, rows run in order on the calling thread.
				for (int y = 0; y < ysize; y++)
				{
					action(y);
				}
			}
		}

		public override Image2dBorder GetBorder2d()
		{
			// Requests a one-pixel border whose pixels are filled by clamping to the edge values.
			return new Image2dBorder(1, BorderMode.Repeat);
		}

		public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
		{
			SubsetBounds newBounds = referenceBounds.Clone();

			// For example, a 1000 x 701 reference becomes 333 x 233.
			newBounds.SizeX = CalcNewSize(referenceBounds.SizeX);
			newBounds.SizeY = CalcNewSize(referenceBounds.SizeY);

			return newBounds;
		}

		public override Zenlelio.Micro.Document.Scaling GetScaling(Zenlelio.Micro.Document.Scaling referenceScaling)
		{
			Zenlelio.Micro.Document.Scaling newScaling = referenceScaling.Clone();
			// With no scaling items, the unchanged clone is returned.
			if (referenceScaling.Items == null) { return newScaling; }
			int itemCount = referenceScaling.Items.Count;
			for (int i = 0; i < itemCount; i++)
			{
				string id = referenceScaling.Items[i].Id;
				if (!String.IsNullOrEmpty(id) && newScaling.Items.Contains(id))
				{
					// Each output pixel spans three input pixels, so a distance calibration of 0.5
					// per pixel becomes 1.5.
					if (newScaling[id] is Zenlelio.Micro.DistanceUnitItem) // change only non-dimensionless units
					{
						Zenlelio.Micro.DistanceUnitItem distanceUnit = newScaling[id] as Zenlelio.Micro.DistanceUnitItem;
						if (distanceUnit != null) { distanceUnit.Value *= 3; }
					}
				}
			}
			return newScaling;
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray32Float ||
				pixelType == PixelType.Gray16 ||
				pixelType == PixelType.Gray8 ||
				pixelType == PixelType.Bgr24 ||
				pixelType == PixelType.Bgra32 ||
				pixelType == PixelType.Bgr48 ||
				pixelType == PixelType.Bgr96Float);
		}

		internal void TransformTileContext(TileContext tileContext)
		{
			// The tile's input and bounding rectangles, scaled by one third in both axes, become
			// its output rectangles.
			Int32Rect inputRect = tileContext.InputRect.ScaleCeiling(1.0 / 3.0, 1.0 / 3.0);

			Int32Rect inputBoundingRect = tileContext.InputBoundingRect.ScaleCeiling(1.0 / 3.0, 1.0 / 3.0);

			tileContext.OutputRect = inputRect;
			tileContext.OutputBoundingRect = inputBoundingRect;
		}
	}

	#endregion // FastThirds5x5

	[FunctionAttribute("Denoise", "Gaussian noise in the image becomes reduced while edges remain intact.")]
	public class Denoise : ImageProcessingFunction1In1Out
	{
		public Denoise()
		{
			// Offers a real Daubechies-2 transform or a dual-tree complex transform, defaulting to
			// the complex one.
			FunctionPropertyMetadata wavelet = new FunctionPropertyMetadata(
				"Method",
				MetadataListItemCollection.FromValueTextLocalizeTriples(
					Wavelet.Daubechies2,
					"RealWT",
					"Denoise_RealWT",
					Wavelet.DualTreeComplex10,
					"DTComplexWT",
					"Denoise_DTComplexWT"
				),
				Wavelet.DualTreeComplex10,
				ShowAllMode.ShowNever
			);

			// Strength scales the estimated noise variance and ranges from 0 to 2 in steps of
			// 0.01, defaulting to 1.
			FunctionPropertyMetadata strength = new FunctionPropertyMetadata(
				"Strength", new RangeMetadata(0.0, 2.0, 0.01, 0.01), 1.0, ShowAllMode.ShowAlways
			);

			Metadata.Add(wavelet);
			Metadata.Add(strength);

			// Properties start at the metadata defaults, so the function runs without
			// configuration.
			Method = Metadata["Method"].GetDefaultValue<Wavelet>();
			Strength = Metadata["Strength"].GetDefaultValue<double>();

			CanRoiProcessing = false;
			ImageAccessorSplitMode = ImageSubsetSplitMode._2d;
		}

		[FunctionProperty]
		public Wavelet Method { get; set; }

		[FunctionProperty]
		public double Strength { get; set; }

		#region GetProgressInfo

		public override ProgressInfo GetProgressInfo()
		{
			// The field is read once into a local because ExecuteCore's finally block sets it to
			// null, which could otherwise happen between the check and the call.
			ImageProcessingFunction.FunctionComposer composer = this.composer;
			ProgressInfo progressInfo = base.GetProgressInfo();

			return composer != null ? composer.GetProgressInfo(progressInfo) : progressInfo;
		}
		#endregion

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Only float data is accepted, because DenoiseReal reads buffers as float and
			// DenoiseComplex reads them as complex-float pixels.
			return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
		}

		protected override void ExecuteCore()
		{
			// The decomposition writes its coefficients into the first document, and the
			// reconstruction reads that same document. DenoiseSubbands overwrites the coefficients
			// there in place between the two steps.
			ImageDocument waveletDecompositionDocument = new ImageDocument();
			ImageDocument waveletReconstructionDocument = new ImageDocument();

			composer = new ImageProcessingFunction.FunctionComposer(this);
			decomposition = new WaveletDecomposition
			{
				Dimension = ProcessingDimensions.XY,
				Dimension3rd = ThirdProcessingDimension.Process,
				UseDirtyHandling = false,
				Wavelet = Method
			};
			reconstruction = new WaveletReconstruction
			{
				Dimension = ProcessingDimensions.XY,
				Dimension3rd = ThirdProcessingDimension.Process,
				UseDirtyHandling = false,
				Wavelet = Method
			};
			// The reconstruction result is converted back to the input's pixel type.
			changePixelType = new ChangePixelType
			{
				PixelType = Input.PixelType,
				UseDirtyHandling = false
			};

			try
			{
				decomposition.Output = waveletDecompositionDocument;
				reconstruction.Output = waveletReconstructionDocument;
				reconstruction.Input = waveletDecompositionDocument;

				// The base implementation calls the overrides below, which use these fields, so
				// they must be assigned first.
				base.ExecuteCore();
			}
			finally
			{
				// Everything is cleared even on failure, and the temporary mosaic copy is disposed
				// here because this class owns it.
				decomposition = null;
				reconstruction = null;
				changePixelType = null;
				waveletDecompositionDocument.Dispose();
				waveletDecompositionDocument = null;
				waveletReconstructionDocument.Dispose();
				waveletReconstructionDocument = null;
				composer = null;
				if (tmpTiledInput != null)
				{
					((ImageDocument)tmpTiledInput).Dispose();
					tmpTiledInput = null;
				}
			}
		}

		protected override void PreExecuteOverride()
		{
			IImage input = this.Input;
			SubsetBounds bounds = input.Bounds;
			// A Z-stack is processed along Z even when it is also a time-lapse; otherwise a
			// time-lapse uses T, and anything else uses XY.
			ProcessingDimension = bounds.IsZStack ?
				ImageDimension.Z : (bounds.IsTimeLapse ?
				ImageDimension.T : ImageDimension.None);
			base.PreExecuteOverride();
		}

		#region Create Mosaic

		// this function contains experimental code; it's not readily available for product!
		protected override void InitializeOutputImageDocumentOverride(
			ImageDocument referenceDocument,
			ImageDocument outputDocument)
		{
			// A sub-block counts as too large when it has more than 16777216 pixels; for example,
			// a 5000 x 4000 plane holds 20,000,000 pixels.
			bool isTiled = referenceDocument.SubBlocks.Any(x => (x.Bounds.SizeX * x.Bounds.SizeY) > 16777216); // 64MiB

			if (isTiled)
			{
				// Input that is already tiled but still has oversized tiles cannot be tiled again,
				// so processing stops here.
				if (referenceDocument.Bounds.IsTiles) { throw new ImageProcessingException("Tiles are too large for this function!"); }

				outputDocument.InitializeMosaic(
					referenceDocument.PixelType,
					referenceDocument.Bounds,
					1048576);

				// When the mosaic has a different tile count, the input is copied into that tile
				// layout. The copy becomes the reference and is kept in tmpTiledInput for the
				// accessors and for disposal, and the original input data is released to free
				// memory.
				if (referenceDocument.Bounds.SizeM != outputDocument.Bounds.SizeM)
				{
					ImageAccessorSplitMode = ImageSubsetSplitMode._2d;
					CopyCreateTiles copy2mosaic = new CopyCreateTiles
					{
						Input = referenceDocument,
						ReferenceImage = outputDocument,
						Output = new ImageDocument()
					};
					RunSubFunction(copy2mosaic);
					tmpTiledInput = copy2mosaic.Output;
					referenceDocument = (ImageDocument)copy2mosaic.Output;
					GetObjectAsImageAccessor(Input).MakeSpace(2);
				}
			}
			else
			{
				base.InitializeOutputImageDocumentOverride(referenceDocument, outputDocument);
			}
		}

		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
			// When a tiled copy exists, accessors come from it instead of Input. They are
			// restricted to bounds intersecting the input and split in 2D for XY, or in 3D along Z
			// or T.
			if (tmpTiledInput != null)
			{
				ImageAccessor tmpTiledInputAccessor = GetObjectAsImageAccessor(tmpTiledInput);
				SubsetBounds intersectingInputBounds = GetIntersectingInputBounds(tmpTiledInputAccessor.Bounds);

				return this.ProcessingDimension == ImageDimension.None ?
				new ImageAccessorCollection[1] { tmpTiledInputAccessor.Split2d(intersectingInputBounds) } :
				new ImageAccessorCollection[1] { tmpTiledInputAccessor.Split3d(ProcessingDimension, intersectingInputBounds) };
			}
			else
			{
				return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.None);
			}
		}

		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			// The output is not split here; ExecuteImageAccessorArray splits it.
			return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.None);
		}
		#endregion // Create Mosaic

		#region ExecuteImageAccessorArray

		protected override void ExecuteImageAccessorArray(
			ImageAccessor[] inputImageAccessorArray,
			ImageAccessor[] outputImageAccessorArray)
		{
			PreDeAllocation(inputImageAccessorArray, outputImageAccessorArray);
			ImageSubsetSplitMode splitMode = RoiBounds == null ? ImageAccessorSplitMode : ImageSubsetSplitMode.None; // RoiBounds are not supported because they break up tiles

			// All three subfunctions share the same split mode, so their accessors line up with
			// this function's collections.
			decomposition.ImageAccessorSplitMode = splitMode;
			reconstruction.ImageAccessorSplitMode = splitMode;
			changePixelType.ImageAccessorSplitMode = splitMode;

			// Each Executer call gets an equal share of the total progress; for example,
			// TotalLoopCount 2 with four planes under a 2D split gives 1/8. Executer spends a
			// quarter each on decomposition, subband shrinking, reconstruction and conversion.
			progressWeight = 1.0 / (TotalLoopCount * (splitMode == ImageSubsetSplitMode._2d ? inputImageAccessorArray[0].Bounds.SizeM : 1));

			ImageAccessorCollection[] inputCollection = inputImageAccessorArray.GetImageAccessorCollection(
				splitMode,
				ProcessingDimension);
			ImageAccessorCollection[] outputCollection = outputImageAccessorArray.GetImageAccessorCollection(
				splitMode,
				ProcessingDimension);
			ImageExtensions.ExecuteImageAccessorCollections(inputCollection, outputCollection, Executer);

			PostDeAllocation(inputImageAccessorArray, outputImageAccessorArray);
		}

		protected override void PreExecute2d(TileContext tileContext)
		{
			base.PreExecute2d(tileContext);

			// Input and output rectangles are made identical because the shrink loops index input
			// and output buffers with the same pixel index.
			tileContext.InputBoundingRect = tileContext.OutputBoundingRect;
			tileContext.InputRect = tileContext.OutputRect;
		}

		protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
		{
			// Output metadata is copied from the first input only.
			foreach (var output in outputs2d)
			{
				// Initialize output from input
				output.InitializeFrom(inputs2d[0], Image2dInitializeModes.Extent);
			}

			// Real data is shrunk by DenoiseReal and complex data by DenoiseComplex, with Threader
			// given 3 or 6 respectively along with the input and output arrays.
			if (inputs2d[0].PixelType != PixelType.Gray64ComplexFloat)
			{
				new Threader(3, DenoiseReal, new object[] { inputs2d, outputs2d }).Run();
			}
			else
			{
				new Threader(6, DenoiseComplex, new object[] { inputs2d, outputs2d }).Run();
			}
		}

		void DenoiseReal(int id, params object[] list)
		{
			const float s = 1.7320508f; // (float)Math.Sqrt(3);

			// Read from the field that DenoiseSubbands sets before it runs the composer.
			var sSquared = (float)noiseSquared;

			var images = (Image2d[])list[0];
			var outputs = (Image2d[])list[1];

			// The loop walks the whole buffer linearly, so every locked image is assumed to share
			// the first image's buffer layout.
			var pixelCount = images[0].Data.BufferSize / (images[0].Data.GetBytesPerPixel());
			// A nearest-neighbour affine transform with a matrix scaled by 0.5 resamples the
			// paired next-level subband into inputImag.
			var robustCoefOfInterest = new Affine2d
			{
				Matrix = new Matrix(3, 4, true) * 0.5,
				Interpolation = Interpolation.NearestNeighbour
			};
			var inputImag = new Image2d();

			try
			{
				var cont = new Image2d();
				try
				{
					cont.InitializeFrom(images[0], Image2dInitializeModes.Extent);
					inputImag.InitializeFrom(images[0], Image2dInitializeModes.Extent);
					// The first half of images holds this level's subbands, which are also the
					// outputs, and the second half holds the next level's subbands; id pairs
					// images[id] with images[id + count].
					int count = images.Length >> 1;
					var a = images[id];
					robustCoefOfInterest.Execute(images[id + count], inputImag);
					var inputImage = new Image2d();
					try
					{
						inputImage.InitializeFrom(a, new Image2dBorder(2, BorderMode.Repeat), inputImag.PixelType);
						// Squaring a copy with a two-pixel replicated border and lowpassing it
						// with a 5 x 5 kernel gives cont the local mean energy of the coefficient.
						new Lowpass2d(5).Execute(inputImage * inputImage, cont);
					}
					finally
					{
						if (inputImage != null)
							((IDisposable)inputImage).Dispose();
					}

					var imageDataLock = new ImageDataLock(a, cont, inputImag, outputs[id]);
					try
					{
						unsafe
						{
							var aImg = (float*)a.GetDataBuffer();
							var con = (float*)cont.GetDataBuffer();
							var inp = (float*)inputImag.GetDataBuffer();
							var output = (float*)outputs[id].GetDataBuffer();

							for (int j = 0; j < pixelCount; j++)
							{
								// With sSquared 1 and con 5, rootCoeff is 2 and the threshold is
								// about 0.866; then w 3 and y 0 give temp 2.134, so the output is
								// 3 * 2.134 / 3 = 2.134. If local energy does not exceed the
								// noise, float.Epsilon makes the threshold huge, and the
								// coefficient is zeroed.
								var rootCoeff = (float)Math.Sqrt(Math.Max(con[j] - sSquared, float.Epsilon));
								var insideThreshold = s * sSquared / rootCoeff;
								var w = aImg[j];
								var y = inp[j];
								var temp = (float)Math.Sqrt(w * w + y * y) - insideThreshold;
								// Coefficients whose joint magnitude with the next-level value
								// falls below the threshold become zero; the others keep their
								// sign but are scaled down.
								output[j] = temp > 0 ? w * temp / (temp + insideThreshold) : 0;
							}
						}
					}
					finally
					{
						if (imageDataLock != null)
							imageDataLock.Dispose();
					}
				}
				finally
				{
					if (cont != null)
						((IDisposable)cont).Dispose();
				}
			}
			finally
			{
				if (inputImag != null)
					((IDisposable)inputImag).Dispose();
			}
		}

		void DenoiseComplex(int id, params object[] list)
		{
			const float s = 1.7320508f; // (float)Math.Sqrt(3);

			var sSquared = (float)noiseSquared;
			var images = (Image2d[])list[0];
			var outputs = (Image2d[])list[1];
			var pixelCount = images[0].Data.BufferSize / (images[0].Data.GetBytesPerPixel());



			var robustCoefOfInterest = new Affine2d
			{
				Matrix = new Matrix(3, 4, true) * 0.5,
				Interpolation = Interpolation.NearestNeighbour
			};
			var inputImag = new Image2d();

			try
			{
				var energyImage = new Image2d();
				try
				{
					// The energy image is real Gray32Float even though the coefficients are
					// complex.
					energyImage.InitializeFrom(images[0], Image2dInitializeModes.Extent, PixelType.Gray32Float);
					inputImag.InitializeFrom(images[0], Image2dInitializeModes.Extent);
					int count = images.Length >> 1;
					var a = images[id];
					robustCoefOfInterest.Execute(images[id + count], inputImag);
					var inputImage = new Image2d();
					try
					{
						inputImage.InitializeFrom(a, new Image2dBorder(2, BorderMode.Repeat), PixelType.Gray32Float);
						new Lowpass2d(5).Execute(inputImage * inputImage, energyImage);
					}
					finally
					{
						if (inputImage != null)
							((IDisposable)inputImage).Dispose();
					}

					var imageDataLock = new ImageDataLock(a, energyImage, inputImag, outputs[id]);
					try
					{
						unsafe
						{
							var aimg = (Gray64ComplexFloatPixel*)a.GetDataBuffer();
							var en = (float*)energyImage.GetDataBuffer();
							var inpu = (Gray64ComplexFloatPixel*)inputImag.GetDataBuffer();
							var output = (Gray64ComplexFloatPixel*)outputs[id].GetDataBuffer();

							for (int j = 0; j < pixelCount; j++)
							{
								var calculatedThreshold = (float)Math.Sqrt(Math.Max(en[j] - sSquared, float.Epsilon));
								var insideThreshold = s * sSquared / calculatedThreshold;
								// Magnitudes of both complex coefficients form the joint
								// magnitude, as in the real case.
								var nR = aimg[j].Abs();
								var nI = inpu[j].Abs();
								var temp = (float)Math.Sqrt(nR * nR + nI * nI) - insideThreshold;
								// Multiplying the complex value by a real factor keeps its phase
								// and shrinks only its magnitude.
								output[j] = temp > 0 ? aimg[j] * temp / (temp + insideThreshold) : new Gray64ComplexFloatPixel(0.0f);
							}
						}
					}
					finally
					{
						if (imageDataLock != null)
							imageDataLock.Dispose();
					}
				}
				finally
				{
					if (energyImage != null)
						((IDisposable)energyImage).Dispose();
				}
			}
			finally
			{
				if (inputImag != null)
					((IDisposable)inputImag).Dispose();
			}
		}
		#endregion

		#region GetNoiseEstimate

		private double GetNoiseEstimate(
			ImageAccessor decomposition,
			double noiseEstimate,
			int levels)
		{
			// Estimate the noise using the wavelet transform
			if (noiseEstimate < 0)
			{
				// Index of the subband whose coefficients are sampled: 4 for complex data and 2
				// for real data.
				int subband = (decomposition.PixelType.IsComplex()) ? 4 : 2;

				// At most the three finest levels are sampled.
				levels = Math.Min(3, levels);
				float[] evalues = new float[levels];

				// Calculate the mean absolute deviation from the median in the diagonal subband
				float gmad = 0.0f;
				for (int l = 0; l < levels; ++l)
				{
					ImageAccessor diagonalSubband =
						WaveletHelper.SplitSubbands(decomposition, l, ProcessingDimensions.XY, true)[subband];
					int dsizeX = diagonalSubband.Bounds.SizeX;
					int dsize = dsizeX * diagonalSubband.Bounds.SizeY;
					// Row stride in bytes for four-byte floats.
					int rowLen = dsizeX * 4;
					float[] extractedValues = new float[dsize];
					// Always treat subband as float; no need for Complex<float>
					diagonalSubband.CopyPixelsToArray(
						diagonalSubband.Bounds,
						Int32Rect.Empty,
						extractedValues,
						rowLen,
						0,
						PixelType.Gray32Float,
						Int32Rect.Empty,
						Int32Rect.Empty,
						null,
						BoundsOrigin.Left
					);

					// Take the absolute value before sorting the array
					for (int a = 0; a < dsize; a++)
					{
						extractedValues[a] = Math.Abs(extractedValues[a]);
					}

					// Sort the wavelet array
					Array.Sort(extractedValues);

					// STEP 2:  remove exact zeros (probably due to padding)
					for (int a = 0; a < dsize; a++)
					{
						// Values up to 0.01 are skipped, and the median is taken over the rest;
						// sorted [0, 0, 0.5, 1, 2, 3] gives a = 2, size 4, b = 4, and median (2 +
						// 1) / 2 = 1.5. If no value exceeds 0.01, that level's entry stays 0.
						if (extractedValues[a] > 0.01)
						{
							// STEP 3:  calculate absolute values for all, 
							//         arrange in ascending order
							int extractedValuesSize = dsize - a;

							// STEP 4:  calculate the median absolute deviation estimator:
							//         middle value, if the sample size is odd,
							int b = a + extractedValuesSize / 2;
							if (extractedValuesSize % 2 == 0)
							{
								// ... and the mean of the middle pair, otherwise
								gmad += evalues[l] = (extractedValues[b] + extractedValues[b - 1]) * 0.5f;
							}
							else
							{
								gmad += evalues[l] = extractedValues[b];
							}
							break;
						}
					}
				}

				float ratio = decomposition.PixelType.IsComplex() ? 1.43839f : 1.0f;
				float gmadRatio = decomposition.PixelType.IsComplex() ? 0.6f : 0.5f;
				// The finest level is used when its median exceeds a fifth of the sum over levels.
				// For example, medians [2, 3, 4] give 2 / 9 = 0.22, so level 0 is chosen.
				// Otherwise level 1 is used only when its ratio to level 2 exceeds gmadRatio.
				if (evalues[0] / gmad > 0.2)
				{
					// * 1.4826 is the standard Laplacian rule, see Donoho's et al.
					noiseEstimate = ratio * evalues[0] / 0.6745;
				}
				else if (evalues[1] / evalues[2] > gmadRatio)
				{
					noiseEstimate = ratio * evalues[1] / 0.6745;
				}
				else
				{
					noiseEstimate = ratio * evalues[0] / 0.6745;
				}
			}
			// The squared value, a variance, is returned because the shrink routines work with
			// noise energy.
			return noiseEstimate * noiseEstimate;
		}
		#endregion // GetNoiseEstimate

		#region DenoiseSubbands

		private void DenoiseSubbands(
			ImageAccessor decomposition,
			double nsq,
			int levels,
			int numOfImageAccessors)
		{
			UseTiling = false;
			// Must be stored before ExecuteImageAccessor2dArray, because Execute2d's shrink
			// routines read this field.
			noiseSquared = nsq;
			// For example, weight 0.5, five levels and two accessors give 0.125 / 8 = 0.015625 per
			// step.
			double progress = progressWeight * 0.25 / ((levels - 1) * numOfImageAccessors);

			// The coarsest level is never shrunk, because it has no next level to pair with.
			for (int level = 0; level < levels - 1; ++level)
			{
				ImageAccessor[] task = WaveletHelper.SplitSubbands(decomposition, level, ProcessingDimensions.XY, true);
				ImageAccessor[] other = WaveletHelper.SplitSubbands(decomposition, level + 1, ProcessingDimensions.XY, true);

				// When the next level is narrower or shorter than 4 pixels, the level is skipped
				// but its progress is still counted.
				if (other[0].Bounds.SizeX < 4 || other[0].Bounds.SizeY < 4)
				{
					composer.IncrementProgress(progress);
					continue;
				}

				// The next level's subbands are appended as extra inputs, while the outputs are
				// this level's subbands, so they are overwritten in place.
				ImageAccessor[] concatenated = WaveletHelper.ConcatenateArrays(task, other);
				composer.ExecuteImageAccessor2dArray(concatenated, task, progress);
			}
		}
		#endregion DenoiseSubbands

		#region Executer

		private void Executer(
			ImageAccessor[] inputImageAccessorArray,
			ImageAccessor[] outputImageAccessorArray)
		{
			const int maxLevels = 12;
			// Starts at 12; GetBounds2d lowers it through the ref argument to the number of levels
			// the bounds and wavelet allow.
			int l = maxLevels;
			ImageDocument input = inputImageAccessorArray[0].CreateDocument();
			WaveletHelper.GetBounds2d(input.Bounds, Method, ref l, ProcessingDimensions.XY, false, false);

			decomposition.Input = input;
			decomposition.Levels = l;

			composer.ExecuteSubFunction(decomposition, progressWeight * 0.25);

			ImageDimension oldDimension = ProcessingDimension;
			// Subbands are processed as single 2D planes, so the dimension is switched to XY here
			// and restored afterwards.
			ProcessingDimension = ImageDimension.None;

			ImageAccessor decompositionImageAccessor = GetObjectAsImageAccessor(decomposition.Output);
			ImageAccessorCollection decompositionCollection = decompositionImageAccessor.Split2d();

			foreach (ImageAccessor decomp in decompositionCollection)
			{
				double noiseSquared = GetNoiseEstimate(decomp, -1.0, l);
				// Strength is limited to 0 through 2, so a strength of 1.5 multiplies the noise
				// variance by 1.5.
				double strength = Strength.Clip(2.0, 0.0);
				double noiseEstimate = noiseSquared * strength;
				DenoiseSubbands(decomp, noiseEstimate, l, decompositionCollection.Count);
			}
			ProcessingDimension = oldDimension;

			// Reconstruction must use the same level count as the decomposition.
			reconstruction.Levels = l;

			composer.ExecuteSubFunction(reconstruction, progressWeight * 0.25);

			// The conversion writes straight into this call's output accessor.
			changePixelType.Input = GetObjectAsImageAccessor(reconstruction.Output);
			changePixelType.Output = outputImageAccessorArray[0];

			composer.ExecuteSubFunction(changePixelType, progressWeight * 0.25);
		}
		#endregion // Executer

		/// <summary>
		/// Copies the input into a document shaped like ReferenceImage but with the input's bounds,
		/// giving the copy the mosaic's tile layout.
		/// </summary>
		class CopyCreateTiles : CopyImageFlat
		{
			public IImage ReferenceImage { get; set; }

			protected override void InitializeOutputImageDocumentOverride(
				ImageDocument inputImageDocument,
				ImageDocument outputImageDocument)
			{
				outputImageDocument.InitializeFrom(
					(ImageDocument)ReferenceImage,
					inputImageDocument.Bounds);
			}
		}

		ImageProcessingFunction.FunctionComposer composer;

		WaveletDecomposition decomposition;
		WaveletReconstruction reconstruction;
		ChangePixelType changePixelType;

		/// <summary>
		/// Shared between DenoiseSubbands, which writes it, and the threaded shrink routines, which
		/// read it.
		/// </summary>
		double noiseSquared;
		double progressWeight;

		/// <summary>
		/// Owned by Denoise and disposed in ExecuteCore's finally block.
		/// </summary>
		IImage tmpTiledInput;
	}

}
