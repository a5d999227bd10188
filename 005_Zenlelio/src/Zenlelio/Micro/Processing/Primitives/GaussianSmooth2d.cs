using CyriTix;
using CyriTix.Primitives;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using Diagnostics;
	using Imaging;
	using Imaging.Primitives;

	/// <summary>
	/// Applies gaussian image smoothing to an <see cref="Image2d"/>.
	/// </summary>
	public partial class GaussianSmooth2d : ImageProcessingPrimitive2d1In1Out
	{
		/// <summary>
		/// Specifies the direction for Gaussian smoothing
		/// </summary>
		private enum FilterDirection
		{
			/// <summary>
			/// Specifies horizontal filtering.
			/// </summary>
			directionHorizontal,

			/// <summary>
			/// Specifies vertical filtering.
			/// </summary>
			directionVertical
		}

		private static ILog2 log = Log4NetWrapper.GetLogger(typeof(GaussianSmooth2d));

		private int radius = 2;

		private StopwatchTracer tracer = new StopwatchTracer();

		private double lapTime;

		private double newTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="GaussianSmooth2d"/> class.
		/// </summary>
		public GaussianSmooth2d()
		{
		}

		#region properties

		private GaussianSmoothColorMode colorMode;

		/// <summary>
		/// Gets or sets the color mode of the gaussian smoothing processing.
		/// </summary>
		/// <value>The color mode.</value>
		public GaussianSmoothColorMode ColorMode
		{
			get { return colorMode; }
			set { colorMode = value; }
		}

		/// <summary>
		/// Gets the maximum value for the <see cref="Radius"/> property.
		/// </summary>
		public static readonly int MaxRadius = 51;

		/// <summary>
		/// Gets or sets the blurring radius.
		/// </summary>
		/// <value>The radius.</value>
		public int Radius
		{
			get 
			{
				return radius;
			}
			set
			{
				// Values outside 1..MaxRadius are clamped, not rejected. Zero or a negative value
				// becomes 1, and 60 becomes 51.
				if (value < 1)
				{
					radius = 1;
				}
				else if (value > MaxRadius)
				{
					radius = GaussianSmooth2d.MaxRadius;
				}
				else
				{
					radius = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets a value indicating whether the specified pixel type is supported as input.
		/// </summary>
		/// <param name="pixelType">Pixel type.</param>
		/// <returns><c>true</c> if the specified pixel type as supported also as input; otherwise, <c>false</c> if it is not supported.</returns>
		/// <remarks>
		/// Some processing primitives support this feature. For example you can convert an UInt16 image into a Float32 image.
		/// <para>
		/// Please be carefull about using this feature as the continuous/stepwise/range conversion method is not specifed and thus
		/// is an implementation detail in the corresponding primitive.
		/// </para>
		/// </remarks>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Implements the <see cref="OperationProcess.Execute"/> method.
		/// Processes the gaussian smooth operator for the given input image, with the specified parameters, and output image.
		/// </summary>
		public override void Execute()
		{
			// Output takes Input's layout before smoothing starts, since smoothing then works on
			// Output alone.
			Output.InitializeFrom(Input, Image2dInitializeModes.All);

			Input.BeginAccess();
			Output.BeginAccess();
			try
			{
				ExecuteOnData(Input, Output, colorMode, radius);
			}
			finally
			{
				Input.EndAccess();
				Output.EndAccess();
			}
		}

		/// <summary>
		/// Execute the smoothing.
		/// </summary>
		/// <param name="blur2d">Image to smooth in place.</param>
		public void SmoothImage(Image2d blur2d)
		{
			CreateGaussianFilter();
			// In Luminance mode the image is left in intensity space here. Only ExecuteOnData
			// converts it back, so a direct caller of SmoothImage must do that itself.
			if (colorMode == GaussianSmoothColorMode.Luminance)
			{
				ColorProcessing.ConvertToIntensitySpace(blur2d);
				newTime = tracer.GetElapsedMilliseconds();
				log.InfoFormat("GaussianSmooth - converted to color space in {0:F2} ms", newTime - lapTime);
				lapTime = newTime;
			}
			// Separable filter: a horizontal pass followed by a vertical pass on the same image.
			CalculateBlur1D(blur2d, FilterDirection.directionHorizontal); // Perform the blurring
			newTime = tracer.GetElapsedMilliseconds();
			log.InfoFormat("GaussianSmooth - horizontal blur in {0:F2} ms", newTime - lapTime);
			lapTime = newTime;
			CalculateBlur1D(blur2d, FilterDirection.directionVertical);
			newTime = tracer.GetElapsedMilliseconds();
			log.InfoFormat("GaussianSmooth - vertical blur in {0:F2} ms", newTime - lapTime);
			lapTime = newTime;
		}

		/// <summary>
		/// The gaussian filter array.
		/// </summary>
		double[] gaussianFilter;

		/// <summary>
		/// Size of the gaussian filter.
		/// </summary>
		int gaussianFilterSize;

		/// <summary>
		/// Sums the gaussian filter.
		/// </summary>
		double gaussianFilterSum;

		/// <summary>
		/// Execute the gaussian smooth on the image.
		/// </summary>
		/// <param name="inputData"> The image source.</param>
		/// <param name="outputData">Image destination</param>
		/// <param name="colorMode">Color Mode</param>
		/// <param name="radius">Gaussian radius</param>
		public void ExecuteOnData(Image2d inputData, Image2d outputData, GaussianSmoothColorMode colorMode, int radius)
		{
			tracer.Start();
			// Each stage logs newTime - lapTime, its own duration, so lapTime restarts at 0
			// together with the tracer.
			lapTime = 0.0;
			if (!SupportsInputPixelType(inputData.PixelType))
			{
				throw (new System.ApplicationException("GaussianSmooth: unsupported input image data type"));
			}

			if (inputData.PixelType != outputData.PixelType)
			{
				throw (new System.ApplicationException("GaussianSmooth: output image data type != input image data type"));
			}

			try
			{
				// Assigned through the properties, so the radius argument is clamped here.
				// ColorMode must be set before SmoothImage, which reads it.
				Radius = radius;
				ColorMode = colorMode;

				// Smoothing runs in place on outputData. inputData is used only for the type
				// checks above.
				SmoothImage(outputData);

				if (this.colorMode == GaussianSmoothColorMode.Luminance)
				{
					ColorProcessing.ConvertFromIntensitySpace(outputData);
					newTime = tracer.GetElapsedMilliseconds();
					log.InfoFormat("GaussianSmooth - converted from color space in {0:F2} ms", newTime - lapTime);
					lapTime = newTime;
				}
			}

			catch
			{
				throw;
			}

			log.Info(tracer.StopMessage("GaussianSmooth - total time "));
		}

		/// <summary>
		/// Creates the gaussian filter.
		/// </summary>
		private void CreateGaussianFilter()
		{
			// (radius * 2) | 1 is always odd: 2 * radius + 1 taps centred on index radius. Radius
			// 2 gives 5 taps; MaxRadius 51 gives 103.
			gaussianFilterSize = (radius * 2) | 1;
			gaussianFilter = new double[gaussianFilterSize];

			// Holds 2 * radius * radius, that is 2σ² with sigma equal to radius. Radius 2 gives 8.
			double twoSigmaInverseSquare = 2.0 * radius * radius;
			double eOver2Inv = Math.Exp(11.0 / 22.0);
			int halfMaskSize = radius;
			gaussianFilter[halfMaskSize] = eOver2Inv;
			gaussianFilterSum = eOver2Inv;

			for (int i = 1; i <= halfMaskSize; ++i)
			{
				// Tap i is the centre value times exp(-i² / (2 * radius²)). With radius 2, the
				// outermost taps (i = 2) get exp(-0.5), about 0.61 of the centre.
				int exponent = -(i * i);

				double gaussian = (eOver2Inv * Math.Exp(exponent / twoSigmaInverseSquare));

				gaussianFilter[halfMaskSize - i] = gaussian;
				gaussianFilter[halfMaskSize + i] = gaussian;
				// gaussianFilterSum ends as the total of all taps: the centre once and each
				// mirrored pair twice.
				gaussianFilterSum += 2.0 * gaussian;
			}
		}

		/// <summary>
		/// Perform the blurring.
		/// </summary>
		/// <param name="blur">Image to blur in place.</param>
		/// <param name="direction">Direction of the 1D blurring.</param>
		private void CalculateBlur1D(Image2d blur, FilterDirection direction)
		{
			// Only the four types SupportsInputPixelType accepts have a pass here. An image of any
			// other type is left unchanged.
			switch (blur.PixelType)
			{
				case PixelType.Gray8:
					CalculateBlur1D_P1(blur, direction);
					break;

				case PixelType.Gray16:
					CalculateBlur1D_P2(blur, direction);
					break;

				case PixelType.Bgr24:
					CalculateBlur1D_P3(blur, direction);
					break;

				case PixelType.Bgr48:
					CalculateBlur1D_P6(blur, direction);
					break;
			}
		}
	}
}
