/*
 * Holds the settings for a frequency-domain correlation of two Gray32Float images and tells the
 * pipeline how much border padding the inputs need. The caller sets Input, Input2 and Output
 * before GetBorder2d is called, either through the three-image constructor or through the base
 * properties, because the border size is computed from both input sizes. The Padding field chooses
 * the border fill mode. Normalize, OverlapNumber and DebugImageDocument are only stored and
 * returned by this class. SupportsInputPixelType admits only 32-bit float gray pixels.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Correlates two float images of the same size (2D or 3D only, one slice per plane).
	/// The primitive uses the DFT to do the correlation.
	/// The slowest part is the fourier transform and its inverse transform.
	/// You can boost performance doing the following settings:
	///		- Set Normalize to false (setting it to true is very expensive)
	///		- Set the Padding property to None. This is possible if one image is much smaller than the other one
	///		  (at least 4 times) and Overlap is set to OverlapMode.None.
	/// The output format is one dimension lower than the input.
	/// The Output cannot be the same as any of the inputs.
	/// </summary>
	public class Correlation2dDFT : ImageProcessingPrimitive2d2In1Out
	{
		/// <summary>
		/// Defaults to ApodizingZero, so a new instance asks for a zero-filled apodized border
		/// until Padding is changed.
		/// </summary>
		private ConvolutionBorder padding = ConvolutionBorder.ApodizingZero;

		/// <summary>
		/// How do we handle the padding of the borders of the images. See the description of
		/// the class for hints and hits about speeding up the correlation.
		/// Setting it to Mean is slowest, to None is fastest (use see the hints above).
		/// </summary>
		public ConvolutionBorder Padding
		{
			get { return padding; }
			set { padding = value; }
		}
		/// <summary>
		/// Has no initializer, so it starts as the default value of FftCorrelationNormalization.
		/// </summary>
		private FftCorrelationNormalization normalize;

		/// <summary>
		/// How do we normalize the correlation value.
		/// False is fastest, true the slowest).
		/// </summary>
		public FftCorrelationNormalization Normalize
		{
			get { return normalize; }
			set { normalize = value; }
		}

		/// <summary>
		/// Only assigns the images; no size or pixel type check happens here.
		/// </summary>
		public Correlation2dDFT(Image2d input, Image2d input2, Image2d output)
		{
			this.Input = input;
			this.Input2 = input2;
			this.Output = output;
		}

		/// <summary>
		/// Leaves Input, Input2 and Output unset; they must be assigned before GetBorder2d, which
		/// reads the sizes of both inputs.
		/// </summary>
		public Correlation2dDFT()
		{ }

		#region debug execution

		private ImageDocument debugImageDocument;

		/// <summary>
		/// If the ImageDocument is not null debug images and information are written into the document.
		/// This does not match the normal pattern of the debug images as it uses the structure
		/// as defined in FftCorrelationRoutine.Proc.cs for display (scaling values needed by the routine).
		/// It by default (AutoMergeToImageDocument) will not auto merge documents but they must be added
		/// to the document by a Debug.AddDocument().
		/// </summary>
		public ImageDocument DebugImageDocument
		{
			get { return debugImageDocument; }
			set { debugImageDocument = value; }
		}
		#endregion

		#region OverlapNumber
		/// <summary>
		/// can be used to limit the size of the FFTs, reducing memory consumption and 
		/// for large images reducing computation time.
		/// </summary>
		public int OverlapNumber
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// Multiplies the fixed image's TotalWidth by its TotalHeight and by the pixel sum of the
		/// moving image. Example: a 100 by 80 total area and a moving-image sum of 2.5 give 20000.
		/// </summary>
		private double GetNormalizationFactor(Image2d fixedImage, Image2d movingImage)
		{
			return fixedImage.TotalHeight * fixedImage.TotalWidth * (float)Image2dBasics.Sum(movingImage);
		}

		/// <summary>
		/// Any pixel type other than Gray32Float is reported as unsupported.
		/// </summary>
		/// <summary>
		/// Writes the circular cross-correlation of Input (fixed) and Input2 (moving) over their
		/// whole buffers, border included, into the whole buffer of Output: the value at shift p
		/// (index p modulo the size) is the sum of Input(u) * Input2(u - p). Standard gives that
		/// sum; Normalized divides it by the sum of Input2 (GetNormalizationFactor over the
		/// number of pixels); PhaseOnly correlates the phases only (peak near 1).
		/// </summary>
		public override void Execute()
		{
			using (new ImageDataLock(Input, Input2, Output))
			{
				double factor = normalize == FftCorrelationNormalization.Normalized ? GetNormalizationFactor(Input, Input2) : 0;
				Correlation2dDFT.Correlate(Input, Input2, Output, normalize == FftCorrelationNormalization.PhaseOnly, true, factor);
			}
		}

		/// <summary>
		/// The correlation that Correlation2dDFT (direct) and Correlation2dFFT share: reads both
		/// whole buffers, correlates them and writes the result into Output's whole buffer,
		/// scaled by the number of pixels over the normalization factor where that is not 0.
		/// The caller holds the images' data lock.
		/// </summary>
		internal static unsafe void Correlate(Image2d input, Image2d input2, Image2d output, bool phaseOnly, bool direct, double normalizationFactor)
		{
			int width = input.TotalWidth;
			int height = input.TotalHeight;
			double[] fixedValues = ReadTotal(input, width, height);
			double[] movingValues = ReadTotal(input2, width, height);
			double[] result = CircularCrossCorrelation.Compute(fixedValues, movingValues, width, height, phaseOnly, direct);
			double scale = normalizationFactor != 0 ? (double)width * height / normalizationFactor : 1.0;

			int outWidth = Math.Min(width, output.TotalWidth);
			int outHeight = Math.Min(height, output.TotalHeight);
			byte* buffer = (byte*)output.Data.GetDataBuffer();
			for (int y = 0; y < outHeight; y++)
			{
				float* row = (float*)(buffer + (long)y * output.Data.Stride);
				for (int x = 0; x < outWidth; x++)
				{
					row[x] = (float)(result[y * width + x] * scale);
				}
			}
		}

		/// <summary>
		/// The image's whole float buffer (border included) as a width x height array; what lies
		/// outside a smaller image is zero.
		/// </summary>
		private static unsafe double[] ReadTotal(Image2d image, int width, int height)
		{
			var values = new double[width * height];
			int w = Math.Min(width, image.TotalWidth);
			int h = Math.Min(height, image.TotalHeight);
			byte* buffer = (byte*)image.Data.GetDataBuffer();
			for (int y = 0; y < h; y++)
			{
				float* row = (float*)(buffer + (long)y * image.Data.Stride);
				for (int x = 0; x < w; x++)
				{
					values[y * width + x] = row[x];
				}
			}

			return values;
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray32Float);
		}

		/// <summary>
		/// Returns the size in each direction that this primitive can't work without. The result depends on
		/// the Padding property: if Padding is None it will return an empty border.
		/// Otherwise the border is min(w1, w2) to the left and right and min(h1, h2) to the top and bottom,
		/// with a border mode matching the Padding property.
		/// </summary>
		/// <returns></returns>
		public override Image2dBorder GetBorder2d()
		{
			// With no padding the inputs are used as they are, so no border is requested.
			if (padding == ConvolutionBorder.None)
				return Image2dBorder.Empty;

			// Each padded mode asks for the smaller input width on the left and right and the
			// smaller input height on the top and bottom. Example: inputs of 512 by 256 and 64 by
			// 300 give 64 pixels horizontally and 256 pixels vertically. Only the fill mode
			// differs between the branches below.
			if (padding == ConvolutionBorder.ApodizingZero)
				return new Image2dBorder(
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					BorderMode.CosineZero
					);

			if (padding == ConvolutionBorder.ApodizingMean)
				return new Image2dBorder(
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					BorderMode.CosineMean
					);

			if (padding == ConvolutionBorder.MeanPadding)
				return new Image2dBorder(
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					BorderMode.GrayMean
					);
			// Any Padding value not matched above falls through to a constant fill with the same
			// extents.
			return new Image2dBorder(
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					Math.Min(Input.Width, Input2.Width),
					Math.Min(Input.Height, Input2.Height),
					BorderMode.Zero
					);
		}
	}
}
