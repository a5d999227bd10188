/*
 * Estimates the illumination grating's rotation and period from intensity projections of SIM raw
 * images. Images are reduced to one projection profile per phase, either by the nested Projection
 * processing function or by Projection2d directly. Each profile gets a Hamming-windowed DFT, the
 * magnitudes are averaged over phases and smoothed, and the strongest interior spectral peak,
 * refined to sub-bin precision by a parabola, gives the grating frequency. The period is the
 * profile length divided by that frequency. The rotation is the angle between -45 and 45 degrees
 * whose projection gives the highest peak amplitude.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public static partial class GratingHelper
    {
        #region public methods

        /// <summary>
        /// Delegates to the Projection function's static helper; the returned jagged array holds
        /// one projection profile per phase index.
        /// </summary>
        public static float[][] GetProjection(IImage image, double rotationAngle, bool useCenter2sSlice = true)
        {
            return GratingHelper.Projection.GetProjection(image, rotationAngle, useCenter2sSlice);
        }

        /// <summary>
        /// Takes an array of 2d images, returns an array of projection arrays.
        /// For every phase in the input array, an own projection array will be calculated.
        /// </summary>
        /// <param name="images">The set (or stack) of 2D images.</param>
        /// <returns>The projection arrays of the images from the input array.</returns>
        public static float[][] GetProjection(Image2d[] images, double rotationAngle)
        {
            var projection = new float[images.Length][];
            // The lock covers all images for the whole loop, so every Data buffer stays accessible
            // while Projection2d reads it; row i of the result belongs to images[i].
            using (var dataLock = new ImageDataLock(images))
            {
                for (int i = 0; i < images.Length; i++)
                {
                    var image2D = images[i];
                    projection[i] = Projection2d.ExecuteOnData(image2D.Data, rotationAngle, true);
                }
            }
            return projection;
        }

        /// <summary>
        /// Calculates the average period length in pixels of the 2d raw data.
        /// </summary>
        /// <param name="image">A 2d image.</param>
        /// <returns>The average grating period.</returns>
        public static double DetermineGratingPeriod(ImageDocument image)
        {
            // The rotation is searched first because the projection, and with it the spectrum,
            // depends on the angle, so every call of this overload runs a full optimizer search.
            double rotation = DetermineGratingRotation(image);
            var gratingFrequency = GratingFrequency(image, rotation);
            // Element 0 is the sub-bin position of the strongest spectral peak, so dividing SizeY
            // by it gives the period in pixels: a peak at 25.6 with SizeY 512 yields 20. No peak
            // yields NaN.
            return image.Bounds.SizeY / (gratingFrequency[0]);
        }

        public static double DetermineGratingPeriod(ImageDocument image, double rotationAngle)
        {
            // A null image yields NaN before any projection is made, the same value callers get
            // when no spectral peak is found.
            if (image == null)
            {
                return double.NaN;
            }
            var gratingFrequency = GratingFrequency(image, rotationAngle);
            return image.Bounds.SizeY / (gratingFrequency[0]);
        }

        /// <summary>
        /// The first profile's length is the DFT length here, so all rows should have equal length;
        /// for example 1024 samples with a peak at 51.2 give a period of 20 pixels.
        /// </summary>
        public static double DetermineGratingPeriod(float[][] projectionArray)
        {
            var gratingFrequency = GratingFrequency(projectionArray);
            return projectionArray[0].Length / gratingFrequency[0];
        }
        /// <summary>
        /// Calculates the optimal rotation angle...
        /// </summary>
        /// <param name="image">Image to calculate the rotation angle from</param>
        /// <returns>Optimal rotation angle</returns>
        public static double DetermineGratingRotation(IImage image)
        {
            // The merit of an angle is the amplitude of the strongest spectral peak of the
            // projection at that angle; Tolerance and GlobalSteps configure the search for its
            // global maximum, and element 0 of the result is returned as the angle.
            Optimizer optimizer = new Optimizer(GratingRotationMerit) { Tolerance = 0.1, GlobalSteps = 180 };
            return optimizer.FindGlobalMaximum(-45, 45, new object[] { image })[0];
        }

        private sealed partial class Projection : ImageProcessingFunction
        {
            /// <summary>
            /// One row per phase index, allocated in PreExecuteOverride; rows start null and are
            /// filled by Execute2d.
            /// </summary>
            private float[][] projectionArray;
            private double projectionAngle;
            /// <summary>
            /// Guards the projectionArray rows while several Execute2d calls may accumulate into
            /// the same row.
            /// </summary>
            private object lockObj = new object();
            /// <summary>
            /// Phase index of the accessor being executed, set by ExecuteImageAccessorArray and
            /// read by Execute2d to pick the target row.
            /// </summary>
            private int currentPhaseIndex;

            public Projection()
            {
                PhaseDimension = ImageDimension.H;
                // Reserves input slot 0, which the Input property reads and replaces.
                this.InputImages.Add(new ImageDocument());
                this.UseDirtyHandling = false;
            }

            public IImage Input
            {
                get
                {
                    return InputImages.GetItemSafe(0);
                }
                set
                {
                    (InputImages).SetItemSafe(0, value);
                }
            }

            public float[][] Output
            {
                get
                {
                    return this.projectionArray;
                }
            }

            public double Angle
            {
                get
                {
                    return this.projectionAngle;
                }
                set
                {
                    if (this.projectionAngle != value)
                    {
                        this.projectionAngle = value;
                    }
                }
            }

            public ImageDimension PhaseDimension { get; set; }

            public override bool SupportsInputPixelType(PixelType pixelType)
            {
                return new Projection2d().SupportsInputPixelType(pixelType);
            }

            protected override Image2dBorder GetBorder2d()
            {
                return new Projection2d().GetBorder2d();
            }

            protected override Image3dBorder GetBorder3d()
            {
                return new Image3dBorder(this.GetBorder2d().left);
            }

            protected override void PreExecuteOverride()
            {
                // Only ImageDocument and ImageAccessor inputs carry the bounds needed here; any
                // other input is rejected before processing starts.
                SubsetBounds bounds = Input is ImageDocument ? (Input as ImageDocument).Bounds : Input is ImageAccessor ? (Input as ImageAccessor).Bounds : null;
                if (bounds == null)
                {
                    throw new ArgumentException("Invalid input image");
                }
                // Picks the first present dimension in the order channel, Z, time, falling back to
                // single images.
                base.ProcessingDimension = bounds.IsMultiChannel ? ImageDimension.C : (bounds.IsZStack ? ImageDimension.Z : (bounds.IsTimeLapse ? ImageDimension.T : ImageDimension.IMAGE));
                // The phase dimension cannot be the processing dimension, because each phase needs
                // its own accumulator row. On a collision, processing falls back to channels or
                // single images; for example, PhaseDimension Z on a z-stack without channels
                // becomes IMAGE.
                if (base.ProcessingDimension == this.PhaseDimension)
                {
                    if (base.ProcessingDimension != ImageDimension.C)
                    {
                        base.ProcessingDimension = bounds.IsMultiChannel ? ImageDimension.C : ImageDimension.IMAGE;
                    }
                    else
                    {
                        base.ProcessingDimension = ImageDimension.IMAGE;
                    }
                }
                // One row per index along the phase dimension, for example 5 rows for five phase
                // shifts.
                this.projectionArray = new float[bounds.GetSize(PhaseDimension)][];
                base.PreExecuteOverride();
            }

            protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
            {
                // Since the execution consists of accumulating the different phase dimensions, different tiles of the image must not be
                // processed simultaneously, otherwise the result would be wrong
                this.UseTiling = false;
                // The accessor's start along the phase dimension selects the row that Execute2d
                // accumulates into.
                currentPhaseIndex = inputImageAccessorArray[0].Bounds.GetStart(PhaseDimension);
                // Null outputs are passed because the result is collected in projectionArray
                // rather than written to an output image.
                base.ExecuteImageAccessorArray(inputImageAccessorArray, null);
            }

            protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
            {
                // A new Projection2d is created for every call and borrows this function's
                // ExecuteSite only while it executes.
                Projection2d projection = new Projection2d();
                projection.Angle = projectionAngle;
                projection.ExecuteSite = this.ExecuteSite;
                projection.Execute(inputs2d[0], null);
                projection.ExecuteSite = null;
                lock (lockObj)
                {
                    // The first contribution for a phase is stored by reference. Later planes,
                    // channels or color components of the same phase are added element by element,
                    // giving a sum that PostExecuteOverride turns into a mean.
                    if (projectionArray[currentPhaseIndex] == null)
                    {
                        projectionArray[currentPhaseIndex] = projection.ProjectionArray;
                    }
                    else
                    {
                        // Sum up color components
                        for (int i = 0; i < projection.ProjectionArray.Length; ++i)
                        {
                            this.projectionArray[currentPhaseIndex][i] += projection.ProjectionArray[i];
                        }
                    }
                }
            }

            protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
            {
                // Runs ExecuteWorker once per Z plane, passing the plane index as id together with
                // the inputs and the block context.
                new Threader(inputs3d[0].Depth,
                    this.ExecuteWorker,
                    new object[]
                {
                    inputs3d,
                    blockContext
                }).Run();
            }

            protected override void PostExecuteOverride()
            {
                base.PostExecuteOverride();

                SubsetBounds bounds = Input is ImageDocument ? (Input as ImageDocument).Bounds : Input is ImageAccessor ? (Input as ImageAccessor).Bounds : null;

                // The pixel type is needed only for its component count, because every component
                // contributed to the sum and so also scales the divisor.
                PixelType pixelType = Input is ImageDocument ? (Input as ImageDocument).PixelType : Input is ImageAccessor ? (Input as ImageAccessor).PixelType : 0;

                float denominator = 1;
                // The divisor is the product of all contained dimension sizes except the phase
                // dimension, times the component count; e.g. 2 channels and 4 Z planes of a
                // one-component image give 8, turning each summed value into a mean.
                foreach (ImageDimension dim in bounds.GetContainedDimensions(false))
                {
                    if (dim != this.PhaseDimension)
                    {
                        denominator *= bounds.GetSize(dim);
                    }
                }
                denominator *= PixelHelper.GetComponentCount(pixelType);

                // Normalize the result by the compartment size
                if (denominator > 1)
                {
                    for (int i = 0; i < this.projectionArray.Length; ++i)
                    {
                        for (int k = 0; k < this.projectionArray[currentPhaseIndex].Length; ++k)
                        {
                            this.projectionArray[i][k] /= denominator;
                        }
                    }
                }
            }

            private void ExecuteWorker(int id, params object[] list)
            {
                // The list order matches the object array built in Execute3d.
                Image3d[] inputs3d = list[0] as Image3d[];
                BlockContext context = list[1] as BlockContext;

                Image2d[] inputs = new Image2d[inputs3d.Length];
                for (int i = 0; i < inputs3d.Length; i++)
                {
                    // Takes plane id from every 3D input, so Execute2d receives the same 2D layout
                    // as in plain 2D processing.
                    inputs[i] = inputs3d[i][id];
                }

                // Cancellation is checked only once per plane, before its projection starts.
                if (this.ExecuteSite.CancellationPending)
                {
                    return;
                }

                this.Execute2d(inputs, null, null);
            }
        }

        #endregion public methods

        public static Gray64ComplexFloatPixel[] DftArray(float[] inputArray, DftWindowMode dftWindow)
        {
            // Wraps the single profile as a one-row jagged array so the multi-row DFT overload can
            // be reused; row 0 of its result is the spectrum.
            var output = DftArray(new float[1][] { inputArray }, dftWindow);
            return output[0];
        }

        // Determines the grating frequency by the maximum of the averaged DFT array
        private static double[] GratingFrequency(float[][] projectionArray)
        {
            // The first row's length sets the smoothing: above 200 samples 7 binomial iterations,
            // below 100 none, otherwise 3; e.g. a 512-sample profile is smoothed 7 times.
            int projectionLength = projectionArray[0].Length;
            int filterCount = projectionLength > 200 ? 7 : (projectionLength < 100 ? 0 : 3);
            // DFT of array, norm result, average normed results to projection
            var array = DftArray(projectionArray, DftWindowMode.Hamming);
            // Holds the per-bin magnitudes averaged over all phase rows, a single row that is then
            // smoothed.
            var denormed = NormProjection(array);
            var filtered = BinomialFilter(denormed, filterCount);
            // Endpoints are never peaks, so the first DFT bin cannot be chosen; peaks come back as
            // fractional positions with interpolated heights.
            var peaks = FindPeaks(filtered);
            var frequencies = peaks[0];
            var amplitudes = peaks[1];

            if (frequencies.Length == 0)
            {
                return new double[] { double.NaN, double.NaN };
            }
            else
            {
                // Sorting the amplitudes ascending reorders the frequencies with them, so the last
                // pair is the highest peak and its position; e.g. peaks (12.3, 0.4) and (25.6,
                // 2.1) return {25.6, 2.1}.
                Array.Sort(amplitudes, frequencies); //Need to sort it by two attribute arrays at the same time.
                return new double[]
                {
                    frequencies[frequencies.Length - 1],
                    amplitudes[amplitudes.Length - 1]
                };
            }
        }

        private static double[] GratingFrequency(object image, double rotationAngle)
        {
            // Shared by the period calculation and the rotation merit; the true argument requests
            // the projection variant used everywhere else in this class.
            return GratingHelper.GratingFrequency(GratingHelper.Projection.GetProjection((IImage)image, rotationAngle, true));
        }

        private static double GratingRotationMerit(double x, params object[] list)
        {
            object image = list[0];
            // Element 1 is the height of the strongest peak; with no peak it is NaN.
            return GratingHelper.GratingFrequency(image, x)[1];
        }

        private static float[] NormProjection(Gray64ComplexFloatPixel[][] input)
        {
            var output = new float[input[0].Length];
            var normed = Norm(input);
            // Each output bin is the mean magnitude of that bin over all rows, so every row must
            // be at least as long as row 0.
            for (int i = 0; i < output.Length; ++i)
            {
                for (int j = 0; j < normed.Length; ++j)
                {
                    output[i] += normed[j][i];
                }
                output[i] /= normed.Length;
            }
            return output;
        }

        private static float[][] Norm(Gray64ComplexFloatPixel[][] input)
        {
            var output = new float[input.Length][];
            for (int i = 0; i < output.Length; ++i)
            {
                output[i] = new float[input[i].Length];
                for (int j = 0; j < output[i].Length; ++j)
                {
                    output[i][j] = input[i][j].Norm();
                }
            }
            return output;
        }

        /// <summary>
        /// Finds all relative maxima in the input array, meaning all points input[i] for which
        /// input[i] is greater than input[i - 1] as well as input[i + 1].
        /// </summary>
        /// <param name="input">The Input array.</param>
        /// <returns>An array with the peak index as first item and its value as second item.</returns>
        private static float[][] FindPeaks(float[] input)
        {
            int count = input.Length;
            ArrayContainer<float> positions = new ArrayContainer<float>();
            ArrayContainer<float> values = new ArrayContainer<float>();

            // Starts at 1 and stops before the last index so that both neighbours exist; arrays
            // shorter than 3 give no peaks, and strict comparisons leave flat-topped maxima
            // unreported.
            for (int i = 1; i < (count - 1); ++i)
            {
                float left = input[i - 1];
                float middle = input[i];
                float right = input[i + 1];
                if (left < middle && right < middle)
                {
                    double y = 0.0;
                    // The positions i-1, i and i+1 are never equal, and a strict maximum has
                    // nonzero curvature, so PolyFit's fallbacks do not apply here and the vertex
                    // lies between i-1 and i+1.
                    positions.Add((float)PolyFit(i - 1, i, i + 1, left, middle, right, out y));
                    values.Add((float)y);
                }
            }
            return new float[][] { positions.Items, values.Items };
        }

        /// <summary>
        /// Executes a binomial filtering operation on the passed input array.
        /// </summary>
        /// <param name="input">The input array to filter.</param>
        /// <param name="nIterations">The number of iterations (0, 3: 5-point filtering, >3 7 point-filtering).</param>
        /// <returns>The input array averaged over all rows.</returns>
        private static float[] BinomialFilter(float[][] input, int nIterations)
        {
            // Averages each column over all rows and hands the single mean row to the
            // one-dimensional overload.
            int rowCount = input.Length;
            int columnCount = input[0].Length;
            float[] mean = new float[columnCount];
            for (int i = 0; i < columnCount; ++i)
            {
                mean[i] = 0;
                for (int j = 0; j < rowCount; ++j)
                {
                    mean[i] += input[j][i];
                }
                mean[i] /= rowCount;
            }
            return BinomialFilter(mean, nIterations);
        }

        /// <summary>
        /// Estimates a parabola such that y = a + bx + cx^2
        /// through three data points and returns the argument x
        /// for which y is maximum.
        /// </summary>
        /// <param name="x1">position of the lowest value.</param>
        /// <param name="x2">position of the intermediate value.</param>
        /// <param name="x3">position of the highest value.</param>
        /// <param name="y1">lowest value.</param>
        /// <param name="y2">intermediate value.</param>
        /// <param name="y3">highest value.</param>
        /// <returns>The x-position of the maximum of the parabola.</returns>
        private static double PolyFit(
          double x1, double x2, double x3,
          double y1, double y2, double y3,
          out double py)
        {
            # region Intermediate results
            // For substituting back in Eq. 3.34
            double xDenom = (x1 - x2) * (x1 - x3) * (x2 - x3);
            # endregion Intermediate results

            /// In most cases the fraction b/(2a) is calculated in the denominator
            /// (either 2a or -2a). The result is the same after all the equations are substituted in each other.

            # region Solution
            double a = x3 * (y2 - y1) + x2 * (y1 - y3) + x1 * (y3 - y2);
            // a, b and c are the quadratic, linear and constant coefficients, each multiplied by
            // xDenom, so the common factor cancels in -b/(2a). Example: points (4,1), (5,3) and
            // (6,2) give a = 3, b = -31 and xDenom = -2, so the vertex is at 31/6 ≈ 5.167.
            double b = x3 * x3 * (y1 - y2) + x1 * x1 * (y2 - y3) + x2 * x2 * (y3 - y1);
            // When a is 0 the three points are collinear and have no vertex, so the middle
            // position is returned.
            double cX = (a != 0) ? (-b) / (2 * a) : x2;
            double c = x1 * x3 * (x3 - x1) * y2 + x2 * x2 * (x3 * y1 - x1 * y3) + x2 * (x1 * x1 * y3 - x3 * x3 * y1);
            // Evaluates the scaled parabola at the vertex and divides out xDenom; for the example
            // c = 74 and py ≈ 3.042. Equal x positions make xDenom zero, and y2 is returned
            // instead.
            py = xDenom != 0 ? (a * cX * cX + b * cX + c) / xDenom : y2;
            # endregion Solution
            return cX;
        }
    }
}
