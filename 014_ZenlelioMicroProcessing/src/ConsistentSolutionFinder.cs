/*
 * Stores the overlap manager and a percent confidence threshold through Initialize, which must run
 * before a derived GetSolution or EliminateOutliers reads them. EliminateOutliers sorts each
 * overlap's angle into one of four direction bins set by the tile diagonal. It averages the
 * translations of a top-ranked sample per axis and writes that average over the translation of
 * every overlap below the threshold. The edit is made in place on each overlap's Matrix, so a
 * solver that runs afterwards reads the replaced shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using System.Diagnostics;

namespace Zenlelio.Micro.Processing
{
    internal abstract class ConsistentSolutionFinder
    {
        private TransformationTileOverlapManager transformationTileOverlapManager;
        /// <summary>
        /// Given in percent: every comparison divides it by 100, so 70 accepts overlaps whose
        /// Confidence is at least 0.7.
        /// </summary>
        private double confidenceThreshold;
        protected static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ConsistentSolutionFinder));

        public abstract Dictionary<SubsetBounds, SubsetBounds> GetSolution();

        /// <summary>
        /// Until this runs the manager is null and the threshold zero.
        /// </summary>
        public void Initialize(TransformationTileOverlapManager transformationTileOverlapManager, double confidenceThreshold)
        {
            this.transformationTileOverlapManager = transformationTileOverlapManager;
            this.confidenceThreshold = confidenceThreshold;
        }

        public TransformationTileOverlapManager TransformationTileOverlapManager
        {
            get { return transformationTileOverlapManager; }
        }

        public double ConfidenceThreshold
        {
            get{ return confidenceThreshold; }
        }

        private bool SigmaCheck2d(double sigmaToBeFulfilled, Vector mean, Vector sigma, Vector vector)
        {
            return IpMath.Compare(vector[0], mean[0], mean[0] + sigmaToBeFulfilled * sigma[0]) 
                && IpMath.Compare(vector[1], mean[1], mean[1] + sigmaToBeFulfilled * sigma[1]);
        }

        /// <summary>
        /// Angle in degrees between the tile's horizontal edge and its diagonal: 1000 by 1000 gives
        /// 45, and 2000 wide by 1000 high gives about 26.57.
        /// </summary>
        private static double GetDiagonalAngle(int sizeY, int sizeX)
        {
            return 360d / (2 * Math.PI) * Math.Atan((float)sizeY / sizeX); 
        }

        /// <summary>
        /// The bins center on 0 and 180 degrees with half-width diagonalAngle, and on 90 and 270
        /// with half-width 90 minus diagonalAngle, so for 2000 by 1000 tiles they span ±26.57 and
        /// ±63.43 and meet at the diagonals. An angle exactly on a boundary falls into none of
        /// them.
        /// </summary>
        private static bool IsInverseVerticalTile(double ang, double diagonalAngle)
        {
            return Math.Abs(ang) < diagonalAngle || Math.Abs(ang - 360) < diagonalAngle;
        }

        private static bool IsVerticalTile(double ang, double diagonalAngle)
        {
            return Math.Abs(ang - 180) < diagonalAngle;
        }

        private static bool IsInverseHorizontalTile(double ang, double diagonalAngle)
        {
            return Math.Abs(ang - 90) < 90 - diagonalAngle;
        }

        private static bool IsHorizontalTile(double ang, double diagonalAngle)
        {
            return Math.Abs(ang - 270) < 90 - diagonalAngle;
        }

        /// <summary>
        /// Per-component sample standard deviation: squared deviations are summed and divided by
        /// count minus one. For two vectors that divisor is one anyway, and an empty or
        /// single-element list yields (0, 0).
        /// </summary>
        private static Vector SigmaOfVectors(List<Vector> shifts)
        {
            // calc sigmaX and sigmaY
            Vector meanShifts = MeanOfVectors(shifts);
            Vector sigmaShifts = new Vector(2);
            foreach (Vector v in shifts)
            {
                sigmaShifts += (v - meanShifts) * (v - meanShifts);
            }
            if (shifts.Count > 2)
            {
                sigmaShifts *= 1d / (float)(shifts.Count - 1);
            }
            sigmaShifts[0] = Math.Sqrt(sigmaShifts[0]);
            sigmaShifts[1] = Math.Sqrt(sigmaShifts[1]);
            return sigmaShifts;
        }

        /// <summary>
        /// An empty list returns the zero vector, because the division is skipped for fewer than
        /// two vectors.
        /// </summary>
        private static Vector MeanOfVectors(List<Vector> shifts)
        {
            Vector meanShifts = new Vector(2);
            foreach (Vector v in shifts)
            {
                meanShifts += v;
            }
            if (shifts.Count > 1)
            {
                meanShifts /= (float)shifts.Count;
            }
            return meanShifts;
        }

        public virtual void EliminateOutliers()
        {
            List<Vector> xShifts = new List<Vector>();
            List<Vector> yShifts = new List<Vector>();
            // sort overlaps
            List<Overlap> sortedOverlaps = new List<Overlap>(transformationTileOverlapManager.Overlaps);
            sortedOverlaps.Sort(new InverseOverlapConfidenceComparer());
            // Tiles[0] sets the size used to bin every overlap, so at least one tile is required
            // and all tiles are binned by its shape.
            double diagonalAngle = GetDiagonalAngle(TransformationTileOverlapManager.Tiles[0].Subblock.Bounds.SizeY, TransformationTileOverlapManager.Tiles[0].Subblock.Bounds.SizeX);
            double ang;
            // Samples the first 20 percent of the ranked overlaps by integer division (12 give 2,
            // 4 give 0) and continues until both axes have a sample or the list runs out. An
            // overlap on a bin boundary uses up an index without adding a sample.
            for (int i = 0; i < (sortedOverlaps.Count * 20 / 100) || xShifts.Count < 1 || yShifts.Count < 1; i++)
            {
                if (i >= sortedOverlaps.Count)
                {
                    break;
                }
                Overlap item = sortedOverlaps[i];
                Vector v = new Vector(2);
                // Column 3 of the overlap matrix holds its translation, which serves as the shift.
                v[0] = item.Matrix[0, 3];
                v[1] = item.Matrix[1, 3];
                ang = item.Angle;
                if (IsHorizontalTile(ang, diagonalAngle))
                {
                    xShifts.Add(v);
                }
                else if (IsInverseHorizontalTile(ang, diagonalAngle))
                {
                    // Inverse-direction shifts are negated so both directions of an axis share one
                    // mean.
                    xShifts.Add(-1 * v);
                }
                else if (IsVerticalTile(ang, diagonalAngle))
                {
                    yShifts.Add(v);
                }
                else if (IsInverseVerticalTile(ang, diagonalAngle))
                {
                    yShifts.Add(-1 * v);
                }
            }
            // now calc sigma and mean values for x and y shifts
            Vector xMeanShifts = new Vector(2);
            Vector yMeanShifts = new Vector(2);
            Vector xSigmaShifts = new Vector(2);
            Vector ySigmaShifts = new Vector(2);
            yMeanShifts = MeanOfVectors(yShifts);
            ySigmaShifts = SigmaOfVectors(yShifts);
            xMeanShifts = MeanOfVectors(xShifts);
            xSigmaShifts = SigmaOfVectors(xShifts);
            // Every overlap below the threshold, sampled or not, gets its bin's mean, negated for
            // inverse bins. If an axis collected no sample, its mean is zero and those shifts
            // become (0, 0).
            foreach (Overlap ov in transformationTileOverlapManager.Overlaps)
            {
                if (ov.Confidence >= ConfidenceThreshold / 100)
                {
                   continue;
                }
                Vector v = new Vector(2);
                v[0] = ov.Matrix[0, 3];
                v[1] = ov.Matrix[1, 3];
                ang = ov.Angle;
                if (IsHorizontalTile(ang, diagonalAngle))
                {
                    ov.Matrix[0, 3] = xMeanShifts[0];
                    ov.Matrix[1, 3] = xMeanShifts[1];
                    log.Debug("Overlap_" + ov.Id + ": changed shift to " + ov.Matrix[0, 3] + ", " + ov.Matrix[1, 3]);
                }
                else if (IsInverseHorizontalTile(ang, diagonalAngle))
                {
                    ov.Matrix[0, 3] = -xMeanShifts[0];
                    ov.Matrix[1, 3] = -xMeanShifts[1];
                    log.Debug("Overlap_" + ov.Id + ": changed shift to " + ov.Matrix[0, 3] + ", " + ov.Matrix[1, 3]);
                }
                else if (IsVerticalTile(ang, diagonalAngle))
                {
                    ov.Matrix[0, 3] = yMeanShifts[0];
                    ov.Matrix[1, 3] = yMeanShifts[1];
                    log.Debug("Overlap_" + ov.Id + ": changed shift to " + ov.Matrix[0, 3] + ", " + ov.Matrix[1, 3]);
                }
                else if (IsInverseVerticalTile(ang, diagonalAngle))
                {
                    ov.Matrix[0, 3] = -yMeanShifts[0];
                    ov.Matrix[1, 3] = -yMeanShifts[1];
                    log.Debug("Overlap_" + ov.Id + ": changed shift to " + ov.Matrix[0, 3] + ", " + ov.Matrix[1, 3]);
                }
            }
        }
    }
}
