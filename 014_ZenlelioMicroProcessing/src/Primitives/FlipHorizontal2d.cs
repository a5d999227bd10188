/*
 * Locks the data of both the input and output images together, passes it to ExecuteOnData, and
 * releases it when the using block ends, even after an exception. It accepts every pixel type and
 * produces output of the input's size.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlipHorizontal2d : ImageProcessingPrimitive2d1In1Out
    {
        public override void Execute()
        {
            using (var dl = new ImageDataLock(new Image2d[] {Input, Output}))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Mirrors the input left to right into the output, pixel by pixel whatever the pixel type (each
        /// pixel is GetBytesPerPixel bytes). Works in place too: each row is copied out first.
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            int width = inputData.Width;
            int height = inputData.Height;
            int bytesPerPixel = inputData.GetBytesPerPixel();
            int rowBytes = width * bytesPerPixel;
            byte* input = (byte*)inputData.GetDataBuffer();
            byte* output = (byte*)outputData.GetDataBuffer();
            var row = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                byte* source = input + (long)y * inputData.Stride;
                for (int i = 0; i < rowBytes; i++)
                {
                    row[i] = source[i];
                }

                byte* target = output + (long)y * outputData.Stride;
                for (int x = 0; x < width; x++)
                {
                    int from = (width - 1 - x) * bytesPerPixel;
                    for (int b = 0; b < bytesPerPixel; b++)
                    {
                        target[x * bytesPerPixel + b] = row[from + b];
                    }
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        public static readonly Image2dTileMode TileMode = Image2dTileMode.SameSizeInAndOut;
    }
}
