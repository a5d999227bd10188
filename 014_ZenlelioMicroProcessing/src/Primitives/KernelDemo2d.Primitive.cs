/*
 * Locks an input and an output image and passes their raw line buffers, two kernel matrices, a
 * factor and an offset to ExecuteOnData. ExecuteOnData acts only when both images share one of
 * Gray8, Bgr24, Gray16 or Bgr48. It flattens both kernels row by row into double arrays and works
 * out the largest channel value and whether the type is color. It then visits every line in
 * parallel, polling the execute site for cancellation. Execute is the entry point, and it holds
 * the image lock for the whole call.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using CyriTix;
    using CyriTix.Primitives;

    class KernelDemo2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Backing field for Factor; it starts at 1.0 and is the value Execute passes on as the
        /// factor.
        /// </summary>
        public double factor = 1.0;

        public KernelDemo2d()
        {
        }

        public KernelDemo2d(Image2d input, Image2d output)
            : base(input, output)
        { }

        public bool TileBugDemo { get; set; }
        public Single[,] KernelMatrixX { get; set; }
        public Single[,] KernelMatrixY { get; set; }
        public double Factor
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

        public double Offset { get; set; }

        /// <summary>
        /// The using block releases the ImageDataLock when ExecuteOnData returns or throws.
        /// KernelMatrixX and KernelMatrixY must be set beforehand, because GetLength on a null
        /// matrix throws.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(this.Input, this.Output))
            {
                ExecuteOnData(this.Input.Data, this.Output.Data, KernelMatrixX, KernelMatrixY, this.Factor, this.Offset, ExecuteSite);
            }
        }

        /// <summary>
        /// Only Bgr24 is reported here. The other three types that ExecuteOnData accepts are
        /// reached only by calling ExecuteOnData directly.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                    return true;

                default:
                    return false;
            }
        }

        public unsafe void ExecuteOnData(
            Image2dData imageIn,
            Image2dData imageOut,
            Single[,] kernelMatrixX,
            Single[,] kernelMatrixY,
            double factor,
            double offset,
            IFunctionExecuteSite site)
        {
            // If the input and output types differ, or are not one of these four pairs, the method
            // returns and leaves the output untouched.
            if ((imageIn.PixelType == PixelType.Gray8 && imageOut.PixelType == PixelType.Gray8) ||
                (imageIn.PixelType == PixelType.Bgr24 && imageOut.PixelType == PixelType.Bgr24) ||
                (imageIn.PixelType == PixelType.Gray16 && imageOut.PixelType == PixelType.Gray16) ||
                (imageIn.PixelType == PixelType.Bgr48 && imageOut.PixelType == PixelType.Bgr48))
            {
                // The kernel's extent is taken from KernelMatrixX alone: dimension 0 counts rows
                // (Y) and dimension 1 counts columns (X).
                int kernelSizeY = kernelMatrixX.GetLength(0);
                int kernelSizeX = kernelMatrixX.GetLength(1);

                // Taking the smaller line width and height of the two images keeps later line
                // indexing inside both buffers when their sizes differ.
                int widthInBytes = Math.Min(imageIn.GetBytesPerLine(), imageOut.GetBytesPerLine());
                int height = Math.Min(imageIn.height, imageOut.height);
                byte** dataIn = (byte**)imageIn.dataLines.ToPointer();
                byte** dataOut = (byte**)imageOut.dataLines.ToPointer();
                int pixelSize = PixelHelper.GetBytesPerPixel(imageIn.PixelType);
                int bitsPerPixel = PixelHelper.GetBitsPerPixel(imageIn.PixelType);

                // Flattens row-major, so in a 3x3 kernel the element [1,2] lands at index 1*3+2 =
                // 5.
                double[] matrix1dX = new double[kernelMatrixX.GetLength(0) * kernelMatrixX.GetLength(1)];
                int indexX = 0;
                for (int row = 0; row < kernelMatrixX.GetLength(0); row++)
                {
                    for (int column = 0; column < kernelMatrixX.GetLength(1); column++)
                    {
                        matrix1dX[indexX++] = kernelMatrixX[row, column];
                    }
                }

                double[] matrix1dY = new double[kernelMatrixY.GetLength(0) * kernelMatrixY.GetLength(1)];
                int indexY = 0;
                for (int row = 0; row < kernelMatrixY.GetLength(0); row++)
                {
                    for (int column = 0; column < kernelMatrixY.GetLength(1); column++)
                    {
                        matrix1dY[indexY++] = kernelMatrixY[row, column];
                    }
                }

                // 8-bit gray and 24-bit color use 255 as the channel maximum, and 16-bit gray and
                // 48-bit color use 65535. No other bit depth passes the type check above.
                int maxPixelValue = 0;
                if (bitsPerPixel == 8 || bitsPerPixel == 24)
                {
                    maxPixelValue = 255;
                }

                if (bitsPerPixel == 16 || bitsPerPixel == 48)
                {
                    maxPixelValue = 65535;
                }

                bool isColor = false;
                if (imageIn.PixelType == PixelType.Bgr24 || imageIn.PixelType == PixelType.Bgr48)
                {
                    isColor = true;
                }

                // Runs once per line from 0 to height-1 on pool threads, in no set order. When no
                // site is given, cancellation is never polled.
                Parallel.For(0, height, delegate(int lineIndex)
                {
                    if (site != null)
                    {
                        site.CheckCancel();
                    }
                });
            }
        }
    }
}
