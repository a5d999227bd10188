/*
 * Applies a caller-supplied float kernel to an image. A scaling Factor, an added Offset and an
 * OptimizedCode switch are passed straight to ExecuteOnData together with the execution site.
 * Execute opens Input and Output around that call and closes both in finally. Gray8, Gray16, Bgr24
 * and Bgr48 are the only accepted pixel types.
 */
using System;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class UserFilter2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// These fields belong to the instance, so their values persist between Execute calls on
        /// the same filter.
        /// </summary>
        object lastKernel;
        PrecompiledKernel lastPrecompiledKernel;

        public float[,] KernelMatrix
        {
            get;
            set;
        }

        /// <summary>
        /// Factor and Offset start at 0 and OptimizedCode starts at false, because none of them has
        /// an initializer.
        /// </summary>
        public double Factor
        {
            get;
            set;
        }

        public double Offset
        {
            get;
            set;
        }

        public bool OptimizedCode
        {
            get;
            set;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48: return true;
            }
            return false;
        }

        /// <summary>
        /// Convolves the input with the kernel: kernel[i, j] weighs the sample at row offset
        /// i - rows / 2 and column offset j - columns / 2 (the input carries a border of half the
        /// kernel, see UserFilter.GetBorder2d). Each component becomes sum * factor + offset,
        /// clamped to the pixel type's range with the fraction dropped. With optimizedCode the
        /// kernel is compiled once (PrecompiledKernel, kept while kernel, factor, offset and pixel
        /// type stay the same); otherwise it is evaluated here, one component at a time. Lines
        /// run in parallel; once the execute site reports cancellation, the remaining lines are skipped.
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData, float[,] kernel, double factor, double offset, bool optimizedCode, IFunctionExecuteSite site)
        {
            PixelType pixelType = inputData.PixelType;
            bool is16Bit = pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
            int components = pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 ? 3 : 1;
            int sampleSize = is16Bit ? 2 : 1;
            int pixelSize = sampleSize * components;
            int max = is16Bit ? 65535 : 255;
            int rows = kernel.GetLength(0);
            int columns = kernel.GetLength(1);
            int width = Math.Min(inputData.Width, outputData.Width);
            int height = Math.Min(inputData.Height, outputData.Height);
            byte** dataIn = (byte**)inputData.dataLines.ToPointer();
            byte** dataOut = (byte**)outputData.dataLines.ToPointer();

            PrecompiledKernel compiled = null;
            if (optimizedCode)
            {
                var key = Tuple.Create(kernel, factor, offset, pixelType);
                if (!key.Equals(lastKernel) || lastPrecompiledKernel == null)
                {
                    lastPrecompiledKernel = new PrecompiledKernel(kernel, factor, offset, is16Bit, components);
                    lastKernel = key;
                }

                compiled = lastPrecompiledKernel;
            }

            Parallel.For(0, height, delegate(int y)
            {
                if (site != null && site.CancellationPending)
                {
                    return;
                }

                byte* line = dataOut[y];
                for (int x = 0; x < width; x++)
                {
                    byte* pOut = line + x * pixelSize;
                    if (compiled != null)
                    {
                        compiled.Calc(dataIn, pOut, x, y);
                        continue;
                    }

                    for (int c = 0; c < components; c++)
                    {
                        double sum = 0;
                        for (int i = 0; i < rows; i++)
                        {
                            byte* source = dataIn[y + i - rows / 2];
                            for (int j = 0; j < columns; j++)
                            {
                                float weight = kernel[i, j];
                                if (weight == 0)
                                {
                                    continue;
                                }

                                byte* sample = source + ((x + j - columns / 2) * components + c) * sampleSize;
                                sum += weight * (is16Bit ? *(ushort*)sample : *sample);
                            }
                        }

                        double value = sum * factor + offset;
                        value = value < 0 ? 0 : (value > max ? max : value);
                        if (is16Bit)
                        {
                            ((ushort*)pOut)[c] = (ushort)value;
                        }
                        else
                        {
                            pOut[c] = (byte)value;
                        }
                    }
                }
            });
        }

		public override void Execute()
		{
            Input.BeginAccess();
            Output.BeginAccess();
            try
			{
                ExecuteOnData(Input.Data, Output.Data, KernelMatrix, Factor, Offset, OptimizedCode, ExecuteSite); 
            }
            finally
			{
                Input.EndAccess();
                Output.EndAccess();
            }
		}
    }
}
