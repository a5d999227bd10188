using System;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Diagnostics;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix;

#pragma warning disable 1591

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implements an image processing primitive based on color Hue, Lightness, Saturation transformation.
    /// </summary>
    public partial class SplitHls2d : ImageProcessingPrimitive
    {
        #region Data members

        private Image2d input;
        private Image2d outputH;
        private Image2d outputL;
        private Image2d outputS;
        private PixelType outputpixeltype;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SplitHls2d"/> type.
        /// </summary>
        public SplitHls2d()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SplitHls2d"/> type.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="outputH">Hue output image.</param>
        /// <param name="outputL">Lightness output image.</param>
        /// <param name="outputS">Saturation output image.</param>
        /// <param name="outputpixeltype">OutputPixelType.</param>
        public SplitHls2d(Image2d input, Image2d outputH, Image2d outputL, Image2d outputS, PixelType outputpixeltype)
        {
            this.input = input;
            this.outputH = outputH;
            this.outputL = outputL;
            this.outputS = outputS;
            this.outputpixeltype = outputpixeltype;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        public Image2d Input
        {
            get { return input; }
            set { input = value; }
        }

        /// <summary>
        /// Gets or sets the output H.
        /// </summary>
        public Image2d OutputH
        {
            get { return outputH; }
            set { outputH = value; }
        }

        /// <summary>
        /// Gets or sets the output L.
        /// </summary>
        public Image2d OutputL
        {
            get { return outputL; }
            set { outputL = value; }
        }

        /// <summary>
        /// Gets or sets the output S.
        /// </summary>
        public Image2d OutputS
        {
            get { return outputS; }
            set { outputS = value; }
        }

        /// <summary>
        /// Gets or sets the pixeltype of the destination images.
        /// </summary>
        public PixelType OutputPixelType
        {
            get { return outputpixeltype; }
            set { outputpixeltype = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Verifies and adjusts the type of the pixel.
        /// </summary>
        /// <param name="srcPixelType">Type of the source pixel.</param>
        /// <param name="dstPixelType">Type of the destination pixel.</param>
        /// <returns>Verified or corrected destination pixel type</returns>
        public static PixelType VerifyAndAdjustPixelType(PixelType srcPixelType, PixelType dstPixelType)
        {
            switch (srcPixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    switch (dstPixelType)
                    {
                        case PixelType.Gray8:
                        case PixelType.Bgr24:
                            break;
                        default:
                            dstPixelType = PixelType.Gray8;
                            break;
                    }
                    break;
                case PixelType.Bgr48:
                    switch (dstPixelType)
                    {
                        case PixelType.Gray16:
                        case PixelType.Bgr48:
                            break;
                        default:
                            dstPixelType = PixelType.Gray16;
                            break;
                    }
                    break;

                case PixelType.Bgr96Float:
                    switch (dstPixelType)
                    {
                        case PixelType.Gray32Float:
                        case PixelType.Bgr96Float:
                            break;
                        default:
                            dstPixelType = PixelType.Gray32Float;
                            break;
                    }
                    break;

                default:
                    throw new ArgumentException("SNH: not supported input pixel type " + srcPixelType, "srcPixelType");
            }

            return dstPixelType;
        }

        /// <summary>
        /// Queries if an input pixeltype is supported.
        /// </summary>
        /// <param name="pixelType"></param>
        /// <returns>Returns true if the pixeltype is supported for processing, otherwise false..</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch(pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Executes the algorithm.
        /// </summary>
        /// <param name="input">Source image.</param>
        /// <param name="outputH">Hue destination image.</param>
        /// <param name="outputL">Lightness destination image.</param>
        /// <param name="outputS">Saturation destination image.</param>
        public void Execute(Image2d input, Image2d outputH, Image2d outputL, Image2d outputS)
        {
            this.input = input;
            this.outputH = outputH;
            this.outputL = outputL;
            this.outputS = outputS;

            Execute();
        }

        /// <summary>
        /// Executes the algorithm.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override void Execute()
        {
            if(!SupportsInputPixelType(input.PixelType))
            {
                throw new ArgumentException("INPIXELTYPE: Input Pixel type must be (Bgra32), Bgr24, Bgr48, Bgr96Float = color");     
            }

            PixelType outputPixelType = VerifyAndAdjustPixelType(input.PixelType, OutputPixelType);

            // Change mono and shvg pixeltype because SplitHls2d always returns mono images.
            Image2dInitializeModes srcOptions = Image2dInitializeModes.Scale;

            outputH.InitializeFrom(input, srcOptions, outputPixelType);
            outputL.InitializeFrom(input, srcOptions, outputPixelType);
            outputS.InitializeFrom(input, srcOptions, outputPixelType);

            outputS.PixelPlane = 0;
            outputL.PixelPlane = 1;
            outputH.PixelPlane = 2;

            // This might not be the correct solution if output image has same pixel type 
            // as input (e.g. Bgr48) but planes inverted 
            // set "pixel type as original" = input pixel type
            outputL.PixelTypeOrg = outputH.PixelTypeOrg = outputS.PixelTypeOrg = input.PixelType;

            input.BeginAccess();
            outputH.BeginAccess();
            outputL.BeginAccess();
            outputS.BeginAccess();

            if(ProcessingGlobals.Instance.UseIpp)
            {
                ExecuteOnDataIpp(input.Data, outputH.Data, outputL.Data, outputS.Data, outputPixelType);
            }
            else
            {
                ExecuteOnData(input.Data, outputH.Data, outputL.Data, outputS.Data, outputPixelType);
            }

            input.EndAccess();
            outputH.EndAccess();
            outputL.EndAccess();
            outputS.EndAccess();
        }

        private static void ExecuteOnDataIpp(Image2dData inputData, Image2dData outputDataH, Image2dData outputDataL, Image2dData outputDataS, PixelType dstPixelType)
        {
            IppPrimitives.SplitHls(inputData.PixelType, inputData.GetDataBuffer(), inputData.GetStride(),
                                   inputData.Width, inputData.Height, dstPixelType, outputDataH.GetDataBuffer(), outputDataH.GetStride(),
                                   outputDataL.GetDataBuffer(), outputDataL.GetStride(), outputDataS.GetDataBuffer(), outputDataS.GetStride());
        }

        #endregion
    }
}
#pragma warning restore
