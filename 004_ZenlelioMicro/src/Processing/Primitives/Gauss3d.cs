/*
 * Holds per-axis sigmas and a processing dimension for a 3D filter whose Execute locks input and
 * output and runs ExecuteOnData on their data. When UseCPP is set, pixel-type support is answered
 * by a separate Gauss3d instance loaded through InvokeAssembly, which receives copies of these
 * settings.
 */
using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Gauss3d : ImageProcessingPrimitive3d1In1Out
    {
        public Gauss3d()
            : base()
        { }

        public Gauss3d(bool useCPP)
            : base()
        {
            UseCPP = useCPP;
        }

        public Gauss3d(Image3d input, Image3d output)
            : base(input, output)
        { }

        public bool UseCPP { get; set; }

        public ProcessingDimensions Dimension { get; set; }

        public double SigmaX { get; set; }
        public double SigmaY { get; set; }
        public double SigmaZ { get; set; }

        public override void Execute()
        {
            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A fresh instance is built on every call; without UseCPP only GrayFloat is accepted.
            if(UseCPP)
            {
                return GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }

            return (pixelType == PixelType.Gray32Float);
        }

        /// <summary>
        /// Recursive Gauss filter of Float32 volumes, as Gauss2d does it per plane: rows with SigmaX
        /// when Dimension holds X, columns with SigmaY when it holds Y, then along the depth with
        /// SigmaZ when it holds Z. With UseCPP set the native primitive runs instead.
        /// </summary>
        public virtual unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            if (UseCPP)
            {
                Gauss3d cppPrimitive = GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;
                return;
            }

            if (inputData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType, 0);
            }

            int width = outputData.width;
            int height = outputData.height;
            int depth = outputData.depth;
            float*** inputSlices = (float***)inputData.dataSlices;
            float*** outputSlices = (float***)outputData.dataSlices;

            double[] coefficientsX = (Dimension & ProcessingDimensions.X) != 0 ? Gauss2d.GaussIIRHelper.Coeffs(SigmaX) : null;
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (coefficientsX != null)
                    {
                        Gauss2d.GaussIIRHelper.IIRGauss_X(inputSlices[z][y], outputSlices[z][y], width, coefficientsX);
                    }
                    else
                    {
                        for (int x = 0; x < width; x++)
                        {
                            outputSlices[z][y][x] = inputSlices[z][y][x];
                        }
                    }
                }
            }

            if ((Dimension & ProcessingDimensions.Y) != 0)
            {
                double[] coefficients = Gauss2d.GaussIIRHelper.Coeffs(SigmaY);
                float[] line = new float[height];
                float[] filtered = new float[height];
                fixed (float* pLine = line, pFiltered = filtered)
                {
                    for (int z = 0; z < depth; z++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                pLine[y] = outputSlices[z][y][x];
                            }
                            Gauss2d.GaussIIRHelper.IIRGauss_X(pLine, pFiltered, height, coefficients);
                            for (int y = 0; y < height; y++)
                            {
                                outputSlices[z][y][x] = pFiltered[y];
                            }
                        }
                    }
                }
            }

            if ((Dimension & ProcessingDimensions.Z) != 0)
            {
                double[] coefficients = Gauss2d.GaussIIRHelper.Coeffs(SigmaZ);
                float[] line = new float[depth];
                float[] filtered = new float[depth];
                fixed (float* pLine = line, pFiltered = filtered)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            for (int z = 0; z < depth; z++)
                            {
                                pLine[z] = outputSlices[z][y][x];
                            }
                            Gauss2d.GaussIIRHelper.IIRGauss_X(pLine, pFiltered, depth, coefficients);
                            for (int z = 0; z < depth; z++)
                            {
                                outputSlices[z][y][x] = pFiltered[z];
                            }
                        }
                    }
                }
            }
        }

        private Gauss3d GetCPPPrimitive()
        {
            InvokeAssembly invoke = new InvokeAssembly("CppGauss3d", false);
            // The explicit cast throws InvalidCastException if the loaded object is not a Gauss3d.
            Gauss3d cpp = (Gauss3d)invoke.GetInstance();

            cpp.Dimension = Dimension;
            cpp.SigmaX = SigmaX;
            cpp.SigmaY = SigmaY;
            cpp.SigmaZ = SigmaZ;

            cpp.ExecuteSite = ExecuteSite;

            return cpp;
        }
    }
}
