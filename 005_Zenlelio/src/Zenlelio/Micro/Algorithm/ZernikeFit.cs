using System;
using System.Threading;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// This class computes the Zernike coefficients of a given point cloud in 3-dimensional space.
    /// </summary>
    /// <remarks>
    /// The Zernike coefficients are a numerically approximated best-fit solution for the given points.
    /// The z-values are shifted by the center of their range and rescaled by their range before the
    /// fit is computed (see <see cref="AvoidLossOfPrecision"/>).
    /// The number of polynoms for a given expansion degree is taken from
    /// <see cref="ZernikeFit.CountPolynomsForDegree"/>.
    /// In order to have reproducable results a number of times the number of polynoms should used.
    /// </remarks>
    public class ZernikeFit
    {
        /// <summary>
        /// The default value for <see cref="ZernikeFit.SafteyfactorAutomaticDegreeReduction"/>.
        /// </summary>
        public const double DefaultSafteyfactorAutomaticDegreeReduction = 0.45d;

        /// <summary>
        /// Logs the chosen and reduced expansion degrees, so a fit that silently came out at a
        /// lower degree can be traced.
        /// </summary>
        private readonly static ILog2 Log = Log4NetWrapper.GetLogger(typeof (ZernikeFit));

        /// <summary>
        /// Number of polynoms used for each expansion degree, indexed by degree 0 to 12.
        /// CalculateZernikeFit accepts degrees 0 to 11 only. Degree 12 is the 121st, purely radial
        /// term that CalculateZernikePolynoms writes after its degree 11 branch. These counts also
        /// size the 121-element work arrays.
        /// </summary>
        private static readonly int[] CountPolynomsForDegree =
            {1, 3, 6, 10, 15, 24, 35, 48, 63, 80, 99, 120, 121};

        /// <summary>
        /// Cleared at the start of every CalculateZernikeFit and set only after a successful solve.
        /// A failed fit therefore leaves every "must be calculated" getter throwing rather than
        /// returning stale data.
        /// </summary>
        private bool isCalculated;
        private Point3D zernikeCenter;
        /// <summary>
        /// While set, CalculateZernikeFit does not overwrite the center, and computes the x/y
        /// bounding box only for an automatic radius. The center comes from the ZernikeCenter setter.
        /// </summary>
        private bool zernikeCenterIsGiven;
        private bool zernikeRadiusIsGiven;
        private bool zernikeCoefficientsAreGiven;
        private VectorND zernikeCoefficients;
        private AutomaticRadiusModes automaticRadiusMode;
        private int skipFirstNPolynoms;
        private double zernikeRadius = 1.0d;
        private double rescaleFactorZ = 1.0d;
        private int expansionDegree = 1;
        /// <summary>
        /// Sized for the largest entry of CountPolynomsForDegree. CalculateZernikePolynoms writes
        /// by fixed index and never checks the array length.
        /// </summary>
        private double[] zernikePolynoms = new double[121];
        private Point3D minBoundingBox = default(Point3D);
        private Point3D maxBoundingBox = default(Point3D);
        private bool avoidLossOfPrecision = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZernikeFit"/> class.
        /// </summary>
        public ZernikeFit()
        {
            // Without reduction, too few points or a non positive definite system ends the fit
            // with an ArithmeticException.
            AutomaticExpansionDegreeReduction = false;
            UseMultithreading = true;
            SafteyfactorAutomaticDegreeReduction = DefaultSafteyfactorAutomaticDegreeReduction;
        }

        /// <summary>
        /// Available modes to compute the automatic zernike uncertainty radius.
        /// </summary>
        public enum AutomaticRadiusModes
        {
            Diagonal,
            Maximum,
            Minimum,
            // Names that callers of another version use: they act as the default
            Custom,
        };

        /// <summary>
        /// Returns the current setting for <see cref="AutomaticRadiusMode"/>.
        /// Default is <see cref="AutomaticRadiusModes.Diagonal"/>.
        /// </summary>
        public AutomaticRadiusModes AutomaticRadiusMode
        {
            get { return automaticRadiusMode; }
            set { automaticRadiusMode = value; }
        }

        /// <summary>
        /// Returns the current setting for <see cref="AutomaticExpansionDegreeReduction"/>.
        /// Default is [false].
        /// </summary>
        public bool AutomaticExpansionDegreeReduction { get; set; }

        /// <summary>
        /// Gets/sets the flag if this instance shall avoid the loss of precision.
        /// Default is <value>[true]</value>.
        /// </summary>
        public bool AvoidLossOfPrecision
        {
            get { return avoidLossOfPrecision; }
            set { avoidLossOfPrecision = value; }
        }

        /// <summary>
        /// Sets/gets the flag [SkipFirstNPolynoms]. This might be useful for dishing wafers where
        /// there is a huge step from the bare silicon to the edge of the deposition wafers surface.
        /// </summary>
        public int SkipFirstNPolynoms
        {
            get { return skipFirstNPolynoms; }
            set { skipFirstNPolynoms = value; }
        }

        /// <summary>
        /// Gets/sets the value of [SafteyfactorAutomaticDegreeReduction]. The
        /// <see cref="ZernikeFit.CountPolynomsForDegree"/> is multiplied with (1 + SafteyfactorAutomaticDegreeReduction)
        /// to prevent overfitting because of too less data points.
        /// Default is <value>0.45</value>
        /// </summary>
        public double SafteyfactorAutomaticDegreeReduction { get; set; }

        /// <summary>
        /// Gets/sets the flag if multithreaded computation is allowed or disabled.
        /// Default is <value>[true]</value> that means the multithreading is used.
        /// </summary>
        public bool UseMultithreading { get; set; }

        /// <summary>
        /// Returns the observed expansion degree of the internal wafer surface computation.
        /// This can differ from the expansion order given as parameter in
        /// <see cref="CalculateZernikeFit"/> method.
        /// </summary>
        /// <exception cref="ArithmeticException"> If the ZernikeFit object is not
        /// initialized before the usage.</exception>
        public int ExpansionDegree
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return expansionDegree;
            }
            // The setter does not check isCalculated. The stored degree decides how many terms
            // CalculateZernikeValue evaluates.
            set { expansionDegree = value; }
        }

        /// <summary>
        /// This method returns the value of the computed 3D Zernike center.
        /// Just call it after calling CalculateZernikeFit.
        /// </summary>
        /// <exception cref="ArithmeticException" />
        public Point3D ZernikeCenter
        {
            get
            {
                // A center given explicitly may be read before any fit.
                if (!isCalculated && !zernikeCenterIsGiven)
                {
                    throw new ArithmeticException(
                        "The CalculateZernikeFit method has to be called first or ZernikeCenter must be given explicitly.");
                }
                return zernikeCenter;
            }
            set
            {
                zernikeCenter = value;
                zernikeCenterIsGiven = true;
            }
        }

        /// <summary>
        /// This method returns the computed best-fit Zernike radius.
        /// Just call it after calling CalculateZernikeFit.
        /// </summary>
        /// <exception cref="ArithmeticException" />
        public double ZernikeRadius
        {
            get
            {
                if (!isCalculated && !zernikeRadiusIsGiven)
                {
                    throw new ArithmeticException(
                        "The CalculateZernikeFit method has to be called first or ZernikeRadius must be given explicitly.");
                }
                return zernikeRadius;
            }
            set
            {
                // NaN works as a reset: the radius is computed from the data again on the next
                // fit. Any previous fit counts as not calculated until then.
                if (double.IsNaN(value))
                {
                    zernikeRadiusIsGiven = false;
                    isCalculated = false;
                }
                else
                {
                    zernikeRadius = value;
                    zernikeRadiusIsGiven = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the rescale factor Z.
        /// </summary>
        public double RescaleFactorZ
        {
            get { return rescaleFactorZ; }
            set { rescaleFactorZ = value; }
        }

        /// <summary>
        /// This method returns the computed coefficient best-fit vector of the Zernike calculation.
        /// When set, the last two entries of the vector are taken as the z-center and the rescale factor Z.
        /// </summary>
        /// <exception cref="ArithmeticException" />
        public VectorND ZernikeCoefficients
        {
            get
            {
                if (!isCalculated && !zernikeCoefficientsAreGiven)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return zernikeCoefficients;
            }
            set
            {
                zernikeCoefficients = value;
                // The vector layout is the one produced by CalculateZernikeFit: the solved
                // coefficients, then the z center, then the z rescale factor. A vector of
                // dimension 2 or less holds no coefficients at all. Setting it does not set
                // isCalculated.
                zernikeCenter.Z = zernikeCoefficients[value.Dimension - 2];
                rescaleFactorZ = zernikeCoefficients[value.Dimension - 1];
                zernikeCoefficientsAreGiven = true;
            }
        }

        /// <summary>
        /// Gets the minimum x data point of the bounding box of the cloud points.
        /// </summary>
        public double MinXDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return minBoundingBox.X;
            }
        }

        /// <summary>
        /// Gets the minimum y data point of the bounding box of the cloud points.
        /// </summary>
        public double MinYDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return minBoundingBox.Y;
            }
        }

        /// <summary>
        /// Gets the minimum z data point of the bounding box of the cloud points.
        /// </summary>
        public double MinZDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return minBoundingBox.Z;
            }
        }

        /// <summary>
        /// Gets the maximum x data point of the bounding box of the cloud points.
        /// </summary>
        public double MaxXDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return maxBoundingBox.X;
            }
        }

        /// <summary>
        /// Gets the maximum y data point of the bounding box of the cloud points.
        /// </summary>
        public double MaxYDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return maxBoundingBox.Y;
            }
        }

        /// <summary>
        /// Gets the maximum z data point of the bounding box of the cloud points.
        /// </summary>
        public double MaxZDataPoints
        {
            get
            {
                if (!isCalculated)
                {
                    throw new ArithmeticException("The CalculateZernikeFit method has to be called first");
                }
                return maxBoundingBox.Z;
            }
        }

        /// <summary>
        /// Helper method which calculates the minimum number of data points for a given expansion  degree.
        /// It depends on <see cref="SafteyfactorAutomaticDegreeReduction"/> which means if the current
        /// number of data points is below that threshold the expansion degree will be reduced.
        /// </summary>
        /// <param name="expansionDegree">The expansion degree.</param>
        /// <param name="safteyfactorAutomaticDegreeReduction">The safteyfactor automatic degree reduction.</param>
        /// <returns></returns>
        public static int CalculateDataPointsThreshold(int expansionDegree, double safteyfactorAutomaticDegreeReduction)
        {
            // we use simple rounding
            return (int) (CountPolynomsForDegree[expansionDegree]*(1 + safteyfactorAutomaticDegreeReduction) + 0.5d);
        }

        /// <summary>
        /// Calculate the zernike expansion for a set of given <paramref name="dataPoints"/> and a target
        /// <paramref name="expansionDegree"/>. If <paramref name="expansionDegree"/> is higher than
        /// expected it will be reduced when the flag
        /// <see cref="AutomaticExpansionDegreeReduction"/> is <value>true</value>.
        /// </summary>
        /// <ensures><see cref="ZernikeCoefficients"/> will receive an array of vectorvalues
        /// of the <![CDATA['a_i']]> coefficients.</ensures>
        /// <param name="expansionDegree"></param>
        /// <param name="dataPoints"></param>
        public void CalculateZernikeFit(int expansionDegree, Point3D[] dataPoints)
        {
            Log.DebugFormat("CalculateZernikeFit(): expansionDegree = {0}, dataPoints.Length = {1}",
                expansionDegree, dataPoints == null ? 0 : dataPoints.Length);
            // Reset first so an exception thrown below leaves the instance marked as not
            // calculated.
            isCalculated = false;
            // check parameters
            if (dataPoints == null || dataPoints.GetLength(0) <= 0)
            {
                throw new ArgumentException("No data points are available.");
            }
            // Degree 11 is the highest degree that both has an early return in
            // CalculateZernikePolynoms and fits the 121-element array.
            if (expansionDegree < 0 || expansionDegree > 11)
            {
                // Higher expansion degrees can currently not computed.
                throw new ArgumentException("Currently the Zernike calculation is only possible up to order 11.");
            }

            int numberOfDataPoints = dataPoints.GetLength(0);

            // determine bounding box
            minBoundingBox.Z = dataPoints[0].Z;
            // The z range is always taken from the data, even when center and radius are given. It
            // sets the rescale factor.
            maxBoundingBox.Z = dataPoints[0].Z;
            for (int i = 1; i < numberOfDataPoints; i++)
            {
                if (minBoundingBox.Z > dataPoints[i].Z)
                {
                    minBoundingBox.Z = dataPoints[i].Z;
                }
                if (maxBoundingBox.Z < dataPoints[i].Z)
                {
                    maxBoundingBox.Z = dataPoints[i].Z;
                }
            }

            // prevent division by zero if data points are totally flat
            rescaleFactorZ = maxBoundingBox.Z - minBoundingBox.Z;
            // A z range of 1e-6 or less counts as flat. Dividing by that range would amplify noise
            // or divide by zero, so a factor of 1 leaves z unscaled.
            if (rescaleFactorZ <= 1e-6)
            {
                rescaleFactorZ = 1.0d;
            }

            if (!zernikeCenterIsGiven || !zernikeRadiusIsGiven)
            {
                // Resetting to the first point starts the x/y min/max from a real sample and not
                // from the previous fit or the origin.
                minBoundingBox.X = dataPoints[0].X;
                minBoundingBox.Y = dataPoints[0].Y;
                maxBoundingBox.X = dataPoints[0].X;
                maxBoundingBox.Y = dataPoints[0].Y;
                for (int i = 1; i < numberOfDataPoints; i++)
                {
                    if (minBoundingBox.X > dataPoints[i].X)
                    {
                        minBoundingBox.X = dataPoints[i].X;
                    }
                    if (maxBoundingBox.X < dataPoints[i].X)
                    {
                        maxBoundingBox.X = dataPoints[i].X;
                    }
                    if (minBoundingBox.Y > dataPoints[i].Y)
                    {
                        minBoundingBox.Y = dataPoints[i].Y;
                    }
                    if (maxBoundingBox.Y < dataPoints[i].Y)
                    {
                        maxBoundingBox.Y = dataPoints[i].Y;
                    }
                }
                if (!zernikeCenterIsGiven)
                {
                    zernikeCenter.X = (maxBoundingBox.X + minBoundingBox.X)/2.0d;
                    zernikeCenter.Y = (maxBoundingBox.Y + minBoundingBox.Y)/2.0d;
                    zernikeCenter.Z = (maxBoundingBox.Z + minBoundingBox.Z)/2.0d;
                }
            }

            // The radius is measured from the center to the max corner of the box. For a box
            // spanning 0..200 in x and 0..100 in y with center (100, 50): dx = 100, dy = 50.
            // Diagonal gives about 111.8, Maximum gives 100, Minimum gives 50. Minimum leaves
            // points outside the unit circle, where the polynoms grow quickly.
            if (!zernikeRadiusIsGiven)
            {
                // calculate zernike radius
                double dx = Math.Abs(zernikeCenter.X - maxBoundingBox.X);
                double dy = Math.Abs(zernikeCenter.Y - maxBoundingBox.Y);
                switch (AutomaticRadiusMode)
                {
                    case AutomaticRadiusModes.Diagonal:
                        zernikeRadius = Math.Sqrt(dx*dx + dy*dy);
                        break;
                    case AutomaticRadiusModes.Maximum:
                        zernikeRadius = Math.Max(dx, dy);
                        break;
                    case AutomaticRadiusModes.Minimum:
                        zernikeRadius = Math.Min(dx, dy);
                        break;
                }
            }

            // set center point
            if (!avoidLossOfPrecision)
            {
                // Turning precision handling off makes the fit work on raw z.
                // CalculateZernikeValue then adds 0 and multiplies by 1, so the stored center z
                // and factor stay consistent with that.
                rescaleFactorZ = 1.0d;
                zernikeCenter.Z = 0.0d;
            }

            // can we reduce the expansion degree automatically?
            if (AutomaticExpansionDegreeReduction)
            {
                // The threshold uses the requested degree, not the polynom count. It is larger
                // than CountPolynomsForDegree by the safety factor, to avoid fitting almost as
                // many terms as points.
                int dataPointsThreshold = CalculateDataPointsThreshold(expansionDegree, SafteyfactorAutomaticDegreeReduction);
                Log.DebugFormat(
                    "CalculateZernikeFit(): Calculated data points threshold = {0} for expansion degree = {1}",
                    dataPointsThreshold, expansionDegree);
                if (numberOfDataPoints < dataPointsThreshold)
                {
                    Log.Debug("CalculateZernikeFit(): Reducing the expansion degree.");
                    // The search runs from the highest table entry down and keeps the first degree
                    // whose threshold the point count meets. Thresholds rise with degree and the
                    // requested degree already failed, so the result is always lower than the
                    // request. With the default factor, fewer than 2 points (the threshold for
                    // degree 0 is 1.45 + 0.5 -> 1) matches nothing, and the requested degree is
                    // kept.
                    for (int i = CountPolynomsForDegree.GetLength(0) - 1; i >= 0; i--)
                    {
                        dataPointsThreshold = CalculateDataPointsThreshold(i, SafteyfactorAutomaticDegreeReduction);
                        if (numberOfDataPoints >= dataPointsThreshold)
                        {
                            expansionDegree = i;
                            break;
                        }
                    }
                }
            }
            // To be shure we have enough data points...
            if (numberOfDataPoints < (CountPolynomsForDegree[expansionDegree] - skipFirstNPolynoms))
            {
                throw new ArithmeticException(
                    "There are not enough data points for the Zernike calculation available. You can set the 'AutomaticExpansionDegreeReduction' mode to true to avoid this exception.");
            }

            Log.DebugFormat("CalculateZernikeFit(): Trying the calculation with expansion degree = {0}", expansionDegree);
            // Each pass tries one degree lower after a non positive definite system. The pass that
            // succeeds breaks out. Only the automatic reduction mode lets the loop continue past
            // its first failure.
            for (int currentExpansionDegree = expansionDegree;
                currentExpansionDegree >= 0;
                currentExpansionDegree--)
            {
                // Written to the field before any work is queued. ComputeZernikeMatrixPart and
                // CalculateZernikeValue read the degree from this field, not from a parameter.
                this.expansionDegree = currentExpansionDegree;

                // compute zernike matrix
                int numberOfPolynoms = CountPolynomsForDegree[this.expansionDegree] - skipFirstNPolynoms;
                VectorND vectorA = new VectorND(numberOfPolynoms);
                MatrixND zernikeSchur = new MatrixND(numberOfPolynoms, numberOfPolynoms, 0.0d);

                // Small clouds are summed on the calling thread; for 20 points or fewer the pool
                // overhead outweighs the work.
                if (UseMultithreading && (numberOfDataPoints > 20))
                {
                    // multithreaded algorithm
                    // setup parallel structures
                    ManualResetEvent[] waitHandles = new ManualResetEvent[Environment.ProcessorCount];
                    // Each worker gets its own vector and matrix, so no locking is needed. The
                    // partial sums are added after all handles are signalled.
                    ZernikeComputationData[] results = new ZernikeComputationData[Environment.ProcessorCount];
                    for (int i = 0; i < Environment.ProcessorCount; i++)
                    {
                        waitHandles[i] = new ManualResetEvent(false);
                        results[i] = new ZernikeComputationData();
                    }
                    // computation
                    int startIndex = 0;
                    // Chunk size of at least 1 point. Example: 100 points on 4 processors gives
                    // chunks [0,25), [25,50), [50,75), [75,100). The third-to-last check below
                    // forces the final chunk to end at the point count, so integer division never
                    // drops the remainder.
                    int stopIndex = Math.Max(numberOfDataPoints/Environment.ProcessorCount, 1);
                    for (int i = 0; i < Environment.ProcessorCount; i++)
                    {
                        results[i].StartIndex = startIndex;
                        results[i].StopIndex = stopIndex;
                        results[i].NumberOfPolynoms = numberOfPolynoms;
                        results[i].DataPoints = dataPoints;
                        results[i].VectorA = new VectorND(numberOfPolynoms);
                        results[i].ZernikeMatrix = new MatrixND(numberOfPolynoms, numberOfPolynoms, 0.0d);
                        results[i].WaitHandle = waitHandles[i];
                        ThreadPool.QueueUserWorkItem(ComputeZernikeMatrixPart, results[i]);
                        startIndex = stopIndex;
                        // the last round may be less than Math.Max(numberOfDataPoints / Environment.ProcessorCount, 1),
                        // thats appropriate
                        stopIndex += Math.Max(numberOfDataPoints/Environment.ProcessorCount, 1);
                        // This fires when the next chunk is the last one, or when a chunk would
                        // pass the end. Either way, the final worker's stop index is the point
                        // count. Example: 21 points on 8 processors gives chunks of 2, and the
                        // eighth chunk takes [14,21).
                        if (i + 1 == Environment.ProcessorCount - 1 || stopIndex > numberOfDataPoints)
                        {
                            // last one must catch the remaining ones
                            stopIndex = numberOfDataPoints;
                        }
                    }
                    // wait for end of all threads
                    DiverseExtensions.WaitAll(waitHandles);
                    waitHandles.DisposeAll();
                    // Last part: adding parts together
                    for (int i = 0; i < Environment.ProcessorCount; i++)
                    {
                        // Only the upper triangle (k >= j) is accumulated, here and in the
                        // workers. The lower half is filled by the mirror step below.
                        for (int j = 0; j < numberOfPolynoms; j++)
                        {
                            vectorA[j] += results[i].VectorA[j];
                            for (int k = j; k < numberOfPolynoms; k++)
                            {
                                zernikeSchur[j, k] += results[i].ZernikeMatrix[j, k];
                            }
                        }
                    }
                }
                else
                {
                    // single threaded algorithm
                    double[] zernikePolynoms = new double[121];
                    for (int i = 0; i < numberOfDataPoints; i++)
                    {
                        CalculateZernikePolynoms(dataPoints[i], zernikeRadius, zernikeCenter, this.expansionDegree,
                            zernikePolynoms);

                        for (int j = 0; j < numberOfPolynoms; j++)
                        {
                            // The Z component needs rescaling because of the error many users may receive:
                            // Data points are not linear independent
                            vectorA[j] += zernikePolynoms[j]*((dataPoints[i].Z - zernikeCenter.Z)/rescaleFactorZ);

                            for (int k = j; k < numberOfPolynoms; k++)
                            {
                                zernikeSchur[j, k] += zernikePolynoms[j]*zernikePolynoms[k];
                            }
                        }
                    }
                }
                // SolvePositiveSymmetricMatrix receives the full normal-equation matrix. The upper
                // triangle was summed, so the lower one must be copied before solving.
                for (int i = 0; i < numberOfPolynoms; i++)
                {
                    for (int j = i; j < numberOfPolynoms; j++)
                    {
                        // mirror to the triangular remainder element
                        zernikeSchur[j, i] = zernikeSchur[i, j];
                    }
                }
                try
                {
                    // In 2-D: zernikeSchur * zernikeCoefficients = vectorA
                    VectorND result = zernikeSchur.SolvePositiveSymmetricMatrix(vectorA);

                    // Two extra slots carry the z center and rescale factor. The
                    // ZernikeCoefficients setter and CalculateZernikeValue rely on this layout.
                    zernikeCoefficients = new VectorND(result.Dimension + 2);
                    for (int i = 0; i < result.Dimension; i++)
                    {
                        zernikeCoefficients[i] = result[i];
                    }
                    zernikeCoefficients[result.Dimension] = zernikeCenter.Z;
                    zernikeCoefficients[result.Dimension + 1] = rescaleFactorZ;
                    Log.DebugFormat("CalculateZernikeFit(): Calculated with expansion degree = {0}",
                        this.expansionDegree);
                    isCalculated = true;
                    break;
                }
                catch (MatrixNotPositivDefiniteException e)
                {
                    if (AutomaticExpansionDegreeReduction)
                    {
                        Log.DebugFormat(
                            "CalculateZernikeFit(): The points used for Zernike calculation seem not to be linear independent. " +
                            "We try to reduce the expansion degree; current degree = {0}. Exception: {1}",
                            currentExpansionDegree, e);
                        // The loop continues with the next lower degree. If degree 0 also fails,
                        // the check after the loop throws.
                        isCalculated = false;
                    }
                    else
                    {
                        throw new ArithmeticException(
                            "The data points used for Zernike calculation are not linear independent and the expansion degree cannot automatically be reduced.",
                            e);
                    }
                }
            }

            // Computed coefficients replace any that were given, so this flag no longer allows
            // reading them without a fit.
            zernikeCoefficientsAreGiven = false;
            if (!isCalculated)
            {
                throw new ArithmeticException(
                    "The data points used for Zernike calculation are not linear independent and the expansion degree cannot be further reduced.");
            }
        }

        /// <summary>
        /// This function calculates the Zernike value in z-direction of the
        /// wafer plane corresponding to a position in the plane. The position
        /// must be in the same coordinate system as used
        /// in the <see cref="CalculateZernikeFit"/> call.
        /// <strong>Make sure to call <see cref="CalculateZernikeFit"/>
        /// first.</strong> If not a <see cref="ArithmeticException"/> will be
        /// thrown.
        /// </summary>
        /// <param name="position"></param>
        /// <exception cref="ArithmeticException">The calculation has to be performed
        /// first. Call <see cref="CalculateZernikeFit"/> first or set the center
        /// point and the radius explicitly.</exception>
        /// <returns>The zernike value in z-direction at a specific sample position.</returns>
        public double CalculateZernikeValue(Point3D position)
        {
            // check args
            if (!isCalculated)
            {
                // Without a fit, evaluating needs both center and radius given. The coefficients
                // must also have been set, because they are read below.
                if (!zernikeRadiusIsGiven || !zernikeCenterIsGiven)
                {
                    throw new ArithmeticException(
                        "The CalculateZernikeFit method has to be called first or center and radius have to be given explicitly.");
                }
            }
            double[] zernikePolynoms = new double[121];
            // The number of terms summed follows the stored expansion degree minus skipped
            // polynoms. It must not exceed the coefficient count from the fit or setter.
            int count = CalculateZernikePolynoms(position, zernikeRadius,
                ZernikeCenter, expansionDegree, zernikePolynoms);
            double[] coefficients = zernikeCoefficients.Values;
            // sum up terms
            double result = 0;
            for (int i = 0; i < count; i++)
            {
                result += zernikePolynoms[i]*coefficients[i];
            }
            // Without 'avoidLossOfPrecision' the rescale factor is one.
            return result*rescaleFactorZ + ZernikeCenter.Z;
        }

        /// <summary>
        /// Helper function to use it with <see cref="System.Windows.Point"/>.
        /// </summary>
        /// <param name="position"></param>
        /// <returns>The zernike value in z-direction at a specific sample position.</returns>
        public double CalculateZernikeValue(System.Windows.Point position)
        {
            // The z of the point is irrelevant. Only x and y enter the polynoms.
            return CalculateZernikeValue(new Point3D(position.X, position.Y, 0));
        }


        /// <summary>
        /// Calculates the actual Zernike polynoms using formulas from http://mathworld.wolfram.com
        /// </summary>
        /// <param name="dataPoint"></param>
        /// <param name="radius"></param>
        /// <param name="center"></param>
        /// <param name="expansionDegree"></param>
        /// <param name="zernikePolynoms"></param>
        /// <returns>The number of computed polynoms.</returns>
        private int CalculateZernikePolynoms(Point3D dataPoint, double radius, Point3D center,
            int expansionDegree, double[] zernikePolynoms)
        {
            // Slot 0 is written first, before any early return, so degree 0 always yields the
            // constant term and returns 1, even when polynoms are skipped.
            zernikePolynoms[0] = 1.0d;

            if (expansionDegree == 0)
            {
                return 1;
            }

            // calculate elementary terms
            double x = (dataPoint.X - center.X)/radius; // = r * cos(fi)
            double y = (dataPoint.Y - center.Y)/radius; // = r * sin(fi)
            // Each term is stored at its index minus skipFirstNPolynoms, clamped to 0. Skipped
            // terms all land in slot 0 and are overwritten by later ones. With 1 skipped, slot 0
            // ends up holding x and slot 1 holds y. The returned count is reduced by the same
            // amount.
            zernikePolynoms[Math.Max(0, 1 - skipFirstNPolynoms)] = x;
            zernikePolynoms[Math.Max(0, 2 - skipFirstNPolynoms)] = y;

            if (expansionDegree == 1)
            {
                // we are done
                return 3 - skipFirstNPolynoms;
            }
            // calculate integer powers of x and y
            double xSquared = x*x;
            double ySquared = y*y;
            // Within each degree, terms appear in this order: the purely radial term (when the
            // degree is even), then cos/sin pairs. The radial factor c is shared by each pair.
            double r2 = xSquared + ySquared; // = r^2
            double cos2 = xSquared - ySquared; // = r^2 * cos(2*fi)
            double sin2 = 2.0d*x*y; // = r^2 * sin(2*fi)
            zernikePolynoms[Math.Max(0, 3 - skipFirstNPolynoms)] = 2.0d*r2 - 1.0d;
            zernikePolynoms[Math.Max(0, 4 - skipFirstNPolynoms)] = cos2;
            zernikePolynoms[Math.Max(0, 5 - skipFirstNPolynoms)] = sin2;

            if (expansionDegree == 2)
            {
                // we are done
                return 6 - skipFirstNPolynoms;
            }
            // calculate terms of higher powers using the calculations done before
            double fourXSquared = 4.0d*xSquared;
            double fourXSquaredMinusThreeR2 = fourXSquared - 3.0d*r2;
            double fourYSquared = 4.0d*ySquared;
            double threeR2MinusFourYSquared = 3.0d*r2 - fourYSquared;
            double cos3 = x*fourXSquaredMinusThreeR2; // = r^3 * cos(3*fi)
            double sin3 = y*threeR2MinusFourYSquared; // = r^3 * sin(3*fi)
            double c = 3.0d*r2 - 2.0d;
            zernikePolynoms[Math.Max(0, 6 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 7 - skipFirstNPolynoms)] = c*y;
            zernikePolynoms[Math.Max(0, 8 - skipFirstNPolynoms)] = cos3;
            zernikePolynoms[Math.Max(0, 9 - skipFirstNPolynoms)] = sin3;

            if (expansionDegree == 3)
            {
                // we are done
                return 10 - skipFirstNPolynoms;
            }

            // calculate terms of higher powers using the calculations done before
            double r4 = r2*r2;
            double cos4 = cos2*cos2 - sin2*sin2; // = r^4 * cos(4*fi)
            double sin4 = 2.0d*sin2*cos2; // = r^4 * sin(4*fi)
            zernikePolynoms[Math.Max(0, 10 - skipFirstNPolynoms)] = 6.0d*(r4 - r2) + 1.0d;
            c = 4.0d*r2 - 3.0d;
            zernikePolynoms[Math.Max(0, 11 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 12 - skipFirstNPolynoms)] = c*sin2;
            zernikePolynoms[Math.Max(0, 13 - skipFirstNPolynoms)] = cos4;
            zernikePolynoms[Math.Max(0, 14 - skipFirstNPolynoms)] = sin4;

            if (expansionDegree == 4)
            {
                // we are done
                return 15 - skipFirstNPolynoms;
            }

            // calculate terms of higher powers using the calculations done before
            double r6 = r4*r2;
            zernikePolynoms[Math.Max(0, 15 - skipFirstNPolynoms)] = 20.0d*r6 - 30.0d*r4 + 12.0d*r2 - 1.0d;
            c = 10.0d*r4 - 12.0d*r2 + 3.0d;
            zernikePolynoms[Math.Max(0, 16 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 17 - skipFirstNPolynoms)] = c*y;
            c = 5.0d*r2 - 4.0d;
            zernikePolynoms[Math.Max(0, 18 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 19 - skipFirstNPolynoms)] = c*sin3;
            c = 15.0d*r4 - 20.0d*r2 + 6.0d;
            zernikePolynoms[Math.Max(0, 20 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 21 - skipFirstNPolynoms)] = c*sin2;
            c = 35.0d*r6 - 60.0d*r4 + 30.0d*r2 - 4.0d;
            zernikePolynoms[Math.Max(0, 22 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 23 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 5)
            {
                // we are done
                return 24 - skipFirstNPolynoms;
            }
            // calculate terms of higher powers using the calculations done before
            double cos5 = x*(fourXSquared*(fourXSquared - 5.0d*r2) + 5.0d*r4); // = r^5 * cos(5*fi)
            double sin5 = y*(fourYSquared*(fourYSquared - 5.0d*r2) + 5.0d*r4); // = r^5 * sin(5*fi)
            double r8 = r6*r2;
            double r10 = r8*r2;
            zernikePolynoms[Math.Max(0, 24 - skipFirstNPolynoms)] = 70.0d*r8 - 140.0d*r6 + 90.0d*r4 - 20.0d*r2 + 1.0d;
            zernikePolynoms[Math.Max(0, 25 - skipFirstNPolynoms)] = cos5;
            zernikePolynoms[Math.Max(0, 26 - skipFirstNPolynoms)] = sin5;
            c = 6.0d*r2 - 5.0d;
            zernikePolynoms[Math.Max(0, 27 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 28 - skipFirstNPolynoms)] = c*sin4;
            c = 21.0d*r4 - 30.0d*r2 + 10.0d;
            zernikePolynoms[Math.Max(0, 29 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 30 - skipFirstNPolynoms)] = c*sin3;
            c = 56.0d*r6 - 105.0d*r4 + 60.0d*r2 - 10.0d;
            zernikePolynoms[Math.Max(0, 31 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 32 - skipFirstNPolynoms)] = c*sin2;
            c = 126.0d*r8 - 280.0d*r6 + 210.0d*r4 - 60.0d*r2 + 5.0d;
            zernikePolynoms[Math.Max(0, 33 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 34 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 6)
            {
                // we are done
                return 35 - skipFirstNPolynoms;
            }

            // calculate terms of higher powers using the calculations done before
            zernikePolynoms[Math.Max(0, 35 - skipFirstNPolynoms)] = 252.0d*r10 - 630.0d*r8 + 560.0d*r6 - 210.0d*r4 + 30.0d*r2 - 1.0d;
            double cos6 = cos3*cos3 - sin3*sin3; // = r^6 * cos(6*fi)
            double sin6 = 2.0d*cos3*sin3; // = r^6 * sin(6*fi)
            double r12 = r10*r2;
            zernikePolynoms[Math.Max(0, 36 - skipFirstNPolynoms)] = cos6;
            zernikePolynoms[Math.Max(0, 37 - skipFirstNPolynoms)] = sin6;
            c = 7.0d*r2 - 6.0d;
            zernikePolynoms[Math.Max(0, 38 - skipFirstNPolynoms)] = c*cos5;
            zernikePolynoms[Math.Max(0, 39 - skipFirstNPolynoms)] = c*sin5;
            c = 28.0d*r4 - 42.0d*r2 + 15.0d;
            zernikePolynoms[Math.Max(0, 40 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 41 - skipFirstNPolynoms)] = c*sin4;
            c = 84.0d*r6 - 168.0d*r4 + 105.0d*r2 - 20.0d;
            zernikePolynoms[Math.Max(0, 42 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 43 - skipFirstNPolynoms)] = c*sin3;
            c = 210.0d*r8 - 504.0d*r6 + 420.0d*r4 - 140.0d*r2 + 15.0d;
            zernikePolynoms[Math.Max(0, 44 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 45 - skipFirstNPolynoms)] = c*sin2;
            c = 462.0d*r10 - 1260.0d*r8 + 1260.0d*r6 - 560.0d*r4 + 105.0d*r2 - 6.0d;
            zernikePolynoms[Math.Max(0, 46 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 47 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 7)
            {
                // we are done
                return 48 - skipFirstNPolynoms;
            }

            zernikePolynoms[Math.Max(0, 48 - skipFirstNPolynoms)] = 924.0d*r12 - 2772.0d*r10 + 3150.0d*r8 - 1680.0d*r6 + 420.0d*r4 - 42.0d*r2 + 1.0d;
            double r14 = r12*r2;
            double r16 = r14*r2;
            double r18 = r16*r2;
            double r20 = r18*r2;
            // The angular terms for 7 to 10 are derived from lower ones: cos8/sin8 from the 4-fold
            // terms by the double-angle rule, and cos10/sin10 from the 5-fold ones.
            double cos7 = x*(fourXSquared*(fourXSquared*(fourXSquared - 7.0d*r2) + 14.0d*r4) - 7.0d*r6);
            double sin7 = -y*(fourYSquared*(fourYSquared*(fourYSquared - 7.0d*r2) + 14.0d*r4) - 7.0d*r6);
            double cos8 = cos4*cos4 - sin4*sin4;
            double sin8 = 2.0d*cos4*sin4;
            double cos9 = cos3*(fourXSquared*fourXSquaredMinusThreeR2*fourXSquaredMinusThreeR2 - 3.0d*r6);
            double sin9 = -sin3*(fourYSquared*threeR2MinusFourYSquared*threeR2MinusFourYSquared - 3.0d*r6);
            double cos10 = cos5*cos5 - sin5*sin5;
            double sin10 = 2.0d*cos5*sin5;
            zernikePolynoms[Math.Max(0, 49 - skipFirstNPolynoms)] = cos7;
            zernikePolynoms[Math.Max(0, 50 - skipFirstNPolynoms)] = sin7;
            c = 8.0d*r2 - 7.0d;
            zernikePolynoms[Math.Max(0, 51 - skipFirstNPolynoms)] = c*cos6;
            zernikePolynoms[Math.Max(0, 52 - skipFirstNPolynoms)] = c*sin6;
            c = 36.0d*r4 - 56.0d*r2 + 21.0d;
            zernikePolynoms[Math.Max(0, 53 - skipFirstNPolynoms)] = c*cos5;
            zernikePolynoms[Math.Max(0, 54 - skipFirstNPolynoms)] = c*sin5;
            c = 120.0d*r6 - 252.0d*r4 + 168.0d*r2 - 35.0d;
            zernikePolynoms[Math.Max(0, 55 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 56 - skipFirstNPolynoms)] = c*sin4;
            c = 330.0d*r8 - 840.0d*r6 + 756.0d*r4 - 280.0d*r2 + 35.0d;
            zernikePolynoms[Math.Max(0, 57 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 58 - skipFirstNPolynoms)] = c*sin3;
            c = 792.0d*r10 - 2310.0d*r8 + 2520.0d*r6 - 1260.0d*r4 + 280.0d*r2 - 21.0d;
            zernikePolynoms[Math.Max(0, 59 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 60 - skipFirstNPolynoms)] = c*sin2;
            c = 1716.0d*r12 - 5544.0d*r10 + 6930.0d*r8 - 4200.0d*r6 + 1260.0d*r4 - 168.0d*r2 + 7.0d;
            zernikePolynoms[Math.Max(0, 61 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 62 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 8)
            {
                // we are done
                return 63 - skipFirstNPolynoms;
            }

            zernikePolynoms[Math.Max(0, 63 - skipFirstNPolynoms)] = 3432.0d*r14 - 12012.0d*r12 + 16632.0d*r10 - 11550.0d*r8 + 4200.0d*r6 - 756.0d*r4 + 56.0d*r2 - 1.0d;
            zernikePolynoms[Math.Max(0, 64 - skipFirstNPolynoms)] = cos8;
            zernikePolynoms[Math.Max(0, 65 - skipFirstNPolynoms)] = sin8;
            c = 9.0d*r2 - 8.0d;
            zernikePolynoms[Math.Max(0, 66 - skipFirstNPolynoms)] = c*cos7;
            zernikePolynoms[Math.Max(0, 67 - skipFirstNPolynoms)] = c*sin7;
            c = (3.0d*r2 - 2.0d)*(15.0d*r2 - 14.0d);
            zernikePolynoms[Math.Max(0, 68 - skipFirstNPolynoms)] = c*cos6;
            zernikePolynoms[Math.Max(0, 69 - skipFirstNPolynoms)] = c*sin6;
            c = 165.0d*r6 - 360.0d*r4 + 252.0d*r2 - 56.0d;
            zernikePolynoms[Math.Max(0, 70 - skipFirstNPolynoms)] = c*cos5;
            zernikePolynoms[Math.Max(0, 71 - skipFirstNPolynoms)] = c*sin5;
            c = 495.0d*r8 - 1320.0d*r6 + 1260.0d*r4 - 504.0d*r2 + 70.0d;
            zernikePolynoms[Math.Max(0, 72 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 73 - skipFirstNPolynoms)] = c*sin4;
            c = 1287.0d*r10 - 3960.0d*r8 + 4620.0d*r6 - 2520.0d*r4 + 630.0d*r2 - 56.0d;
            zernikePolynoms[Math.Max(0, 74 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 75 - skipFirstNPolynoms)] = c*sin3;
            c = 3003.0d*r12 - 10296.0d*r10 + 13860.0d*r8 - 9240.0d*r6 + 3150.0d*r4 - 504.0d*r2 + 28.0d;
            zernikePolynoms[Math.Max(0, 76 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 77 - skipFirstNPolynoms)] = c*sin2;
            c = 6435.0d*r14 - 24024.0d*r12 + 36036.0d*r10 - 27720.0d*r8 + 11550.0d*r6 - 2520.0d*r4 + 252.0d*r2 - 8.0d;
            zernikePolynoms[Math.Max(0, 78 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 79 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 9)
            {
                // we are done
                return 80 - skipFirstNPolynoms;
            }

            zernikePolynoms[Math.Max(0, 80 - skipFirstNPolynoms)] = 12870.0d*r16 - 51480.0d*r14 + 84084.0d*r12 - 72072.0d*r10 + 34650.0d*r8 - 9240.0d*r6 + 1260.0d*r4 - 72.0d*r2 + 1.0d;
            zernikePolynoms[Math.Max(0, 81 - skipFirstNPolynoms)] = cos9;
            zernikePolynoms[Math.Max(0, 82 - skipFirstNPolynoms)] = sin9;
            c = 10.0d*r2 - 9.0d;
            zernikePolynoms[Math.Max(0, 83 - skipFirstNPolynoms)] = c*cos8;
            zernikePolynoms[Math.Max(0, 84 - skipFirstNPolynoms)] = c*sin8;
            c = 55.0d*r4 - 90.0d*r2 + 36.0d;
            zernikePolynoms[Math.Max(0, 85 - skipFirstNPolynoms)] = c*cos7;
            zernikePolynoms[Math.Max(0, 86 - skipFirstNPolynoms)] = c*sin7;
            c = 220.0d*r6 - 495.0d*r4 + 360.0d*r2 - 84.0d;
            zernikePolynoms[Math.Max(0, 87 - skipFirstNPolynoms)] = c*cos6;
            zernikePolynoms[Math.Max(0, 88 - skipFirstNPolynoms)] = c*sin6;
            c = 715.0d*r8 - 1980.0d*r6 + 1980.0d*r4 - 840.0d*r2 + 126.0d;
            zernikePolynoms[Math.Max(0, 89 - skipFirstNPolynoms)] = c*cos5;
            zernikePolynoms[Math.Max(0, 90 - skipFirstNPolynoms)] = c*sin5;
            c = 2002.0d*r10 - 6435.0d*r8 + 7920.0d*r6 - 4620.0d*r4 + 1260.0d*r2 - 126.0d;
            zernikePolynoms[Math.Max(0, 91 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 92 - skipFirstNPolynoms)] = c*sin4;
            c = 5005.0d*r12 - 18018.0d*r10 + 25740.0d*r8 - 18480.0d*r6 + 6930.0d*r4 - 1260.0d*r2 + 84.0d;
            zernikePolynoms[Math.Max(0, 93 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 94 - skipFirstNPolynoms)] = c*sin3;
            c = 11440.0d*r14 - 45045.0d*r12 + 72072.0d*r10 - 60060.0d*r8 + 27720.0d*r6 - 6930.0d*r4 + 840.0d*r2 - 36.0d;
            zernikePolynoms[Math.Max(0, 95 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 96 - skipFirstNPolynoms)] = c*sin2;
            c = 24310.0d*r16 - 102960.0d*r14 + 180180.0d*r12 - 168168.0d*r10 + 90090.0d*r8 - 27720.0d*r6 + 4620.0d*r4 - 360.0d*r2 + 9.0d;
            zernikePolynoms[Math.Max(0, 97 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 98 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 10)
            {
                // we are done
                return 99 - skipFirstNPolynoms;
            }

            zernikePolynoms[Math.Max(0, 99 - skipFirstNPolynoms)] = (2.0d*r2 - 1.0d)*(24310.0d*r16 - 97240.0d*r14 + 157300.0d*r12 - 131560.0d*r10 + 60346.0d*r8 - 14872.0d*r6 + 1804.0d*r4 - 88.0d*r2 + 1.0d);
            zernikePolynoms[Math.Max(0, 100 - skipFirstNPolynoms)] = cos10;
            zernikePolynoms[Math.Max(0, 101 - skipFirstNPolynoms)] = sin10;
            c = 11.0d*r2 - 10.0d;
            zernikePolynoms[Math.Max(0, 102 - skipFirstNPolynoms)] = c*cos9;
            zernikePolynoms[Math.Max(0, 103 - skipFirstNPolynoms)] = c*sin9;
            c = 66.0d*r4 - 110.0d*r2 + 45.0d;
            zernikePolynoms[Math.Max(0, 104 - skipFirstNPolynoms)] = c*cos8;
            zernikePolynoms[Math.Max(0, 105 - skipFirstNPolynoms)] = c*sin8;
            c = 286.0d*r6 - 660.0d*r4 + 495.0d*r2 - 120.0d;
            zernikePolynoms[Math.Max(0, 106 - skipFirstNPolynoms)] = c*cos7;
            zernikePolynoms[Math.Max(0, 107 - skipFirstNPolynoms)] = c*sin7;
            c = 1001.0d*r8 - 2860.0d*r6 + 2970.0d*r4 - 1320.0d*r2 + 210.0d;
            zernikePolynoms[Math.Max(0, 108 - skipFirstNPolynoms)] = c*cos6;
            zernikePolynoms[Math.Max(0, 109 - skipFirstNPolynoms)] = c*sin6;
            c = 3003.0d*r10 - 10010.0d*r8 + 12870.0d*r6 - 7920.0d*r4 + 2310.0d*r2 - 252.0d;
            zernikePolynoms[Math.Max(0, 110 - skipFirstNPolynoms)] = c*cos5;
            zernikePolynoms[Math.Max(0, 111 - skipFirstNPolynoms)] = c*sin5;
            c = 8008.0d*r12 - 30030.0d*r10 + 45045.0d*r8 - 34320.0d*r6 + 13860.0d*r4 - 2772.0d*r2 + 210.0d;
            zernikePolynoms[Math.Max(0, 112 - skipFirstNPolynoms)] = c*cos4;
            zernikePolynoms[Math.Max(0, 113 - skipFirstNPolynoms)] = c*sin4;
            c = 19448.0d*r14 - 80080.0d*r12 + 135135.0d*r10 - 120120.0d*r8 + 60060.0d*r6 - 16632.0d*r4 + 2310.0d*r2 - 120.0d;
            zernikePolynoms[Math.Max(0, 114 - skipFirstNPolynoms)] = c*cos3;
            zernikePolynoms[Math.Max(0, 115 - skipFirstNPolynoms)] = c*sin3;
            c = 43758.0d*r16 - 194480.0d*r14 + 360360.0d*r12 - 360360.0d*r10 + 210210.0d*r8 - 72072.0d*r6 + 13860.0d*r4 - 1320.0d*r2 + 45.0d;
            zernikePolynoms[Math.Max(0, 116 - skipFirstNPolynoms)] = c*cos2;
            zernikePolynoms[Math.Max(0, 117 - skipFirstNPolynoms)] = c*sin2;
            c = 92378.0d*r18 - 437580.0d*r16 + 875160.0d*r14 - 960960.0d*r12 + 630630.0d*r10 - 252252.0d*r8 + 60060.0d*r6 - 7920.0d*r4 + 495.0d*r2 - 10.0d;
            zernikePolynoms[Math.Max(0, 118 - skipFirstNPolynoms)] = c*x;
            zernikePolynoms[Math.Max(0, 119 - skipFirstNPolynoms)] = c*y;

            if (expansionDegree == 11)
            {
                // we are done
                return 120 - skipFirstNPolynoms;
            }

            zernikePolynoms[Math.Max(0, 120 - skipFirstNPolynoms)] = 184756.0d*r20 - 923780.0d*r18 + 1969110.0d*r16 - 2333760.0d*r14 + 1681680.0d*r12 - 756756.0d*r10 + 210210.0d*r8 - 34320.0d*r6 + 2970.0d*r4 - 110.0d*r2 + 1.0d;

            // we are done
            return 121 - skipFirstNPolynoms;
        }

        /// <summary>
        /// This method does the multithreaded calculation of the Zernike input matrix.
        /// </summary>
        /// <param name="obj"></param>
        private void ComputeZernikeMatrixPart(Object obj)
        {
            // State arrives through the pool's object parameter. Radius, center, degree and
            // rescale factor are read from the instance fields, which must stay unchanged until
            // every handle is signalled.
            ZernikeComputationData results = obj as ZernikeComputationData;
            if (results == null)
            {
                // this means logical erroe because ZernikeComputationData is a 
                // private class of ZernikeFit
                return;
            }
            try
            {
                // unpack given results object
                Point3D[] dataPoints = results.DataPoints;
                int numberOfPolynoms = results.NumberOfPolynoms;
                int startIndex = results.StartIndex;
                int stopIndex = results.StopIndex;
                VectorND vectorA = results.VectorA;
                MatrixND zernikeSchur = results.ZernikeMatrix;
                // temp structures
                double[] zernikePolynoms = new double[121];
                // computation loop
                for (int i = startIndex; i < stopIndex; i++)
                {
                    CalculateZernikePolynoms(dataPoints[i], zernikeRadius, zernikeCenter, expansionDegree,
                        zernikePolynoms);

                    for (int j = 0; j < numberOfPolynoms; j++)
                    {
                        // The Z component needs rescaling because of the error many users may receive:
                        // Data points are not linear independent 
                        vectorA[j] += zernikePolynoms[j]*((dataPoints[i].Z - zernikeCenter.Z)/rescaleFactorZ);

                        for (int k = j; k < numberOfPolynoms; k++)
                        {
                            zernikeSchur[j, k] += zernikePolynoms[j]*zernikePolynoms[k];
                        }
                    }
                }
            }
            finally
            {
                // make sure waitHandle is set even on exception
                if (results.WaitHandle != null)
                {
                    // Setting the handle in finally means a failing worker still releases the
                    // caller's wait on all handles.
                    results.WaitHandle.Set();
                }
            }
        }

        #region Nested type: ZernikeComputationData

        /// <summary>
        /// One chunk of work for a pool thread: the point index range, the shared read-only point
        /// array, and the private sums owned by that worker until its handle is set.
        /// </summary>
        private class ZernikeComputationData
        {
            public int StartIndex { get; set; }
            public int StopIndex { get; set; }
            public VectorND VectorA { get; set; }
            public MatrixND ZernikeMatrix { get; set; }
            public ManualResetEvent WaitHandle { get; set; }

            public int NumberOfPolynoms { get; set; }
            public Point3D[] DataPoints { get; set; }
        }

        #endregion

    }
}
