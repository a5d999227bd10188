/*
 * Configures a lowpass filter whose kernel spans KernelSizeX by KernelSizeY by KernelSizeZ voxels
 * over gray and BGR volumes. The sizes are set one per axis or one for all, and always read back
 * as positive odd numbers. GetBorder3d turns them into replicated padding of half the kernel on
 * each side, so every output voxel has a full neighbourhood.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Lowpass3d : FilterBase3d
    {
        #region Constructors
        /// <summary>
        /// With no sizes given, every axis reads back as 1, so GetBorder3d asks for no padding.
        /// </summary>
        public Lowpass3d()
            : base()
        { }

        public Lowpass3d(Image3d input, Image3d output)
            : base(input, output)
        { }

        /// <summary>
        /// Values are stored as given and normalized by the getters, so (4, -3, 0) behaves as a 5
        /// by 3 by 1 kernel.
        /// </summary>
        public Lowpass3d(int kernelSizeX, int kernelSizeY, int kernelSizeZ)
            : base()
        {
            KernelSizeX = kernelSizeX;
            KernelSizeY = kernelSizeY;
            KernelSizeZ = kernelSizeZ;
        }

        public Lowpass3d(int kernelSize)
            : base()
        {
            KernelSizeX = kernelSize;
            KernelSizeY = kernelSize;
            KernelSizeZ = kernelSize;
        }
        #endregion

        #region Properties
        private int kernelSizeX;
        public int KernelSizeX
        {
            get
            {
                // Negative sizes lose their sign and even ones grow by one: 2 gives 3, -6 gives 7,
                // 0 gives 1; int.MinValue makes Math.Abs throw OverflowException.
                int abs = Math.Abs(kernelSizeX);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeX = value; }
        }

        private int kernelSizeY;
        public int KernelSizeY
        {
            get
            {
                int abs = Math.Abs(kernelSizeY);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeY = value; }
        }

        private int kernelSizeZ;
        public int KernelSizeZ
        {
            get
            {
                int abs = Math.Abs(kernelSizeZ);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeZ = value; }
        }
        #endregion Properties

        public override void Execute()
        {
            SiteHelper.Message = "Lowpass 3d ...";
            using (new ImageDataLock(new[] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Replaces every voxel by the mean of its KernelSizeX x KernelSizeY x KernelSizeZ window,
        /// channel by channel for BGR volumes.
        /// </summary>
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(LowpassFunc), 1);
                    break;
                case PixelType.Bgr24:
                    RunKernel(inputData, outputData, new KernelByte(LowpassFunc), 3);
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(LowpassFunc), 1);
                    break;
                case PixelType.Bgr48:
                    RunKernel(inputData, outputData, new KernelWord(LowpassFunc), 3);
                    break;
                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(LowpassFunc), 1);
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType, 0);
            }
        }

        private static unsafe void LowpassFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int channels = (int)list[0];
            double count = kernelSizeX * kernelSizeY * kernelSizeZ;
            for (int i = 0; i < sizeX * channels; i++)
            {
                double sum = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        byte* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            sum += line[x * channels];
                        }
                    }
                }
                pOut[i] = (byte)(sum / count + 0.5);
            }
        }

        private static unsafe void LowpassFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int channels = (int)list[0];
            double count = kernelSizeX * kernelSizeY * kernelSizeZ;
            for (int i = 0; i < sizeX * channels; i++)
            {
                double sum = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        ushort* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            sum += line[x * channels];
                        }
                    }
                }
                pOut[i] = (ushort)(sum / count + 0.5);
            }
        }

        private static unsafe void LowpassFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            int channels = (int)list[0];
            double count = kernelSizeX * kernelSizeY * kernelSizeZ;
            for (int i = 0; i < sizeX * channels; i++)
            {
                double sum = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        float* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            sum += line[x * channels];
                        }
                    }
                }
                pOut[i] = (float)(sum / count);
            }
        }

        //SupportsInputPixelType method
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48);
        }

        //GetBorder method
        public override Image3dBorder GetBorder3d()
        {
            // Each side gets half the odd size rounded down, e.g. a size of 7 pads 3 voxels,
            // exactly the reach of the kernel from its centre.
            int toppadding = KernelSizeX / 2;
            int leftpadding = KernelSizeY / 2;
            int bottompadding = KernelSizeX / 2;
            int rightpadding = KernelSizeY / 2;
            int frontpadding = KernelSizeZ / 2;
            int backpadding = KernelSizeZ / 2;
            return new Image3dBorder(toppadding, leftpadding, frontpadding, bottompadding, rightpadding, backpadding, BorderMode.Repeat);
        }
    }
}
