/*
 * Computes a gradient magnitude image from Gaussian derivatives of a Gray32Float input, with
 * SigmaValue as the smoothing width (default 0.5). Execute verifies both images and opens access
 * to their data before running the computation. Both are closed again in finally, even when the
 * computation throws.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class GaussianDerivativeIIRPrimitiveMagnitude : ImageProcessingPrimitive2d1In1Out
	{
		private double sigma = .5;
		public GaussianDerivativeIIRPrimitiveMagnitude()
		{
		}

		public GaussianDerivativeIIRPrimitiveMagnitude(Image2d input, Image2d output)
			: base(input, output)
		{ }

		public double SigmaValue
		{
			get { return sigma; }
			set { sigma = value; }
		}

		public override void Execute()
		{
			Image2d image = Input;
			Image2d imageOut = Output;

			VerifyInput(image);
			VerifyOutput(image, imageOut, true, true, true);

			image.BeginAccess();
			imageOut.BeginAccess();
			try
			{
				ExecuteOnData(image.Data, imageOut.Data);
			} finally
			{
				image.EndAccess();
				imageOut.EndAccess();
			}
		}

		/// <summary>
		/// The gradient magnitude sqrt(dx^2 + dy^2), dx being the Gaussian derivative of SigmaValue
		/// along X of the image smoothed along Y, and dy the other way round.
		/// </summary>
		public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
			int width = inputData.Width;
			int height = inputData.Height;
			float[] values = GaussianDerivativeIIRPrimitive.ReadValues(inputData);
			double[] smoothing = GaussianKernels.Smoothing(sigma);
			double[] derivative = GaussianKernels.Derivative(sigma);
			float[] dx = GaussianKernels.Convolve(GaussianKernels.Convolve(values, width, height, false, smoothing), width, height, true, derivative);
			float[] dy = GaussianKernels.Convolve(GaussianKernels.Convolve(values, width, height, true, smoothing), width, height, false, derivative);
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = (float)System.Math.Sqrt(dx[i] * dx[i] + dy[i] * dy[i]);
			}

			GaussianDerivativeIIRPrimitive.WriteValues(outputData, values, width, height);
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray32Float;
		}
	}
}
