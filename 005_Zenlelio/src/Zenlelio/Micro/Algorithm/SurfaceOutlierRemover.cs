/*
 * Removes outliers from 3D points by fitting Zernike expansions of rising degree. Points are
 * discarded when their residual, divided by the residuals' standard deviation, reaches the
 * threshold. For each degree from 0 to OutlierExpansionDegree, the fit and cull run up to
 * OutlierRepeating times, and each pass fits only the points the previous pass kept. The inner
 * loop stops early when no point would be removed or when fewer than three points would survive.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Algorithm to remove outliers from a ZernikeFit. 
    /// Starts with a low TermOrder (0 or 1) and removes outliers. 
    /// Then increase TermOrder and remove again. This is repeated until TermOrder is 
    /// too high.
    /// </summary>
    public class SurfaceOutlierRemover
    {
        private int outlierExpansionDegree;
        private int outlierRepeating;
        private double outlierThresholdSigma;

        /// <summary>
        /// Defaults cover degrees 0 and 1 with two passes each, so at most four fits, using a 2.75
        /// sigma cutoff.
        /// </summary>
        public SurfaceOutlierRemover()
        {
            OutlierExpansionDegree = 1;
            OutlierThresholdSigma = 2.75;
            OutlierRepeating = 2;
        }

        public int OutlierExpansionDegree
        {
            get { return outlierExpansionDegree; }
            set { outlierExpansionDegree = value; }
        }

        public double OutlierThresholdSigma
        {
            get { return outlierThresholdSigma; }
            set { outlierThresholdSigma = value; }
        }

        public int OutlierRepeating
        {
            get { return outlierRepeating; }
            set { outlierRepeating = value; }
        }

        public Point3D[] RemoveOutliers(Point3D[] dataPoints)
        {
            if (dataPoints == null || dataPoints.GetLength(0) <= 0)
            {
                throw new ArgumentException("No data points are available.");
            }

            if (outlierThresholdSigma <= 0)
            {
                throw new ArgumentException("outlierThresholdSigma is <= 0. This does not make sense.");
            }

            if (outlierRepeating <= 0)
            {
                throw new ArgumentException("OutlierRepeating is <= 0. This does not make sense.");
            }

            if (outlierExpansionDegree < 0 || outlierExpansionDegree > 11)
            {
                throw new ArgumentException("Currently the Zernike calculation is only possible up to order 11.");
            }

            // Two or fewer points are returned unchanged, without any fit.
            if(dataPoints.GetLength(0) <= 2)
            {
                return dataPoints;
            }

            ZernikeFit curvatureZernikeFit = new ZernikeFit();
            var retValue = dataPoints;

            // Sized for the input and reused as the point set shrinks; in each pass only the first
            // nPoints entries are valid.
            double[] dist = new double[dataPoints.GetLength(0)];
            for (int zernikeExpansionDegree = 0; zernikeExpansionDegree <= outlierExpansionDegree; zernikeExpansionDegree++)
            {
                for (int repeat = 0; repeat < outlierRepeating; repeat++)
                {
                    curvatureZernikeFit.AutomaticExpansionDegreeReduction = true;
                    curvatureZernikeFit.CalculateZernikeFit(zernikeExpansionDegree, retValue); 

                    double sum = 0;
                    double sumSq = 0;
                    int nPoints = retValue.GetLength(0);
                    for (int i = 0; i < nPoints; i++)
                    {
                        // The residual is the fitted value at the point minus its measured Z.
                        dist[i] = curvatureZernikeFit.CalculateZernikeValue(retValue[i]) - retValue[i].Z;
                        sum += dist[i];
                        sumSq += dist[i] * dist[i];
                    }

                    // Sample standard deviation from the running sums, clamped at zero against
                    // rounding. Residuals 1, -1, 0 give (2 - 0) / 2 = 1, so stddev is 1.
                    double stddev = Math.Sqrt(Math.Max(0, (sumSq - sum * sum / nPoints) / (nPoints - 1)));
                    int nonOutlierCount = 0;
                    for (int i = 0; i < nPoints; i++)
                    {
                        // Residuals are not centred before scaling, so the test measures distance
                        // from zero in units of stddev. When all residuals are equal, stddev is 0
                        // and every ratio becomes NaN or infinity. Then no point passes, and the
                        // fewer-than-three check ends the passes.
                        dist[i] = Math.Abs(dist[i] / stddev);
                        if (dist[i] < outlierThresholdSigma)
                        {
                            ++nonOutlierCount;
                        }
                    }

                    if (nonOutlierCount == nPoints)
                    {
                        break; // no outliers!
                    }

                    // Keeps the previous set rather than shrinking it below three points.
                    if (nonOutlierCount < 3)
                    {
                        break; // something went wrong? 
                    }

                    Point3D[] newArr = new Point3D[nonOutlierCount];
                    // The second scan copies the survivors in input order, using the same test as
                    // the count above.
                    for (int i = 0, j = 0; i < nPoints; i++)
                    {
                        if (dist[i] < outlierThresholdSigma)
                        {
                            newArr[j++] = retValue[i];
                        }
                    }
                    
                    retValue = newArr;
                }

                if (retValue.GetLength(0) < 3)
                {
                    break; // Expansion degree was too high, last time. 
                }
            }

            return retValue;
        }
    }
}
