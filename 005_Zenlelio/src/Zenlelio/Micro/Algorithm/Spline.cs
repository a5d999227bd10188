using System;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Algorithm;

public static class Spline
{
    /// <summary>
    /// Calculates the spline polynomial coefficients that describe spline curve through the points.
    /// </summary>
    /// <remarks>
    /// The method fits n-1 polynomials of order 3 to the n given points. The fit is done such that
    /// the second order derivative is zero at the outer boundaries. The resulting polynomial
    /// coefficients for the fitted interval are:
    /// A0 x^3 + A1 x^2 + A2 x^1 + A3   (order: A3 -> A0)
    /// </remarks>
    /// <returns>Coefficients field.</returns>
    public static double[][] GetSplineCoefficients(PointCollection points)
    {
        // Two points give one interval and the smallest solvable case. A null collection is
        // rejected here rather than failing later on Count.
        if ((points is null) || (points.Count < 2))
        {
            const string message = "Too less data points for spline fitting.";
            throw new ArgumentException(message);
        }

        // set polynom order
        const int firstDim = 4;

        // number of intervals = polynoms
        var n = points.Count - 1;

        // Each row of coef holds one cubic for the interval that starts at points[i], in powers of
        // (x - points[i].X), highest power first.
        double[][] coef;

        // coefficients of the polynomials: Af(x) = Ac[i,3] * x^3 + Ac[i,2] * x^2 + Ac[i,1] * x + Ac[i,0] 
        coef = new double[n][];

        // 1 degree less as outher nodes are fixed to value 0.0
        var mU = new double[n - 1];

        // Matrix components for calculation of the second derivatives on the inner nodes 
        var M = new double[n - 1, n - 1];

        // Second derivatives at the nodes
        var nodalSecondDers = new double[n + 1];

        // Boundary conditions: second derivative at bounds set to zero 
        nodalSecondDers[0] = 0.0;
        // Natural spline ends: both outer second derivatives stay zero, and only the n-1 inner
        // ones are solved for.
        nodalSecondDers[n] = 0.0;

        // Check for wrong x order
        for (var c1 = 0; c1 < n; c1++)
        {
            // Rows are allocated in the same pass as the ordering check, so every row exists
            // before the coefficient loop writes to it.
            coef[c1] = new double[firstDim];

            // Strictly increasing x is required. Equal x values would give zero-width intervals
            // and a singular system.
            if (points[c1 + 1].X - points[c1].X <= 0)
            {
                const string message = "The points do not meet the constraint of increasing x values.";
                throw new ArgumentException(message);
            }
        }

        // initialisation of sides
        var h = points[1].X - points[0].X;
        // h and dy carry the width and rise of the previous interval into the next loop step. They
        // start with interval 0.
        var dy = points[1].Y - points[0].Y;

        // Fill tridiagonal matrix components and second derivative vector. (See also Burlish-Stoer).
        double diffX0, diffY0;
        for (var c1 = 0; c1 < (n - 1); c1++)
        {
            // diffX0 takes the width of the interval left of inner node c1+1, and h becomes the
            // width of the interval right of it.
            diffX0 = h;
            h = points[c1 + 2].X - points[c1 + 1].X;

            // Calculate distance to next point (the x order check above rules out zero division)
            diffY0 = dy;
            dy = points[c1 + 2].Y - points[c1 + 1].Y;

            // The diagonal entry is 2·(h_left + h_right). With widths 0.2 and 0.3 this gives 1.0.
            M[c1, c1] = 2.0 * (diffX0 + h);

            // The last inner row has no neighbour to its right. Skipping it keeps the off-diagonal
            // writes inside the (n-1)×(n-1) matrix.
            if (c1 != (n - 2))
            {
                M[c1 + 1, c1] = h;
                M[c1, c1 + 1] = h;
            }

            // The right-hand side is 3·(slope right − slope left). With slopes 2 and 1 this gives
            // 3.
            mU[c1] = 3.0 * (dy / h - diffY0 / diffX0);
        }

        // Calculate the inner second derivatives by solving the linear system of equations
        var mMmat = new MatrixND(M);
        // With exactly two points n-1 is zero, so the vector and matrix are empty.
        var mUvec = new VectorND(mU);

        // Abfangen singulärer (schlecht konditionierter) Systeme:
        // Die logarithmische Reskalierung von Punkten kann ein Steuerpunktsauseinanderziehen proportional kleinster x Werte bewirken (bei 0,0)
        // Die dadurch sehr kleinen erste Ableitungen/erste Differenzen an der Stelle 0,0 können dazu führen, dass sich -
        // trotz wachsender x und y - Werten im Verlauf der Punkte - auf der rechten Seite des Gleichungssystem Mathm=u stehende Vektor
        // sehr nahe dem Nullvektor annähert.
        // Die Systemmatrix M ist aber nicht singulär (die Pivotelemente werden nicht numerisch 0,0)
        // So bleibt die das Gleichungssystem lösende Funktion des Matrix-Objektes erfolglos, liefert aber nullwertige Bestandteile des Lösungsvektors.
        // In dem Fall geht der Aufruf überscommun ohne Gegenmaßnahmen in einen AccessViolation Fehler über.
        var Msol = mMmat.SolvePositiveSymmetricMatrix(mUvec);
        // The solver result has to give one value per inner node before it is copied into
        // nodalSecondDers.
        if (Msol.Values.Length != (n - 1))
        {
            throw new ArgumentException("Index is outside the bounds of the array.");
        }

        // Fill the second derivative array for inner nodes (overwrite the preset bound condition values)
        for (var c1 = 0; c1 < (n - 1); c1++)
        {
            // The inner nodes are offset by one because index 0 is the fixed left boundary.
            nodalSecondDers[c1 + 1] = Msol.Values[c1];
        }

        // Calculate polynomial coefficients
        for (var c1 = 0; c1 < n; c1++)
        {
            //Calculate distance to next point
            diffY0 = points[c1 + 1].Y - points[c1].Y;
            diffX0 = points[c1 + 1].X - points[c1].X;

            // Check for X-range of a single spline
            if (Math.Abs(diffX0) < 0.0000001)
            {
                // For a near-zero width the cubic and linear terms are zeroed, which avoids
                // dividing by diffX0.
                coef[c1][0] = 0; // x^3 coeff
                coef[c1][2] = 0; // x^1 coeff
            }
            else
            {
                // third-order polynoms in format Ax^3 + Bx^2 + Cx + D produced from second derivative of cubic spline 
                coef[c1][0] = (nodalSecondDers[c1 + 1] - nodalSecondDers[c1]) / (3.0 * diffX0); // x^3 coeff
                // The linear term is slope − h·(S[i+1] + 2·S[i])/3, using the stored
                // second-derivative values S.
                coef[c1][2] = (diffY0 / diffX0) - diffX0 * (nodalSecondDers[c1 + 1] + 2.0 * nodalSecondDers[c1]) / 3.0; // x^1 coeff
            }

            // Reduce X and Y to the node's values. Y has been issued before!
            coef[c1][1] = nodalSecondDers[c1]; // x^2 coeff
            // The constant term is the left node's y, because the polynomial is evaluated at x −
            // points[i].X.
            coef[c1][3] = points[c1].Y;        // x^0 coeff

        }

        return coef;
    }

    /// <summary>
    /// Calculates the spline polynomial coefficients that describe spline curve through the points.
    /// </summary>
    /// <remarks>
    /// The method fits polynomials of order 3 to the given points. The fit is done such that
    /// the second order derivative is zero at the outer boundaries. The 
    /// resulting polynomial coefficients for the fitted interval are:
    /// A0x^3 + A1x^2 + A2x^1 + A3   (order: A3 -> A0)
    /// </remarks>
    /// <param name="splinePoints">The set of points through that the spline shall go.
    /// The X coordinate of epoints can be equal but must never decrease. Further, points need to
    /// be normalized between (0,0) and (1,1). technically, points at (0,0) and (1,1) are added
    /// automatically. Normalization is tested and if normalization fails, the method throws.
    /// You can also use the method without pointsNormalized be set to false.</param>
    /// <param name="pointsNormalized">Flag specifies if the points need to be normalized. If
    /// true, the points are tested and a problem throws an exception. If false the normalization
    /// is not tested.</param>
    /// <returns>Coefficients field.</returns>
    public static double[][] GetSplineCoefficients(PointCollection splinePoints, bool pointsNormalized)
    {
        // In normalized mode the caller passes only inner points. (0,0) and (1,1) are added here
        // as fixed ends.
        if (pointsNormalized)
        {
            if (splinePoints == null)
            {
                // With null or no points in this mode, the spline becomes the two end points only,
                // which is the line through (0,0) and (1,1).
                splinePoints = new PointCollection();
            }

            foreach (var point in splinePoints)
            {
                if ((point.X < 0) || (point.X > 1) || (point.Y < 0) || (point.Y > 1))
                {
                    throw new ArgumentException("Spline points need to be normalized.");
                }

                // The end points 0 and 1 are excluded because they are added automatically, and a
                // duplicate x would fail the increasing-x check.
                if ((point.X == 0) || (point.X == 1))
                {
                    throw new ArgumentException("The x coordinates must not be 0 or 1.");
                }
            }

            // The caller's collection is left unchanged, and the end points are inserted into a
            // copy.
            var mPointSet = splinePoints.Clone();
            mPointSet.Insert(0, new Point(0, 0));
            mPointSet.Add(new Point(1, 1));

            return GetSplineCoefficients(mPointSet);
        }

        // In the other mode a null collection reaches the overload above and throws there.
        return GetSplineCoefficients(splinePoints);
    }

    /// <summary>
    /// Calculates the polynomial value at specific orthogonal position.
    /// </summary>
    /// <remarks>
    /// The method calculates the value of a polynomial at specific position by utilising Horner's 
    /// algorithm.
    /// </remarks>
    /// <param name="xPosition">Position where to calculate the value.
    /// </param>
    /// <param name="polynomCoefficients">The polynomial examined.
    /// </param>
    public static double CalculatePolynomialValue(double xPosition, double[] polynomCoefficients)
    {
        // The coefficients run from highest power to constant.
        var coefSize = polynomCoefficients.GetLength(0);

        var result = 0.0;
        var valueMult = 1.0;

        // The powers are built up from the last coefficient. For [1,2,3,4] at x=2 this gives
        // 4+3·2+2·4+1·8=26.
        for (var c1 = coefSize - 1; c1 >= 0; c1--)
        {
            result += valueMult * polynomCoefficients[c1];
            valueMult *= xPosition;
        }

        return result;
    }

    /// <summary>
    /// Calculates the spline value at a certain position.
    /// </summary>
    /// <remarks>
    /// The method calculates the value of a normalized spline at specific position by using Horner's
    /// algorithm to calculate the polynomial at particular position.
    /// </remarks>
    /// <param name="xPosition">Spline value position between 0.0 and 1.0.
    /// </param>
    /// <param name="polynomCoefficients">Polynomial coefficients field of the spline.
    /// </param>
    /// <param name="points">The curve fitting points. The points need to obey a couple of rules.
    /// Specifically the x values of the points must not be equal and must increase along the order
    /// of the collection. Further, the point x values must fit between 0 and 1 inclusive. If the
    /// number of polynomials is n + 1, the array of points need to contain only n elements.
    /// </param>
    /// <returns>
    /// Calculated value
    /// </returns>
    public static double CalculateNormalizedSplineValue(
        double xPosition,
        double[][] polynomCoefficients,
        PointCollection points)
    {
        // These checks match the normalized fitting overload, so the same inner points can be
        // passed here.
        if (points == null)
        {
            points = new PointCollection();
        }

        foreach (var point in points)
        {
            if ((point.X < 0) || (point.X > 1) || (point.Y < 0) || (point.Y > 1))
            {
                throw new ArgumentException("Spline points need to be normalized.");
            }

            if ((point.X == 0) || (point.X == 1))
            {
                throw new ArgumentException("The x coordinates must not be 0 or 1.");
            }
        }

        // Only (0,0) is prepended. Interval starts are all that lookup needs, so the (1,1) end
        // point is not added.
        var mPointSet = new PointCollection();
        mPointSet.Add(new Point(0, 0));

        foreach (var point in points)
        {
            mPointSet.Add(point);
        }

        return CalculateSplineValue(xPosition, polynomCoefficients, mPointSet);
    }

    /// <summary>
    /// Calculates the original spline value at a certain position.
    /// </summary>
    /// <remarks>
    /// The method calculates the value of a spline at specific position by using Horner's
    /// algorithm to calculate the polynomial at particular position.
    /// </remarks>
    /// <param name="xPosition">Spline value position. Should be between points.X[0] and points.X[last].
    /// Values outside are extrapolated.
    /// </param>
    /// <param name="polynomCoefficients">Polynomial coefficients field of the spline.
    /// </param>
    /// <param name="points">The curve fitting points. The points need to obey a couple of rules.
    /// Specifically the x values of the points must not be equal and must increase along the order
    /// of the collection. Further, the point x values must fit between 0 and 1 inclusive. If the
    /// number of polynomials is n + 1, the array of points need to contain only n elements.
    /// </param>
    /// <returns>
    /// Calculated value
    /// </returns>
    public static double CalculateSplineValue(
        double xPosition,
        double[][] polynomCoefficients,
        PointCollection points)
    {
        // Data check
        if (points == null)
        {
            // A null collection becomes empty, and polynomial 0 is then used unshifted.
            points = new PointCollection();
        }

        // Retrieve spline length.
        var polynomNumber = polynomCoefficients.GetLength(0);

        // A fit over k points gives k-1 polynomials, so up to polynomNumber+1 points are accepted.
        if (points.Count >= polynomNumber + 2)
        {
            throw new ArgumentException("The number of point intervals exceeds the polynomial number.");
        }

        // Determine spline index
        var polynomIndex = 0;
        // Only the first polynomNumber points are scanned, as the starts of the intervals.
        var m_points = Math.Min(polynomCoefficients.Length, points.Count);

        for (var c1 = 0; c1 < m_points; c1++)
        {
            // The last start not greater than x wins. Positions left of points[0] use polynomial
            // 0, and positions right of the last start use the last polynomial, which
            // extrapolates.
            if (xPosition >= points[c1].X)
            {
                polynomIndex = c1;
            }
        }

        // Scale spline parameter to end point of specific polynom
        if (points.Count > 0)
        {
            xPosition -= points[polynomIndex].X;
        }

        return CalculatePolynomialValue(xPosition, polynomCoefficients[polynomIndex]);
    }
}
