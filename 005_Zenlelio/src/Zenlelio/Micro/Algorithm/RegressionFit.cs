namespace Zenlelio.Micro.Algorithm
{
    using System;
    using System.Windows;
    /// <summary>
    /// Class of methods to calculate fits for a set of measured data points.
    /// </summary>
    public class RegressionFit
    {
        /// <summary>
        /// Calculate polynom fit for a set of data points.
        /// </summary>
        /// <param name="polynomDegree">Polynom degree, 0≤polynomDegree≤Number of data points - 1</param>
        /// <param name="dataPoints">Set of data points</param>
        /// <returns>Polynom coefficients</returns>
        public static double[] CalculatePolynomFit(int polynomDegree, Point[] dataPoints)
        {
            // An empty array gives stopIndex -1, which fails the range check in the overload.
            return CalculatePolynomFit(polynomDegree, dataPoints, 0, dataPoints.GetLength(0) - 1);
        }

        /// <summary>
        /// Calculate polynom fit for a set of data points inside an interval
        /// </summary>
        /// <param name="polynomDegree">Polynom degree, 0≤polynomDegree≤Number of data points - 1</param>
        /// <param name="dataPoints">Set of data points</param>
        /// <param name="startIndex">First index in data points, 0≤startIndex≤stopIndex≤dataPoints.Length-1</param>
        /// <param name="stopIndex">Last index, startIndex≤stopIndex≤dataPoints.Length-1</param>
        /// <returns>Polynom coefficients</returns>
        public static double[] CalculatePolynomFit(int polynomDegree, Point[] dataPoints, int startIndex, int stopIndex)
        {
            int coefficientsCount = polynomDegree + 1;
            int datapointsCount = stopIndex - startIndex + 1;

            // Check input argumentes.
            if (polynomDegree < 0)
            {
                throw new ArgumentException("Polynom degree must be >= 0");
            }

            // The range is inclusive at both ends, so startIndex equal to stopIndex selects a
            // single point, which only fits degree 0.
            if (startIndex < 0 || startIndex > stopIndex || stopIndex >= dataPoints.GetLength(0))
            {
                throw new ArgumentException("Start index or stop index is out of range");
            }

            // A polynomial of degree n has n + 1 coefficients, so at least n + 1 points are
            // needed, e.g. degree 2 needs 3 points.
            if (datapointsCount < coefficientsCount)
            {
                throw new ArgumentException("Too less data points for fitting.");
            }

            // Create matrix A.
            MatrixND A = new MatrixND(0, coefficientsCount, 0.0);

            for (int i = 0; i < datapointsCount; i++)
            {
                double[] rowA = new double[coefficientsCount];

                // Calculate x^j with j = 0, 1, 2, ... polynomDegree.
                double woef = 1.0;
                int xIndex = startIndex + i;
                // Each row holds 1, x, x², … x^polynomDegree for one point; the power is built by
                // repeated multiplication, so large x with a high degree can overflow to infinity.
                for (int j = 0; j < coefficientsCount; j++)
                {
                    rowA[j] = woef;
                    woef *= dataPoints[xIndex].X;
                }

                A.AppendRow(rowA);
            }

            MatrixND A_transpose = A.Transpose();
            MatrixND A_prod = A_transpose * A;
            VectorND B = new VectorND(datapointsCount);

            for (int i = 0; i < datapointsCount; i++)
            {
                B[i] = dataPoints[startIndex + i].Y;
            }

            VectorND v = MatrixND.Multiply(A_transpose, B);
            // The normal matrix AᵀA is symmetric and, when at least polynomDegree + 1 distinct x
            // values are in the range, positive definite; repeated x values can make it singular
            // even though the count check passed.
            VectorND p = A_prod.SolvePositiveSymmetricMatrix(v);

            return p.Values;
        }

        /// <summary>
        /// Calculate function value y at position xPosition.
        /// y = p0 + p1 * xPosition + p2 * xPosition^2 + p3 * xPosition^3 + ...
        /// </summary>
        /// <param name="xPosition">X position</param>
        /// <param name="polynomCoefficients">Polynom coefficients p = (p0, p1, ...)</param>
        /// <returns>Function value y</returns>
        public static double CalculatePolynomValue(double xPosition, double[] polynomCoefficients)
        {
            // This holds the coefficient count, one more than the degree; an empty array gives 0.
            int polynomDegree = polynomCoefficients.GetLength(0);
            double y = 0.0;

            // Horner-free evaluation: woef carries xPosition^i while the sum is built from the
            // lowest power up.
            double woef = 1.0;
            for (int i = 0; i < polynomDegree; i++)
            {
                y += woef * polynomCoefficients[i];
                woef *= xPosition;
            }

            return y;
        }

        /// <summary>
        /// Calculate polynom function for x values from startX to stopX.
        /// </summary>
        /// <param name="startX">Start position for x value</param>
        /// <param name="stopX">Stop position for x value</param>
        /// <param name="increment">Increment for x values</param>
        /// <param name="polynomCoefficients"> Polynom coefficients</param>
        /// <returns>Resulting polynom function as a set of points</returns>
        public static Point[] CalculatePolynomFunction(double startX, double stopX, double increment, double[] polynomCoefficients)
        {
            int coefficientsCount = polynomCoefficients.GetLength(0);

            if (stopX <= startX || increment <= 0 || coefficientsCount > polynomCoefficients.GetLength(0))
            {
                throw new ArgumentException("Argument out of range.");
            }

            // Adding 1.5 counts both end points and rounds the step count to the nearest integer,
            // e.g. startX 0, stopX 1, increment 0.25 gives (int)(1.5 + 4) = 5 points at 0, 0.25,
            // 0.5, 0.75, 1.0.
            int resultCount = (int)(1.5 + (stopX - startX) / increment);
            // A very small increment relative to the span can overflow the cast, which this check
            // may catch.
            if (resultCount <= 0)
            {
                throw new ArgumentException("Argument out of range.");
            }

            Point[] polynomFunction = new Point[resultCount];

            double xPosition = startX;
            for (int i = 0; i < resultCount; i++)
            {
                double yValue = 0.0;

                // Calculate polynom.
                double woef = 1.0;
                for (int j = 0; j < coefficientsCount; j++)
                {
                    yValue += woef * polynomCoefficients[j];
                    woef *= xPosition;
                }

                polynomFunction[i].X = xPosition;
                polynomFunction[i].Y = yValue;

                // Positions are accumulated by repeated addition, so rounding error grows with the
                // index and the last x can differ slightly from stopX.
                xPosition += increment;
            }

            return polynomFunction;
        }
    }
}
