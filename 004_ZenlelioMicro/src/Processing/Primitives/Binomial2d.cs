/*
 * The 2D binomial primitive that the Binomial function runs once per pass (KernelSize / 2 passes
 * approximate a Gaussian), that Binomial2 runs tile by tile and that the APL GaussBinomial
 * iterates: the 3x3 kernel [1 2 1] x [1 2 1] / 16, with a one-pixel repeated border, on gray
 * images of 8, 16 and 32-bit float and on BGR images of 8 and 16 bits per channel.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public class Binomial2d : FilterBase2d
	{
		public Binomial2d()
		{
		}

		public Binomial2d(Image2d input, Image2d output)
			: base(input, output)
		{
		}

		public override void Execute()
		{
			this.SiteHelper.Message = "Binomial 2d ...";
			using (new ImageDataLock(this.Input, this.Output))
			{
				this.ExecuteOnData(this.Input.Data, this.Output.Data);
			}
		}

		public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
		{
			switch (inputData.PixelType)
			{
				case PixelType.Gray8:
					this.RunKernel(inputData, outputData, new KernelByte(this.BinomialFunc), 1);
					return;
				case PixelType.Bgr24:
					this.RunKernel(inputData, outputData, new KernelByte(this.BinomialFunc), 3);
					return;
				case PixelType.Gray16:
					this.RunKernel(inputData, outputData, new KernelWord(this.BinomialFunc), 1);
					return;
				case PixelType.Bgr48:
					this.RunKernel(inputData, outputData, new KernelWord(this.BinomialFunc), 3);
					return;
				case PixelType.Gray32Float:
					this.RunKernel(inputData, outputData, new KernelFloat(this.BinomialFunc));
					return;
				default:
					throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float
				|| pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48;
		}

		public override Image2dBorder GetBorder2d()
		{
			return new Image2dBorder(1, BorderMode.Repeat);
		}

		/// <summary>
		/// The three input rows start one pixel left of the first output pixel; list[0] is the
		/// number of channels per pixel (1 gray, 3 BGR), the distance between neighbours.
		/// </summary>
		private unsafe void BinomialFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
		{
			int n = (int)list[0];
			byte* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
			for (int i = 0; i < sizeX * n; i++)
			{
				int sum = p0[i] + 2 * p0[i + n] + p0[i + 2 * n]
					+ 2 * (p1[i] + 2 * p1[i + n] + p1[i + 2 * n])
					+ p2[i] + 2 * p2[i + n] + p2[i + 2 * n];
				pOut[i] = (byte)((sum + 8) / 16);
			}
		}

		private unsafe void BinomialFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
		{
			int n = (int)list[0];
			ushort* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
			for (int i = 0; i < sizeX * n; i++)
			{
				int sum = p0[i] + 2 * p0[i + n] + p0[i + 2 * n]
					+ 2 * (p1[i] + 2 * p1[i + n] + p1[i + 2 * n])
					+ p2[i] + 2 * p2[i + n] + p2[i + 2 * n];
				pOut[i] = (ushort)((sum + 8) / 16);
			}
		}

		private unsafe void BinomialFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
		{
			float* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
			for (int i = 0; i < sizeX; i++)
			{
				float sum = p0[i] + 2f * p0[i + 1] + p0[i + 2]
					+ 2f * (p1[i] + 2f * p1[i + 1] + p1[i + 2])
					+ p2[i] + 2f * p2[i + 1] + p2[i + 2];
				pOut[i] = sum / 16f;
			}
		}
	}
}
