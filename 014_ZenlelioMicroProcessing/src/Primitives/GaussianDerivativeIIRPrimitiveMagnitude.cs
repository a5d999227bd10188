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

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray32Float;
		}
	}
}
