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


		/// <summary>
		/// Runs a window kernel over every line of every slice of the output. The kernel gets a
		/// [kernelSizeZ, kernelSizeY] array of input row pointers (slice first, then row), each
		/// starting border.left voxels left of the first output voxel, and one output line; the
		/// window reaches GetBorder3d() past each voxel.
		/// </summary>
		protected unsafe void RunKernel(Image3dData inputData, Image3dData outputData, KernelByte kernel, params object[] list)
		{
			byte*[,] rows = null;
			this.RunLines(inputData, outputData, (byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ) =>
			{
				if (rows == null)
				{
					rows = new byte*[kernelSizeZ, kernelSizeY];
				}
				for (int k = 0; k < kernelSizeZ; k++)
				{
					for (int j = 0; j < kernelSizeY; j++)
					{
						rows[k, j] = inputRows[k, j];
					}
				}
				kernel(rows, outputLine, inputData.width, kernelSizeX, kernelSizeY, kernelSizeZ, list);
			});
		}

		protected unsafe void RunKernel(Image3dData inputData, Image3dData outputData, KernelFloat kernel, params object[] list)
		{
			float*[,] rows = null;
			this.RunLines(inputData, outputData, (byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ) =>
			{
				if (rows == null)
				{
					rows = new float*[kernelSizeZ, kernelSizeY];
				}
				for (int k = 0; k < kernelSizeZ; k++)
				{
					for (int j = 0; j < kernelSizeY; j++)
					{
						rows[k, j] = (float*)inputRows[k, j];
					}
				}
				kernel(rows, (float*)outputLine, inputData.width, kernelSizeX, kernelSizeY, kernelSizeZ, list);
			});
		}

		protected unsafe void RunKernel(Image3dData inputData, Image3dData outputData, KernelFloatByte kernel, params object[] list)
		{
			float*[,] rows = null;
			this.RunLines(inputData, outputData, (byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ) =>
			{
				if (rows == null)
				{
					rows = new float*[kernelSizeZ, kernelSizeY];
				}
				for (int k = 0; k < kernelSizeZ; k++)
				{
					for (int j = 0; j < kernelSizeY; j++)
					{
						rows[k, j] = (float*)inputRows[k, j];
					}
				}
				kernel(rows, outputLine, inputData.width, kernelSizeX, kernelSizeY, kernelSizeZ, list);
			});
		}

		protected unsafe void RunKernel(Image3dData inputData, Image3dData outputData, KernelFloatWord kernel, params object[] list)
		{
			float*[,] rows = null;
			this.RunLines(inputData, outputData, (byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ) =>
			{
				if (rows == null)
				{
					rows = new float*[kernelSizeZ, kernelSizeY];
				}
				for (int k = 0; k < kernelSizeZ; k++)
				{
					for (int j = 0; j < kernelSizeY; j++)
					{
						rows[k, j] = (float*)inputRows[k, j];
					}
				}
				kernel(rows, (ushort*)outputLine, inputData.width, kernelSizeX, kernelSizeY, kernelSizeZ, list);
			});
		}

		protected unsafe void RunKernel(Image3dData inputData, Image3dData outputData, KernelWord kernel, params object[] list)
		{
			ushort*[,] rows = null;
			this.RunLines(inputData, outputData, (byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ) =>
			{
				if (rows == null)
				{
					rows = new ushort*[kernelSizeZ, kernelSizeY];
				}
				for (int k = 0; k < kernelSizeZ; k++)
				{
					for (int j = 0; j < kernelSizeY; j++)
					{
						rows[k, j] = (ushort*)inputRows[k, j];
					}
				}
				kernel(rows, (ushort*)outputLine, inputData.width, kernelSizeX, kernelSizeY, kernelSizeZ, list);
			});
		}

		/// <summary>
		/// Separable kernels along one axis: each line (with border.left/top/front samples before
		/// and the opposite border after) is copied into a buffer first, so input and output may be
		/// the same image; the kernel length is the two borders of the axis plus one.
		/// </summary>
		protected unsafe void RunKernelX(Image3dData inputData, Image3dData outputData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 0, sizeof(byte), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelX(Image3dData imageData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunKernelX(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelY(Image3dData inputData, Image3dData outputData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 1, sizeof(byte), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelY(Image3dData imageData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunKernelY(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelZ(Image3dData inputData, Image3dData outputData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 2, sizeof(byte), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelZ(Image3dData imageData, KernelByteSeparable kernel, params object[] list)
		{
			this.RunKernelZ(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelX(Image3dData inputData, Image3dData outputData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 0, sizeof(Gray64ComplexFloatPixel), sizeof(Gray64ComplexFloatPixel), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((Gray64ComplexFloatPixel*)inputLine, (Gray64ComplexFloatPixel*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelX(Image3dData imageData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunKernelX(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelY(Image3dData inputData, Image3dData outputData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 1, sizeof(Gray64ComplexFloatPixel), sizeof(Gray64ComplexFloatPixel), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((Gray64ComplexFloatPixel*)inputLine, (Gray64ComplexFloatPixel*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelY(Image3dData imageData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunKernelY(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelZ(Image3dData inputData, Image3dData outputData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 2, sizeof(Gray64ComplexFloatPixel), sizeof(Gray64ComplexFloatPixel), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((Gray64ComplexFloatPixel*)inputLine, (Gray64ComplexFloatPixel*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelZ(Image3dData imageData, KernelComplexSeparable kernel, params object[] list)
		{
			this.RunKernelZ(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelX(Image3dData inputData, Image3dData outputData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 0, sizeof(float), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (float*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelX(Image3dData imageData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunKernelX(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelY(Image3dData inputData, Image3dData outputData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 1, sizeof(float), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (float*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelY(Image3dData imageData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunKernelY(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelZ(Image3dData inputData, Image3dData outputData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 2, sizeof(float), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (float*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelZ(Image3dData imageData, KernelFloatSeparable kernel, params object[] list)
		{
			this.RunKernelZ(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelX(Image3dData inputData, Image3dData outputData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 0, sizeof(ushort), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (ushort*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelX(Image3dData imageData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunKernelX(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelY(Image3dData inputData, Image3dData outputData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 1, sizeof(ushort), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (ushort*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelY(Image3dData imageData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunKernelY(imageData, imageData, kernel, list);
		}

		protected unsafe void RunKernelZ(Image3dData inputData, Image3dData outputData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunSeparable(inputData, outputData, 2, sizeof(ushort), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (ushort*)outputLine, size, kernelSize, list));
		}

		protected unsafe void RunKernelZ(Image3dData imageData, KernelWordSeparable kernel, params object[] list)
		{
			this.RunKernelZ(imageData, imageData, kernel, list);
		}

		private unsafe delegate void LineRunner(byte*[,] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY, int kernelSizeZ);

		private unsafe delegate void SeparableRunner(byte* inputLine, byte* outputLine, int size, int kernelSize);

		private unsafe void RunLines(Image3dData inputData, Image3dData outputData, LineRunner runner)
		{
			Image3dBorder border = this.CheckBorders(inputData, this.GetBorder3d());
			int kernelSizeX = border.left + border.right + 1;
			int kernelSizeY = border.top + border.bottom + 1;
			int kernelSizeZ = border.front + border.back + 1;
			int leftBytes = border.left * PixelHelper.GetBytesPerPixel(inputData.PixelType);
			byte*** inputSlices = (byte***)inputData.dataSlices;
			byte*** outputSlices = (byte***)outputData.dataSlices;
			byte*[,] inputRows = new byte*[kernelSizeZ, kernelSizeY];
			this.siteHelper.Site = this.ExecuteSite;
			this.siteHelper.Maximum = outputData.depth * outputData.height;
			this.siteHelper.Reset();
			for (int z = 0; z < outputData.depth; z++)
			{
				this.currentZ = z;
				for (int y = 0; y < outputData.height; y++)
				{
					this.currentY = y;
					for (int k = 0; k < kernelSizeZ; k++)
					{
						byte** lines = inputSlices[z - border.front + k];
						for (int j = 0; j < kernelSizeY; j++)
						{
							inputRows[k, j] = lines[y - border.top + j] - leftBytes;
						}
					}
					runner(inputRows, outputSlices[z][y], kernelSizeX, kernelSizeY, kernelSizeZ);
					if (this.siteHelper.SetProgress_CheckCancel())
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// axis 0 = x, 1 = y, 2 = z. Along y and z each sample of a line is taken on its own, so a
		/// colour volume is filtered channel by channel.
		/// </summary>
		private unsafe void RunSeparable(Image3dData inputData, Image3dData outputData, int axis, int inputSampleSize, int outputSampleSize, SeparableRunner runner)
		{
			Image3dBorder border = this.CheckBorders(inputData, this.GetBorder3d());
			byte*** inputSlices = (byte***)inputData.dataSlices;
			byte*** outputSlices = (byte***)outputData.dataSlices;
			int bytesPerPixel = PixelHelper.GetBytesPerPixel(inputData.PixelType);
			int before = axis == 0 ? border.left : axis == 1 ? border.top : border.front;
			int after = axis == 0 ? border.right : axis == 1 ? border.bottom : border.back;
			int kernelSize = before + after + 1;
			int size = axis == 0 ? outputData.width : axis == 1 ? outputData.height : outputData.depth;
			int length = size + kernelSize - 1;
			int samples = axis == 0 ? 1 : outputData.width * bytesPerPixel / inputSampleSize;
			int inputStep = axis == 0 ? bytesPerPixel : inputSampleSize;
			int outputStep = axis == 0 ? PixelHelper.GetBytesPerPixel(outputData.PixelType) : outputSampleSize;
			byte[] inputBuffer = new byte[length * inputStep];
			byte[] outputBuffer = new byte[size * outputStep];
			// The two coordinates across the axis: (y, z) for x, (x, z) for y, (x, y) for z.
			int outer = axis == 2 ? outputData.height : outputData.depth;
			int inner = axis == 0 ? outputData.height : samples;
			this.siteHelper.Site = this.ExecuteSite;
			this.siteHelper.Maximum = outer;
			this.siteHelper.Reset();
			fixed (byte* pInput = inputBuffer, pOutput = outputBuffer)
			{
				for (int a = 0; a < outer; a++)
				{
					for (int b = 0; b < inner; b++)
					{
						for (int i = 0; i < length; i++)
						{
							int p = i - before;
							byte* source = axis == 0 ? inputSlices[a][b] + p * bytesPerPixel
								: axis == 1 ? inputSlices[a][p] + b * inputSampleSize
								: inputSlices[p][a] + b * inputSampleSize;
							for (int n = 0; n < inputStep; n++)
							{
								pInput[i * inputStep + n] = source[n];
							}
						}
						runner(pInput, pOutput, size, kernelSize);
						for (int i = 0; i < size; i++)
						{
							byte* target = axis == 0 ? outputSlices[a][b] + i * outputStep
								: axis == 1 ? outputSlices[a][i] + b * outputSampleSize
								: outputSlices[i][a] + b * outputSampleSize;
							for (int n = 0; n < outputStep; n++)
							{
								target[n] = pOutput[i * outputStep + n];
							}
						}
					}
					if (this.siteHelper.SetProgress_CheckCancel())
					{
						return;
					}
				}
			}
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

		/// <summary>
		/// The 3x3x3 binomial kernel, [1 2 1] along each axis, divided by 64.
		/// </summary>
		private unsafe void BinomialFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
		{
			for (int i = 0; i < sizeX; i++)
			{
				float sum = 0f;
				for (int z = 0; z < 3; z++)
				{
					for (int y = 0; y < 3; y++)
					{
						byte* line = p3Inp[z, y] + i;
						float weight = (z == 1 ? 2 : 1) * (y == 1 ? 2 : 1);
						sum += weight * (line[0] + 2f * line[1] + line[2]);
					}
				}
				pOut[i] = (byte)(sum / 64f + 0.5f);
			}
		}

		/// <summary>
		/// The 3x3x3 binomial kernel, [1 2 1] along each axis, divided by 64.
		/// </summary>
		private unsafe void BinomialFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
		{
			for (int i = 0; i < sizeX; i++)
			{
				float sum = 0f;
				for (int z = 0; z < 3; z++)
				{
					for (int y = 0; y < 3; y++)
					{
						ushort* line = p3Inp[z, y] + i;
						float weight = (z == 1 ? 2 : 1) * (y == 1 ? 2 : 1);
						sum += weight * (line[0] + 2f * line[1] + line[2]);
					}
				}
				pOut[i] = (ushort)(sum / 64f + 0.5f);
			}
		}

		/// <summary>
		/// The 3x3x3 binomial kernel, [1 2 1] along each axis, divided by 64.
		/// </summary>
		private unsafe void BinomialFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
		{
			for (int i = 0; i < sizeX; i++)
			{
				float sum = 0f;
				for (int z = 0; z < 3; z++)
				{
					for (int y = 0; y < 3; y++)
					{
						float* line = p3Inp[z, y] + i;
						float weight = (z == 1 ? 2 : 1) * (y == 1 ? 2 : 1);
						sum += weight * (line[0] + 2f * line[1] + line[2]);
					}
				}
				pOut[i] = sum / 64f;
			}
		}
	}
}
