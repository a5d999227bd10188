/*
 * Builds a float height map and a gray texture image, one row per call, from a widefield stack and
 * a composite stack of equal size. Execute checks that two inputs and two outputs exist, locks
 * them and passes their data to ExecuteOnData, which validates sizes, turns the HeightInfo depths
 * into zero-based abscissae and dispatches on pixel type. The Gray8 and Gray16 workers split the
 * columns into parallel strata. For each pixel they fit cubic splines to the widefield intensities
 * along z and take the mean spline peak or the intensity centroid as the height. The texture comes
 * from the composite marker plane or from interpolating that profile at the height.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using static Zenlelio.Micro.Processing.VitroTopography;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implements Vitro topography.
    /// </summary>
    public partial class VitroTopoMap3d : ImageProcessingPrimitive3d
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VitroTopoMap3d"/> class.
        /// </summary>
        public VitroTopoMap3d()
        {
            // Initialize default properties.
            this.CFactor = 1.0;
            // With ThreadCount 1 the workers compute nThreads = Math.Min(1,
            // Environment.ProcessorCount) = 1, so a single stratum spans the whole width and no
            // columns run in parallel.
            this.ThreadCount = 1;
            // Maximum makes Execute pass useHeightmapMaxDetection = true, so heights come from
            // GetMaximum rather than GetCentroid.
            this.TopographyMethod = TopographyMethod.Maximum;
            // Any value other than MaximumProjection, this default included, makes Execute pass
            // useTextureMIP = false, so the texture is interpolated by GetTexture at the computed
            // height.
            this.TextureMethod = TextureMethod.InterpolatedMapping;
        }

        #region Processing Parameters

        /// <summary>
        /// The topography method (Maximum|Centroid).
        /// </summary>
        public TopographyMethod TopographyMethod { get; set; }

        /// <summary>
        /// The texture method (MIP|InterpolatedMapping).
        /// </summary>
        public TextureMethod TextureMethod { get; set; }

        /// <summary>
        /// The C Factor helps in Topography calculations.
        /// </summary>
        public double CFactor { get; set; }

        /// <summary>
        /// Determines the height in Microns per image plane for one depth unit.
        /// </summary>
        public HeightInfo[] Info { get; set; }

        /// <summary>
        /// The number of tasks that are executed in parallel.
        /// </summary>
        public int ThreadCount { get; set; }

        #endregion Processing Parameters

        /// <summary>
        /// Gets whether a particular PixelType is supported as input.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <returns>True, if the pixelType is supported, false otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only the two pixel types handled by the switch in ExecuteOnData are accepted; the
            // workers read Gray8 as bytes and Gray16 as ushort values.
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }

        /// <summary>
        /// Executes the 3d primitive.
        /// </summary>
        public override void Execute()
        {
            // Symbolize function input and output images.
            Image3d[] inputArray = this.InputArray;
            // Input 0 is the widefield stack and input 1 the composite stack; output 0 receives
            // the texture and output 1 the height map, each in its first plane only.
            Image3d[] outputArray = this.OutputArray;

            // Do a parameter check 1.
            CheckInputs(inputArray, outputArray);

            // Create a lock for input images.
            using (var sourceLock = new ImageDataLock(inputArray))
            {
                // Create a lock for the output images.
                using (var destinationLock = new ImageDataLock(outputArray))
                {
                    // The progress total is the row count of the composite input; the workers
                    // report the row index they processed through OnIteration.
                    ExecutionSiteHelper executionSite = new ExecutionSiteHelper(this.ExecuteSite, "Topography ...", inputArray[1].Height);

                    // This is the data of output 0, not of the widefield input; only plane 0 of it
                    // is written, as the texture.
                    Image3dData widefieldData = outputArray[0].Data;
                    Image2dData textureData = widefieldData.GetImage2dDataSlice(0);
                    // Plane 0 of output 1 receives the heights; CheckParameters rejects it unless
                    // its pixel type is Float.
                    Image2dData popupData = outputArray[1].Data.GetImage2dDataSlice(0);

                    switch (this.TopographyMethod)
                    {
                        // Centroid leaves useHeightmapMaxDetection at its default false, so each
                        // pixel's height is the intensity-weighted centroid from GetCentroid.
                        case TopographyMethod.Centroid:
                            ExecuteOnData(
                                inputArray[0].Data,
                                inputArray[1].Data,
                                textureData,
                                popupData,
                                (float)this.CFactor,
                                this.Info,
                                executionSite,
                                this.ThreadCount,
                                this.TextureMethod == TextureMethod.MaximumProjection);
                            break;
                        // Maximum passes true as the last argument, so each pixel's height is the
                        // mean spline peak from GetMaximum.
                        case TopographyMethod.Maximum:
                            ExecuteOnData(
                                inputArray[0].Data,
                                inputArray[1].Data,
                                textureData,
                                popupData,
                                (float)this.CFactor,
                                this.Info,
                                executionSite,
                                this.ThreadCount,
                                this.TextureMethod == TextureMethod.MaximumProjection,
                                true);
                            break;
                        // Any other method throws from inside the using blocks, so both image
                        // locks are still disposed while the exception propagates.
                        default:
                            throw new NotImplementedException();
                    }
                }
            }
        }

        /// <summary>
        /// Core method for constructing a grayscale image from a hyperstack with focus information.
        /// </summary>
        /// <param name="widefieldData">the widefield data</param>
        /// <param name="compositData">the data of the focus (composite) stack</param>
        /// <param name="textureData">the processed texture image that will be filled (out)</param>
        /// <param name="heightmapData">the height map that will be filled (out)</param>
        /// <param name="cFactor">the fact parameter</param>
        /// <param name="info">structure which holds essential z-axis information</param>
        /// <param name="site">execution site</param>
        /// <param name="threadCount">maximum number of parallel threads to be used</param>
        /// <param name="useTextureMIP">determines whether the texture is generated based on the max or a mapping</param>
        /// <param name="useHeightmapMaxDetection">determines whether the height should represent the max or the centroid</param>
        private static unsafe void ExecuteOnData(
            Image3dData widefieldData,
            Image3dData compositData,
            Image2dData textureData,
            Image2dData heightmapData,
            float cFactor,
            HeightInfo[] info,
            ExecutionSiteHelper site,
            int threadCount,
            bool useTextureMIP,
            bool useHeightmapMaxDetection = false)
        {
            // Perform a parameter check 2.
            CheckParameters(widefieldData, compositData, textureData, heightmapData, info);

            // The number of planes, and with it the length of the abscissae and of each intensity
            // profile, comes from the composite stack; the widefield stack is read at the same
            // plane indices, so it needs at least this many planes.
            int depth = compositData.depth;

            // The images are locked by Execute; their pointer tables are read directly.
            //Initialize abscissae depending on the z-depths.
            var abscissae = new float[depth];

            // The minimum is taken over every HeightInfo entry, including entries
            // past depth, because CheckParameters only requires info to be at
            // least as long as the stack.
            var minDpt = float.MaxValue; //get wavefront min value
            foreach (var ifo in info)
            {
                if (ifo.Height < minDpt)
                {
                    minDpt = (float)ifo.Height;
                }
            }

            // Shifting by the minimum makes the lowest plane zero, so heights
            // written to the map are relative to it; for example, depths 10.5,
            // 11.0 and 11.5 give abscissae 0, 0.5 and 1.0.
            for (int z = 0; z < depth; z++)
            {
                //wavefront value - minimum = base zero
                abscissae[z] = (float)info[z].Height - minDpt;
            }

            //Initialize image pointers.
            byte*** p3WfData = (byte***)widefieldData.dataSlices;
            // Both stacks are pointer arrays indexed [plane][row][column], which the workers
            // read as p3WfData[z][y][x].
            byte*** p3CoData = (byte***)compositData.dataSlices;

            // The workers handle one row per call and index the outputs by width * y + x, so each
            // gets its row's start shifted back by width * y.
            for (int y = 0; y < widefieldData.Height; y++)
            {
                float* heightRow = ((float**)heightmapData.dataLines)[y] - (widefieldData.Width * y);

                // Get the appropriate color.
                switch (widefieldData.PixelType)
                {
                    // The branch follows the widefield pixel type, which
                    // CheckParameters has already matched to the composite stack and
                    // the texture output; any other type falls through and leaves the
                    // outputs unwritten.
                    case PixelType.Gray8:
                        // Create the topography image.
                        CreateTopographyGray8(
                            p3WfData,
                            p3CoData,
                            heightRow,
                            ((byte**)textureData.dataLines)[y] - (widefieldData.Width * y),
                            widefieldData.Width,
                            y,
                            abscissae,
                            cFactor,
                            info,
                            site,
                            threadCount,
                            useTextureMIP,
                            useHeightmapMaxDetection);
                        break;
                    // For Gray16 the same row pointers are reinterpreted as ushort
                    // pointers, and the texture pointer as ushort*, so each element
                    // spans two bytes.
                    case PixelType.Gray16:
                        // Create the topography image.
                        CreateTopographyGray16(
                            (ushort***)p3WfData,
                            (ushort***)p3CoData,
                            heightRow,
                            ((ushort**)textureData.dataLines)[y] - (widefieldData.Width * y),
                            widefieldData.Width,
                            y,
                            abscissae,
                            cFactor,
                            info,
                            site,
                            threadCount,
                            useTextureMIP,
                            useHeightmapMaxDetection);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the texture and height map from widefield and composit data.
        /// </summary>
        /// <param name="cFactor">parameter responsible for centroid calculation / the higher this value the longer it will take to find the centroid</param>
        /// <param name="threadCount">defines how many parallel tasks to be used</param>
        /// <param name="useTextureMIP">should the texture be based on a MIP (otherwise uses the method it is());</param>
        /// <param name="useHeightmapMaxDetection">detects whether the height map should be based on the max or the centroid</param>
        private static unsafe void CreateTopographyGray8(byte*** p3WfData, byte*** p3CoData, float* pHeightmap, byte* pTexture, int width, int y, float[] abscissae, float cFactor, HeightInfo[] info, ExecutionSiteHelper site, int threadCount, bool useTextureMIP = false, bool useHeightmapMaxDetection = false)
        {
            // Symbolize pointer to 'width' for lambda expression.
            int localWidth = width;

            // Get the total number of stratums.
            int nThreads = Math.Min(threadCount, Environment.ProcessorCount);

            // Get the regular size of the individual stratums.
            int stratumSize = localWidth / nThreads;

            // For each stratum (multithreaded execution)
            Parallel.For(0, nThreads, (stratumIndex, state) =>
            {
                // Pre-allocate memory for interpolation.
                float[] intensityInterpolation = new float[abscissae.Length];

                // Fix variable for lambda expression.
                var localStratumIndex = stratumIndex;

                // Stratum i covers columns i·stratumSize to (i+1)·stratumSize − 1 of the single
                // row y. With width 1000 and threadCount 4 on a machine with at least four
                // processors, stratumSize is 250 and stratum 2 covers columns 500 to 749. Columns
                // are independent, so the strata write disjoint parts of the height map and
                // texture.
                for (int x = localStratumIndex * stratumSize, end = x + stratumSize; x < end; x++)
                {
                    // This pixel's widefield intensities along z are copied into a buffer
                    // allocated per task, as float for the spline code; one buffer shared across
                    // tasks would mix columns.
                    for (int z = 0; z < abscissae.Length; z++)
                    {
                        // Get the interpolated intensity.
                        intensityInterpolation[z] = p3WfData[z][y][x];
                    }

                    // Pinning keeps the managed arrays from moving while the pointer-based helpers
                    // read them; abscissae is shared by all tasks but only read.
                    fixed (float* abscissaePointer = abscissae)
                    {
                        fixed (float* intensities = intensityInterpolation)
                        {
                            // Initialize height.
                            double height = useHeightmapMaxDetection ? GetMaximum(abscissaePointer, intensities, abscissae.Length) : GetCentroid(abscissaePointer, intensities, abscissae.Length);

                            // Set height map.
                            pHeightmap[width * y + x] = (float)height;

                            // Set the color.
                            if (useTextureMIP)
                            {
                                // Plane 0's widefield intensity is the fallback when no later
                                // composite plane carries the marker value.
                                float texture = intensityInterpolation[0];

                                for (int z = 1; z < abscissae.Length; z++)
                                {
                                    // The composite stack is read only here. The first plane from
                                    // index 1 upward whose value equals 255 selects the widefield
                                    // intensity of that same plane, and the break keeps later
                                    // matches from overriding it.
                                    byte h = p3CoData[z][y][x];

                                    if (h == 255)
                                    {
                                        texture = intensityInterpolation[z];
                                        break;
                                    }
                                }

                                // The texture holds a byte intensity widened to float, so casting
                                // back to byte is exact.
                                pTexture[width * y + x] = (byte)texture;
                            }
                            else
                            {
                                // GetTexture interpolates the widefield profile at the computed
                                // height; the cast to byte drops any fractional part.
                                pTexture[width * y + x] = (byte)GetTexture(abscissaePointer, intensities, (float)height, abscissae.Length);
                            }
                        }
                    }
                }

                // Try to update progress bar (only for the 1st stratum).
                if (localStratumIndex == 0)
                {
                    // Only stratum 0 reports, once it has finished its columns; the lock
                    // serializes its calls on the shared site.
                    lock (site)
                    {
                        // When HandleIdle returns false, state.Stop keeps strata that have not
                        // started from running, while strata already running finish their columns.
                        if (site.HandleIdle())
                        {
                            // The row index y is reported as the progress position against the row
                            // total set in Execute.
                            site.OnIteration(y);
                        }
                        else
                        {
                            //  The user wants to stop execution.
                            state.Stop();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates the texture and height map from widefield and composit data.
        /// </summary>
        /// <param name="cFactor">parameter responsible for centroid calculation / the higher this value the longer it will take to find the centroid</param>
        /// <param name="threadCount">defines how many parallel tasks to be used</param>
        /// <param name="useTextureMIP">should the texture be based on a MIP (otherwise uses the method it is());</param>
        /// <param name="useHeightmapMaxDetection">detects whether the height map should be based on the max or the centroid</param>
        private static unsafe void CreateTopographyGray16(ushort*** p3WfData, ushort*** p3CoData, float* pHeightmap, ushort* pTexture, int width, int y, float[] abscissae, float cFactor, HeightInfo[] info, ExecutionSiteHelper site, int threadCount, bool useTextureMIP = false, bool useHeightmapMaxDetection = false)
        {
            // Symbolize pointer to 'width' for lambda expression.
            int localWidth = width;

            // Get the total number of stratums.
            int nThreads = Math.Min(threadCount, Environment.ProcessorCount);

            // Get the regular size of the individual stratums.
            int stratumSize = localWidth / nThreads;

            // For each stratum (multithreaded execution)
            Parallel.For(0, nThreads, (stratumIndex, state) =>
            {
                // Pre-allocate memory for interpolation.
                float[] intensityInterpolation = new float[abscissae.Length];

                // Fix variable for lambda expression.
                var localStratumIndex = stratumIndex;

                // Same column split and per-pixel steps as the Gray8 worker, with ushort input and
                // texture elements.
                for (int x = localStratumIndex * stratumSize, end = x + stratumSize; x < end; x++)
                {
                    for (int z = 0; z < abscissae.Length; z++)
                    {
                        // Get the interpolated intensity.
                        intensityInterpolation[z] = p3WfData[z][y][x];
                    }

                    fixed (float* abscissaePointer = abscissae)
                    {
                        fixed (float* intensities = intensityInterpolation)
                        {
                            // Initialize height.
                            double height = useHeightmapMaxDetection ? GetMaximum(abscissaePointer, intensities, abscissae.Length) : GetCentroid(abscissaePointer, intensities, abscissae.Length);

                            // Set height map.
                            pHeightmap[width * y + x] = (float)height;

                            // Set the color.
                            if (useTextureMIP)
                            {
                                float texture = intensityInterpolation[0];

                                for (int z = 1; z < abscissae.Length; z++)
                                {
                                    // Here the marker value compared is 0xFFF rather than 255; as
                                    // in the Gray8 worker, the first matching plane from index 1
                                    // wins.
                                    ushort h = p3CoData[z][y][x];

                                    if (h == 0xFFF)
                                    {
                                        texture = intensityInterpolation[z];
                                        break;
                                    }
                                }

                                // The texture holds a ushort intensity widened to float, so this
                                // cast is exact; in the other branch the interpolated value is
                                // truncated.
                                pTexture[width * y + x] = (ushort)texture;
                            }
                            else
                            {
                                pTexture[width * y + x] = (ushort)GetTexture(abscissaePointer, intensities, (float)height, abscissae.Length);
                            }
                        }
                    }
                }

                // Try to update progress bar (only for the 1st stratum).
                if (localStratumIndex == 0)
                {
                    // As in the Gray8 worker, only stratum 0 reports progress or stops the loop.
                    lock (site)
                    {
                        if (site.HandleIdle())
                        {
                            site.OnIteration(y);
                        }
                        else
                        {
                            // The user wants to stop execution.
                            state.Stop();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// This method is responsible for getting the texture - which is the widefield data. It
        /// interpolates linearly between the neighboring planes to get the texture value.
        /// </summary>
        /// <param name="abscissae">the abscissae for these values</param>
        /// <param name="intensities">the intensity values for the texture (pure widefield)</param>
        /// <param name="height">the height values of the maximum in x-y</param>
        /// <param name="size">the size of depth of that stack </param>
        /// <returns>the texture value at the given height</returns>
        private static unsafe float GetTexture(float* abscissae, float* intensities, float height, int size)
        {
            // Initialize startIndex.
            int startIndex = int.MaxValue;

            // Pre-scan the interval.
            float delta = float.MaxValue;

            // Finds the plane whose abscissa is closest to height; the strict comparison keeps the
            // first of equally close planes. With abscissae 0, 2, 4 and height 2.5, index 1 is
            // chosen.
            for (int q = 0; q < size; q++)
            {
                // Initialize delta.
                float localDelta = Math.Abs(height - abscissae[q]);

                if (localDelta < delta)
                {
                    delta = localDelta;
                    startIndex = q;
                }
            }

            // Get the essential points between which height is to be found.
            if (startIndex > 0 && startIndex < size - 1)
            {
                // Get the necessary abscissae.
                float x3 = abscissae[startIndex + 1];
                // Neighbours on both sides are read only for an interior index, so startIndex ± 1
                // stays within the array.
                float x2 = abscissae[startIndex];
                // For ascending abscissae the value is blended between this plane and the next.
                // With x2 = 2, x3 = 4 and height 2.5, n = (4 − 2.5) / 2 = 0.75, giving 0.75·I[1] +
                // 0.25·I[2]. If height lies below x2, n exceeds 1 and the value is extrapolated
                // from the same pair.
                float x1 = abscissae[startIndex - 1];

                // Get the valid interval.
                if (x3 > x2)
                {
                    // Create the linear texture.
                    float n = (x3 - height) / (x3 - x2);

                    // Return the interpolated value.
                    return n * intensities[startIndex] + (1.0f - n) * intensities[startIndex + 1];
                }

                // For descending abscissae the previous plane lies above x2, so the blend uses
                // this plane and the previous one in the same way.
                if (x1 > x2)
                {
                    // Create the linear texture.
                    float n = (x1 - height) / (x1 - x2);

                    // Return the interpolated value.
                    return n * intensities[startIndex] + (1.0f - n) * intensities[startIndex - 1];
                }

                // When neither neighbour lies above x2, the nearest plane's intensity is used
                // unchanged.
                return intensities[startIndex];
            }

            // At the first or last plane only one neighbour exists, so the nearest plane's
            // intensity is returned without interpolation.
            return intensities[startIndex];
        }

        /// <summary>
        /// This method calculates the centroid based on the cubic spline interpolation
        /// of the intensities along z.
        /// </summary>
        /// <param name="abscissae">the abscissae for the high-poly-zed</param>
        /// <param name="intensities">the intensities for the high-poly-intensity-diagram</param>
        /// <param name="size">the size of the intensity diagram</param>
        /// <returns>the x-value of the centroid</returns>
        private static unsafe double GetCentroid(float* abscissae, float* intensities, int size)
        {
            // Symbolize nominator.
            double nominatorYield = 0.0;

            // Symbolize denominator.
            double denominatorYield = 0.0;

            // Get the unknown.
            float[][] realFactors = ConfocalTopoMap3d.CalculateCubicSplines(abscissae, intensities, size);

            // CalculateCubicSplines returns four coefficient arrays indexed by segment; they are
            // pinned so they can be read through pointers.
            fixed (float* realA = realFactors[0], realB = realFactors[1], realC = realFactors[2], realD = realFactors[3])
            {
                // Segment ii spans abscissae[ii] to abscissae[ii + 1], so a profile of size planes
                // has size − 1 segments.
                for (int ii = 0; ii < size - 1; ii++)
                {
                    // Get the current values.
                    float a = realA[ii];
                    float b = realB[ii];
                    // Halving c and dividing d by six lets the formulas below treat the segment as
                    // a + b·t + c·t² + d·t³ with t = x − px.
                    float c = realC[ii] * 0.5f;
                    float d = realD[ii] * (1.0f / 6.0f);
                    // With h = bx − px, the numerator term equals 60/h times the integral of
                    // x·s(x) over the segment, and the denominator term equals 60/h times the
                    // integral of s(x). For evenly spaced planes the common factor cancels in the
                    // final ratio, which is then the intensity centroid along z.
                    float px = abscissae[ii];
                    float bx = abscissae[ii + 1];

                    //Get the nominator.
                    nominatorYield +=
                        30.0f * a * (bx + px) +
                        (bx - px) * ((10.0f * b * (2.0f * bx + px)) +
                        (bx - px) * (5.0f * c * (3.0f * bx + px) +
                        3.0f * d * (bx - px) * (4.0f * bx + px)));

                    // Get the denominator.
                    denominatorYield +=
                        5 * (12.0f * a + (bx - px) * (6.0f * b + (bx - px) * (4.0f * c + 3.0f * d * bx - 3.0f * d * px)));
                }
            }

            // The centroid is in zero-based abscissa units. If the denominator sums to zero, as
            // for an all-zero profile, the double division yields NaN or infinity rather than
            // throwing.
            return nominatorYield / denominatorYield;
        }

        /// <summary>
        /// This method does calculate the biggest intensity peak on the z-function. To get better results a cubic spline method
        /// is used to get more detailed data from z-interpolation.
        /// </summary>
        /// <param name="abscissae">the preliminary stack depths</param>
        /// <param name="intensities">the preliminary intensities</param>
        /// <param name="size">the size of the arrays</param>
        /// <returns>the mean of the peak positions found in the spline segments</returns>
        private static unsafe double GetMaximum(float* abscissae, float* intensities, int size)
        {
            // Symbolize the method result.
            double result = 0.0;

            // Get the unknown.
            float[][] realFactors = ConfocalTopoMap3d.CalculateCubicSplines(abscissae, intensities, size);

            // These are the same coefficient arrays as in GetCentroid; only b, c and d are needed
            // to locate the extrema.
            fixed (float* realA = realFactors[0], realB = realFactors[1], realC = realFactors[2], realD = realFactors[3])
            {
                // Each segment contributes one position, so the loop runs size − 1 times.
                for (int ii = 0; ii < size - 1; ii++)
                {
                    // Get the current values.
                    float b = realB[ii];
                    float c = realC[ii] * 0.5f;
                    // After scaling, the segment's slope is b + 2c·t + 3d·t², whose zeros are t =
                    // (−c ± √(c² − 3bd)) / (3d).
                    float d = realD[ii] * (1.0f / 6.0f);
                    float px = abscissae[ii];

                    // Executing the real method.
                    float factor = 3 * d;
                    // Only the real part of the square root is used to form both roots.
                    double arrgRe = Math.Sqrt(Math.Max(0.0, (double)(c * c - 3 * b * d)));
                    double op1 = (-c - arrgRe) / factor;
                    double op2 = (arrgRe - c) / factor;

                    // 2c + 6d·t is the segment's second derivative; a negative value at a root
                    // marks a local maximum.
                    float sC = 2 * c;
                    float sD = 6 * d;

                    double first = sC + (sD * op1);
                    double second = sC + (sD * op2);

                    // The first root is taken if it is a maximum, otherwise the second if it is,
                    // otherwise the segment start px; each root is shifted by px into abscissa
                    // units. When d is zero, factor is zero and the roots become infinite or NaN.
                    // Both comparisons are then false, so px is used.
                    result += first < 0 ? op1 + px : second < 0 ? op2 + px : px;
                }
            }

            // The result is the mean over all segments: with five planes there are four segments,
            // so the sum is divided by four.
            return result / (size - 1);
        }

        /// <summary>
        /// Parameter validation as part of the Processing Chain.
        /// </summary>
        /// <param name="inputArray">the input images</param>
        /// <param name="outputArray">the output images</param>
        private static void CheckInputs(Image3d[] inputArray, Image3d[] outputArray)
        {
            // Symbolize the name of the primitive.
            string primitiveName = "VitroTopoMap3d";

            // Do the parameter check.
            if (inputArray == null || inputArray.Length < 2 || inputArray[0] == null || inputArray[1] == null)
            {
                // Two inputs and two outputs are required: input 0 is the widefield stack, input 1
                // the composite stack, output 0 the texture and output 1 the height map.
                throw ProcessingExceptionHelper.MissingInput(primitiveName);
            }

            if (outputArray == null || outputArray.Length < 2 || outputArray[0] == null || outputArray[1] == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(primitiveName);
            }
        }

        /// <summary>
        /// Validates the parameters of the image processing function.
        /// </summary>
        /// <param name="widefieldData">the widefield data</param>
        /// <param name="compositData">the data of the focus (composit) stack</param>
        /// <param name="textureData">the processed texture image that will be filled (out)</param>
        /// <param name="heightmapData">the height map that will be filled (out)</param>
        /// <param name="info">the info object that describes each zed-stack</param>
        private static void CheckParameters(
            Image3dData widefieldData,
            Image3dData compositData,
            Image2dData textureData,
            Image2dData heightmapData,
            HeightInfo[] info)
        {
            // Symbolize the name of the operation to be executed.
            string primitiveName = "VitroTopoMap3d";

            //Check missing information.
            if (info == null)
            {
                // info supplies one Depth per plane and is indexed by plane in ExecuteOnData.
                throw ProcessingExceptionHelper.MissingParameter(primitiveName, "Height info");
            }

            // info may be longer than the stack but not shorter, because abscissae[z] reads
            // info[z] for every plane.
            if (info.Length < compositData.depth)
            {
                throw ProcessingExceptionHelper.WrongArrayLength(primitiveName, "Height info", info.Length, compositData.depth);
            }

            // At least five HeightInfo entries are required, whatever the stack depth.
            if (info.Length < 5)
            {
                throw new ImageProcessingException(primitiveName, "The input must have more z-slices available to create a meaningful topography.");
            }

            // Test whether the wavefield matches the composit.
            if (widefieldData.Width != compositData.Width)
            {
                // The widefield and composite stacks are indexed with the same row and column, so
                // their sizes and pixel types must agree.
                throw ProcessingExceptionHelper.WrongInputSize(primitiveName, ImageDimension.X, compositData.Width, widefieldData.Width, 1);
            }

            if (widefieldData.Height != compositData.Height)
            {
                throw ProcessingExceptionHelper.WrongInputSize(primitiveName, ImageDimension.Y, compositData.Height, widefieldData.Height, 1);
            }

            if (widefieldData.PixelType != compositData.PixelType)
            {
                throw ProcessingExceptionHelper.MixedInputImageTypes(1, primitiveName);
            }

            // Test whether the output image has the correct width.
            if (compositData.Width != textureData.Width)
            {
                // Both outputs are written at width·y + x using the composite size, so each must
                // have exactly that width and height.
                throw ProcessingExceptionHelper.WrongOutputSize(primitiveName, ImageDimension.X, textureData.Width, compositData.Width, 0);
            }

            // Test whether the output image has the correct height.
            if (compositData.Height != textureData.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(primitiveName, ImageDimension.Y, textureData.Height, compositData.Height, 0);
            }

            // Test whether the output image has the correct width.
            if (compositData.Width != heightmapData.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(primitiveName, ImageDimension.X, heightmapData.Width, compositData.Width, 0);
            }

            // Test whether the output image has the correct height.
            if (compositData.Height != heightmapData.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(primitiveName, ImageDimension.Y, heightmapData.Height, compositData.Height, 0);
            }

            // Test image types.
            if (widefieldData.PixelType != textureData.PixelType)
            {
                // The texture stores raw widefield values, so it takes the widefield pixel type,
                // while the height map stores floats.
                throw ProcessingExceptionHelper.WrongOutputPixelType(primitiveName, widefieldData.PixelType, textureData.PixelType);
            }

            if (heightmapData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(primitiveName, heightmapData.PixelType, PixelType.Gray32Float);
            }
        }
    }
}
