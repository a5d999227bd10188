/*
 * Runs a gradient edge filter, either with managed kernels chosen by pixel type or, when UseCPP is
 * set, through a Sobel2d instance loaded from a separate CppSobel2d assembly. Execute checks input
 * and output. When Normalization is negative, it first derives NormOffset and NormFactor from
 * NormMin, NormMax and the output's value range. GetCPPPrimitive copies these settings and
 * ExecuteSite into the loaded instance, and after a run NormMin and NormMax are copied back. A
 * one-pixel zero border surrounds the input.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Class containing Sobel filter
    /// </summary>
    public partial class Sobel2d : FilterBase2d
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Sobel2d" /> class.
        /// </summary>
        public Sobel2d()
        {
            // Defaults to the managed kernels. Normalization keeps its default unless the
            // three-argument constructor sets it.
            this.UseCPP = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sobel2d" /> class.
        /// </summary>
        public Sobel2d(bool useCPP)
        {
            this.UseCPP = useCPP;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sobel2d" /> class.
        /// </summary>
        public Sobel2d(bool useCPP, NormalizeMode normalization)
        {
            this.UseCPP = useCPP;
            this.Normalization = normalization;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sobel2d" /> class.
        /// </summary>
        /// <param name="input">input image</param>
        /// <param name="output">output image</param>
        public Sobel2d(Image2d input, Image2d output) : base(input, output)
        {
            // Input and output go to the base class, and the native path stays off.
            this.UseCPP = false;
        }

        /// <summary>
        /// Gets or sets the UseCPP.
        /// </summary>
        public bool UseCPP
        {
            get;
            set;
        }

        /// <summary>
        /// Run the Sobel2d primitive
        /// </summary>
        public override void Execute()
        {
            SiteHelper.Message = "Sobel 2d ...";

            // the operations requires float output if normalization is required
            this.VerifyInput(this.Input);
            this.VerifyOutput(this.Input, this.Output, true, true, true);

            using (var l = new ImageDataLock(new Image2d[] { Input, Output }))
            {
                // A negative Normalization value selects scaling. Both branches run the same
                // ExecuteOnData and differ only in the NormOffset and NormFactor set beforehand.
                if (this.Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";
                    // Example: for an output whose original type spans 0 to 255, NormMin -100 and
                    // NormMax 300 give valueRange 400, NormOffset 100 and NormFactor 255 / 400 =
                    // 0.6375.
                    float outputRange = (float)(PixelHelper.GetMaxValue(this.Output.PixelTypeOrg) - PixelHelper.GetMinValue(this.Output.PixelTypeOrg));
                    float valueRange = this.NormMax - this.NormMin;
                    this.NormOffset = -this.NormMin;
                    // Equal NormMin and NormMax would divide by zero, so a range of 2 centred on
                    // NormMin is used instead. For a 0 to 255 output this gives a factor of 127.5.
                    if (valueRange == 0)
                    {
                        valueRange = 2;
                        this.NormOffset = 1 - this.NormMin;
                    }
                    this.NormFactor = outputRange / valueRange;
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
                else
                {
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
            }
        }

        /// <summary>
        /// Run
        /// </summary>
        /// <param name="inputData">Pixel access of input image</param>
        /// <param name="outputData">Pixel access of output image</param>
        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            if (this.UseCPP)
            {
                // A fresh instance is loaded for every call. Its ExecuteSite is cleared
                // afterwards, and the NormMin and NormMax it ends with are copied back to this
                // object.
                Sobel2d cppPrimitive = this.GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;
                this.NormMin = cppPrimitive.NormMin;
                this.NormMax = cppPrimitive.NormMax;
            }
            else
            {
                // The colour types Bgr24 and Bgr48 use SobelFuncBGR. The delegate type follows the
                // storage: byte for Gray8 and Bgr24, word for Gray16 and Bgr48, float for
                // Gray32Float.
                switch (inputData.PixelType)
                {
                    case PixelType.Gray8:
                        this.RunKernel(inputData, outputData, new KernelByte(this.SobelFunc));
                        break;
                    case PixelType.Bgr24:
                        this.RunKernel(inputData, outputData, new KernelByte(this.SobelFuncBGR));
                        break;
                    case PixelType.Gray16:
                        this.RunKernel(inputData, outputData, new KernelWord(this.SobelFunc));
                        break;
                    case PixelType.Bgr48:
                        this.RunKernel(inputData, outputData, new KernelWord(this.SobelFuncBGR));
                        break;
                    case PixelType.Gray32Float:
                        this.RunKernel(inputData, outputData, new KernelFloat(this.SobelFunc));
                        break;
                    default:
                        throw Zenlelio.Micro.Processing.ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType);
                }
            }
        }

        /// <summary>
        /// Check whether the primitive supports the given pixel type.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // With UseCPP the answer comes from a newly loaded native instance, so the CppSobel2d
            // assembly must be loadable even for this check.
            if (this.UseCPP)
            {
                return this.GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }
            else
            {
                return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 ||
                    pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
            }
        }

        /// <summary>
        ///  Get required image border
        /// </summary>
        /// <returns>The required width for the image border.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // One zero-filled pixel on every side of the input.
            return new Image2dBorder(1, BorderMode.Zero);
        }

        /// <summary>
        /// Get access to the CPP Sobel2d inner function
        /// </summary>
        /// <returns>CPP module function to be executed</returns>
        private Sobel2d GetCPPPrimitive()
        {
            // Loads the instance anew on each call and copies the normalization settings and
            // execute site into it. Changes made to this object after the call do not reach that
            // instance.
            var invoke = new InvokeAssembly("CppSobel2d", false);
            var cppPrimitive = (Sobel2d)invoke.GetInstance();
            cppPrimitive.NormMin = this.NormMin;
            cppPrimitive.NormMax = this.NormMax;
            cppPrimitive.NormFactor = this.NormFactor;
            cppPrimitive.NormOffset = this.NormOffset;
            cppPrimitive.Normalization = this.Normalization;
            cppPrimitive.ExecuteSite = this.ExecuteSite;
            return cppPrimitive;
        }

        /// <summary>
        /// Gradient magnitude of the 3x3 Sobel operator, sqrt(gx^2 + gy^2), at each pixel; the
        /// three input rows start one pixel left of the first output pixel.
        /// </summary>
        private static float SobelMagnitude(float a00, float a01, float a02, float a10, float a12, float a20, float a21, float a22)
        {
            float gx = (a02 + 2 * a12 + a22) - (a00 + 2 * a10 + a20);
            float gy = (a20 + 2 * a21 + a22) - (a00 + 2 * a01 + a02);
            return (float)System.Math.Sqrt(gx * gx + gy * gy);
        }

        private unsafe void SobelFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = this.NormalizeByte(SobelMagnitude(p0[i], p0[i + 1], p0[i + 2], p1[i], p1[i + 2], p2[i], p2[i + 1], p2[i + 2]));
            }
        }

        private unsafe void SobelFuncBGR(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = this.NormalizeByte(SobelMagnitude(p0[i], p0[i + 3], p0[i + 6], p1[i], p1[i + 6], p2[i], p2[i + 3], p2[i + 6]));
            }
        }

        private unsafe void SobelFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = this.NormalizeWord(SobelMagnitude(p0[i], p0[i + 1], p0[i + 2], p1[i], p1[i + 2], p2[i], p2[i + 1], p2[i + 2]));
            }
        }

        private unsafe void SobelFuncBGR(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = this.NormalizeWord(SobelMagnitude(p0[i], p0[i + 3], p0[i + 6], p1[i], p1[i + 6], p2[i], p2[i + 3], p2[i + 6]));
            }
        }

        private unsafe void SobelFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = this.NormalizeFloat(SobelMagnitude(p0[i], p0[i + 1], p0[i + 2], p1[i], p1[i + 2], p2[i], p2[i + 1], p2[i + 2]));
            }
        }
    }
}
