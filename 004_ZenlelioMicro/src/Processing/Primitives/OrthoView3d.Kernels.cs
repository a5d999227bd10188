/*
 * The projections of OrthoView3d (absent; standard definitions of ProjectionMethod): along z for
 * the frontal view (output x, y), along y for the transverse view (output x, with the slices as
 * rows) and along x for the sagittal view (output y, with the slices as columns), over the
 * positions start .. start + size - 1 of that axis (clamped). Per pixel and channel: maximum,
 * minimum, mean, standard deviation (population), and for the weighted DFT average the mean of
 * the (complex) coefficients weighted by their power, |F|^2. Integer outputs are rounded and
 * clamped to their range.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class OrthoView3d
    {
        private enum Reduction
        {
            Maximum,
            Minimum,
            Average,
            StandardDeviation,
            WeightedDft,
        }

        private static void FrontalViewMp(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 2, start, size, Reduction.Maximum, site);
        private static void TransverseViewMp(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 1, start, size, Reduction.Maximum, site);
        private static void SagittalViewMp(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 0, start, size, Reduction.Maximum, site);
        private static void FrontalViewAv(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 2, start, size, Reduction.Average, site);
        private static void TransverseViewAv(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 1, start, size, Reduction.Average, site);
        private static void SagittalViewAv(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 0, start, size, Reduction.Average, site);
        private static void FrontalViewMinP(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 2, start, size, Reduction.Minimum, site);
        private static void TransverseViewMinP(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 1, start, size, Reduction.Minimum, site);
        private static void SagittalViewMinP(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 0, start, size, Reduction.Minimum, site);
        private static void FrontalViewStdDev(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 2, start, size, Reduction.StandardDeviation, site);
        private static void TransverseViewStdDev(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 1, start, size, Reduction.StandardDeviation, site);
        private static void SagittalViewStdDev(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 0, start, size, Reduction.StandardDeviation, site);
        private static void FrontalViewWDft(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 2, start, size, Reduction.WeightedDft, site);
        private static void TransverseViewWDft(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 1, start, size, Reduction.WeightedDft, site);
        private static void SagittalViewWDft(Image3dData input, Image3dData output, int start, int size, IFunctionExecuteSite site) => Project(input, output, 0, start, size, Reduction.WeightedDft, site);

        /// <summary>Projects along axis 0 (x), 1 (y) or 2 (z).</summary>
        private static unsafe void Project(Image3dData input, Image3dData output, int axis, int start, int size, Reduction reduction, IFunctionExecuteSite site)
        {
            int length = axis == 0 ? input.width : axis == 1 ? input.height : input.depth;
            int first = Math.Min(length, Math.Max(0, start));
            int end = first + Math.Min(length - first, Math.Max(0, size));
            PixelType inType = input.PixelType;
            PixelType outType = output.PixelType;
            int channels = Channels(inType);
            byte*** inSlices = (byte***)input.dataSlices;
            byte*** outSlices = (byte***)output.dataSlices;

            // The output plane: (a, b) = (x, y) frontal, (x, z) transverse, (z, y) sagittal.
            int sizeA = axis == 0 ? input.depth : input.width;
            int sizeB = axis == 1 ? input.depth : input.height;
            var values = new double[channels];
            var sums = new double[channels];
            var squares = new double[channels];
            for (int b = 0; b < Math.Min(sizeB, output.height); b++)
            {
                byte* outLine = outSlices[0][b];
                for (int a = 0; a < Math.Min(sizeA, output.width); a++)
                {
                    Array.Clear(sums, 0, channels);
                    Array.Clear(squares, 0, channels);
                    double weights = 0;
                    int count = 0;
                    for (int i = first; i < end; i++)
                    {
                        int x = axis == 0 ? i : a;
                        int y = axis == 1 ? i : b;
                        int z = axis == 2 ? i : axis == 1 ? b : a;
                        byte* line = inSlices[z][y];
                        for (int c = 0; c < channels; c++)
                        {
                            values[c] = Read(line, x * channels + c, inType);
                        }

                        if (reduction == Reduction.WeightedDft)
                        {
                            double power = 0;
                            for (int c = 0; c < channels; c++)
                            {
                                power += values[c] * values[c];
                            }

                            for (int c = 0; c < channels; c++)
                            {
                                sums[c] += power * values[c];
                            }

                            weights += power;
                        }
                        else
                        {
                            for (int c = 0; c < channels; c++)
                            {
                                double v = values[c];
                                if (count == 0)
                                {
                                    sums[c] = v;
                                }
                                else if (reduction == Reduction.Maximum)
                                {
                                    sums[c] = Math.Max(sums[c], v);
                                }
                                else if (reduction == Reduction.Minimum)
                                {
                                    sums[c] = Math.Min(sums[c], v);
                                }
                                else
                                {
                                    sums[c] += v;
                                }

                                if (count == 0)
                                {
                                    squares[c] = v * v;
                                }
                                else
                                {
                                    squares[c] += v * v;
                                }
                            }
                        }

                        count++;
                    }

                    for (int c = 0; c < channels; c++)
                    {
                        double result;
                        switch (reduction)
                        {
                            case Reduction.Average:
                                result = count > 0 ? sums[c] / count : 0;
                                break;
                            case Reduction.StandardDeviation:
                                {
                                    double mean = count > 0 ? sums[c] / count : 0;
                                    result = count > 0 ? Math.Sqrt(Math.Max(0, squares[c] / count - mean * mean)) : 0;
                                    break;
                                }

                            case Reduction.WeightedDft:
                                result = weights != 0 ? sums[c] / weights : 0;
                                break;
                            default:
                                result = count > 0 ? sums[c] : 0;
                                break;
                        }

                        Write(outLine, a * channels + c, outType, result);
                    }
                }

                if (site != null && site.CancellationPending)
                {
                    return;
                }
            }
        }

        private static int Channels(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return 3;
                case PixelType.Gray64ComplexFloat:
                    return 2;
                default:
                    return 1;
            }
        }

        private static unsafe double Read(byte* line, int index, PixelType pixelType)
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

        private static unsafe void Write(byte* line, int index, PixelType pixelType, double value)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    line[index] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    ((ushort*)line)[index] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
                    break;
                default:
                    ((float*)line)[index] = (float)value;
                    break;
            }
        }
    }
}
