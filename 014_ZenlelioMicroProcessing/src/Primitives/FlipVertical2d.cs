/*
 * Opens access to the input and output images, passes their data to ExecuteOnData and ends access
 * afterwards. It accepts every pixel type.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlipVertical2d : ImageProcessingPrimitive2d1In1Out
    {
        public FlipVertical2d(){}
 
        /// <summary>
        /// Lets a caller give the input and output images at construction, before Execute is
        /// called.
        /// </summary>
        public FlipVertical2d(Image2d input, Image2d output) : base(input, output) { }

        public override void Execute()
        {
            using (new ImageDataLock(Input))
            using (new ImageDataLock(Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Mirrors the input top to bottom into the output, pixel by pixel whatever the pixel type (each
        /// pixel is GetBytesPerPixel bytes). Works in place too: each row of the input is copied out first.
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            int width = inputData.Width;
            int height = inputData.Height;
            int bytesPerPixel = inputData.GetBytesPerPixel();
            int rowBytes = width * bytesPerPixel;
            byte* input = (byte*)inputData.GetDataBuffer();
            byte* output = (byte*)outputData.GetDataBuffer();
            var rows = new byte[height][];
            for (int y = 0; y < height; y++)
            {
                rows[y] = new byte[rowBytes];
                byte* source = input + (long)y * inputData.Stride;
                for (int i = 0; i < rowBytes; i++)
                {
                    rows[y][i] = source[i];
                }
            }

            for (int y = 0; y < height; y++)
            {
                byte* target = output + (long)y * outputData.Stride;
                byte[] from = rows[height - 1 - y];
                for (int i = 0; i < rowBytes; i++)
                {
                    target[i] = from[i];
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
