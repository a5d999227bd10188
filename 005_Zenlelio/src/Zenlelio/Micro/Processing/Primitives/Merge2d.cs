using System;
using System.Linq;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Merge a 2D input image into a 2D output image with alpha value.
    /// The merge takes the pixels from the input from the first input image where the pixels of the second input
    /// image has a value greater than zero.
    /// If both images have an alpha component, the values are additionally weighted.
    /// The bounds of both images are expected to be identical.
    /// Both input image must have the same pixel for pixel to type, which is also the output image pixel type.
    /// </summary>
    public partial class Merge2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Merge2d"/> class.
        /// </summary>
        public Merge2d()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Merge2d"/> class.
        /// </summary>
        /// <param name="input1">The input.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="output">The output.</param>
        public Merge2d(Image2d input1, Image2d input2, Image2d output) : base(input1, input2, output)
        {
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute()
        {
            // The data of all three images stays locked while the raw lines are read and written.
            using (new ImageDataLock(Input, Input2, Output))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data);
            }
        }

        /// <summary>
        /// Executes on data.
        /// </summary>
        /// <param name="inpData1">The inp data1.</param>
        /// <param name="inpData2">The inp data2.</param>
        /// <param name="outData">The out data.</param>
        public unsafe void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outData)
        {
            // Pixels are processed only over the overlap of all three images, so a smaller input
            // or output is never read or written past its width or height.
            var iMaxX = Math.Min(Math.Min(inpData1.width, inpData2.width), outData.width);
            var iMaxY = Math.Min(Math.Min(inpData1.height, inpData2.height), outData.height);

            // The pixel type of the first input alone picks the routine; the second input and the
            // output are assumed to share it.
            switch (inpData1.PixelType)
            {
                case PixelType.Gray8:
                    {
                        this.MergeByte(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Bgr24:
                    {
                        this.MergeByteBgr(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Bgra32:
                    {
                        this.MergeByteBgra(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Gray16:
                    {
                        this.MergeWord(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;
                case PixelType.Bgr48:
                    {
                        this.MergeWordBgr(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Gray32Float:
                    {
                        this.MergeFloat(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Bgr96Float:
                    {
                        MergeFloatBGR(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                case PixelType.Gray64ComplexFloat:
                    {
                        MergeComplex(inpData1.dataLines, inpData2, outData.dataLines, iMaxX, iMaxY);
                    }

                    break;

                // Complex RGB and any unlisted type end here, in line with SupportsInputPixelType.
                default:
                    {
                        throw new ArgumentException("Unknown PixelType!");
                    }
            }
        }

        /// <summary>
        /// Checks if the pixel type is supported for input.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // every pixel type except complex RGB is accepted
            return pixelType != PixelType.Bgr192ComplexFloat;
        }

    }
}
