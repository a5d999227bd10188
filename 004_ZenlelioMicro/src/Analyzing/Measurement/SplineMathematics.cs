/*
 * Turns sampled points into cubic Bezier control points for a smooth open or closed curve, and
 * measures how far a point lies from one cubic segment. Both spline builders set up a banded
 * linear system for auxiliary points D, one per input point. They solve it for X with a fresh
 * in-place factorization, then for Y reusing that factorization, and place two inner control
 * points at one and two thirds of the way between neighbouring D values. The distance routine
 * writes the condition for a nearest point as a fifth-degree polynomial and gets its roots from
 * FindRootsOfPolynom, which drives MuellerIteration with CalculateValueOfPolynom and the quadratic
 * step helper; it then compares the curve points found with the two ends. Failures travel as
 * integer error codes and end as a null array, and no state is kept between calls.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// This class provides functions for the calculation of Bernstein-Bezier splines.
    /// </summary>
    internal class SplineMathematics
    {
        /// <summary>
        /// Result codes of the solvers and the root finder. Callers test only for MATH_ERROR_OK, so
        /// any other value counts as failure; the shown code produces INVALID_PARAMETER,
        /// NO_DECOMPOSITION and TOO_MUCH_ITERATIONS.
        /// </summary>
        private const int MATH_ERROR_OK = 0;
        private const int MATH_ERROR_INVALID_PARAMETER = 1;
        private const int MATH_ERROR_LOW_ON_MEMORY = 2;
        private const int MATH_ERROR_NO_DECOMPOSITION = 5;
        private const int MATH_ERROR_TOO_MUCH_ITERATIONS = 6;

        /// <summary>
        /// EPSILON is the smallest pivot the solvers accept and the relative step size that ends a
        /// root search. EPSQUAD, which equals EPSILON squared, is the level below which a
        /// polynomial value or coefficient counts as zero. EPSROOT, the square root of EPSILON,
        /// decides whether a root's imaginary part is large enough to treat it as complex.
        /// </summary>
        private const double EPSILON = 2.220446049250313e-16;
        private const double EPSQUAD = 4.930380657631324e-32;
        private const double EPSROOT = 1.490116119384766e-08;

        /// <summary>
        /// Cap on Mueller steps spent on any single root; exceeding it aborts the whole root search
        /// with MATH_ERROR_TOO_MUCH_ITERATIONS.
        /// </summary>
        private const int ITERMAX = 500;

        /// <summary>
        /// Calculates the smoothest open Bezier spline for n points with equidistant parametrisation.
        /// </summary>
        /// <param name="slNumberPoints">The count of points.</param>
        /// <param name="pPoints">The points of the spline.</param>
        /// <returns>3 n - 2 control points for the Bezier spline. These are repetitions of the original points and control points.
        /// The control points are arranged like the arguments for System.Windows.Media.PathGeometry.CreateFromDefinition(StreamGeometry, ...)
        /// Therefore point indices 1, 4, 7,... are original points and 3k-1 and 3k controling points for the segement k and k+1.
        /// The points are in the buffer prdblKnots = [(x_0,y_0),...(x_n-1,y_n-1)].
        /// </returns>
        public System.Windows.Point[] MakeOpenBezierArrayEquidistantParameterized(int slNumberPoints,
            System.Windows.Point[] pPoints)
        {
            // Interior equations read 3 D(i-1) + 12 D(i) + 3 D(i+1) = 18 P(i), that is D(i-1) + 4
            // D(i) + D(i+1) = 6 P(i). The end equations are 2 D(0) + D(1) = 3 P(0) and D(n-2) + 2
            // D(n-1) = 3 P(n-1). At least two points are needed: with one, TriagonalElimination
            // rejects the dimension and null is returned.
            double[] pdblVectorX = new double[slNumberPoints];
            double[] pdblVectorY = new double[slNumberPoints];
            // Band storage indexed by equation: row 0 holds the sub-diagonal, row 1 the diagonal
            // and row 2 the super-diagonal entry of that equation. The solver overwrites rows 0
            // and 1 with its factors, so the matrix is only valid for this one pair of solves.
            double[,] ppdblMatrix = new double[3, slNumberPoints];
            System.Windows.Point[] pBezierKnots = new System.Windows.Point[3 * slNumberPoints - 2];

            for (int index = 0; index < slNumberPoints; index++)
            {
                pdblVectorX[index] = pPoints[index].X;
                pdblVectorY[index] = pPoints[index].Y;
            }

            // Column 0 gets a 3 here too, but it is reset to 0 below, because the first equation
            // has no left neighbour.
            for (int index = 0; index < slNumberPoints - 1; index++)
                ppdblMatrix[0, index] = 3;

            for (int index = 0; index < slNumberPoints - 2; index++)
                ppdblMatrix[1, index + 1] = 12;

            // Each interior super-diagonal copies the 3 just written to row 0, so interior rows
            // are symmetric 3, 12, 3.
            for (int index = 0; index < slNumberPoints - 2; index++)
                ppdblMatrix[2, index + 1] = ppdblMatrix[0, index];

            // The end rows override the interior pattern with 2, 1 and 1, 2; these settings must
            // come after the loops, which also touch columns 0 and n-1.
            ppdblMatrix[0, 0] = 0;
            ppdblMatrix[1, 0] = 2;
            ppdblMatrix[2, 0] = 1;
            ppdblMatrix[0, slNumberPoints - 1] = 1;
            ppdblMatrix[1, slNumberPoints - 1] = 2;
            ppdblMatrix[2, slNumberPoints - 1] = 0;

            // Right-hand sides are scaled to match the rows: 18 for interior equations, 3 for the
            // two end equations.
            for (int index = 0; index < slNumberPoints - 2; index++)
            {
                pdblVectorX[index + 1] *= 18;
                pdblVectorY[index + 1] *= 18;
            }

            pdblVectorX[0] *= 3;
            pdblVectorY[0] *= 3;
            pdblVectorX[slNumberPoints - 1] *= 3;
            pdblVectorY[slNumberPoints - 1] *= 3;

            // The X call must come first because only it factors the matrix (boFirstCall true);
            // the Y call reuses those factors. If the X solve fails, && skips the Y solve and the
            // method returns null.
            if (TriagonalElimination(slNumberPoints, ppdblMatrix, pdblVectorX, true) == MATH_ERROR_OK &&
                TriagonalElimination(slNumberPoints, ppdblMatrix, pdblVectorY, false) == MATH_ERROR_OK)
            {
                // Input points land at indices 0, 3, 6, …, so segment i runs from index 3i to
                // index 3i+3.
                for (int index = 0; index < slNumberPoints; index++)
                {
                    pBezierKnots[3 * index].X = pPoints[index].X;
                    pBezierKnots[3 * index].Y = pPoints[index].Y;
                }

                // Inner control points sit one third and two thirds of the way from D(i) to
                // D(i+1). Example with two points, X = 0 and 3: the solver returns D = −3, 6,
                // giving (6−6)/3 = 0 and (12−3)/3 = 3, so the curve is a straight segment with
                // both inner points on its ends.
                for (int index = 0; index < slNumberPoints - 1; index++)
                {
                    pBezierKnots[3 * index + 1].X = (pdblVectorX[index + 1] + 2 * pdblVectorX[index]) / 3;
                    pBezierKnots[3 * index + 1].Y = (pdblVectorY[index + 1] + 2 * pdblVectorY[index]) / 3;
                    pBezierKnots[3 * index + 2].X = (2 * pdblVectorX[index + 1] + pdblVectorX[index]) / 3;
                    pBezierKnots[3 * index + 2].Y = (2 * pdblVectorY[index + 1] + pdblVectorY[index]) / 3;
                }

                return pBezierKnots;
            }

            // Reached only when a solve reports an error code, such as too few points or a pivot
            // below EPSILON.
            return null;
        }

        /// <summary>
        /// Calculates the smoothest closed Bezier spline for n points with equidistant parametrisation.
        /// </summary>
        /// <param name="slNumberPoints">The number of points.</param>
        /// <param name="pPoints">The points of the spline.</param>
        /// <returns>3 n + 1 control points for the Bezier spline. These are repetitions of the original points and control points.
        /// The control points are arranged like the arguments for System.Windows.Media.PathGeometry.CreateFromDefinition(StreamGeometry, ...)
        /// Therefore point indices 1, 4, 7,... are original points and 3k-1 and 3k controling points for the segement k and k+1.
        /// The points are in the buffer pdblKnots = [(x_0,y_0),...,(x_n-1,y_n-1),(x_0,y_0),(x_1,y_1),...,(x_n-1,y_n-1),(x_0,y_0),(x_1,y_1),...(x_n-1,y_n-1)].
        /// In addition the first original point is repeated at the end.
        /// </returns>
        public System.Windows.Point[] MakeClosedBezierArrayEquidistantParameterized(int slNumberPoints,
            System.Windows.Point[] pPoints)
        {
            // One slot beyond the point count lets the last segment read D(n) as a wrapped copy of
            // D(0) after the solve.
            double[] pdblVectorX = new double[slNumberPoints + 1];
            double[] pdblVectorY = new double[slNumberPoints + 1];
            // Rows 1, 2 and 3 hold the sub-diagonal, diagonal and super-diagonal. Row 1 column 0
            // and row 3 column n−1 are the corner couplings between the first and last unknowns.
            // Rows 0 and 4 start at zero and serve as fill-in storage for
            // CyclicTriagonalElimination.
            double[,] ppdblMatrix = new double[5, slNumberPoints];
            System.Windows.Point[] pBezierKnots = new System.Windows.Point[3 * slNumberPoints + 1];

            for (int index = 0; index < slNumberPoints; index++)
            {
                pdblVectorX[index] = pPoints[index].X;
                pdblVectorY[index] = pPoints[index].Y;
            }

            // Every equation, including the wrapping first and last ones, is 3, 12, 3. This gives
            // D(i−1) + 4 D(i) + D(i+1) = 6 P(i) with indices taken modulo n, so the curve has no
            // ends.
            for (int index = 0; index < slNumberPoints; index++)
                ppdblMatrix[1, index] = 3;

            for (int index = 0; index < slNumberPoints; index++)
                ppdblMatrix[2, index] = 12;

            for (int index = 0; index < slNumberPoints; index++)
                ppdblMatrix[3, index] = 3;

            // All right-hand sides get the factor 18, since there are no end rows in a closed
            // curve.
            for (int index = 0; index < slNumberPoints; index++)
            {
                pdblVectorX[index] *= 18;
                pdblVectorY[index] *= 18;
            }

            // Needs at least three points, otherwise the solver returns INVALID_PARAMETER and null
            // results. As in the open case, X factors the matrix and Y reuses it, so the order of
            // the two calls matters.
            if (CyclicTriagonalElimination(slNumberPoints, ppdblMatrix, pdblVectorX, true) == MATH_ERROR_OK &&
                CyclicTriagonalElimination(slNumberPoints, ppdblMatrix, pdblVectorY, false) == MATH_ERROR_OK)
            {
                for (int index = 0; index < slNumberPoints; index++)
                {
                    pBezierKnots[3 * index].X = pPoints[index].X;
                    pBezierKnots[3 * index].Y = pPoints[index].Y;
                }

                // Repeating the first point at index 3n makes the path end where it began.
                pBezierKnots[3 * slNumberPoints].X = pPoints[0].X;
                pBezierKnots[3 * slNumberPoints].Y = pPoints[0].Y;

                // The wrap copy must happen after both solves, since the solver only writes the
                // first n entries.
                pdblVectorX[slNumberPoints] = pdblVectorX[0];
                pdblVectorY[slNumberPoints] = pdblVectorY[0];

                // Example with three points whose X values are 6, 0, 0: the right-hand side 108,
                // 0, 0 solves to D = 10, −2, −2. Segment 0 then gets inner X values (−2+20)/3 = 6
                // and (−4+10)/3 = 2, so the curve leaves its first point with zero X slope.
                for (int index = 0; index < slNumberPoints; index++)
                {
                    pBezierKnots[3 * index + 1].X = (pdblVectorX[index + 1] + 2 * pdblVectorX[index]) / 3;
                    pBezierKnots[3 * index + 1].Y = (pdblVectorY[index + 1] + 2 * pdblVectorY[index]) / 3;
                    pBezierKnots[3 * index + 2].X = (2 * pdblVectorX[index + 1] + pdblVectorX[index]) / 3;
                    pBezierKnots[3 * index + 2].Y = (2 * pdblVectorY[index + 1] + pdblVectorY[index]) / 3;
                }

                return pBezierKnots;
            }

            return null;
        }

        /// <summary>
        /// Calculates the minimal distance between a point and a bezier curve.
        /// </summary>
        /// <param name="dblPointX">The x-coordinate of the point.</param>
        /// <param name="dblPointY">The y-coordinate of the point.</param>
        /// <param name="pPoints">Points of the control polygon of the Bezier points.</param>
        /// <returns>The minimum distance of the point to the curve</returns>
        private double DistanceFromBezier(double dblPointX, double dblPointY,
            System.Windows.Point[] pPoints)
        {
            // Only the first four entries of pPoints are read, as control points P0 to P3 of B(t)
            // on [0,1], so the array needs at least four. The squared distance to the point Q is
            // stationary where (B(t) − Q)·B'(t) = 0. The method finds those t in (0,1), adds both
            // ends as candidates and keeps the least distance; 1e+20 is the starting value that
            // any real distance beats.
            double[,] ppdblMatrixXAux = new double[4, 5];
            double[,] ppdblMatrixYAux = new double[4, 5];
            double[] pdblAuxVector = new double[9];
            double[] pdblCoefficients = new double[6];

            int siIndex;
            int siNumRoots;
            int siIndex2;

            double dblDistance;
            double dblBezierDistance = 1e+20;
            double dblPointPositionX;
            double dblPointPositionY;
            double dblParam;
            double[] pdblKnotsX = new double[4];
            double[] pdblKnotsY = new double[4];

            pdblKnotsX[0] = pPoints[0].X;
            pdblKnotsY[0] = pPoints[0].Y;
            pdblKnotsX[1] = pPoints[1].X;
            pdblKnotsY[1] = pPoints[1].Y;
            pdblKnotsX[2] = pPoints[2].X;
            pdblKnotsY[2] = pPoints[2].Y;
            pdblKnotsX[3] = pPoints[3].X;
            pdblKnotsY[3] = pPoints[3].Y;

            // Fills the 4×4 table of products of control coordinates, per axis; summing the X and
            // Y tables later gives dot products Pi·Pj.
            for (siIndex = 0; siIndex < 16; siIndex++)
            {
                ppdblMatrixXAux[siIndex / 4, siIndex % 4] = pdblKnotsX[siIndex / 4] * pdblKnotsX[siIndex % 4];
                ppdblMatrixYAux[siIndex / 4, siIndex % 4] = pdblKnotsY[siIndex / 4] * pdblKnotsY[siIndex % 4];
            }

            // Column 4 holds each control coordinate times the matching coordinate of Q, so summed
            // it gives Pi·Q.
            for (siIndex = 0; siIndex < 4; siIndex++)
            {
                ppdblMatrixXAux[siIndex, 4] = pdblKnotsX[siIndex] * dblPointX;
                ppdblMatrixYAux[siIndex, 4] = pdblKnotsY[siIndex] * dblPointY;
            }

            // Entries 0 to 5 are the Bernstein coefficients of B(t)·B'(t)/3, each already
            // multiplied by its binomial weight 1, 5, 10, 10, 5, 1. For example, entry 0 is
            // P0·(P1−P0) and entry 5 is P3·(P3−P2).
            pdblAuxVector[0] = ppdblMatrixXAux[0, 1] + ppdblMatrixYAux[0, 1] -
                (ppdblMatrixXAux[0, 0] + ppdblMatrixYAux[0, 0]);
            pdblAuxVector[1] = 2 * (ppdblMatrixXAux[0, 2] + ppdblMatrixYAux[0, 2]) +
                3 * (ppdblMatrixXAux[1, 1] + ppdblMatrixYAux[1, 1]) -
                5 * (ppdblMatrixXAux[0, 1] + ppdblMatrixYAux[0, 1]);
            pdblAuxVector[2] = 9 * (ppdblMatrixXAux[1, 2] + ppdblMatrixYAux[1, 2]) -
                6 * (ppdblMatrixXAux[1, 1] + ppdblMatrixYAux[1, 1]) +
                (ppdblMatrixXAux[0, 3] + ppdblMatrixYAux[0, 3]) -
                4 * (ppdblMatrixXAux[0, 2] + ppdblMatrixYAux[0, 2]);
            pdblAuxVector[3] = -9 * (ppdblMatrixXAux[1, 2] + ppdblMatrixYAux[1, 2]) +
                6 * (ppdblMatrixXAux[2, 2] + ppdblMatrixYAux[2, 2]) -
                (ppdblMatrixXAux[0, 3] + ppdblMatrixYAux[0, 3]) +
                4 * (ppdblMatrixXAux[1, 3] + ppdblMatrixYAux[1, 3]);
            pdblAuxVector[4] = -2 * (ppdblMatrixXAux[1, 3] + ppdblMatrixYAux[1, 3]) -
                3 * (ppdblMatrixXAux[2, 2] + ppdblMatrixYAux[2, 2]) +
                5 * (ppdblMatrixXAux[2, 3] + ppdblMatrixYAux[2, 3]);
            pdblAuxVector[5] = ppdblMatrixXAux[3, 3] + ppdblMatrixYAux[3, 3] -
                (ppdblMatrixXAux[3, 2] + ppdblMatrixYAux[3, 2]);
            // Entries 6 to 8 are the Bernstein coefficients of −Q·B'(t)/3, degree two, weighted 1,
            // 2, 1: −Q·(P1−P0), −2 Q·(P2−P1) and −Q·(P3−P2).
            pdblAuxVector[6] = ppdblMatrixXAux[0, 4] + ppdblMatrixYAux[0, 4] -
                (ppdblMatrixXAux[1, 4] + ppdblMatrixYAux[1, 4]);
            pdblAuxVector[7] = 2 * (ppdblMatrixXAux[1, 4] + ppdblMatrixYAux[1, 4]) -
                2 * (ppdblMatrixXAux[2, 4] + ppdblMatrixYAux[2, 4]);
            pdblAuxVector[8] = ppdblMatrixXAux[2, 4] + ppdblMatrixYAux[2, 4] -
                (ppdblMatrixXAux[3, 4] + ppdblMatrixYAux[3, 4]);

            // Converts both Bernstein forms to powers of t, so coefficient k multiplies t^k. As a
            // check, the constant term is (P0−Q)·(P1−P0), the value of (B−Q)·B'/3 at t = 0.
            pdblCoefficients[5] = -pdblAuxVector[0] + pdblAuxVector[1] - pdblAuxVector[2] +
                pdblAuxVector[3] - pdblAuxVector[4] + pdblAuxVector[5];
            pdblCoefficients[4] = 5 * pdblAuxVector[0] - 4 * pdblAuxVector[1] + 3 * pdblAuxVector[2] -
                2 * pdblAuxVector[3] + pdblAuxVector[4];
            pdblCoefficients[3] = -10 * pdblAuxVector[0] + 6 * pdblAuxVector[1] - 3 * pdblAuxVector[2] +
                pdblAuxVector[3];
            pdblCoefficients[2] = 10 * pdblAuxVector[0] - 4 * pdblAuxVector[1] + pdblAuxVector[2] +
                pdblAuxVector[6] - pdblAuxVector[7] + pdblAuxVector[8];
            pdblCoefficients[1] = -5 * pdblAuxVector[0] + pdblAuxVector[1] - 2 * pdblAuxVector[6] +
                pdblAuxVector[7];
            pdblCoefficients[0] = pdblAuxVector[0] + pdblAuxVector[6];

            double[][] ppdblRoots;

            // If the root search fails, no interior candidate is tried and the result comes from
            // the two end points alone.
            if (FindRootsOfPolynom(5, pdblCoefficients, out siNumRoots, out ppdblRoots) ==
                MATH_ERROR_OK)
            {
                for (siIndex2 = 0; siIndex2 < siNumRoots; siIndex2++)
                {
                    // Only real parts are read, and the ends are excluded here because they are
                    // tested below. A complex root's real part is also tried, but every t tried
                    // gives a true point on the curve, so it can never report less than the real
                    // minimum.
                    if (ppdblRoots[0][siIndex2] > 0 &&
                        ppdblRoots[0][siIndex2] < 1)
                    {
                        dblParam = ppdblRoots[0][siIndex2];
                        dblPointPositionX = CalculateBezierCoordinate(dblParam, pdblKnotsX) - dblPointX;
                        dblPointPositionY = CalculateBezierCoordinate(dblParam, pdblKnotsY) - dblPointY;

                        dblDistance = Math.Sqrt(dblPointPositionX * dblPointPositionX +
                            dblPointPositionY * dblPointPositionY);

                        if (dblDistance < dblBezierDistance)
                        {
                            dblBezierDistance = dblDistance;
                        }
                    }
                }
            }

            // Candidate t = 0, the start point P0.
            dblPointPositionX = pdblKnotsX[0] - dblPointX;
            dblPointPositionY = pdblKnotsY[0] - dblPointY;

            dblDistance = Math.Sqrt(dblPointPositionX * dblPointPositionX + dblPointPositionY * dblPointPositionY);

            if (dblDistance < dblBezierDistance)
            {
                dblBezierDistance = dblDistance;
            }

            // Candidate t = 1, the end point P3.
            dblPointPositionX = pdblKnotsX[3] - dblPointX;
            dblPointPositionY = pdblKnotsY[3] - dblPointY;

            dblDistance = Math.Sqrt(dblPointPositionX * dblPointPositionX + dblPointPositionY * dblPointPositionY);

            if (dblDistance < dblBezierDistance) dblBezierDistance = dblDistance;

            return dblBezierDistance;
        }

        /// <summary>
        /// Calculates the roots of a polynom with adapted Mueller iteration.
        /// </summary>
        /// <param name="siDegree">Degree of the polynom</param>
        /// <param name="pdlbPolynomCoefficients">array of the coefficients of the polynom.</param>
        /// <param name="psiNumberRoots">OUT: Number of roots.</param>
        /// <param name="pppdblRoots">OUT: Array of the roots.</param>
        /// <returns>Error code. 0 if successful otherwise. </returns>
        private static int FindRootsOfPolynom(int siDegree, double[] pdlbPolynomCoefficients,
            out int psiNumberRoots, out double[][] pppdblRoots)
        {
            // Coefficients are ordered by power, index k for t^k, so the array needs siDegree+1
            // entries. Vanishing leading coefficients are stripped first, and the number of roots
            // reported equals the reduced degree. Row 0 of the result holds real parts and row 1
            // imaginary parts. On any error the out values stay 0 and null.
            int errorType;
            double[][] pdblRootsAux = null;

            psiNumberRoots = 0;
            pppdblRoots = null;

            if (siDegree <= 0) return MATH_ERROR_INVALID_PARAMETER;

            // Sized for the requested degree, so a reduced degree always fits.
            pdblRootsAux = AllocateMatrix2(2, siDegree);

            // Lowers the degree past leading coefficients no larger than EPSILON; for example {−2,
            // 0, 1, 0, 0, 0} with degree 5 becomes degree 2 and yields the two roots ±√2.
            for (; siDegree > 0; siDegree--)
                if (Math.Abs(pdlbPolynomCoefficients[siDegree]) > EPSILON) break;

            // A constant polynomial has no roots to report, which counts as success with a count
            // of zero.
            if (siDegree == 0)
            {
                psiNumberRoots = 0;
                pppdblRoots = pdblRootsAux;
                return MATH_ERROR_OK;
            }

            // The two rows are passed by reference so that MuellerIteration fills them directly;
            // only the first siDegree slots are used.
            errorType = MuellerIteration(siDegree, pdlbPolynomCoefficients, ref pdblRootsAux[0],
                ref pdblRootsAux[1]);

            if (errorType != MATH_ERROR_OK) return errorType;

            psiNumberRoots = siDegree;
            pppdblRoots = pdblRootsAux;

            return MATH_ERROR_OK;
        }

        /// <summary>
        /// Calculates the roots of a polynom with adapted Mueller iteration.
        /// </summary>
        /// <param name="siDegree">The degree of the polynom.</param>
        /// <param name="pdlbPolynomCoefficients">Array of the coefficients of the polynom.</param>
        /// <param name="pdblRootsReal">OUT: Real part of the roots.</param>
        /// <param name="pdblRootsImag">OUT: Imaginary part of the roots.</param>
        /// <returns>Error code. 0 if successful otherwise. </returns>
        private static int MuellerIteration(int siDegree, double[] pdlbPolynomCoefficients,
            ref double[] pdblRootsReal, ref double[] pdblRootsImag)
        {
            // The real array doubles as working storage. Slots below siCounter hold roots already
            // found, in original scale. Slots from siCounter to siDegree−1 hold the remaining,
            // deflated polynomial's coefficients in ascending powers, with the scaled leading
            // coefficient kept apart in dblSquareCoefficient. Each found root overwrites the
            // lowest working slot.
            int siLowIndex;
            int siCounter;

            // Only the lower coefficients are copied; the leading one is read from the input each
            // time it is needed.
            for (siLowIndex = 0; siLowIndex < siDegree; siLowIndex++)
            {
                pdblRootsReal[siLowIndex] = pdlbPolynomCoefficients[siLowIndex];
                pdblRootsImag[siLowIndex] = 0;
            }

            if (siDegree <= 0 || Math.Abs(pdlbPolynomCoefficients[siDegree]) <= 0)
                return MATH_ERROR_INVALID_PARAMETER;

            double dblMaxinv = 0;
            // Dividing by the absolute leading coefficient makes the leading coefficient +1 or −1.
            double dblNormalizationFactor = Math.Abs(pdlbPolynomCoefficients[siDegree]);
            double dblValue;

            // dblMaxinv is the largest |a_k|^(1/(n−k)), a measure of root size. Zero coefficients
            // are skipped, so it is 0 only when all lower coefficients vanish.
            for (siLowIndex = 0; siLowIndex < siDegree; siLowIndex++)
            {
                if (pdblRootsReal[siLowIndex] != 0)
                {
                    pdblRootsReal[siLowIndex] /= dblNormalizationFactor;
                    dblValue = Math.Pow(Math.Abs(pdblRootsReal[siLowIndex]), 1.0 / (siDegree - siLowIndex));
                    dblMaxinv = Math.Max(dblMaxinv, dblValue);
                }
            }

            double dblSquareCoefficient = pdlbPolynomCoefficients[siDegree] / dblNormalizationFactor;

            // Substitutes z = dblMaxinv·w, dividing coefficient k by dblMaxinv^(n−k), so the roots
            // searched for have moderate size. Each root is multiplied back by dblMaxinv when
            // stored. Example: z² − 4 has dblMaxinv 2 and becomes w² − 1; its roots ±1 are stored
            // as ±2.
            if ((dblMaxinv != 1) && (dblMaxinv != 0))
            {
                dblNormalizationFactor = 1;
                for (siLowIndex = siDegree - 1; siLowIndex >= 0; siLowIndex--)
                {
                    dblNormalizationFactor *= dblMaxinv;
                    pdblRootsReal[siLowIndex] /= dblNormalizationFactor;
                }
            }

            siCounter = 0;

            while (siCounter < siDegree)
            {
                // A constant term below EPSQUAD means w = 0 is a root. Dividing by w only moves
                // the start index up, so no deflation arithmetic is needed.
                while (Math.Abs(pdblRootsReal[siCounter]) < EPSQUAD)
                {
                    pdblRootsReal[siCounter] = pdblRootsImag[siCounter] = 0;
                    if (++siCounter == siDegree - 1) break;
                }

                // With one degree left, the remainder is linear, lead·w + r, and its root −r/lead
                // is stored directly in original scale.
                if (siCounter >= siDegree - 1)
                {
                    pdblRootsReal[siDegree - 1] *= (-dblMaxinv / dblSquareCoefficient);
                    pdblRootsImag[siDegree - 1] = 0;
                    return MATH_ERROR_OK;
                }

                // The largest remaining coefficient divided by 128 sets the spread of the three
                // starting points.
                double dblMaxim = 0;
                for (siLowIndex = siDegree - 1; siLowIndex >= siCounter; siLowIndex--)
                {
                    dblMaxim = Math.Max(dblMaxim, Math.Abs(pdblRootsReal[siLowIndex]));
                }
                dblMaxim /= 128;
                int siIterations = 0;
                // Mueller needs three samples: −m, +m and 0, where 0 is the newest point. The
                // "low" position and its value are not moved by the loop below.
                double dblXlocallow = -dblMaxim, dblXlocalmiddle = dblMaxim, dblXlocalhigh = 0;
                double dblYlocallow = 0, dblYlocalmiddle = 0, dblYlocalhigh = 0;
                double dblDifference = dblXlocalmiddle - dblXlocallow;
                double dblDifference2 = dblXlocalhigh - dblXlocalmiddle;
                double dblDifferenceImag = 0, dblDifference2Imag = 0;
                double dblPolynomValueXlow = dblSquareCoefficient;
                double dblPolynomValueXmid = dblSquareCoefficient;
                double dblPolynomValueYlow = 0, dblPolynomValueYmid = 0;
                double dblPolynomValueXhigh, dblPolynomValueYhigh;
                double dblDivisor, dblNumeratorReal, dblNumeratorImag, dblQuotientReal, dblQuotientImag;
                double dblStepSumReal, dblStepSumImag, dblCoefficientReal, dblCoefficientImag;
                double dblLinearReal, dblLinearImag;

                // Real Horner evaluation at the two outer start points; the value at 0 is just the
                // constant term.
                for (siLowIndex = siDegree; siLowIndex > siCounter;)
                {
                    dblPolynomValueXlow = dblPolynomValueXlow * dblXlocallow +
                        pdblRootsReal[--siLowIndex];
                    dblPolynomValueXmid = dblPolynomValueXmid * dblXlocalmiddle +
                        pdblRootsReal[siLowIndex];
                }

                dblPolynomValueXhigh = pdblRootsReal[siCounter];
                dblPolynomValueYhigh = 0;
                // First divided difference f[x0, x1], carried as the previous slope for the first
                // step.
                double dblValZ = (dblPolynomValueXmid - dblPolynomValueXlow) / dblDifference;
                double dblImZ = 0;

                do
                {
                    // Stops early when one of the two older samples already gives a value below
                    // EPSQUAD, copying the oldest sample's position and value forward before the
                    // choice after the loop.
                    if (Math.Abs(dblPolynomValueXlow) + Math.Abs(dblPolynomValueYlow) < EPSQUAD ||
                            Math.Abs(dblPolynomValueXmid) + Math.Abs(dblPolynomValueYmid) < EPSQUAD)
                    {
                        dblXlocalmiddle = dblXlocallow;
                        dblYlocalmiddle = dblYlocallow;
                        dblPolynomValueXhigh = dblPolynomValueXlow;
                        dblPolynomValueYhigh = dblPolynomValueYlow;
                        break;
                    }

                    // Complex division giving f[x1, x2], the slope between the two newest points.
                    dblDivisor = dblDifference2 * dblDifference2 + dblDifference2Imag * dblDifference2Imag;
                    dblNumeratorReal = dblPolynomValueXhigh - dblPolynomValueXmid;
                    dblNumeratorImag = dblPolynomValueYhigh - dblPolynomValueYmid;
                    dblQuotientReal = (dblNumeratorReal * dblDifference2 + dblNumeratorImag * dblDifference2Imag) / dblDivisor;
                    dblQuotientImag = (dblNumeratorImag * dblDifference2 - dblNumeratorReal * dblDifference2Imag) / dblDivisor;
                    // Subtracting the previous slope and dividing by x2 − x0 gives the second
                    // divided difference A.
                    dblNumeratorReal = dblQuotientReal - dblValZ;
                    dblNumeratorImag = dblQuotientImag - dblImZ;
                    dblStepSumReal = dblDifference + dblDifference2;
                    dblStepSumImag = dblDifferenceImag + dblDifference2Imag;
                    dblDivisor = dblStepSumReal * dblStepSumReal + dblStepSumImag * dblStepSumImag;
                    dblCoefficientReal = (dblNumeratorReal * dblStepSumReal + dblNumeratorImag * dblStepSumImag) / dblDivisor;
                    dblCoefficientImag = (dblNumeratorImag * dblStepSumReal - dblNumeratorReal * dblStepSumImag) / dblDivisor;
                    // Linear coefficient B = f[x1, x2] + (x2 − x1)·A of the interpolating parabola
                    // written around the newest point.
                    dblLinearReal = dblDifference2 * dblCoefficientReal - dblDifference2Imag * dblCoefficientImag + dblQuotientReal;
                    dblLinearImag = dblDifference2 * dblCoefficientImag + dblDifference2Imag * dblCoefficientReal + dblQuotientImag;
                    // The old newest step becomes the older step before the new step is chosen.
                    dblDifference = dblDifference2;
                    dblDifferenceImag = dblDifference2Imag;

                    // When the parabola degenerates to a constant, no root exists, so a fixed step
                    // of 0.5 is taken instead.
                    if (dblCoefficientReal == 0 && dblCoefficientImag == 0 && dblLinearReal == 0 && dblLinearImag == 0)
                    {
                        dblDifference2 = 0.5;
                        dblDifference2Imag = 0;
                    }
                    else
                    {
                        // The step is the root of A·d² + B·d + p(x2) of smallest size, which keeps
                        // the move near the newest point.
                        FindRootWithSmallestAbsValueOfPolynomOf2ndDegree(dblCoefficientReal, dblCoefficientImag,
                            dblLinearReal, dblLinearImag, dblPolynomValueXhigh, dblPolynomValueYhigh,
                            out dblDifference2, out dblDifference2Imag);
                    }

                    // Shifts the sample window: newest becomes middle and the step is added to
                    // form the new point; the slope is stored for the next second difference.
                    dblXlocalmiddle = dblXlocalhigh;
                    dblYlocalmiddle = dblYlocalhigh;
                    dblXlocalhigh += dblDifference2;
                    dblYlocalhigh += dblDifference2Imag;

                    dblPolynomValueXmid = dblPolynomValueXhigh;
                    dblPolynomValueYmid = dblPolynomValueYhigh;
                    dblValZ = dblQuotientReal;
                    dblImZ = dblQuotientImag;

                    CalculateValueOfPolynom(siDegree, siCounter, pdblRootsReal, dblSquareCoefficient, dblXlocalhigh,
                        dblYlocalhigh, out dblPolynomValueXhigh, out dblPolynomValueYhigh);

                    // Damping: while the new value exceeds degree times the previous one, the step
                    // is halved and the point pulled back, at most eleven times.
                    for (siLowIndex = 0; Math.Abs(dblPolynomValueXhigh) + Math.Abs(dblPolynomValueYhigh) > siDegree * (Math.Abs(dblPolynomValueXmid) +
                        Math.Abs(dblPolynomValueYmid)); siLowIndex++)
                    {
                        if (siLowIndex > 10) break;
                        dblDifference2 *= 0.5;
                        dblDifference2Imag *= 0.5;
                        dblXlocalhigh -= dblDifference2;
                        dblYlocalhigh -= dblDifference2Imag;
                        CalculateValueOfPolynom(siDegree, siCounter, pdblRootsReal, dblSquareCoefficient, dblXlocalhigh,
                            dblYlocalhigh, out dblPolynomValueXhigh, out dblPolynomValueYhigh);
                    }

                    siIterations++;

                    // The cap applies to each root separately because the counter is reset for
                    // every root.
                    if (siIterations > ITERMAX) return MATH_ERROR_TOO_MUCH_ITERATIONS;
                } while (Math.Abs(dblPolynomValueXhigh) + Math.Abs(dblPolynomValueYhigh) > EPSQUAD &&
                    Math.Abs(dblDifference2) + Math.Abs(dblDifference2Imag) > EPSILON * (Math.Abs(dblXlocalhigh) + Math.Abs(dblYlocalhigh)));

                // The previous sample is kept if its value is smaller than the last one's.
                if (Math.Abs(dblPolynomValueXmid) + Math.Abs(dblPolynomValueYmid) <
                    Math.Abs(dblPolynomValueXhigh) + Math.Abs(dblPolynomValueYhigh))
                {
                    dblXlocalhigh = dblXlocalmiddle;
                    dblYlocalhigh = dblYlocalmiddle;
                }

                // A noticeable imaginary part means a complex root. Because the coefficients are
                // real, its conjugate is a root too, and both are removed together.
                if (Math.Abs(dblYlocalhigh) > EPSROOT * Math.Abs(dblXlocalhigh))
                {
                    // The conjugate pair forms the real factor w² − 2x·w + (x² + y²). The values
                    // 2x and −(x² + y²) drive a synthetic division that leaves the quotient in
                    // slots siCounter+2 upward. The check above ensures at least two degrees
                    // remain.
                    double dblLinearFactor = 2 * dblXlocalhigh;
                    double dblDeterminant = -dblXlocalhigh * dblXlocalhigh - dblYlocalhigh * dblYlocalhigh;
                    pdblRootsReal[siDegree - 1] += dblLinearFactor * dblSquareCoefficient;
                    pdblRootsReal[siDegree - 2] += dblLinearFactor * pdblRootsReal[siDegree - 1] +
                        dblDeterminant * dblSquareCoefficient;

                    for (siLowIndex = siDegree - 3; siLowIndex > siCounter + 1; siLowIndex--)
                        pdblRootsReal[siLowIndex] += dblLinearFactor *
                            pdblRootsReal[siLowIndex + 1] + dblDeterminant * pdblRootsReal[siLowIndex + 2];

                    // The pair is stored in original scale, conjugate first, and two roots are
                    // counted.
                    dblXlocalhigh *= dblMaxinv;
                    dblYlocalhigh *= dblMaxinv;
                    pdblRootsReal[siCounter + 1] = dblXlocalhigh;
                    pdblRootsImag[siCounter + 1] = dblYlocalhigh;
                    pdblRootsReal[siCounter] = dblXlocalhigh;
                    pdblRootsImag[siCounter] = -dblYlocalhigh;
                    siCounter += 2;
                }
                else
                {
                    // Synthetic division by (w − x) from the top down; the quotient ends in slots
                    // siCounter+1 upward and the freed slot takes the root.
                    pdblRootsReal[siDegree - 1] += dblSquareCoefficient * dblXlocalhigh;

                    for (siLowIndex = siDegree - 2; siLowIndex > siCounter; siLowIndex--)
                        pdblRootsReal[siLowIndex] +=
                            pdblRootsReal[siLowIndex + 1] * dblXlocalhigh;

                    pdblRootsReal[siCounter] = dblXlocalhigh * dblMaxinv;
                    pdblRootsImag[siCounter] = 0;
                    siCounter++;
                }
            }

            // Every root slot has been filled by this point.
            return MATH_ERROR_OK;
        }

        /// <summary>
        /// Calculates the value of a polynom.
        /// </summary>
        /// <param name="siEndIndex">End index of the polynom coefficients array.</param>
        /// <param name="siStartIndex">Start index of the polynom coefficients array.</param>
        /// <param name="pdblCoefficients">Array of polynom coefficients.</param>
        /// <param name="dblHighestCoefficient">Coefficient of the highest degree.</param>
        /// <param name="dblValueReal">Real part of the value at which the polynom is evaluated.</param>
        /// <param name="dblValueImag">Imaginary part of the value at which the polynom is evaluated.</param>
        /// <param name="pdblResultReal">OUT: Real part of the result.</param>
        /// <param name="pdblResultImag">OUT: Imaginary part of the result.</param>
        private static void CalculateValueOfPolynom(int siEndIndex, int siStartIndex, double[] pdblCoefficients,
            double dblHighestCoefficient, double dblValueReal, double dblValueImag, out double pdblResultReal,
            out double pdblResultImag)
        {
            // Evaluates lead·z^(end−start) + c[end−1]·z^(end−start−1) + … + c[start] by complex
            // Horner. Example: lead 1, c = {−1, 0}, start 0, end 2 and z = i give −1 − 1 = −2.
            double dblCoefficient;

            pdblResultReal = dblHighestCoefficient;
            pdblResultImag = 0;

            // A real argument skips the complex product.
            if (dblValueImag != 0)
            {
                for (int index = siEndIndex; index > siStartIndex;)
                {
                    // The old real part must be saved because the imaginary update needs it after
                    // the real part is overwritten.
                    dblCoefficient = pdblResultReal;
                    pdblResultReal = pdblResultReal * dblValueReal - pdblResultImag * dblValueImag +
                        pdblCoefficients[--index];
                    pdblResultImag = dblCoefficient * dblValueImag + dblValueReal * pdblResultImag;
                }
            }
            else
            {
                for (int index = siEndIndex; index > siStartIndex;)
                {
                    pdblResultReal = pdblResultReal * dblValueReal + pdblCoefficients[--index];
                }
            }
        }

        /// <summary>
        /// Calculates the root of a quadratic polynom with the smallest norm.
        /// </summary>
        /// <param name="dblSquareCoefficientReal">Real part of the square coefficient.</param>
        /// <param name="dblSquareCoefficientImaginary">Imaginary part of the square coefficient.</param>
        /// <param name="dblLinearCoefficientReal">Real part of the linear coefficient.</param>
        /// <param name="dblLinearCoefficientImaginary">Imaginary part of the linear coefficient.</param>
        /// <param name="dblAbsoluteCoefficientReal">Real part of the absolute coefficient.</param>
        /// <param name="dblAbsoluteCoefficientImaginary">Imaginary part of the absolute coefficient.</param>
        /// <param name="pdblRootReal">OUT: Real part of the root.</param>
        /// <param name="pdblRootImginary">OUT: Imaginary part of the root.</param>
        private static void FindRootWithSmallestAbsValueOfPolynomOf2ndDegree(
            double dblSquareCoefficientReal, double dblSquareCoefficientImaginary,
            double dblLinearCoefficientReal, double dblLinearCoefficientImaginary,
            double dblAbsoluteCoefficientReal, double dblAbsoluteCoefficientImaginary,
            out double pdblRootReal, out double pdblRootImginary)
        {
            // For a·d² + b·d + c with complex coefficients, this forms the discriminant b² − 4ac,
            // real part first, then imaginary part.
            double dblNorm1 = dblLinearCoefficientReal * dblLinearCoefficientReal - dblLinearCoefficientImaginary *
                dblLinearCoefficientImaginary;
            double dblNorm2 = 2 * dblLinearCoefficientReal * dblLinearCoefficientImaginary;
            double pdblNorm1 = dblSquareCoefficientReal * dblAbsoluteCoefficientReal - dblSquareCoefficientImaginary *
                dblAbsoluteCoefficientImaginary;
            double pdblNorm2 = dblSquareCoefficientReal * dblAbsoluteCoefficientImaginary + dblSquareCoefficientImaginary *
                dblAbsoluteCoefficientReal;

            dblNorm1 -= 4 * pdblNorm1;
            dblNorm2 -= 4 * pdblNorm2;

            // The modulus of the discriminant feeds the half-angle formulas for its square root.
            double pdblAbs = Math.Sqrt(dblNorm1 * dblNorm1 + dblNorm2 * dblNorm2);

            // Real part of the square root, sqrt((|D| + Re D)/2); a negative sum from rounding is
            // clamped to zero.
            if ((pdblNorm1 = pdblAbs + dblNorm1) < 0) pdblNorm1 = 0;

            pdblNorm1 = Math.Sqrt(pdblNorm1 * 0.5);

            // Imaginary part of the square root, sqrt((|D| − Re D)/2), clamped the same way.
            if ((pdblNorm2 = pdblAbs - dblNorm1) < 0) pdblNorm2 = 0;

            pdblNorm2 = Math.Sqrt(pdblNorm2 * 0.5);

            // The imaginary part takes the sign of Im D so that the product really squares to D.
            if (dblNorm2 < 0) pdblNorm2 = -pdblNorm2;

            // Flips the root so it points away from b. This makes −b + s as large as possible and
            // avoids cancellation in the denominator below.
            if (pdblNorm1 * dblLinearCoefficientReal + pdblNorm2 *
                dblLinearCoefficientImaginary > 0)
            {
                pdblNorm1 = -pdblNorm1;
                pdblNorm2 = -pdblNorm2;
            }

            // The denominator s − b is the larger form −b ± sqrt(D).
            dblNorm1 = pdblNorm1 - dblLinearCoefficientReal;
            dblNorm2 = pdblNorm2 - dblLinearCoefficientImaginary;
            pdblAbs = dblNorm1 * dblNorm1 + dblNorm2 * dblNorm2;

            // A zero denominator, for example when b and D are both zero, gives a step of zero.
            if (pdblAbs == 0)
            {
                pdblRootReal = pdblRootImginary = 0;
                return;
            }

            // Uses 2c/(−b ± sqrt D), which yields the smaller root. Example: d² − 3d + 2 has D =
            // 1, s = 1, denominator 1 + 3 = 4 and root 2·2/4 = 1, the smaller of 1 and 2.
            pdblRootReal = 2 * (dblAbsoluteCoefficientReal * dblNorm1 + dblAbsoluteCoefficientImaginary *
                dblNorm2) / pdblAbs;
            pdblRootImginary = 2 * (dblAbsoluteCoefficientImaginary * dblNorm1 - dblAbsoluteCoefficientReal *
                dblNorm2) / pdblAbs;
        }

        /// <summary>
        /// Allocates matrix space.
        /// </summary>
        /// <param name="siMatrixDimension1">Dimnension of the matrix which has to be equal to the dimension of your C# array.</param>
        /// <param name="siMatrixDimension2">Dimnension of the matrix which has to be equal to the dimension of your C# array.</param>
        /// <returns>Matrix pointer.</returns>
        private static double[,] AllocateMatrix(int siMatrixDimension1, int siMatrixDimension2)
        {
            return new double[siMatrixDimension1, siMatrixDimension2];
        }

        /// <summary>
        /// Allocates matrix space. While ppdblMatrix[][] is the correct way in C++ this seems to be wrong in C#. Instead one has to use the syntax ppdblMatrix[][].
        /// Therefore this method was implemented as specialized version of AllocateMatrix which has not two matrix dimensions, but which has instead one vector dimension and one row dimension.
        /// The problem results from the difference that one can address all elements of a 2 dimenisonal array in C++ if the array is [][] and the adress of the beginning is given.
        /// In C# one has to have an array [] [] or [,] with known dimensions.
        /// </summary>
        /// <param name="siMatrixDimension1">Row dimension</param>
        /// <param name="siMatrixDimension2">Vector dimension</param>
        /// <returns>Matrix of row and vector dimension.</returns>
        private static double[][] AllocateMatrix2(int siMatrixDimension1, int siMatrixDimension2)
        {
            // Every row is its own array, so a single row can be passed by reference alone, as
            // FindRootsOfPolynom does with the real and imaginary rows.
            double[][] ppdblMatrix = new double[siMatrixDimension1][];

            for (int siIndex = 0; siIndex < siMatrixDimension1; siIndex++)
            {
                ppdblMatrix[siIndex] = new double[siMatrixDimension2];
            }

            return ppdblMatrix;
        }

        /// <summary>
        /// Allocates vector space.
        /// </summary>
        /// <param name="siDimension">Dimension of the vector which has to be equal to the dimension of your C# array.</param>
        /// <returns>Vector pointer.</returns>
        private static double[] AllocateVector(int siDimension)
        {
            return new double[siDimension];
        }

        /// <summary>
        /// Solving a linear equation system Ax=b with triagonalelimination and Gauss-Jordan algorithm.
        /// </summary>
        /// <param name="siMatrixDimension"> Dimension of the matrix.</param>
        /// <param name="ppdblMatrix">OUT: Matrix which includes solution.
        /// The band-matrix is given in vector and offset dimension, method uses Gauss-Jordan algorithm for inversion.</param>
        /// <param name="pdblVector">IN: The right hand side of the equation system, OUT: solution, if(Err==OK)</param>
        /// <param name="boFirstCall">True: start from the beginning, False: start from second step not from initialization.</param>
        /// <returns>Error code. 0 if successful otherwise.</returns>
        private static int TriagonalElimination(int siMatrixDimension, double[,] ppdblMatrix, double[] pdblVector,
            bool boFirstCall)
        {
            // Thomas algorithm on the band rows: row 0 is the sub-diagonal, row 1 the diagonal and
            // row 2 the super-diagonal. A first call factors in place, turning row 0 into
            // multipliers and row 1 into pivots. A later call with boFirstCall false only solves,
            // which assumes the same matrix was already factored by a successful first call. The
            // right-hand side is overwritten with the solution.
            if (siMatrixDimension < 2) return MATH_ERROR_INVALID_PARAMETER;

            int siVectorIndex;

            if (boFirstCall)
            {
                for (siVectorIndex = 1; siVectorIndex < siMatrixDimension; siVectorIndex++)
                {
                    // A pivot under EPSILON ends with NO_DECOMPOSITION before it is used as a
                    // divisor.
                    if (Math.Abs(ppdblMatrix[1, siVectorIndex - 1]) < EPSILON) return MATH_ERROR_NO_DECOMPOSITION;

                    // The inner assignment stores the multiplier sub/pivot in row 0, then the
                    // diagonal loses multiplier × previous super-diagonal.
                    ppdblMatrix[1, siVectorIndex] -= (ppdblMatrix[0, siVectorIndex] /= (ppdblMatrix[1, siVectorIndex - 1])) * ppdblMatrix[2, siVectorIndex - 1];
                }

                // The last pivot is checked separately because the loop only checks pivots it
                // divides by.
                if (Math.Abs(ppdblMatrix[1, siMatrixDimension - 1]) < EPSILON) return MATH_ERROR_NO_DECOMPOSITION;
            }

            // Forward sweep with the stored multipliers; this step and the back-substitution below
            // run on every call.
            for (siVectorIndex = 1; siVectorIndex < siMatrixDimension; siVectorIndex++)
                pdblVector[siVectorIndex] -= ppdblMatrix[0, siVectorIndex] * pdblVector[siVectorIndex - 1];

            pdblVector[siMatrixDimension - 1] /= ppdblMatrix[1, siMatrixDimension - 1];

            // Back-substitution from the last unknown upward, dividing by the pivots in row 1.
            for (siVectorIndex = siMatrixDimension - 2; siVectorIndex >= 0; siVectorIndex--)
                pdblVector[siVectorIndex] =
                    (pdblVector[siVectorIndex] - ppdblMatrix[2, siVectorIndex] * pdblVector[siVectorIndex + 1]) /
                    ppdblMatrix[1, siVectorIndex];

            return MATH_ERROR_OK;
        }

        /// <summary>
        /// Solving a cyclic linear equation system Ax=b with triagonalelimination and Gauss-Jordan algorithm.
        /// </summary>
        /// <param name="siMatrixDimension">Dimension of the matrix.</param>
        /// <param name="ppdblMatrix">IN,OUT: Matrix which includes solution, pointer has to include 5 * siMatrixDimension double values. 
        /// These values can take the forms of the two lines of an array which holds 5 lines of siMatrixDimension elements.
        /// The first dimension of the C++ array (like ppdblMatrix[5][N]) is the vector dimension, 
        /// the second dimension is the row dimension (ppdblMatrix[5][N]).
        /// The matrix is given in vector and offset dimension, method uses Gauss-Jordan algorithm for inversion.</param>
        /// <param name="pdblVector">IN: The right hand side of the equation system, 
        /// OUT: Needs siMatrixDimension + 1 values, but can take the forms of the first line siMatrixDimension +1 elements of the two line array.</param>
        /// <param name="boFirstCall">True: start from the beginning, False: start from second step not from initialization.</param>
        /// <returns>Error code. 0 if successful otherwise.</returns>
        private static int CyclicTriagonalElimination(int siMatrixDimension, double[,] ppdblMatrix, 
            double[] pdblVector, bool boFirstCall)
        {
            // Needs at least three unknowns. A first call builds an LU factorization in place: row
            // 2 becomes the pivots, row 1 the lower sub-diagonal and row 3 the unit upper
            // super-diagonal. Row 4 takes the upper factor's fill in the last column and row 0 the
            // lower factor's fill in the last row. A later call with boFirstCall false reuses
            // these; the right-hand side is replaced by the solution in its first n slots.
            if (siMatrixDimension < 3) return MATH_ERROR_INVALID_PARAMETER;

            int index;
            double dblValue;

            if (boFirstCall)
            {
                // The two corner couplings are moved into the fill rows, and their original slots
                // are cleared so the band loops see a plain tridiagonal matrix.
                ppdblMatrix[0, 0] = ppdblMatrix[1, 0];

                ppdblMatrix[4, 0] = ppdblMatrix[3, siMatrixDimension - 1];

                ppdblMatrix[3, siMatrixDimension - 1] = ppdblMatrix[1, 0] = 0;

                // The first pivot is checked before it is inverted; row 0 of the upper factor is
                // then scaled to a unit diagonal.
                if (Math.Abs(ppdblMatrix[2, 0]) < EPSILON) return MATH_ERROR_NO_DECOMPOSITION;

                dblValue = 1 / ppdblMatrix[2, 0];

                ppdblMatrix[3, 0] *= dblValue;
                ppdblMatrix[4, 0] *= dblValue;

                for (index = 1; index < siMatrixDimension - 2; index++)
                {
                    // Each new pivot is diagonal minus sub-diagonal × previous scaled
                    // super-diagonal. The last-column fill spreads down row 4 with an alternating
                    // product.
                    if (Math.Abs(ppdblMatrix[2, index] -= ppdblMatrix[1, index] * ppdblMatrix[3, index - 1]) < EPSILON)
                        return MATH_ERROR_NO_DECOMPOSITION;

                    dblValue = 1 / ppdblMatrix[2, index];

                    ppdblMatrix[3, index] *= dblValue;

                    ppdblMatrix[4, index] = -ppdblMatrix[1, index] * ppdblMatrix[4, index - 1] * dblValue;
                }

                // Pivot n−2 is reduced like the others but has no row 4 fill of its own.
                if (Math.Abs(ppdblMatrix[2, siMatrixDimension - 2] -= ppdblMatrix[1, siMatrixDimension - 2] *
                    ppdblMatrix[3, siMatrixDimension - 3]) < EPSILON)
                    return MATH_ERROR_NO_DECOMPOSITION;

                // Last-row fill of the lower factor, each entry the previous one times minus the
                // previous scaled super-diagonal.
                for (index = 1; index < siMatrixDimension - 2; index++)
                    ppdblMatrix[0, index] = -ppdblMatrix[0, index - 1] * ppdblMatrix[3, index - 1];

                // The last row's sub-diagonal also absorbs the fill from column n−3.
                ppdblMatrix[1, siMatrixDimension - 1] -= ppdblMatrix[0, siMatrixDimension - 3] * ppdblMatrix[3, siMatrixDimension - 3];

                // The super-diagonal at n−2 meets the last column, so it also takes that column's
                // fill before scaling.
                ppdblMatrix[3, siMatrixDimension - 2] = (ppdblMatrix[3, siMatrixDimension - 2] -
                    ppdblMatrix[1, siMatrixDimension - 2] * ppdblMatrix[4, siMatrixDimension - 3]) /
                    ppdblMatrix[2, siMatrixDimension - 2];

                // The final pivot subtracts every last-row × last-column product; if the result is
                // under EPSILON, the system cannot be factored.
                dblValue = 0;

                for (index = 0; index < siMatrixDimension - 2; index++)
                    dblValue -= ppdblMatrix[0, index] * ppdblMatrix[4, index];

                if (Math.Abs(ppdblMatrix[2, siMatrixDimension - 1] += (dblValue - ppdblMatrix[1, siMatrixDimension - 1] * ppdblMatrix[3, siMatrixDimension - 2])) < EPSILON)
                    return MATH_ERROR_NO_DECOMPOSITION;
            }

            // Forward substitution with the lower factor for all but the last unknown.
            pdblVector[0] /= ppdblMatrix[2, 0];

            for (index = 1; index < siMatrixDimension - 1; index++)
                pdblVector[index] = (pdblVector[index] - pdblVector[index - 1] * ppdblMatrix[1, index]) / ppdblMatrix[2, index];

            // The last unknown collects the whole last row of the lower factor, fill entries
            // included.
            dblValue = 0;

            for (index = 0; index < siMatrixDimension - 2; index++)
                dblValue -= ppdblMatrix[0, index] * pdblVector[index];

            pdblVector[siMatrixDimension - 1] = (pdblVector[siMatrixDimension - 1] + dblValue - ppdblMatrix[1, siMatrixDimension - 1] * pdblVector[siMatrixDimension - 2]) / ppdblMatrix[2, siMatrixDimension - 1];

            // Back-substitution with the unit upper factor: each unknown loses its neighbour term
            // and its last-column fill term.
            pdblVector[siMatrixDimension - 2] -= pdblVector[siMatrixDimension - 1] * ppdblMatrix[3, siMatrixDimension - 2];

            for (index = siMatrixDimension - 3; index >= 0; index--)
                pdblVector[index] -= ppdblMatrix[3, index] * pdblVector[index + 1] + ppdblMatrix[4, index] * pdblVector[siMatrixDimension - 1];

            return MATH_ERROR_OK;
        }

        /// <summary>
        /// Calculates a value of a bezier equation for input parameter dblParam.
        /// </summary>
        /// <param name="dblParam">Parameter of the analytical curve.</param>
        /// <param name="pdblKnots">Array of doubles of control points for the analytical curve. Only four values are needed ([X0,X1,X2,X3]).</param>
        /// <returns>Value of the analytical curve.</returns>
        private static double CalculateBezierCoordinate(double dblParam, double[] pdblKnots)
        {
            // Cubic Bernstein evaluation for one coordinate. Example: knots 0, 0, 3, 3 at t = 0.5
            // have weights 1/8, 3/8, 3/8, 1/8, which gives 9/8 + 3/8 = 1.5.
            double bParam = (1 - dblParam);
            return ((bParam * bParam * bParam) * pdblKnots[0] + 3 * dblParam * bParam * bParam * pdblKnots[1] + 3 * dblParam * dblParam * bParam * pdblKnots[2] +
                dblParam * dblParam * dblParam * pdblKnots[3]);
        }
    }
}
