/*
 * The per-form steps of the PSF conversion that the routers of PSFConverterPrimitive chain: the
 * Cartesian 3D transforms, the radial profile of a Cartesian volume (slice z becomes polar row z,
 * the radius in samples along X), its expansion back into a volume, and the in-place Hankel
 * transforms of order 0 between a polar PSF and a polar slice OTF (standard definitions: a radially
 * symmetric function's 2D Fourier transform, summed over rings of 2*pi*r samples).
 * Frequency data keeps the layout of the FFT steps: half spectrum along X (full and centred with
 * ComplexExpansion), block shifted (centred) along Y; spatial data is centred at size / 2.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PSFConverterPrimitive
    {
        /// <summary>
        /// Transforms a Cartesian volume between space and frequency with the 3D FFT: PSF and OTF
        /// over X, Y and Z, PSF and slice OTF over X and Y only, slice OTF and OTF over Z only.
        /// </summary>
        private void CartesianToCartesian(Image3dData inputData, Image3dData outputData)
        {
            FFT3d fft = new FFT3d();
            fft.Window = DftWindowMode.Rectangular;
            fft.BlockShift = true;
            fft.BlockContext = this.BlockContext;
            fft.ExecuteSite = this.ExecuteSite;
            switch (GetTransformType())
            {
                case TransformType.PsfToOtf:
                    fft.ProcessingKind = FourierTransformMode.RealToComplex;
                    fft.ProcessingDimension = ProcessingDimensions.XYZ;
                    break;
                case TransformType.OtfToPsf:
                    fft.ProcessingKind = FourierTransformMode.ComplexToReal;
                    fft.ProcessingDimension = ProcessingDimensions.XYZ;
                    break;
                case TransformType.PsfToSliceOtf:
                    fft.ProcessingKind = FourierTransformMode.RealToComplex;
                    fft.ProcessingDimension = ProcessingDimensions.XY;
                    break;
                case TransformType.SliceOtfToPsf:
                    fft.ProcessingKind = FourierTransformMode.ComplexToReal;
                    fft.ProcessingDimension = ProcessingDimensions.XY;
                    break;
                case TransformType.SliceOtfToOtf:
                    fft.ProcessingKind = FourierTransformMode.ComplexToComplex;
                    fft.ProcessingDimension = ProcessingDimensions.Z;
                    break;
                case TransformType.OtfToSliceOtf:
                    fft.ProcessingKind = FourierTransformMode.ComplexToComplexInverse;
                    fft.ProcessingDimension = ProcessingDimensions.Z;
                    break;
                default:
                    throw new ArgumentException("Not implemented");
            }
            fft.TilingDimension = fft.ProcessingDimension;
            fft.ExecuteOnData(inputData, outputData);
        }

        /// <summary>
        /// Radial mean of every spatial slice about its centre (width / 2, height / 2): polar row z,
        /// column r holds the mean of the samples whose distance rounds to r.
        /// </summary>
        private void CartesianToPolarPSF(Image3dData inputData, Image2dData outputData)
        {
            int cx = inputData.Width / 2, cy = inputData.Height / 2;
            RadialMean(inputData, outputData, (x, y) => Math.Sqrt((double)(x - cx) * (x - cx) + (double)(y - cy) * (y - cy)));
        }

        /// <summary>
        /// Radial mean of every frequency slice: the frequency indices of X and Y are scaled to the
        /// polar grid (a full width of 2 * polar width - 1), so anisotropic planes meet one radius.
        /// </summary>
        private void CartesianToPolarOTF(Image3dData inputData, Image2dData outputData)
        {
            double fx, fy;
            int x0;
            GetFrequencyGrid(inputData.Width, inputData.Height, outputData.width, out x0, out fx, out fy);
            int cy = inputData.Height / 2;
            RadialMean(inputData, outputData, (x, y) => Math.Sqrt(((x - x0) * fx) * ((x - x0) * fx) + ((y - cy) * fy) * ((y - cy) * fy)));
        }

        /// <summary>
        /// Expands the spatial profile of polar row z into slice z, linearly interpolated over the
        /// distance from the centre; beyond the profile the volume is 0.
        /// </summary>
        private void PolarToCartesianPSF(Image2dData inputData, Image3dData outputData)
        {
            int cx = outputData.Width / 2, cy = outputData.Height / 2;
            Expand(inputData, outputData, (x, y) => Math.Sqrt((double)(x - cx) * (x - cx) + (double)(y - cy) * (y - cy)));
        }

        /// <summary>
        /// Expands the frequency profile of polar row z into slice z of the frequency layout.
        /// </summary>
        private void PolarToCartesianOTF(Image2dData inputData, Image3dData outputData)
        {
            double fx, fy;
            int x0;
            GetFrequencyGrid(outputData.Width, outputData.Height, inputData.width, out x0, out fx, out fy);
            int cy = outputData.Height / 2;
            Expand(inputData, outputData, (x, y) => Math.Sqrt(((x - x0) * fx) * ((x - x0) * fx) + ((y - cy) * fy) * ((y - cy) * fy)));
        }

        /// <summary>
        /// In place, row by row: the polar PSF becomes its slice OTF, F(k) = sum over r of
        /// w(r) f(r) J0(2 pi r k / N), N = 2 * width - 1 the full width, w(0) = 1, w(r) = 2 pi r.
        /// </summary>
        private void PolarPSFToSliceOTF(Image2dData inplaceData)
        {
            HankelRows(inplaceData, false);
        }

        /// <summary>
        /// In place, the inverse of PolarPSFToSliceOTF: f(r) = sum over k of w(k) F(k) J0(2 pi r k / N) / N^2.
        /// </summary>
        private void PolarSliceOTFToPSF(Image2dData inplaceData)
        {
            HankelRows(inplaceData, true);
        }

        private void GetFrequencyGrid(int width, int height, int polarWidth, out int x0, out double fx, out double fy)
        {
            // A half spectrum starts at frequency 0; an expanded one is centred like Y.
            x0 = ComplexExpansion ? width / 2 : 0;
            int fullWidth = ComplexExpansion ? width : System.Math.Max(1, (width - 1) * 2);
            int polarFull = 2 * polarWidth - 1;
            fx = (double)polarFull / fullWidth;
            fy = (double)polarFull / System.Math.Max(1, height);
        }

        internal static unsafe void HankelRows(Image2dData data, bool inverse)
        {
            int n = data.width;
            double full = 2 * n - 1;
            double[] weights = new double[n];
            weights[0] = 1;
            for (int r = 1; r < n; ++r)
                weights[r] = 2 * Math.PI * r;
            double[,] kernel = new double[n, n];
            for (int k = 0; k < n; ++k)
                for (int r = 0; r < n; ++r)
                    kernel[k, r] = weights[r] * Bessel.J0(2 * Math.PI * r * k / full) / (inverse ? full * full : 1);

            double[] line = new double[n];
            for (int y = 0; y < data.height; ++y)
            {
                for (int x = 0; x < n; ++x)
                    line[x] = GetReal(data, x, y);
                for (int k = 0; k < n; ++k)
                {
                    double sum = 0;
                    for (int r = 0; r < n; ++r)
                        sum += kernel[k, r] * line[r];
                    SetValue(data, k, y, sum, 0);
                }
            }
        }

        private static unsafe void RadialMean(Image3dData inputData, Image2dData outputData, Func<int, int, double> radius)
        {
            int n = outputData.width;
            int rows = System.Math.Min(outputData.height, inputData.Depth);
            double[] re = new double[n], im = new double[n];
            int[] count = new int[n];
            for (int z = 0; z < rows; ++z)
            {
                Array.Clear(re, 0, n);
                Array.Clear(im, 0, n);
                Array.Clear(count, 0, n);
                Image2dData slice = inputData.GetImage2dDataSlice(z);
                for (int y = 0; y < slice.height; ++y)
                    for (int x = 0; x < slice.width; ++x)
                    {
                        int r = (int)Math.Round(radius(x, y));
                        if (r >= n)
                            continue;
                        re[r] += GetReal(slice, x, y);
                        im[r] += GetImaginary(slice, x, y);
                        count[r]++;
                    }
                for (int r = 0; r < n; ++r)
                {
                    // A ring no sample falls on takes the value of the ring below it.
                    if (count[r] > 0)
                        SetValue(outputData, r, z, re[r] / count[r], im[r] / count[r]);
                    else if (r > 0)
                        SetValue(outputData, r, z, GetReal(outputData, r - 1, z), GetImaginary(outputData, r - 1, z));
                    else
                        SetValue(outputData, r, z, 0, 0);
                }
            }
        }

        private static unsafe void Expand(Image2dData inputData, Image3dData outputData, Func<int, int, double> radius)
        {
            int n = inputData.width;
            int slices = System.Math.Min(outputData.Depth, inputData.height);
            for (int z = 0; z < slices; ++z)
            {
                Image2dData slice = outputData.GetImage2dDataSlice(z);
                for (int y = 0; y < slice.height; ++y)
                    for (int x = 0; x < slice.width; ++x)
                    {
                        double r = radius(x, y);
                        int r0 = (int)r;
                        double re = 0, im = 0;
                        if (r0 < n)
                        {
                            double t = r - r0;
                            int r1 = System.Math.Min(r0 + 1, n - 1);
                            re = (1 - t) * GetReal(inputData, r0, z) + (r1 > r0 ? t * GetReal(inputData, r1, z) : 0);
                            im = (1 - t) * GetImaginary(inputData, r0, z) + (r1 > r0 ? t * GetImaginary(inputData, r1, z) : 0);
                        }
                        SetValue(slice, x, y, re, im);
                    }
            }
        }

        internal static unsafe double GetReal(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            if (data.PixelType == PixelType.Gray64ComplexFloat)
                return ((Gray64ComplexFloatPixel*)line)[x].Real;
            return ((float*)line)[x];
        }

        internal static unsafe double GetImaginary(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            if (data.PixelType == PixelType.Gray64ComplexFloat)
                return ((Gray64ComplexFloatPixel*)line)[x].Imaginary;
            return 0;
        }

        internal static unsafe void SetValue(Image2dData data, int x, int y, double re, double im)
        {
            byte* line = ((byte**)data.dataLines)[y];
            if (data.PixelType == PixelType.Gray64ComplexFloat)
                ((Gray64ComplexFloatPixel*)line)[x] = new Gray64ComplexFloatPixel((float)re, (float)im);
            else
                ((float*)line)[x] = (float)re;
        }
    }
}
