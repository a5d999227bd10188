/*
 * Computes a Roberts edge filter on 2D images. The input pixel type selects a per-pixel kernel for
 * grey or BGR data at 8-bit, 16-bit or 32-bit float depth, and that kernel is handed to RunKernel.
 * Execute holds a lock on input and output for the whole run. When the normalisation mode is a
 * negative (scaling) mode, it derives NormFactor and NormOffset from NormMin and NormMax before any data is
 * processed.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using ByteImage = CyriTix.Primitives.Image2d;
using WordImage = CyriTix.Primitives.Image2d;
using FloatImage = CyriTix.Primitives.Image2d;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Roberts2dPrimitive
    /// </summary>
    public partial class Roberts2d : FilterBase2d
    {
        /// <summary>
        /// Create a Roberts2dPrimitive instance.
        /// </summary>
        public Roberts2d()
        {
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <param name="inputData">The input data.</param>
        /// <param name="outputData">The output data.</param>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Each pixel type gets the delegate type that matches its channel depth, and the cast
            // chooses the RobertsFunc or RobertsFuncBGR overload for that depth. Colour types use
            // the BGR variant. Any other type throws.
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    this.RunKernel(inputData, outputData, (KernelByte)RobertsFunc);
                    break;

                case PixelType.Bgr24:
                    this.RunKernel(inputData, outputData, (KernelByte)RobertsFuncBGR);
                    break;

                case PixelType.Gray16:
                    this.RunKernel(inputData, outputData, (KernelWord)RobertsFunc);
                    break;

                case PixelType.Bgr48:
                    this.RunKernel(inputData, outputData, (KernelWord)RobertsFuncBGR);
                    break;

                case PixelType.Gray32Float:
                    this.RunKernel(inputData, outputData, (KernelFloat)RobertsFunc);
                    break;

                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType);
            }
        }

        /// <summary>
        /// Executes the Roberts2dPrimitive.
        /// </summary>
        public override void Execute()
        {
            SiteHelper.Message = "Roberts 2d ...";

            // The lock covers both the scaling setup and the processing, and it is released even
            // if a kernel throws.
            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Output))
            {
                // Normalization of output data.
                if ((int)this.Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";
                    // maxOut is the span of the output type. With offset = -NormMin and factor =
                    // maxOut / delta, (v + NormOffset) * NormFactor takes NormMin to 0 and NormMax
                    // to maxOut. Example: a span of 255 with NormMin -10 and NormMax 40 gives
                    // delta 50, NormOffset 10 and NormFactor 5.1.
                    float maxOut = (float)(PixelHelper.GetMaxValue(this.Output.PixelTypeOrg) - PixelHelper.GetMinValue(this.Output.PixelTypeOrg));
                    float delta = this.NormMax - this.NormMin;
                    this.NormOffset = -this.NormMin;
                    // An empty range would divide by zero, so it is replaced by width 2 centred
                    // on NormMin. For a span of 255 the factor then becomes 127.5.
                    if (delta == 0.0f)
                    {
                        delta = 2.0f;
                        this.NormOffset = 1.0f - this.NormMin;
                    }

                    this.NormFactor = maxOut / delta;

                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
                else
                {
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
            }
        }

        /// <summary>
        /// Supportses the input pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
        }

        /// <summary>
        /// The image border after applying the current instance.
        /// </summary>
        /// <returns></returns>
        public override Image2dBorder GetBorder2d()
        {
            // Reports a one-pixel border whose values are replicated from the edge pixels.
            return new Image2dBorder(1, BorderMode.Repeat);
        }
    }
}
