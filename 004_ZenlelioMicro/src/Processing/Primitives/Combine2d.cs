/*
 * Pixel-wise combinations with caller-supplied functions (the APL Fill, PixelTransform and
 * PixelCombine calls): the function gets the values of each pixel (gray images, or each channel of
 * colour images in turn) and its result is written, clipped to the output type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Every public method wraps the caller's function in a lambda that reads the values array and
    /// fills the results array, then hands it to Run, which does the locking, the sizing and the
    /// pixel loop.
    /// </summary>
    public static class Combine2d
    {
        /// <summary>
        /// Sets every value of the image to the next result of the function.
        /// </summary>
        public static void Fill(Image2d image, Func<int> pixelOperation)
        {
            // The function ignores the pixel values and is called once per channel of every pixel,
            // row by row, so a three-channel image takes three results per pixel. The image is
            // both input and output, so Run never resizes it.
            Run(new[] { image }, new[] { image }, (v, r) => r[0] = pixelOperation());
        }

        public static void PixelTransform(Image2d input, Image2d output, Func<int, int> pixelOperation)
        {
            // The cast to int truncates toward zero, so a float pixel of 3.7 reaches the function
            // as 3 and -1.5 reaches it as -1.
            Run(new[] { input }, new[] { output }, (v, r) => r[0] = pixelOperation((int)v[0]));
        }

        public static void PixelTransform(Image2d input, Image2d output, Func<int, float> pixelOperation)
        {
            // Same as the overload above, but the result is a float, so it is not truncated before
            // writing.
            Run(new[] { input }, new[] { output }, (v, r) => r[0] = pixelOperation((int)v[0]));
        }

        public static void Combine2(Image2d input1, Image2d input2, Image2d output, Func<int, int, int> pixelOperation)
        {
            Run(new[] { input1, input2 }, new[] { output }, (v, r) => r[0] = pixelOperation((int)v[0], (int)v[1]));
        }

        public static void Combine3(Image2d input1, Image2d input2, Image2d input3, Image2d output, Func<int, int, int, int> pixelOperation)
        {
            Run(new[] { input1, input2, input3 }, new[] { output }, (v, r) => r[0] = pixelOperation((int)v[0], (int)v[1], (int)v[2]));
        }

        public static void Combine4(Image2d input1, Image2d input2, Image2d input3, Image2d input4, Image2d output, Func<int, int, int, int, int> pixelOperation)
        {
            Run(new[] { input1, input2, input3, input4 }, new[] { output }, (v, r) => r[0] = pixelOperation((int)v[0], (int)v[1], (int)v[2], (int)v[3]));
        }

        public static void Combine33(Image2d input1, Image2d input2, Image2d input3, Image2d output1, Image2d output2, Image2d output3, PixelOperation<int, int, int, int, int, int> pixelOperation)
        {
            Run(new[] { input1, input2, input3 }, new[] { output1, output2, output3 }, (v, r) =>
            {
                // One call yields three results, which go to output1, output2 and output3 in that
                // order.
                pixelOperation((int)v[0], (int)v[1], (int)v[2], out int r0, out int r1, out int r2);
                r[0] = r0;
                r[1] = r1;
                r[2] = r2;
            });
        }

        /// <summary>
        /// Runs the operation over the common extent of the images; outputs that differ from the
        /// first input in size are made like it (same pixel type).
        /// </summary>
        private static void Run(Image2d[] inputs, Image2d[] outputs, Action<double[], double[]> operation)
        {
            // The first input sets the size and pixel type of any resized output and, further
            // down, the channel count of the whole loop.
            Image2d first = inputs[0];
            foreach (Image2d output in outputs)
            {
                // An output that is also an input is never reinitialized, which allows in-place
                // work. Otherwise a 100 by 80 output against a 640 by 480 first input is remade at
                // 640 by 480.
                if (Array.IndexOf(inputs, output) < 0 && (output.Width != first.Width || output.Height != first.Height))
                {
                    output.Initialize(first.Width, first.Height, first.PixelType);
                }
            }

            var all = new Image2d[inputs.Length + outputs.Length];
            inputs.CopyTo(all, 0);
            outputs.CopyTo(all, inputs.Length);
            using (new ImageDataLock(all))
            {
                // The loop covers only the smallest width and height among all images, so larger
                // images are cut to that extent.
                int width = int.MaxValue;
                int height = int.MaxValue;
                foreach (Image2d image in all)
                {
                    width = Math.Min(width, image.Width);
                    height = Math.Min(height, image.Height);
                }

                var inData = new Image2dData[inputs.Length];
                for (int i = 0; i < inputs.Length; i++)
                {
                    inData[i] = inputs[i].Data;
                }

                var outData = new Image2dData[outputs.Length];
                for (int i = 0; i < outputs.Length; i++)
                {
                    outData[i] = outputs[i].Data;
                }

                int channels = Image2dDataPixels.GetChannels(first.PixelType);
                var values = new double[inputs.Length];
                var results = new double[outputs.Length];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            for (int i = 0; i < inData.Length; i++)
                            {
                                // An input with fewer channels than the current one repeats its
                                // last channel, so a gray input next to a colour first input
                                // supplies its single value for every channel.
                                values[i] = Image2dDataPixels.Get(inData[i], x, y, Math.Min(c, Image2dDataPixels.GetChannels(inData[i].PixelType) - 1));
                            }

                            operation(values, results);
                            for (int i = 0; i < outData.Length; i++)
                            {
                                // Outputs with fewer channels than the first input keep only the
                                // leading results, so a gray output in a colour run gets channel 0
                                // only.
                                if (c < Image2dDataPixels.GetChannels(outData[i].PixelType))
                                {
                                    Image2dDataPixels.Set(outData[i], x, y, c, results[i]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
