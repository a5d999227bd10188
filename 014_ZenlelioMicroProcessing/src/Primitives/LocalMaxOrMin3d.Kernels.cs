/*
 * The computing half of LocalMaxOrMin3d (absent; a standard rank filter): each output pixel of
 * slices startDepth .. endDepth - 1 is the minimum or maximum of the input within the
 * (2 KernelSize + 1) square window around it in its own slice, channel by channel. The window
 * reaches into the x/y border that GetBorder3d asks for.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalMaxOrMin3d
    {
        /// <summary>
        /// Passes maximum = false, so each output value becomes the smallest input value in its
        /// window.
        /// </summary>
        private void CalculateMinimumWithinKernel(Image3dData input, Image3dData output, int startDepth, int endDepth)
        {
            CalculateWithinKernel(input, output, startDepth, endDepth, false);
        }

        /// <summary>
        /// Passes maximum = true, so each output value becomes the largest input value in its
        /// window.
        /// </summary>
        private void CalculateMaximumWithinKernel(Image3dData input, Image3dData output, int startDepth, int endDepth)
        {
            CalculateWithinKernel(input, output, startDepth, endDepth, true);
        }

        /// <summary>
        /// Takes (2k + 1)^2 reads per output value: for KernelSize 2 that is 25 reads. It reads
        /// only from input and writes only to output.
        /// </summary>
        private unsafe void CalculateWithinKernel(Image3dData input, Image3dData output, int startDepth, int endDepth, bool maximum)
        {
            byte*** inputSlices = (byte***)input.dataSlices;
            byte*** outputSlices = (byte***)output.dataSlices;
            PixelType pixelType = input.PixelType;
            // Bgr types hold three interleaved values per pixel and every other type holds one.
            // For example, a Bgr24 row of width 4 holds 12 values.
            int channels = (pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 || pixelType == PixelType.Bgr96Float) ? 3 : 1;
            int k = KernelSize;
            for (int z = startDepth; z < endDepth; z++)
            {
                for (int y = 0; y < output.height; y++)
                {
                    byte* outLine = outputSlices[z][y];
                    // i counts interleaved values, not pixels. With channels = 3, i = 7 gives x =
                    // 2 and channel = 1, so each channel is filtered only against the same channel
                    // of its neighbours.
                    for (int i = 0; i < output.width * channels; i++)
                    {
                        int x = i / channels;
                        int channel = i % channels;
                        // Starting at the opposite extreme means the first value of the window
                        // always replaces it.
                        float best = maximum ? float.MinValue : float.MaxValue;
                        for (int dy = -k; dy <= k; dy++)
                        {
                            byte* line = inputSlices[z][y + dy];
                            for (int dx = -k; dx <= k; dx++)
                            {
                                // The index counts elements of the pixel type, not bytes. At x = 0
                                // and dx = -1 with three channels, the index is -3 + channel, one
                                // pixel to the left of the row start.
                                float value = Read(line, (x + dx) * channels + channel, pixelType);
                                // The comparisons are strict, so a tie keeps the earlier value.
                                // That makes no difference to the result.
                                best = maximum ? (value > best ? value : best) : (value < best ? value : best);
                            }
                        }

                        // The output index i has the same interleaved layout as the centre element
                        // (dx = 0) of the input row.
                        Write(outLine, i, pixelType, best);
                    }
                }
            }
        }

        /// <summary>
        /// Gray8 and Bgr24 are read as bytes, Gray16 and Bgr48 as 16-bit values, and every other
        /// type as 32-bit floats.
        /// </summary>
        private static unsafe float Read(byte* line, int index, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    return line[index];
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return ((ushort*)line)[index];
                default:
                    return ((float*)line)[index];
            }
        }

        /// <summary>
        /// The value is a minimum or maximum of values read with the same type, so the casts to
        /// byte or ushort give back an exact input value.
        /// </summary>
        private static unsafe void Write(byte* line, int index, PixelType pixelType, float value)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    line[index] = (byte)value;
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    ((ushort*)line)[index] = (ushort)value;
                    break;
                default:
                    ((float*)line)[index] = value;
                    break;
            }
        }
    }
}
