/*
 * Turns a confocal focus stack of 8- or 16-bit gray slices into a float height map and a texture
 * image of the input's pixel type. Execute validates and locks the image arrays. It then hands the
 * stack and slice 0 of each output to ExecuteOnData, with flags taken from TopographyMethod and
 * TextureMethod. The row workers split each row into column strata that run in parallel. For every
 * pixel they copy its intensity profile across all slices and fit cubic splines to it over the
 * abscissae. The height comes from the spline centroid or the spline peak, and the texture is read
 * from the profile at that height or taken as the profile maximum.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ConfocalTopoMap3d : ImageProcessingPrimitive3d
    {
        /// <summary>
        /// Defaults are one worker thread, spline-peak height detection, and texture interpolated
        /// at the found height.
        /// </summary>
        public ConfocalTopoMap3d()
        {
            ThreadCount = 1;
            TopographyMethod = TopographyMethod.Maximum;
            TextureMethod = TextureMethod.InterpolatedMapping;
        }
        
        public TopographyMethod TopographyMethod { get; set; }
        public TextureMethod TextureMethod { get; set; }

        /// <summary>
        /// Holds the z position of each slice. CheckParameters requires at least as many entries as
        /// the stack has slices, and at least five.
        /// </summary>
        public double[] StagePositions { get; set; }

        /// <summary>
        /// Upper bound on parallel strata per row; the row workers clamp it to
        /// Environment.ProcessorCount.
        /// </summary>
        public int ThreadCount { get; set; }
        /// <summary>
        /// Only the two gray types are accepted, matching the two row workers CreateTopographyGray8
        /// and CreateTopographyGray16.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (
                pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray16
                );
        }

        public override void Execute()
        {
            // Requires one input stack and two outputs: the texture goes into the first slice of
            // output 0 and the height map into the first slice of output 1.
            CheckInputs(InputArray, OutputArray);
            using (var l1 = new ImageDataLock(InputArray))
            using (var l2 = new ImageDataLock(OutputArray))
            {
                // Progress is counted in input rows, which matches the row index y that the row
                // workers report.
                var site = new ExecutionSiteHelper(ExecuteSite, "Topography ...", InputArray[0].Height);
                Image3dData dataOut = OutputArray[0].Data;
                Image2dData dataThm = dataOut.GetImage2dDataSlice(0);
                Image2dData dataHM = OutputArray[1].Data.GetImage2dDataSlice(0);
                switch (TopographyMethod)
                {
                    case TopographyMethod.Centroid:
                        // Centroid passes false as the last flag, so heights come from
                        // GetCentroid; Maximum passes true and uses GetMaximum. The flag before it
                        // chooses maximum-intensity texture instead of interpolated texture.
                        ConfocalTopoMap3d.ExecuteOnData(InputArray[0].Data, dataThm, dataHM, StagePositions, site, ThreadCount, TextureMethod == TextureMethod.MaximumProjection, false);
                        break;
                    case TopographyMethod.Maximum:
                        ConfocalTopoMap3d.ExecuteOnData(InputArray[0].Data, dataThm, dataHM, StagePositions, site, ThreadCount, TextureMethod == TextureMethod.MaximumProjection, true);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Fills row y of the height map and the texture from a byte stack indexed as
        /// p3CoData[slice][row][column]. abscissae holds one z position per slice, and its length
        /// sets how many slices are read.
        /// </summary>
        private unsafe static void CreateTopographyGray8(byte*** p3CoData, float* pHeightmap, byte* pTexture, int width, int y,
                                                        float[] abscissae, ExecutionSiteHelper site, int threadCount,
                                                        bool useTextureMIP = false, bool useHeightmapMaxDetection = false)
        {
            int nThreads = Math.Min(threadCount, Environment.ProcessorCount);
            // Columns are split into equal strata and the last stratum takes the remainder: width
            // 10 with 3 threads gives columns 0–2, 3–5 and 6–9.
            int stratumSize = width / nThreads;

            Parallel.For(0, nThreads, (j, unit) =>
                {
                    int start = j * stratumSize;
                    int end = j != nThreads - 1 ? (j + 1) * stratumSize : width;

                    // Each stratum gets its own stack buffer for one pixel's profile, so the
                    // parallel workers never share scratch memory.
                    float* pCoData = stackalloc float[abscissae.Length];
                    for (int i = start; i < end; i++)
                    {
                        for (int k = 0; k < abscissae.Length; k++)
                            pCoData[k] = p3CoData[k][y][i];

                        float height;
                        if (useHeightmapMaxDetection)
                        {
                            fixed (float* pAbscissae = abscissae)
                                height = (float)GetMaximum(pAbscissae, pCoData, abscissae.Length);
                        }
                        else
                        {
                            fixed (float* pAbscissae = abscissae)
                                height = (float)(GetCentroid(pAbscissae, pCoData, abscissae.Length));
                        }

                        // The height is a position in the units of the abscissae, not a slice
                        // index.
                        pHeightmap[i] = height;

                        // Interpolated texture is evaluated at the height just computed, so it
                        // depends on which height method ran above.
                        if (!useTextureMIP)
                        {
                            fixed (float* pAbscissae = abscissae)
                            {
                                byte texture = (byte)(GetTexture(pAbscissae, pCoData, height, abscissae.Length));
                                pTexture[i] = texture;
                            }
                        }
                        else
                        {
                            // Maximum intensity projection: keeps the brightest value of the
                            // pixel's profile across all slices.
                            float texture = 0;
                            for (int k = 0; k < abscissae.Length; k++)
                            {
                                byte localTexture = (byte)*(pCoData + k);
                                if (localTexture > texture)
                                    texture = (byte)*(pCoData + k);
                            }
                            pTexture[i] = (byte)(texture);
                        }
                    }
                    // Only the first stratum reports progress, once per row after its own columns
                    // are done; other strata of the same row may still be running.
                    if (site != null && j == 0)
                        site.ReportStatus(y);

                });
        }

        /// <summary>
        /// Performs the same row pass as the Gray8 variant for 16-bit stacks. Here the profile
        /// buffer is a managed array per stratum, pinned for each helper call.
        /// </summary>
        private unsafe static void CreateTopographyGray16(ushort*** p3CoData, float* pHeightmap, ushort* pTexture, int width, int y,
                                                float[] abscissae, ExecutionSiteHelper site, int threadCount,
                                                bool useTextureMIP = false, bool useHeightmapMaxDetection = false)
        {
            int nThreads = Math.Min(threadCount, Environment.ProcessorCount);
            int stratumSize = width / nThreads;

            Parallel.For(0, nThreads, (j, unit) =>
                {
                    int start = j * stratumSize;
                    int end = j != nThreads - 1 ? (j + 1) * stratumSize : width;

                    float[] data = new float[abscissae.Length];
                    for (int i = start; i < end; i++)
                    {
                        for (int k = 0; k < abscissae.Length; k++)
                            data[k] = p3CoData[k][y][i];

                        float height;
                        if (useHeightmapMaxDetection)
                        {
                            fixed (float* pData = data, pAbscissae = abscissae)
                                height = (float)GetMaximum(pAbscissae, pData, data.Length);
                        }
                        else
                        {
                            fixed (float* pData = data, pAbscissae = abscissae)
                                height = (float)(GetCentroid(pAbscissae, pData, data.Length));
                        }

                        pHeightmap[i] = height;

                        if (!useTextureMIP)
                        {
                            fixed (float* pData = data, pAbscissae = abscissae)
                            {
                                ushort texture = (ushort)(GetTexture(pAbscissae, pData, height, data.Length));
                                pTexture[i] = texture;

                            }
                        }
                        else
                        {
                            // Maximum intensity projection over the 16-bit profile.
                            ushort texture = 0;
                            for (int k = 0; k < abscissae.Length; k++)
                            {
                                ushort localTexture = (ushort)data[k];
                                if (localTexture > texture)
                                    texture = localTexture;
                            }
                            pTexture[i] = texture;
                        }
                    }
                    if (site != null && j == 0)
                        site.ReportStatus(y);
                });
        }

        /// <summary>
        /// Finds the abscissa nearest to height, keeping the first one on ties. For interior slices
        /// it interpolates linearly toward the neighbour that lies at the higher position. Example
        /// with abscissae 0, 1, 2, 3 and height 1.25: the index is 1 and the next abscissa is 2, so
        /// amount = (2−1.25)/(2−1) = 0.75 and the result is 0.75·I[1] + 0.25·I[2].
        /// </summary>
        private unsafe static float GetTexture(float* abscissae, float* intensities, float height, int size)
        {
            int index = int.MaxValue;
            float deltaX = float.MaxValue;
            for (int i = 0; i < size; i++)
            {
                float localDeltaX = Math.Abs(height - abscissae[i]);
                if (localDeltaX < deltaX)
                {
                    deltaX = localDeltaX;
                    index = i;
                }
            }

            // The first and last slices lack a neighbour on one side, so their intensity is
            // returned unchanged.
            if (index > 0 && index < size - 1)
            {
                float nextX = abscissae[index + 1];
                float deltaXMax = abscissae[index];
                float deltaXMin = abscissae[index - 1];

                // With ascending positions, interpolation runs toward the next slice. A height
                // below the nearest abscissa gives an amount above 1, which extends the same
                // straight line.
                if (nextX > deltaXMax)
                {
                    float amount = (nextX - height) / (nextX - deltaXMax);
                    return amount * intensities[index] + (1 - amount) * intensities[index + 1];
                }
                else if (deltaXMin > deltaXMax)
                {
                    // With descending positions, the previous slice lies higher, so interpolation
                    // runs toward it instead; equal neighbours fall through to the nearest
                    // intensity.
                    float amount = (deltaXMin - height) / (deltaXMin - deltaXMax);
                    return amount * intensities[index] + (1 - amount) * intensities[index - 1];
                }
                else
                    return intensities[index];
            }
            else
                return intensities[index];
        }

        /// <summary>
        /// Computes the centroid of the spline through the profile. Halving C and dividing D by six
        /// turns the coefficients into the cubic A + B·t + C·t² + D·t³, with t measured from
        /// abscissae[i]. On an interval of width h, the two sums add 60/h times the integrals of
        /// x·s(x) and of s(x). For evenly spaced positions this factor is the same in every
        /// interval and cancels, which leaves the centroid.
        /// </summary>
        private unsafe static double GetCentroid(float* abscissae, float* intensities, int size)
        {
            double zaehler = 0, nenner = 0;
            var copy = CalculateCubicSplines(abscissae, intensities, size);

            fixed (float* pA = copy[0], pB = copy[1], pC = copy[2], pD = copy[3])
                for (int i = 0; i < size - 1; ++i)
                {
                    float InterA = pA[i];
                    float InterB = pB[i];
                    float InterC = pC[i] * 0.5F;
                    float InterD = pD[i] * (1.0F / 6.0F);

                    float dx = abscissae[i];
                    float dxo = abscissae[i + 1];

                    {
                        zaehler = zaehler + 30.0F * InterA * (dxo + dx) + (dxo - dx) * ((10.0F * InterB) * (2 * dxo + dx) + (dxo - dx) * ((5.0F * InterC) * (3 * dxo + dx) + (3.0F * InterD) * (dxo - dx) * (4 * dxo + dx)));
                        nenner = nenner + 5.0F * (12.0F * InterA + (dxo - dx) * (6 * InterB + (dxo - dx) * (4 * InterC + 3 * InterD * dxo - 3 * InterD * dx)));
                    }
                }
            return zaehler / nenner;
        }

        /// <summary>
        /// For each interval, solves p'(t) = B + 2C·t + 3D·t² = 0 and keeps the root where p''(t) =
        /// 2C + 6D·t is negative, i.e. a local maximum; if neither root qualifies it falls back to
        /// the interval start. A root outside the interval also falls back to the interval start.
        /// The result is the candidate position with the highest spline value over all size−1
        /// intervals. Example: B=3, C=0, D=−1 gives root 3 and roots t=1 and t=−1; p''(1) = −6, so
        /// abscissae[i]+1 is the candidate.
        /// </summary>
        private unsafe static double GetMaximum(float* abscissae, float* intensities, int size)
        {
            double zaehler = abscissae[0], peak = double.MinValue;
            var copy = CalculateCubicSplines(abscissae, intensities, size);

            fixed (float* pA = copy[0], pB = copy[1], pC = copy[2], pD = copy[3])
            {

                for (int i = 0; i < size - 1; ++i)
                {
                    float InterA = pA[i];
                    float InterB = pB[i];
                    float InterC = pC[i] * 0.5F;
                    float InterD = pD[i] * (1.0F / 6.0F);

                    float dx = abscissae[i];

                    float C3D = 3 * InterD;

                    double root = IpMath.Sqrt((double)(InterC * InterC - 3 * InterB * InterD)).Re;

                    double x1 = (-InterC - root) / C3D;
                    double x2 = (root - InterC) / C3D;

                    float C2 = 2 * InterC;
                    float C6 = 6 * InterD;

                    double ax1 = C2 + C6 * x1;
                    double ax2 = C2 + C6 * x2;
                    // Roots outside the interval's own width fall back to its start; the chosen t
                    // is made absolute by adding the interval start dx.
                    double t = ax1 < 0 ? x1 : (ax2 < 0 ? x2 : 0);
                    double h = abscissae[i + 1] - dx;
                    if (!(t >= Math.Min(0, h) && t <= Math.Max(0, h)))
                        t = 0;
                    double value = InterA + t * (InterB + t * (InterC + t * InterD));
                    if (value > peak)
                    {
                        peak = value;
                        zaehler = t + dx;
                    }
                }
            }

            return zaehler;
        }

        private static void CheckInputs(Image3d[] inputArray, Image3d[] outputArray)
        {
            const string opName = "ConfocalTopoMap3d";

            if (inputArray == null || inputArray.Length < 1 || inputArray[0] == null)
                throw ProcessingExceptionHelper.MissingInput(opName);

            // Both output slots must be present, because the texture and the height map are
            // written to separate images.
            if (outputArray == null || outputArray.Length < 2 || outputArray[0] == null || outputArray[1] == null)
                throw ProcessingExceptionHelper.MissingOutput(opName);
        }

        /// <summary>
        /// Checks stage positions and output shapes. The positions must cover every slice, but the
        /// minimum of five is tested on the position count rather than on the slice count. The
        /// texture must match the stack in size and pixel type, and the height map must match its
        /// size and be 32-bit float.
        /// </summary>
        private static void CheckParameters(Image3dData confocalData, Image2dData textureData, Image2dData heightmapData, double[] stagePositions)
        {
            const string opName = "ConfocalTopoMap3d";

            if (stagePositions == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(opName, "Height info");
            }

            if (stagePositions.Length < confocalData.depth)
            {
                throw ProcessingExceptionHelper.WrongArrayLength(opName, "Height info", stagePositions.Length, confocalData.depth);
            }

            if (stagePositions.Length < 5)
            {
                throw new ImageProcessingException(opName, "The input must have more z-slices available to create a meaningful topography.");
            }

            if (confocalData.Width != textureData.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(opName, ImageDimension.X, textureData.Width, confocalData.Width, 0);
            }

            if (confocalData.Height != textureData.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(opName, ImageDimension.Y, textureData.Height, confocalData.Height, 0);
            }

            if (confocalData.Width != heightmapData.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(opName, ImageDimension.X, heightmapData.Width, confocalData.Width, 0);
            }

            if (confocalData.Height != heightmapData.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(opName, ImageDimension.Y, heightmapData.Height, confocalData.Height, 0);
            }

            if (confocalData.PixelType != textureData.PixelType)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(opName, confocalData.PixelType, textureData.PixelType);
            }

            if (heightmapData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(opName, PixelType.Gray32Float, heightmapData.PixelType);
            }
        }
    }
}
