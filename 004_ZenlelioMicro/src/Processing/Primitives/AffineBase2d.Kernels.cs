/*
 * The managed computing halves of the 2D affine filters: the affine resampling itself (each output
 * pixel is mapped into the input through the tile's matrix, as TransformTileContext maps the
 * corners, and read there by nearest neighbour, bilinear or cubic-convolution interpolation), the
 * two fusion modes (weighted average with the blender's weights, maximum) and the decimation
 * kernels of DecimationFilter (convolution with the windowed-sinc kernel along a line).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;

    public abstract partial class AffineBase2d
    {
        // Follows the standard definition: backward mapping of every output pixel through the affine matrix, interpolated in the input; outside the input the background value.
        protected unsafe void AffineTransform(Image2dData imageIn, Image2dData imageOut)
        {
            // Every output sample is written, inside the input or not: outside points arrive with
            // the background value, so unmapped pixels get the background (zeros when none is set)
            // instead of keeping earlier output content.
            this.ForEachMappedPixel(imageIn, imageOut, (byte* outLine, int x, int c, float value, bool inside, double xi, double yi) =>
                WriteSample(outLine, x, c, imageOut.PixelType, value));
        }

        // Follows the standard definition: weighted sum of the transformed input into the output, the weights image holding the weight sum so far (AffineFusion2d.WeightFusedData divides by it).
        private unsafe void FusionTransformAverage(Image2dData imageIn, Image2dData weights, Image2dData imageOut, Blender blender)
        {
            // The blender's per-axis weight tables; their lengths also bound the clamped input
            // coordinates passed to the weight lookup below.
            double[] wx = blender.WeightsX;
            double[] wy = blender.WeightsY;
            byte** weightLines = (byte**)weights.dataLines;
            // Pinning keeps both tables in place for the whole traversal; ForEachMappedPixel calls
            // the callback synchronously, so px and py stay valid only because every call happens
            // inside this block.
            fixed (double* pWx = wx, pWy = wy)
            {
                double* px = pWx, py = pWy;
                this.ForEachMappedPixel(imageIn, imageOut, (byte* outLine, int x, int c, float value, bool inside, double xi, double yi) =>
                {
                    // Pixels that map outside the input add neither value nor weight, so the
                    // output and the weight sum keep what earlier inputs left there.
                    if (!inside)
                        return;
                    // Each coordinate is limited to 0 .. length - 2 of its table before the
                    // lookup; with 10 weights, xi = 9.3 becomes 8 and xi = -0.4 becomes 0.
                    float w = Blender.GetWeight(Clamp((float)xi, wx.Length), Clamp((float)yi, wy.Length), px, py);
                    // The weight image is read as one float per pixel; its row comes from
                    // CurrentLine because the callback receives no y, and ForEachMappedPixel sets
                    // it before each output row.
                    float* weightSum = (float*)weightLines[CurrentLine] + x;
                    float old = ReadSample(outLine, x, c, imageOut.PixelType);
                    float total = *weightSum + w;
                    // The output holds a running weighted sum, not a mean: value 100 with w = 0.5
                    // onto a stored 40 gives 90, rounded and clamped by WriteSample for integer
                    // types.
                    WriteSample(outLine, x, c, imageOut.PixelType, old + value * w);
                    // The new weight sum is stored only after the last channel, so a BGR pixel
                    // adds w once rather than three times; earlier channels compute total but
                    // discard it.
                    if (c == Channels(imageOut.PixelType) - 1)
                        *weightSum = total;
                });
            }
        }

        // Follows the standard definition: maximum of the transformed input and the output.
        private unsafe void FusionTransformMax(Image2dData imageIn, Image2dData imageOut, Blender blender)
        {
            this.ForEachMappedPixel(imageIn, imageOut, (byte* outLine, int x, int c, float value, bool inside, double xi, double yi) =>
            {
                // Outside pixels never overwrite, and ties leave the output unchanged; the
                // comparison is made in float after ReadSample converts the stored sample.
                if (inside && value > ReadSample(outLine, x, c, imageOut.PixelType))
                    WriteSample(outLine, x, c, imageOut.PixelType, value);
            });
        }

        // Follows the standard definition: convolution of a line with the decimation kernel (list[0]), kernelSize taps from the left border on.
        internal static unsafe void DecKernel(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list)
        {
            // list[0] must be a float array of at least kernelSize taps, and pInp must hold size +
            // kernelSize - 1 samples, since output i reads pInp[i] through pInp[i + kernelSize -
            // 1].
            var kernel = (float[])list[0];
            for (int i = 0; i < size; i++)
            {
                float sum = 0;
                for (int j = 0; j < kernelSize; j++)
                    sum += pInp[i + j] * kernel[j];
                // Rounds half up and clamps to the byte range: 254.6 gives 255, 300 gives 255, and
                // -0.7 becomes -0.2, truncates to 0.
                pOut[i] = (byte)Math.Max(0, Math.Min(255, (int)(sum + 0.5f)));
            }
        }

        internal static unsafe void DecKernel(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list)
        {
            var kernel = (float[])list[0];
            for (int i = 0; i < size; i++)
            {
                float sum = 0;
                for (int j = 0; j < kernelSize; j++)
                    sum += pInp[i + j] * kernel[j];
                // Same half-up rounding as the byte kernel, clamped to 0 .. 65535.
                pOut[i] = (ushort)Math.Max(0, Math.Min(65535, (int)(sum + 0.5f)));
            }
        }

        internal static unsafe void DecKernel(float* pInp, float* pOut, int size, int kernelSize, params object[] list)
        {
            var kernel = (float[])list[0];
            for (int i = 0; i < size; i++)
            {
                float sum = 0;
                for (int j = 0; j < kernelSize; j++)
                    sum += pInp[i + j] * kernel[j];
                // Float output is stored as summed, neither rounded nor clamped.
                pOut[i] = sum;
            }
        }

        // The same convolution on the three channels of blue-green-red pixels.
        internal static unsafe void DecKernelBGR(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list)
        {
            var kernel = (float[])list[0];
            for (int i = 0; i < size; i++)
            {
                // Samples are interleaved, so tap j of channel c for output i sits at (i + j) * 3
                // + c; each channel is filtered on its own with the same kernel.
                for (int c = 0; c < 3; c++)
                {
                    float sum = 0;
                    for (int j = 0; j < kernelSize; j++)
                        sum += pInp[(i + j) * 3 + c] * kernel[j];
                    pOut[i * 3 + c] = (byte)Math.Max(0, Math.Min(255, (int)(sum + 0.5f)));
                }
            }
        }

        internal static unsafe void DecKernelBGR(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list)
        {
            var kernel = (float[])list[0];
            for (int i = 0; i < size; i++)
            {
                for (int c = 0; c < 3; c++)
                {
                    float sum = 0;
                    for (int j = 0; j < kernelSize; j++)
                        sum += pInp[(i + j) * 3 + c] * kernel[j];
                    pOut[i * 3 + c] = (ushort)Math.Max(0, Math.Min(65535, (int)(sum + 0.5f)));
                }
            }
        }

        /// <summary>
        /// One output sample: its row pointer, column and channel, the interpolated or background
        /// value, whether the mapped point lies in the input, and the mapped input coordinates.
        /// </summary>
        private unsafe delegate void MappedPixel(byte* outLine, int x, int c, float value, bool inside, double xi, double yi);

        /// <summary>
        /// Row index shared between ForEachMappedPixel, which sets it, and the averaging callback,
        /// which reads it; ThreadStatic gives each thread running a traversal its own copy.
        /// </summary>
        [ThreadStatic]
        private static int CurrentLine;

        private unsafe void ForEachMappedPixel(Image2dData imageIn, Image2dData imageOut, MappedPixel action)
        {
            var m = new Matrix();
            m.SetObbevikAffineMatrix(this.matrix, 2);
            // The six coefficients are copied out once so the per-pixel mapping uses locals; row 0
            // yields the input x, row 1 the input y, column 2 the translation.
            double a00 = m[0, 0], a01 = m[0, 1], a02 = m[0, 2], a10 = m[1, 0], a11 = m[1, 1], a12 = m[1, 2];
            // without a background pixel Bv gives zeros; its pixel-type cases are only read when one is set
            float[] background = this.BackgroundPixel == null ? new float[3] : this.Bv;
            PixelType inType = imageIn.PixelType;
            // The channel count comes from the output type; the same channel index c is then
            // passed to ReadSample with the input's own type, where gray types ignore it.
            int channels = Channels(imageOut.PixelType);
            byte** inLines = (byte**)imageIn.dataLines;
            byte** outLines = (byte**)imageOut.dataLines;
            Interpolation interpolation = this.Interpolation;
            for (int y = 0; y < imageOut.height; y++)
            {
                // Must be set before any callback of this row, since FusionTransformAverage
                // locates its weight row through it.
                CurrentLine = y;
                byte* outLine = outLines[y];
                for (int x = 0; x < imageOut.width; x++)
                {
                    double xi = a00 * x + a01 * y + a02;
                    double yi = a10 * x + a11 * y + a12;
                    // Pixel centres sit at integer coordinates, so the input spans -0.5 .. width -
                    // 0.5: width 100 accepts xi from -0.5 to 99.5, edge half-pixels included.
                    bool inside = xi >= -0.5 && yi >= -0.5 && xi <= imageIn.width - 0.5 && yi <= imageIn.height - 0.5;
                    for (int c = 0; c < channels; c++)
                    {
                        // Interpolation runs only for inside points; outside points take
                        // background[c], and the zero array built above has one entry for each of
                        // up to three channels.
                        float value = inside ? Interpolate(inLines, imageIn.width, imageIn.height, inType, xi, yi, c, interpolation) : background[c];
                        action(outLine, x, c, value, inside, xi, yi);
                    }
                }
            }
        }

        private static unsafe float Interpolate(byte** lines, int width, int height, PixelType type, double x, double y, int c, Interpolation interpolation)
        {
            // Floor(x + 0.5) rounds half up; the clamp is needed because the inside test admits
            // the border: x = -0.5 rounds to 0, while x = width - 0.5 rounds to width and is
            // clamped to width - 1.
            if (interpolation == Interpolation.NearestNeighbour || interpolation == Interpolation.None)
            {
                int xn = Math.Max(0, Math.Min(width - 1, (int)Math.Floor(x + 0.5)));
                int yn = Math.Max(0, Math.Min(height - 1, (int)Math.Floor(y + 0.5)));
                return ReadSample(lines[yn], xn, c, type);
            }

            // x0 is the sample at or left of x and fx in [0, 1) the fraction towards the next;
            // Floor rather than a cast keeps this right for negative x, e.g. x = -0.3 gives x0 =
            // -1 and fx = 0.7.
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            double fx = x - x0, fy = y - y0;
            if (interpolation == Interpolation.Cubic)
            {
                // cubic convolution (Keys, a = -0.5) over the 4 x 4 neighbourhood, edges repeated
                double sum = 0;
                // Taps -1 .. 2 around x0 and y0; for fx = 0.25 the x weights are -0.0703, 0.8672,
                // 0.2266 and -0.0234, summing to 1. Negative taps can overshoot the input range,
                // which WriteSample clamps for integer outputs.
                for (int j = -1; j <= 2; j++)
                {
                    double wyj = CubicWeight(j - fy);
                    // Rows, and columns below, beyond the image repeat the edge sample through the
                    // clamped index.
                    byte* line = lines[Math.Max(0, Math.Min(height - 1, y0 + j))];
                    for (int i = -1; i <= 2; i++)
                        sum += wyj * CubicWeight(i - fx) * ReadSample(line, Math.Max(0, Math.Min(width - 1, x0 + i)), c, type);
                }
                return (float)sum;
            }

            // bilinear, edges repeated
            int xa = Math.Max(0, Math.Min(width - 1, x0)), xb = Math.Max(0, Math.Min(width - 1, x0 + 1));
            int ya = Math.Max(0, Math.Min(height - 1, y0)), yb = Math.Max(0, Math.Min(height - 1, y0 + 1));
            // Linear blend along x on both rows, then along y: fx = 0.25 weights the left sample
            // 0.75 and the right 0.25. Any interpolation other than nearest-neighbour, none and
            // cubic takes this path.
            double top = (1 - fx) * ReadSample(lines[ya], xa, c, type) + fx * ReadSample(lines[ya], xb, c, type);
            double bottom = (1 - fx) * ReadSample(lines[yb], xa, c, type) + fx * ReadSample(lines[yb], xb, c, type);
            return (float)((1 - fy) * top + fy * bottom);
        }

        /// <summary>
        /// Weight for distance t: 1 at t = 0 and 0 at t = 1 and from t = 2 on, so samples at
        /// integer positions come back unchanged.
        /// </summary>
        internal static double CubicWeight(double t)
        {
            t = Math.Abs(t);
            if (t < 1) return (1.5 * t - 2.5) * t * t + 1;
            if (t < 2) return ((-0.5 * t + 2.5) * t - 4) * t + 2;
            return 0;
        }

        /// <summary>
        /// Limits value to 0 .. length - 2, the int bound converted to float; length 10 caps it at
        /// 8.
        /// </summary>
        internal static float Clamp(float value, int length)
        {
            return Math.Max(0f, Math.Min(length - 2, value));
        }

        internal static int Channels(PixelType type)
        {
            // Only the three BGR types count as three channels; every other type counts as one.
            return type == PixelType.Bgr24 || type == PixelType.Bgr48 || type == PixelType.Bgr96Float ? 3 : 1;
        }

        internal static unsafe float ReadSample(byte* line, int x, int c, PixelType type)
        {
            // Gray types ignore c. The default case reads any unlisted type as 32-bit float gray.
            switch (type)
            {
                case PixelType.Gray8: return line[x];
                case PixelType.Gray16: return ((ushort*)line)[x];
                case PixelType.Bgr24: return line[x * 3 + c];
                case PixelType.Bgr48: return ((ushort*)line)[x * 3 + c];
                case PixelType.Bgr96Float: return ((float*)line)[x * 3 + c];
                default: return ((float*)line)[x];
            }
        }

        internal static unsafe void WriteSample(byte* line, int x, int c, PixelType type, float value)
        {
            switch (type)
            {
                // Integer types round half up and clamp: 300.2 gives 255 for Gray8, and -3 becomes
                // -2.5, truncates to -2, then clamps to 0; float types store the value unchanged.
                case PixelType.Gray8: line[x] = (byte)Math.Max(0, Math.Min(255, (int)(value + 0.5f))); break;
                case PixelType.Gray16: ((ushort*)line)[x] = (ushort)Math.Max(0, Math.Min(65535, (int)(value + 0.5f))); break;
                case PixelType.Bgr24: line[x * 3 + c] = (byte)Math.Max(0, Math.Min(255, (int)(value + 0.5f))); break;
                case PixelType.Bgr48: ((ushort*)line)[x * 3 + c] = (ushort)Math.Max(0, Math.Min(65535, (int)(value + 0.5f))); break;
                case PixelType.Bgr96Float: ((float*)line)[x * 3 + c] = value; break;
                default: ((float*)line)[x] = value; break;
            }
        }
    }
}
