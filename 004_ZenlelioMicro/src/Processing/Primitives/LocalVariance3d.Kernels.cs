/*
 * The computing half of LocalVariance3d (absent; a standard definition): the sample variance of
 * the KernelSizeX x KernelSizeY x KernelSizeZ box around each voxel, (sum(v^2) - sum(v)^2 / N) /
 * (N - 1), as LocalVariance2d computes it for a window. In Auto mode the extremes are gathered in
 * NormMin and NormMax, which LocalVariance reads after its first pass; integer outputs are
 * rounded and clipped to their range. BGR forms do each channel on its own.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalVariance3d
    {
        /// <summary>
        /// The using block releases the lock on both images even when ExecuteOnData throws.
        /// </summary>
        public override void Execute()
        {
            SiteHelper.Message = "Local variance 3d ...";

            using (ImageDataLock locker = new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // The delegate type picks the element type, and the last argument is the channel
            // count, which the byte and ushort kernels take from list[0]; the float kernel ignores
            // it and works on one channel.
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(LocalVarianceFunc), 1);
                    break;
                case PixelType.Bgr24:
                    RunKernel(inputData, outputData, new KernelByte(LocalVarianceFunc), 3);
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(LocalVarianceFunc), 1);
                    break;
                case PixelType.Bgr48:
                    RunKernel(inputData, outputData, new KernelWord(LocalVarianceFunc), 3);
                    break;
                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(LocalVarianceFunc), 1);
                    break;
                default:
                    // Any pixel type not listed here throws before any output value is written.
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
            }
        }

        /// <summary>
        /// Example: values 1, 2, 3 give sum 6 and sum of squares 14, so (14 - 36 / 3) / 2 = 1. A
        /// count of 1 or less returns 0, so the division by count - 1 never runs on zero. Math.Max
        /// keeps a tiny negative result from floating-point cancellation, as in a constant window,
        /// at 0.
        /// </summary>
        private double Variance(double sum, double sumOfSquares, int count)
        {
            double value = count > 1 ? Math.Max(0, (sumOfSquares - sum * sum / count) / (count - 1)) : 0;
            // The extremes are taken from the value before Round, so for integer outputs they can
            // lie beyond the output range.
            if (Normalization == NormalizeMode.Auto)
            {
                NormMin = Math.Min(NormMin, (float)value);
                NormMax = Math.Max(NormMax, (float)value);
            }

            return value;
        }

        /// <summary>
        /// AwayFromZero sends 2.5 to 3, where the default rounding would give 2; 300.2 with max 255
        /// gives 255, and anything below 0 gives 0.
        /// </summary>
        private static double Round(double value, double max)
        {
            return Math.Max(0, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// p3Inp[k, j] is line j of slice k of the window, so output pixel x lines up with the
        /// window's first pixel and each input line must hold at least sizeX + kernelSizeX - 1
        /// pixels. Interleaved channels sit at (x + i) * channels + c: with 3 channels, x = 2, i =
        /// 1 and c = 0, that is index 9.
        /// </summary>
        private unsafe void LocalVarianceFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int channels = (int)list[0];
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < channels; c++)
                {
                    // The sums restart for every pixel and channel, so each output value costs one
                    // read per window voxel.
                    double s = 0, q = 0;
                    for (int k = 0; k < kernelSizeZ; k++)
                        for (int j = 0; j < kernelSizeY; j++)
                            for (int i = 0; i < kernelSizeX; i++)
                            {
                                double v = p3Inp[k, j][(x + i) * channels + c];
                                s += v;
                                q += v * v;
                            }
                    pOut[x * channels + c] = (byte)Round(Variance(s, q, kernelSizeX * kernelSizeY * kernelSizeZ), byte.MaxValue);
                }
        }

        private unsafe void LocalVarianceFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int channels = (int)list[0];
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < channels; c++)
                {
                    double s = 0, q = 0;
                    for (int k = 0; k < kernelSizeZ; k++)
                        for (int j = 0; j < kernelSizeY; j++)
                            for (int i = 0; i < kernelSizeX; i++)
                            {
                                // The sums are kept in double because one 16-bit square can reach
                                // about 4.3e9, beyond the range of int.
                                double v = p3Inp[k, j][(x + i) * channels + c];
                                s += v;
                                q += v * v;
                            }
                    // A 16-bit window can have a variance near 1.07e9, which is clipped here to
                    // 65535.
                    pOut[x * channels + c] = (ushort)Round(Variance(s, q, kernelSizeX * kernelSizeY * kernelSizeZ), ushort.MaxValue);
                }
        }

        private unsafe void LocalVarianceFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
            {
                double s = 0, q = 0;
                for (int k = 0; k < kernelSizeZ; k++)
                    for (int j = 0; j < kernelSizeY; j++)
                        for (int i = 0; i < kernelSizeX; i++)
                        {
                            double v = p3Inp[k, j][x + i];
                            s += v;
                            q += v * v;
                        }
                // The float output is neither rounded nor clipped, so it keeps the full variance.
                pOut[x] = (float)Variance(s, q, kernelSizeX * kernelSizeY * kernelSizeZ);
            }
        }
    }
}
