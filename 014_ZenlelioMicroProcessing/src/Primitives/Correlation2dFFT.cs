/*
 * Holds the settings of an FFT-based correlation of two Gray32Float images, computes the border
 * the inputs must carry, and owns two scratch images for the transforms of Input and Input2. Input
 * and Input2 must be set before GetBorder2d, which sizes the border from both of them. The
 * InputFFT and Input2FFT getters create an empty Image2d on first read. A caller therefore either
 * hands in its own buffers or gets per-instance ones that live as long as the primitive. Padding,
 * Normalize, OverlapNumber and DebugImageDocument are plain stored values here.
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
	/// The primitive uses the FFT to do the correlation.
	/// The slowest part is the fourier transform and its inverse transform.
	/// You can boost performance doing the following settings:
	///		- Set Normalize to false (setting it to true is very expensive)
	///		- Set the Padding property to None. This is possible if one image is much smaller than the other one
	///		  (at least 4 times) and Overlap is set to OverlapMode.None.
	/// The output format is one dimension lower than the input.
	/// The Output cannot be the same as any of the inputs.
	/// </summary>
	public class Correlation2dFFT : ImageProcessingPrimitive2d2In1Out
	{
		/// <summary>
		/// Starts as ApodizingZero, so a fresh instance requests a zero apodized border sized from
		/// the inputs.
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
		/// Has no initializer, so it holds the default FftCorrelationNormalization value until set.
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
		/// Only stores the three images; sizes and pixel types are not checked here.
		/// </summary>
		public Correlation2dFFT(Image2d input, Image2d input2, Image2d output)
		{
			this.Input = input;
			this.Input2 = input2;
			this.Output = output;
		}

		public Correlation2dFFT()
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
		/// Returns the fixed image's TotalWidth times its TotalHeight times the pixel sum of the
		/// moving image. Example: a 64 by 64 area and a sum of 10 give 40960.
		/// </summary>
		private double GetNormalizationFactor(Image2d fixedImage, Image2d movingImage)
		{
			return fixedImage.TotalHeight * fixedImage.TotalWidth * (float)Image2dBasics.Sum(movingImage);
		}

		#region InputFFT
		/// <summary>
		/// Stays null until the getter first runs or a caller assigns a buffer.
		/// </summary>
		private Image2d inputFFT;
		/// <summary>
		/// If it's not NULL, we need it as internal memory, to save the FFT of Input, so that this class is reentrant.
		/// </summary>
		public Image2d InputFFT
		{
			get
			{
				// Lazy creation: the first read allocates an empty image, and later reads return
				// that same object, so every user of this instance sees one shared buffer.
				if (inputFFT == null)
					inputFFT = new Image2d();
				return inputFFT;
			}
			set
			{
				// Assigning null is accepted; the next read then allocates a fresh empty image.
				inputFFT = value;
			}
		}
		#endregion

		#region Input2FFT
		private Image2d input2FFT;

		/// <summary>
		/// If it's not NULL, we need it as internal memory, to save the FFT of Input2, so that this class is reentrant.
		/// </summary>
		public Image2d Input2FFT
		{
			get
			{
				// Follows the same lazy pattern as InputFFT: the image is created empty on first
				// read and reused afterwards.
				if (input2FFT == null)
					input2FFT = new Image2d();
				return input2FFT;
			}
			set
			{
				input2FFT = value;
			}
		}
		#endregion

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
				Correlation2dDFT.Correlate(Input, Input2, Output, normalize == FftCorrelationNormalization.PhaseOnly, false, factor);
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Only Gray32Float inputs are accepted.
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
			// Padding None skips the border entirely.
			if (padding == ConvolutionBorder.None)
				return Image2dBorder.Empty;

			// Every padded mode uses the same extents, the smaller input width left and right and
			// the smaller input height top and bottom; only the fill mode differs. Example: inputs
			// of 200 by 150 and 40 by 40 give a 40-pixel border on all four sides.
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
			// Fallback for any Padding value not matched above: constant fill with the same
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
