/*
 * Fits a cubic spline through points with strictly increasing x and evaluates it at arbitrary x
 * values. CubicSpline builds a tridiagonal system for the interior quadratic coefficients, solves
 * it with TriagonalElimination, and converts the result into per-segment coefficients stored in an
 * lPoints by 3 matrix. CubicSplineTranslate uses a constant for fewer than two points and a
 * straight line for two. Otherwise it calls CubicSpline and evaluates each source value on the
 * segment containing it.
 */
using System;

namespace Zenlelio.Micro.Controls.Util
{
    class Spline
    {
        /// <summary>
        /// Threshold below which a pivot or an x spacing is treated as zero.
        /// </summary>
        private const double EPSILON = 2.220446049250313e-16;
        /// <summary>
        /// Solves a tridiagonal system in place. Column 0 holds the sub-diagonal, column 1 the
        /// diagonal and column 2 the super-diagonal of each row; pdVector holds the right-hand side
        /// and receives the solution. With bFirstCall the matrix is first factorised in place,
        /// turning column 0 into elimination multipliers and column 1 into reduced pivots, so a
        /// call with false can reuse that factorisation. Returns false for fewer than two rows or a
        /// pivot near zero.
        /// </summary>
        private bool TriagonalElimination(long lMatrixDimension, double[,] ppdMatrix, double[] pdVector, bool bFirstCall)
        {
            int i;

            if (lMatrixDimension < 2)
                return false;

            if (bFirstCall)
            {
                for (i = 1; i < lMatrixDimension; i++)
                {
                    if (Math.Abs(ppdMatrix[i - 1, 1]) < EPSILON)
                        return false;

                    ppdMatrix[i, 0] /= ppdMatrix[i - 1, 1];
                    ppdMatrix[i, 1] -= ppdMatrix[i, 0] * ppdMatrix[i - 1, 2];
                }
                if (Math.Abs(ppdMatrix[lMatrixDimension - 1, 1]) < EPSILON)
                    return false;
            }

            // Forward substitution with the stored multipliers, then back substitution from the
            // last row upward.
            for (i = 1; i < lMatrixDimension; i++)
                pdVector[i] -= ppdMatrix[i, 0] * pdVector[i - 1];

            pdVector[lMatrixDimension - 1] /= ppdMatrix[lMatrixDimension - 1, 1];

            for (i = (int)lMatrixDimension - 2; i >= 0; i--)
                pdVector[i] = (pdVector[i] - ppdMatrix[i, 2] * pdVector[i + 1]) / ppdMatrix[i, 1];

            return true;
        }


        /// <summary>
        /// On success, row l of Matrix holds the coefficients of segment l: b in column 0, d in
        /// column 1 and c in column 2. These give y = y[l] + b·t + c·t² + d·t³ with t = x − x[l].
        /// Fewer than one point leaves Matrix untouched; one point gives an all-zero matrix.
        /// </summary>
        public bool CubicSpline(ref double[,] Matrix, double[] pdPointsX, double[] pdPointsY, long lPoints)
        {
            if (lPoints < 1)
                return true;

            Matrix = new double[lPoints, 3];
            if (Matrix == null)
                return false;

            double[,] ppdCurveMatrix = Matrix;

            if (lPoints < 2)
                return true;

            // With two points only the slope is stored; for example, (0,1) and (2,5) give
            // Matrix[0,0] = 2.
            if (lPoints < 3)
            {
                if (Math.Abs(pdPointsX[1] - pdPointsX[0]) < EPSILON)
                    return false;

                ppdCurveMatrix[0, 0] = (pdPointsY[1] - pdPointsY[0]) / (pdPointsX[1] - pdPointsX[0]);

                return true;
            }

            double[] pdVector = new double[lPoints];
            if (pdVector == null)
                return false;

            // Repeated or decreasing x values make the fit fail.
            for (long l = 0; l < lPoints - 1; l++)
                if (pdPointsX[l + 1] <= pdPointsX[l])
                    return false;

            // Row l relates the c values at knots l, l+1 and l+2. The weights are the segment
            // spacings, and the right side is 3 times the change in secant slope across knot l+1.
            for (long l = 0; l < lPoints - 2; l++)
            {
                ppdCurveMatrix[l, 0] = pdPointsX[l + 1] - pdPointsX[l];
                ppdCurveMatrix[l, 1] = 2 * (pdPointsX[l + 2] - pdPointsX[l]);
                ppdCurveMatrix[l, 2] = pdPointsX[l + 2] - pdPointsX[l + 1];
                pdVector[l] = 3 * ((pdPointsY[l + 2] - pdPointsY[l + 1]) / (pdPointsX[l + 2] - pdPointsX[l + 1]) - (pdPointsY[l + 1] - pdPointsY[l]) / (pdPointsX[l + 1] - pdPointsX[l]));
            }

            if (lPoints == 3)
            {
                pdVector[0] /= 3;
                ppdCurveMatrix[0, 1] *= 0.5;

                ppdCurveMatrix[0, 2] = pdVector[0] / ppdCurveMatrix[0, 1];
                ppdCurveMatrix[1, 2] = pdVector[0] / ppdCurveMatrix[0, 1];
                ppdCurveMatrix[2, 2] = pdVector[0] / ppdCurveMatrix[0, 1];
            }
            else
            {
                // The first and last rows are adjusted so the system involves only the interior c
                // values; the end values are set afterwards by extrapolation.
                pdVector[0] *= (pdPointsX[2] - pdPointsX[1]) /
                               (pdPointsX[2] - pdPointsX[0]);
                pdVector[lPoints - 3] *= (pdPointsX[lPoints - 2] - pdPointsX[lPoints - 3]) /
                                         (pdPointsX[lPoints - 1] - pdPointsX[lPoints - 3]);
                ppdCurveMatrix[0, 1] -= pdPointsX[1] - pdPointsX[0];
                ppdCurveMatrix[lPoints - 3, 1] -= pdPointsX[lPoints - 1] - pdPointsX[lPoints - 2];
                ppdCurveMatrix[0, 2] -= pdPointsX[1] - pdPointsX[0];
                ppdCurveMatrix[lPoints - 3, 0] -= pdPointsX[lPoints - 1] - pdPointsX[lPoints - 2];

                if (!TriagonalElimination(lPoints - 2, ppdCurveMatrix, pdVector, true))
                    return true;

                // The solution for interior knots 1 to lPoints-2 is moved into column 2, shifted
                // down one row.
                for (long l = 0; l < lPoints - 2; l++)
                    ppdCurveMatrix[l + 1, 2] = pdVector[l];

                // c at each end knot is extrapolated linearly from its two neighbours, in
                // proportion to the spacing.
                ppdCurveMatrix[0, 2] = ppdCurveMatrix[1, 2] + (pdPointsX[1] - pdPointsX[0]) *
                                       (ppdCurveMatrix[1, 2] - ppdCurveMatrix[2, 2]) / (pdPointsX[2] - pdPointsX[1]);
                ppdCurveMatrix[lPoints - 1, 2] = ppdCurveMatrix[lPoints - 2, 2]
                                                 + (pdPointsX[lPoints - 1] - pdPointsX[lPoints - 2]) *
                                                 (ppdCurveMatrix[lPoints - 2, 2] - ppdCurveMatrix[lPoints - 3, 2]) / (pdPointsX[lPoints - 2] - pdPointsX[lPoints - 3]);
            }

            // From consecutive c values, with h the spacing of segment l: d = (c[l+1] − c[l]) /
            // (3h) and b = secant slope − h(c[l+1] + 2c[l]) / 3.
            for (long l = 0; l < lPoints - 1; l++)
            {
                ppdCurveMatrix[l, 0] = (pdPointsY[l + 1] - pdPointsY[l]) / (pdPointsX[l + 1] - pdPointsX[l])
                                       - (pdPointsX[l + 1] - pdPointsX[l]) * (ppdCurveMatrix[l + 1, 2] + 2 * ppdCurveMatrix[l, 2]) / 3;
                ppdCurveMatrix[l, 1] = (ppdCurveMatrix[l + 1, 2] - ppdCurveMatrix[l, 2]) / (3 * (pdPointsX[l + 1] - pdPointsX[l]));
            }

            return true;
        }

        /// <summary>
        /// Maps lElements values from pdSource into pdDestination through the curve defined by the
        /// points. Returns false for a null array, coincident points or a failed fit.
        /// </summary>
        public bool CubicSplineTranslate(double[] pdDestination, double[] pdSource, long lElements, double[] pdPointsX, double[] pdPointsY, long lPoints)
        {
            double[,] ppdSource = null;
            double[,] ppdCurveMatrix;
            double dSlope, dOffset, dValue;
            long i, k;
            int j = 0;

            if (lElements < 1)
                return true;

            if (pdPointsX == null || pdPointsY == null || pdDestination == null || pdSource == null)
                return false;

            if (lPoints < 2)
            {
                dOffset = pdPointsY[0];
                j = 0;
                for (i = lElements; i-- != 0; )
                    pdDestination[j++] = dOffset;
                return true;
            }

            if (lPoints < 3)
            {
                if (Math.Abs(pdPointsX[1] - pdPointsX[0]) < 1e-50)
                    return false;

                // For example, points (0,1) and (2,5) give slope 2 and offset 1, so a source value
                // 3 maps to 7.
                dSlope = (pdPointsY[1] - pdPointsY[0]) / (pdPointsX[1] - pdPointsX[0]);
                dOffset = pdPointsY[0] - dSlope * pdPointsX[0];

                j = 0;
                for (i = lElements; i-- != 0; )
                    pdDestination[j] = dSlope * pdSource[j++] + dOffset;
                return true;
            }

            if (!CubicSpline(ref ppdSource, pdPointsX, pdPointsY, lPoints))
                return false;

            ppdCurveMatrix = ppdSource;

            j = 0;
            for (i = lElements; i-- != 0;)
            {
                dValue = pdSource[j];
                // Picks the first segment whose right end exceeds the value, capped at the last
                // segment. Values below x[0] or beyond the last knot are extrapolated from the end
                // segments. With knots 0, 1, 2, 3, a value of 1.5 uses segment 1 with t = 0.5.
                for (k = 0; k < lPoints - 2; k++)
                    if (pdPointsX[k + 1] > dValue)
                        break;

                dValue -= pdPointsX[k];
                // Horner form of y[k] + b·t + c·t² + d·t³.
                pdDestination[j] = ((ppdCurveMatrix[k, 1] * dValue + ppdCurveMatrix[k, 2]) * dValue + ppdCurveMatrix[k, 0]) * dValue + pdPointsY[k];
                j++;
            }
            return true;
        }
    }
}
