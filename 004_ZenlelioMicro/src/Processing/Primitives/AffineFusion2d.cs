/*
 * Fuses several input tiles into one output tile, blending overlaps by weighted average or by
 * maximum. Execute pairs each non-null input with the matrix and blender at the same index. For
 * each one it clones the tile context and adapts it to the transform. The shared embedded Affine2d
 * then accumulates the input into the output and a float weights image. Because that one Affine2d
 * has its Matrix overwritten for every input, inputs are processed strictly one after another. In
 * Average mode, WeightFusedData runs last to divide the sums by the weights and to fill pixels no
 * input reached with the background from Bv.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// fuses several affine transformed input images into one output image
	/// </summary>
	public class AffineFusion2d : ImageProcessingPrimitive2d
	{

		#region [...] Constants 

		/// <summary>
		/// defines default background color
		/// </summary>
		private const float DefaultBkg = 0.0f;

		#endregion [...] Constants 

		#region MemberVariables

		/// <summary>
		/// reference to embedded affine primitive object
		/// </summary>
		private Affine2d affinePrimitive;

		#endregion MemberVariables

		#region [...] Construction 

		/// <summary>
		/// init with default values
		/// </summary>
		public AffineFusion2d()
		{
			// Average is the only mode in which Execute normalizes the output by the accumulated
			// weights afterwards.
			FusionMethod = ProjectionMethod.Average;
			this.affinePrimitive = new Affine2d();
		}

		#endregion [...] Construction 

		#region [...] Properties 

		/// <summary>
		/// Gets/sets list of blenders to use
		/// </summary>
		public Blender[] Blenders { get; set; }

		/// <summary>
		/// set/get interpolation mode
		/// </summary>
		public Interpolation Interpolation
		{
			// Stored on the embedded primitive, so the same interpolation applies to every input's
			// transform.
			get { return affinePrimitive.Interpolation; }
			set { affinePrimitive.Interpolation = value; }
		}

		/// <summary>
		/// returns transform matrices
		/// </summary>
		public Matrix[] Matrices { get; set; }

		/// <summary>
		/// Gets set tile context for this primitive
		/// </summary>
		public TileContext TileContext { get; set; }

		/// <summary>
		/// set/get background color
		/// </summary>
		public object BackgroundPixel
		{
			// Kept on the embedded primitive; Bv reads it back to build the fill colour for empty
			// pixels.
			get { return affinePrimitive.BackgroundPixel; }
			set { affinePrimitive.BackgroundPixel = value; }
		}

		/// <summary>
		/// set/get Fusion method (average/max);
		/// </summary>
		public ProjectionMethod FusionMethod { get; set; }

		#endregion [...] Properties 

		#region [...] Methods 

		/// <summary>
		/// determines bg color of image depending on the type of the background pixel value
		/// </summary>
		/// <returns>float array (B, G, R)</returns>
		private float[] Bv
		{
			get
			{
				object data = BackgroundPixel;

				if (data == null)
				{
					return new float[3] { 0.0f, 0.0f, 0.0f };
				}

				// The switch matches the runtime type's short name. Gray pixel values are copied
				// into all three channels, so a gray background of 10 becomes {10, 10, 10}.
				string typeName = data.GetType().Name;

				switch (typeName)
				{
					case "Gray8Pixel":
						return new float[3] { ((Gray8Pixel)data).Value, ((Gray8Pixel)data).Value, ((Gray8Pixel)data).Value };
					case "Gray16Pixel":
						return new float[3] { ((Gray16Pixel)data).Value, ((Gray16Pixel)data).Value, ((Gray16Pixel)data).Value };
					case "Gray32FloatPixel":
						return new float[3] { ((Gray32FloatPixel)data).Value, ((Gray32FloatPixel)data).Value, ((Gray32FloatPixel)data).Value };
					case "Bgr24Pixel":
						return new float[3] { ((Bgr24Pixel)data).Blue, ((Bgr24Pixel)data).Green, ((Bgr24Pixel)data).Red };
					case "Bgr48Pixel":
						return new float[3] { ((Bgr48Pixel)data).Blue, ((Bgr48Pixel)data).Green, ((Bgr48Pixel)data).Red };
					case "Bgr96FloatPixel":
						return new float[3] { ((Bgr96FloatPixel)data).Blue, ((Bgr96FloatPixel)data).Green, ((Bgr96FloatPixel)data).Red };
					case "Byte":
					case "UInt16":
					case "Single":
					case "Double":
						// Boxed scalars are converted to float and repeated for all three
						// channels.
						return new float[3] { Convert.ToSingle(data), Convert.ToSingle(data), Convert.ToSingle(data) };
					case "Byte[]":
					case "UInt16[]":
					case "Single[]":
					case "Double[]":
						int cnt = 0;
						float[] datavals = null;

						// The result has at least 3 elements, so callers can always read indexes 0
						// to 2: {5, 7} becomes {5, 7, 0}, while longer arrays keep every element.
						datavals = new float[Math.Max(3, ((Array)data).Length)];
						foreach (object elem in (Array)data)
						{
							datavals[cnt++] = Convert.ToSingle(elem);
						}
						return datavals;

					default:
						// Unrecognised types and a null background both fall back to zero in all
						// channels.
						return new float[3] { 0.0f, 0.0f, 0.0f };
				}
			}
		}

		/// <summary>
		/// corrects color images for background intensities
		/// </summary>
		/// <param name="fusedData">input image data</param>
		/// <param name="weightsData">input weights image</param>
		/// <param name="background">3 element float array of background intensities (only required for color images)</param>
		public unsafe static void WeightFusedData(Image2dData fusedData, Image2dData weightsData, float[] background = null)
		{
			// bufferSize is a pixel count (total bytes divided by bytes per pixel). The weights
			// hold one float per pixel, and the fused buffer is walked as floats.
			int bufferSize = fusedData.BufferSize / fusedData.GetBytesPerPixel();
			float* pwdata = (float*)weightsData.GetDataBuffer();
			float* pfdata = (float*)fusedData.GetDataBuffer();

			if (PixelHelper.GetIsColor(fusedData.PixelType))
			{
				// rgb image
				float wf = *pfdata;
				int n = 0;
				int m = 0;

				// n steps through the weights one per pixel, and m steps through the fused floats
				// three per pixel. For example, pixel 2 uses pwdata[2] and pfdata[6..8], so sums
				// {30, 60, 90} with weight 3 become {10, 20, 30}.
				while (n < bufferSize)
				{
					wf = pwdata[n];

					if (wf > 0.0f)
					{
						// average
						wf = 1.0f / wf;

						pfdata[m] *= wf;
						pfdata[m + 1] *= wf;
						pfdata[m + 2] *= wf;
					}
					else if (background != null)
					{
						// no data --> set bg color
						pfdata[m] = background[0];
						pfdata[m + 1] = background[1];
						pfdata[m + 2] = background[2];
					}

					n++;
					m += 3;
				}
			}
			else if (PixelHelper.IsComplex(fusedData.PixelType))
			{
				// complex valued image
				int n = 0; ;
				// Complex pixels are two floats, and both are scaled by the same inverse weight.
				// Pixels with zero weight are left unchanged here, with no background fill.
				int m = 0;

				while (n < bufferSize)
				{
					float wf = pwdata[n];

					if (wf > 0.0f)
					{
						// average
						wf = 1.0f / wf;

						pfdata[m] *= wf;
						pfdata[m + 1] *= wf;
					}

					n++;
					m += 2;
				}
			}
			else
			{
				// gray value image
				for (int n = 0; n < bufferSize; n += 1)
				{
					// A pixel with weight 0 got no input, so it takes background[0] when a
					// background is given and is otherwise left unchanged.
					float wf = pwdata[n];

					if (wf > 0.0f)
					{
						// average
						pfdata[n] /= wf;
					}
					else if (background != null)
					{
						// no data --> set bg color
						pfdata[n] = background[0];
					}
				}
			}
		}

		/// <summary>
		/// Transforms the tile context using affine transform matrix.
		/// </summary>
		public void TransformTileContext(TileContext tileContext, int viewIndex)
		{
			// the relation between the source and the target bounding boxes
			affinePrimitive.Matrix = (double[,])Matrices[viewIndex];

			// The matrix is assigned first because the embedded primitive is shared across views
			// and would otherwise still hold the previous view's matrix.
			affinePrimitive.TransformTileContext(tileContext);
		}

		/// <summary>
		/// perform main task of primitve
		/// </summary>
		public override void Execute()
		{
			// There is one matrix per input slot, null slots included, because index n pairs
			// InputArray[n] with Matrices[n] and Blenders[n].
			if (Matrices.Length != InputArray.Length)
			{
				throw new ArgumentException("Number of input images does not match number of transform matrices!");
			}

			// The first non-null input decides the output pixel type for the whole fusion.
			Image2d input = InputArray.FirstOrDefault(t => !Object.ReferenceEquals(t, null));

			if (object.ReferenceEquals(input, null))
			{
				// If every input is null, the first output is only cleared to the background, and
				// only when both the output and a background exist; it is never initialized.
				Image2d output = OutputArray.FirstOrDefault();
				if (BackgroundPixel != null && output != null)
				{
					output.Clear(BackgroundPixel);
				}

				return;
			}

			// Average keeps a float input type because WeightFusedData normalizes the sums later
			// as floats. Max, and Average of integer input, use Double for Double input,
			// Bgr_96_Float for colour input and Gray32Float otherwise.
			PixelType outputPixelType = FusionMethod == ProjectionMethod.Average && !PixelHelper.GetIsInteger(input.PixelType) ? input.PixelType : (input.PixelType == PixelType.Double ? PixelType.Double : (PixelHelper.GetIsColor(input.PixelType) ? PixelType.Bgr96Float : PixelType.Gray32Float));
			int width = this.TileContext.OutputRect.Width;
			int height = this.TileContext.OutputRect.Height;

			OutputArray[0].Initialize(width, height, outputPixelType);
			// The weights accumulator holds one float per output pixel and has no border.
			using (Image2d weights = new Image2d(width, height, PixelType.Gray32Float, Image2dBorder.Empty))
			using (ImageDataLock lockOut = new ImageDataLock(OutputArray))
			using (ImageDataLock lockW = new ImageDataLock(weights))
			{
				// Both buffers must start at zero because FusionTransform adds into them; a weight
				// still 0 at the end marks a pixel that no input covered.
				weights.Clear(0);
				OutputArray[0].Clear(0);

				Image2dData weightsData = weights.Data;
				Image2dData fuseData = OutputArray[0].Data;

				for (int n = 0; n < InputArray.Length; n++)
				{
					if (InputArray[n] != null)
					{
						// The matrix, tile context and blender are copied per input. The order
						// matters: the tile context is transformed first, ModifyMatrix then adapts
						// the matrix to it, and finally the blender receives that same context.
						affinePrimitive.Matrix = (double[,])Matrices[n].Clone();

						TileContext tileContext = this.TileContext.Clone();
						Blender blender = (Blender)Blenders[n].Clone();
						affinePrimitive.TransformTileContext(tileContext);
						affinePrimitive.ModifyMatrix(tileContext);
						blender.TileContext = tileContext;

						// The using block disposes each input right after it is fused, so this
						// primitive owns its inputs.
						using (Image2d currentImage = InputArray[n])
						using (ImageDataLock lockIn = new ImageDataLock(currentImage))
						{
							// ExecuteSite is set only for the duration of this call and is cleared
							// afterwards.
							affinePrimitive.ExecuteSite = ExecuteSite;
							affinePrimitive.FusionTransform(currentImage.Data, weightsData, fuseData, blender, FusionMethod);
							affinePrimitive.ExecuteSite = null;
						}
					}
				}

				// Max mode skips this step, so the weights are not used for it.
				if (FusionMethod == ProjectionMethod.Average)
				{
					// weight fused data with weights!
					WeightFusedData(fuseData, weightsData, Bv);
				}
			}
		}

		/// <summary>
		/// Check if this primitive supports an input pixel type
		/// </summary>
		/// <param name="pixelType">pixeltype to check</param>
		/// <returns>true if supported</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return affinePrimitive.SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// returns the border of the embedded affine primitive
		/// </summary>
		/// <returns></returns>
		public override Image2dBorder GetBorder2d()
		{
			return affinePrimitive.GetBorder2d();
		}

		#endregion [...] Methods	 
	}
}
