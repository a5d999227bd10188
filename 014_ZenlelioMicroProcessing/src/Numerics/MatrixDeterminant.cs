/*
 * The determinant of a square Matrix (absent; standard definition), computed by Gaussian
 * elimination with partial pivoting. The registration divides chi-squared by the skew's
 * determinant (the area or volume change of the transform).
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
    /// <summary>
    /// Brings a square Matrix to upper-triangular form by Gaussian elimination with partial
    /// pivoting, and returns the product of the pivots with its sign flipped once for each row
    /// swap.
    /// </summary>
    public static class MatrixDeterminantExtensions
    {
        public static double Determinant(this Matrix matrix)
        {
            int n = matrix.Height;
            // A non-square matrix throws; a 0×0 matrix skips the loop and returns 1.
            if (n != matrix.Width)
            {
                throw new ArgumentException("The determinant needs a square matrix.");
            }

            var a = (double[,])matrix;
            double determinant = 1;
            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                // Picks the row at or below the diagonal with the largest absolute entry in this
                // column, so the division below never uses a smaller pivot than it has to.
                for (int row = column + 1; row < n; row++)
                {
                    if (Math.Abs(a[row, column]) > Math.Abs(a[pivot, column]))
                    {
                        pivot = row;
                    }
                }

                // If even the largest entry is zero, the whole column below the diagonal is zero,
                // so the matrix is singular.
                if (a[pivot, column] == 0)
                {
                    return 0;
                }

                if (pivot != column)
                {
                    for (int k = 0; k < n; k++)
                    {
                        double swap = a[column, k];
                        a[column, k] = a[pivot, k];
                        a[pivot, k] = swap;
                    }

                    // Each row swap negates the determinant.
                    determinant = -determinant;
                }

                determinant *= a[column, column];
                for (int row = column + 1; row < n; row++)
                {
                    // For [[2,1],[4,3]], row 1 is the pivot and the rows swap, giving -1 × 4 = -4.
                    // The factor is 0.5, so row 1 becomes [0,-0.5], and the result is -4 × -0.5 =
                    // 2.
                    double factor = a[row, column] / a[column, column];
                    // Starts at column because the entries to its left are already zero.
                    for (int k = column; k < n; k++)
                    {
                        a[row, k] -= factor * a[column, k];
                    }
                }
            }

            return determinant;
        }
    }
}
