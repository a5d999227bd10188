/*
 * Base class for 3D filters. It declares the delegate shapes of the kernels for each pixel type
 * and holds the normalization settings, a progress helper and the current Y and Z position that
 * subclasses read. Binomial3d locks its input and output data, selects a kernel by pixel type and
 * passes it to RunKernel, with a one-voxel repeated border.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
	public abstract partial class FilterBase3d : ImageProcessingPrimitive3d1In1Out
	{
		/// <summary>
		/// Non-separable kernel: it takes a two-dimensional array of input row pointers, one output
		/// row, the row width, the kernel size on each axis and extra arguments in list.
		/// </summary>
		public unsafe delegate void KernelByte(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list);

		/// <summary>
		/// Separable kernel: it works on one input line and one output line with a single kernel
		/// size.
		/// </summary>
		public unsafe delegate void KernelByteSeparable(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list);

		public unsafe delegate void KernelComplexSeparable(Gray64ComplexFloatPixel* pInp, Gray64ComplexFloatPixel* pOut, int size, int kernelSize, params object[] list);

		public unsafe delegate void KernelFloat(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list);

		/// <summary>
		/// Mixed kernels such as this one read float input and write a narrower output type.
		/// </summary>
		public unsafe delegate void KernelFloatByte(float*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list);

		public unsafe delegate void KernelFloatSeparable(float* pInp, float* pOut, int size, int kernelSize, params object[] list);

		public unsafe delegate void KernelFloatWord(float*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list);

		public unsafe delegate void KernelWord(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list);

		public unsafe delegate void KernelWordSeparable(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list);

		/// <summary>
		/// Progress message for the base class; Binomial3d sets its own text before it runs.
		/// </summary>
		private ExecutionSiteHelper siteHelper = new ExecutionSiteHelper("3D filtering ...");

		private int currentY;

		private int currentZ;

		/// <summary>
		/// Starts at 1 so that values stay unscaled until a factor is set.
		/// </summary>
		private float factor = 1f;

		private float min;

		private float max;

		private float offset;

		private NormalizeMode normalization;

		public NormalizeMode Normalization
		{
			get
			{
				return this.normalization;
			}
			set
			{
				this.normalization = value;
			}
		}

		public float NormMax
		{
			get
			{
				return this.max;
			}
			set
			{
				this.max = value;
			}
		}

		public float NormMin
		{
			get
			{
				return this.min;
			}
			set
			{
				this.min = value;
			}
		}

		protected float NormFactor
		{
			get
			{
				return this.factor;
			}
			set
			{
				this.factor = value;
			}
		}

		protected float NormOffset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

		protected ExecutionSiteHelper SiteHelper
		{
			get
			{
				return this.siteHelper;
			}
		}

		protected int CurrentY
		{
			get
			{
				return this.currentY;
			}
		}

		protected int CurrentZ
		{
			get
			{
				return this.currentZ;
			}
		}

		protected FilterBase3d()
		{
		}

		protected FilterBase3d(Image3d input, Image3d output)
		{
			base.Input = input;
			base.Output = output;
		}

		/// <summary>
		/// An empty requested border falls back to the image's own border. Otherwise the request
		/// must fit inside the image border, or the method throws.
		/// </summary>
		protected Image3dBorder CheckBorders(Image3dData imageData, Image3dBorder border)
		{
			if (border.IsEmpty)
			{
				return imageData.border;
			}
			if (!imageData.border.IsInside(border))
			{
				throw new Exception("The border of the image must not be smaller than the border property of the primitive!");
			}
			return border;
		}
	}

	public partial class Binomial3d : FilterBase3d
	{
		public override void Execute()
		{
			this.SiteHelper.Message = "Binomial 3d ...";
			// Input and output data stay locked for the whole run, and the lock is released when
			// the using block ends.
			using (new ImageDataLock(new Image3d[]
			{
				base.Input,
				base.Output
			}))
			{
				this.ExecuteOnData(base.Input.Data, base.Output.Data);
			}
		}

		public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
		{
			// Handles exactly the three types accepted by SupportsInputPixelType; any other type
			// throws.
			switch (inputData.PixelType)
			{
			case PixelType.Gray8:
				base.RunKernel(inputData, outputData, new FilterBase3d.KernelByte(this.BinomialFunc), new object[0]);
				return;
			case PixelType.Gray16:
				base.RunKernel(inputData, outputData, new FilterBase3d.KernelWord(this.BinomialFunc), new object[0]);
				return;
			case PixelType.Gray32Float:
				base.RunKernel(inputData, outputData, new FilterBase3d.KernelFloat(this.BinomialFunc), new object[0]);
				return;
			default:
				throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0);
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
		}

		public override Image3dBorder GetBorder3d()
		{
			// Asks for a margin of one voxel on every side in repeat mode, so the kernel can read
			// neighbours at the edges.
			return new Image3dBorder(1, BorderMode.Repeat);
		}
	}
}
