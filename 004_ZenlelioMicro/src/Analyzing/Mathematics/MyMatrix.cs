/*
 * Holds a dense matrix of double values as a list of row vectors and provides element-wise
 * arithmetic, products, transposition, triangular and Gauss solvers, and eigen decompositions of
 * symmetric matrices. Most instance operations change the matrix in place and return it for
 * chaining, while the operators and T() build new matrices. For symmetric eigenproblems,
 * Householder reduces the matrix to tridiagonal form and TQL then diagonalises it, both working on
 * the caller's vectors and matrix; Jacobi is a separate path that works on a copy. SolvePosSym
 * chains Cholesky, SolveLower and SolveUpper, and SolveGauss eliminates on copies before the same
 * back substitution. LoadFromXml and SaveToXml store rows as child elements under a "Matrix"
 * element.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenlelio.Micro.Analyzing.Mathematics
{
    /// <summary>
    /// Each row is a VectorRow, and the column count is kept apart from the rows, so an empty
    /// matrix still knows its width; AddRow, AddRows and Initialize size new rows from it.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GetDebugText()}", Type = "MyMatrix")]
    public class MyMatrix : List<VectorRow>, IXPersistable
    {
        /// <summary>
        /// Tiny positive value used as a threshold for near-zero diagonal entries and as a divisor
        /// guard in Cholesky.
        /// </summary>
        internal const double POSMIN = 5.562684646268003e-309;
        /// <summary>
        /// Added to a denominator that is exactly zero, so that division gives a very large finite
        /// or infinite number instead of NaN from 0/0.
        /// </summary>
        internal const double POSMIN2 = POSMIN + POSMIN;
        internal const int MAXDIM = 64;
        internal const double MYEPS = 1e-32;
        /// <summary>
        /// Relative tolerance for Jacobi convergence; it is scaled by the trace divided by the
        /// size.
        /// </summary>
        internal const double EPSILON = 1e-20;
        /// <summary>
        /// Width of every row; RowCount is the list's Count, but this value is set only by the
        /// constructors, Initialize, CopyInplace and LoadFromXml.
        /// </summary>
        private int columnCount;
        
        /// <summary>
        /// Passes 0 as the flag, so Jacobi never touches the 0x0 evec and only the eigenvalues come
        /// back.
        /// </summary>
        public static VectorCol EigenValueJacobi(MyMatrix a)
        {
            MyMatrix evec = new MyMatrix(0, 0);
            return Jacobi(a, evec, 0);
        }
        /// <summary>
        /// evec must be square with the size of a; it is reset to identity and its columns come
        /// back as the eigenvectors, matching the order of the returned values.
        /// </summary>
        public static VectorCol EigenVectorJacobi(MyMatrix a, MyMatrix evec)
        {
            return Jacobi(a, evec, 1);
        }
        /// <summary>
        /// v is only output storage of length n; src is overwritten, first with the Householder
        /// transformation and then with the eigenvectors in its columns, so pass a copy if the
        /// original is still needed.
        /// </summary>
        public static VectorCol EigenVectorSym(VectorCol v, MyMatrix src)
        {
            if ((v.Length != src.RowCount) || (v.Length != src.ColumnCount))
            {
                return null;
            }

            VectorCol vector = new VectorCol(src.RowCount);
            Householder(v, src, vector, 1);
            vector.s();
            return TQL(v, vector, src, 1);
        }
        /// <summary>
        /// Same path as EigenVectorSym, but with flag 0 no transformation is accumulated;
        /// Householder still changes the lower triangle of src.
        /// </summary>
        public static VectorCol EigenValueSym(VectorCol v, MyMatrix src)
        {
            if ((v.Length != src.ColumnCount) || (v.Length != src.RowCount))
            {
                return null;
            }

            VectorCol vector = new VectorCol(v.Length);
            Householder(v, src, vector, 0);
            return TQL(v, vector, src, 0);
        }

        /// <summary>
        /// Classic Jacobi method: each pass finds the largest off-diagonal element and rotates it
        /// to zero, working on a copy of a1 so the input is unchanged; when evecflag is nonzero the
        /// rotations are also applied to evec.
        /// </summary>
        public static VectorCol Jacobi(MyMatrix a1, MyMatrix evec, int evecflag)
        {
            int row;
            int col;
            int iter;
            int k;
            int ip = 0;
            int iq = 0;
            int rowCount = a1.RowCount;
            // With evecflag 0 only an empty matrix is rejected, so evec may have any size in that
            // case.
            if (((evecflag != 0) && ((rowCount != a1.ColumnCount) || (rowCount != evec.RowCount) || (rowCount != evec.ColumnCount))) || (rowCount == 0))
            {
                return null;
            }
            VectorCol v = new VectorCol(rowCount);
            MyMatrix a = new MyMatrix(a1);
            // A 1x1 matrix is already diagonal: its value is the eigenvalue and the eigenvector is
            // 1.
            if (rowCount == 1)
            {
                v[0] = a[0][0];
                if (evecflag != 0)
                {
                    evec[0][0] = 1.0;
                }
                return v;
            }
            if (evecflag != 0)
            {
                // Starting from identity lets the product of all rotations build up in evec.
                evec.SetDiag();
            }
            double trace = 0.0;
            for (k = 0; k < rowCount; k++)
            {
                trace += a[k][k];
            }
            // The tolerance follows the matrix scale; for example trace 30 with n 3 gives 1e-20 *
            // 30 / 3 = 1e-19.
            double threshold = (EPSILON * trace) / rowCount;
            // Number of elements below the diagonal, e.g. 3 for n = 3 and 6 for n = 4, used to
            // average their absolute values.
            double offDiagCount = (rowCount * (rowCount - 1)) / 2.0;
            // Each iteration does a single rotation, so the loop allows 50 rotations per
            // sub-diagonal element before stopping whether or not the average has fallen below the
            // threshold.
            for (iter = 0; iter < 50 * offDiagCount; iter++)
            {
                double absVal;
                double maxVal = 0.0;
                double offDiagSum = 0.0;
                // Only the lower triangle is scanned because the matrix is taken as symmetric;
                // with >= the last of equal maxima becomes the pivot (ip > iq).
                for (row = 1; row < rowCount; row++)
                {
                    for (col = 0; col < row; col++)
                    {
                        offDiagSum += absVal = Math.Abs(a[row][col]);
                        if (absVal >= maxVal)
                        {
                            maxVal = absVal;
                            ip = row;
                            iq = col;
                        }
                    }
                }
                // Stops once the mean absolute sub-diagonal value is below threshold; the diagonal
                // then holds the eigenvalues.
                if ((offDiagSum / offDiagCount) < threshold)
                {
                    break;
                }
                double diff = a[iq][iq] - a[ip][ip];
                // Equal diagonal entries give a 45-degree rotation: the tiny diff makes tan2 huge,
                // temp nearly 0, and sin and cos both about 0.7071.
                if (diff == 0.0)
                {
                    diff += POSMIN2;
                }
                // tan2 is tan of twice the angle, and sin and cos come from the half-angle
                // formulas; for [[2,1],[1,2]] the rotation below turns the matrix into diag(3,1).
                double tan2 = (2.0 * a[ip][iq]) / diff;
                double temp = 1.0 / (2.0 * Math.Sqrt((tan2 * tan2) + 1.0));
                double sin = Math.Sqrt(0.5 - temp);
                double cos = Math.Sqrt(0.5 + temp);
                // Both square roots are non-negative, so the sign of the angle is restored from
                // tan2.
                if (tan2 < 0.0)
                {
                    sin = -sin;
                }
                // Rotates columns ip and iq, then the loop below rotates the same rows, which
                // together form the similarity transform that zeroes a[ip][iq].
                for (row = 0; row < rowCount; row++)
                {
                    temp = (cos * a[row][iq]) + (sin * a[row][ip]);
                    a[row][ip] = (cos * a[row][ip]) - (sin * a[row][iq]);
                    a[row][iq] = temp;
                }
                for (col = 0; col < rowCount; col++)
                {
                    temp = (cos * a[iq][col]) + (sin * a[ip][col]);
                    a[ip][col] = (cos * a[ip][col]) - (sin * a[iq][col]);
                    a[iq][col] = temp;
                }
                if (evecflag != 0)
                {
                    // Only columns are rotated in evec, so it stays the running product of
                    // rotations and its columns stay orthonormal.
                    for (row = 0; row < rowCount; row++)
                    {
                        temp = (cos * evec[row][iq]) + (sin * evec[row][ip]);
                        evec[row][ip] = (cos * evec[row][ip]) - (sin * evec[row][iq]);
                        evec[row][iq] = temp;
                    }
                }
            }
            // Eigenvalues come in diagonal order, not sorted.
            for (row = 0; row < rowCount; row++)
            {
                v[row] = a[row][row];
            }
            return v;
        }
        /// <summary>
        /// Reduces a symmetric matrix to tridiagonal form in place, reading only its lower
        /// triangle. On return v holds the diagonal and e the sub-diagonal, with e[i] coupling rows
        /// i-1 and i and e[0] = 0; with evecflag nonzero a is replaced by the orthogonal
        /// transformation used.
        /// </summary>
        public static VectorCol Householder(VectorCol v, MyMatrix a, VectorCol e, int evecflag)
        {
            // Returns null before touching anything when the lengths differ.
            if ((v.Length != a.RowCount) || (v.Length != a.ColumnCount) || (v.Length != e.Length))
            {
                return null;
            }
            int i;
            int j;
            int k;
            int l;
            int length = v.Length;
            double scale;
            double hh;
            double h;
            double g;
            double f;
            // vector aliases v: it first keeps each step's h, and the final loops overwrite it
            // with the diagonal.
            VectorCol vector = v;
            // Works from the last row upward, each step zeroing row i left of the sub-diagonal
            // element a[i][l].
            for (i = length - 1; i > 0; i--)
            {
                l = i - 1;
                h = scale = 0.0;
                // For i = 1 there is nothing to eliminate, so e[1] is simply a[1][0] (else
                // branch).
                if (l > 0)
                {
                    // Dividing by the absolute row sum before squaring keeps h from overflowing or
                    // underflowing.
                    for (k = 0; k <= l; k++)
                    {
                        scale += Math.Abs(a[i][k]);
                    }
                    // A row that is already zero needs no reflection; h stays 0, which later skips
                    // accumulation for this row.
                    if (scale == 0.0)
                    {
                        e[i] = a[i][l];
                    }
                    else
                    {
                        for (k = 0; k <= l; k++)
                        {
                            a[i][k] = a[i][k] / scale;
                            h += a[i][k] * a[i][k];
                        }
                        f = a[i][l];
                        // g gets the sign opposite to f so that f - g adds magnitudes instead of
                        // cancelling.
                        g = (f > 0.0) ? -Math.Sqrt(h) : Math.Sqrt(h);
                        e[i] = scale * g;
                        h -= f * g;
                        // Guards the divisions by h below.
                        if (h == 0.0)
                        {
                            h += POSMIN2;
                        }
                        a[i][l] = f - g;
                        f = 0.0;
                        for (j = 0; j <= l; j++)
                        {
                            // Stores u/h in column i, the upper part, which the accumulation loop
                            // reads back later.
                            if (evecflag != 0)
                            {
                                a[j][i] = a[i][j] / h;
                            }
                            g = 0.0;
                            // These two loops compute the product of the symmetric matrix with u
                            // from the lower triangle alone, reading a[j][k] for k <= j and
                            // a[k][j] for k > j.
                            for (k = 0; k <= j; k++)
                            {
                                g += a[j][k] * a[i][k];
                            }
                            for (k = j + 1; k <= l; k++)
                            {
                                g += a[k][j] * a[i][k];
                            }
                            e[j] = g / h;
                            f += e[j] * a[i][j];
                        }
                        // hh corrects the vector so that the update below is a symmetric rank-two
                        // change.
                        hh = f / (h + h);
                        for (j = 0; j <= l; j++)
                        {
                            f = a[i][j];
                            e[j] = g = e[j] - (hh * f);
                            for (k = 0; k <= j; k++)
                            {
                                // Only the lower triangle up to row l is updated, in keeping with
                                // the symmetric storage.
                                a[j][k] = a[j][k] - ((f * e[k]) + (g * a[i][k]));
                            }
                        }
                    }
                }
                else
                {
                    e[i] = a[i][l];
                }
                // Saves h for row i; a zero here tells the accumulation loop that row i applied no
                // reflection.
                vector[i] = h;
            }
            vector[0] = 0.0;
            e[0] = 0.0;
            // Builds the transformation from the saved reflections in increasing order of i,
            // leaving the accumulated part as identity-padded rows and columns.
            if (evecflag != 0)
            {
                for (i = 0; i < length; i++)
                {
                    l = i - 1;
                    if (vector[i] != 0.0)
                    {
                        for (j = 0; j <= l; j++)
                        {
                            g = 0.0;
                            for (k = 0; k <= l; k++)
                            {
                                g += a[i][k] * a[k][j];
                            }
                            for (k = 0; k <= l; k++)
                            {
                                a[k][j] = a[k][j] - (g * a[k][i]);
                            }
                        }
                    }
                    // The diagonal entry is taken before the row and column are turned into
                    // identity entries.
                    vector[i] = a[i][i];
                    a[i][i] = 1.0;
                    for (j = 0; j <= l; j++)
                    {
                        a[j][i] = a[i][j] = 0.0;
                    }
                }
            }
            else
            {
                for (i = 0; i < length; i++)
                {
                    vector[i] = a[i][i];
                }
            }
            return v;
        }
        /// <summary>
        /// Implicit-shift QL on a tridiagonal matrix: dv comes in as the diagonal and ev as the
        /// sub-diagonal from Householder, and dv comes back as the unsorted eigenvalues. When
        /// evecflag is nonzero the plane rotations are applied to zm's columns, so a zm from
        /// Householder ends up holding the eigenvectors.
        /// </summary>
        public static VectorCol TQL(VectorCol dv, VectorCol ev, MyMatrix zm, int evecflag)
        {
            // Returns null when the vector lengths differ or, if eigenvectors are wanted, when zm
            // is not square with the size of dv.
            if ((dv.Length != ev.Length) || ((evecflag != 0) && ((evecflag == 0) || (zm.RowCount != zm.ColumnCount) || (zm.RowCount != dv.Length))))
            {
                return null;
            }
            VectorCol vector = dv;
            MyMatrix matrix = zm;
            MyVector offDiag = ev;
            MyVector diag = vector;
            int i;
            int k;
            int m;
            int count = zm.RowCount;
            // Moves each coupling down one place so that offDiag[i] links i and i+1, and the last
            // entry becomes 0.
            for (i = 1; i < count; i++)
            {
                offDiag[i - 1] = offDiag[i];
            }
            offDiag[count - 1] = 0.0;
            double s;
            double r;
            double p;
            double g;
            double f;
            double c;
            double b;
            for (int l = 0; l < count; l++)
            {
                int iterations = 0;
                do
                {
                    // Finds the first m >= l whose coupling is negligible; m == l means diag[l]
                    // has converged.
                    for (m = l; m < count - 1; m++)
                    {
                        double dd = Math.Abs(diag[m]) + Math.Abs(diag[m + 1]);
                        // Negligible means that adding it does not change the float sum, so the
                        // test works at single precision whatever the scale.
                        if (((float)(Math.Abs(offDiag[m]) + dd)) == ((float)dd))
                        {
                            break;
                        }
                    }
                    if (m != l)
                    {
                        iterations++;
                        double denom = 2.0 * offDiag[l];
                        if (denom == 0.0)
                        {
                            denom += POSMIN2;
                        }
                        // The shift comes from the leading 2x2 block; Sign gives r the sign of g
                        // so the sum never cancels.
                        g = (diag[l + 1] - diag[l]) / denom;
                        r = Pythag(g, 1.0);
                        double shift = g + Sign(r, g);
                        if (shift == 0.0)
                        {
                            shift += POSMIN2;
                        }
                        g = (diag[m] - diag[l]) + (offDiag[l] / shift);
                        s = c = 1.0;
                        p = 0.0;
                        // Sweeps rotations from m-1 down to l, chasing the bulge and updating
                        // diagonal and couplings.
                        for (i = m - 1; i >= l; i--)
                        {
                            f = s * offDiag[i];
                            b = c * offDiag[i];
                            offDiag[i + 1] = r = Pythag(f, g);
                            // A zero rotation radius means the block has split early; the pending
                            // shift p is applied and the sweep ends.
                            if (r == 0.0)
                            {
                                diag[i + 1] = diag[i + 1] - p;
                                offDiag[m] = 0.0;
                                break;
                            }
                            s = f / r;
                            c = g / r;
                            g = diag[i + 1] - p;
                            r = ((diag[i] - g) * s) + ((2.0 * c) * b);
                            diag[i + 1] = g + (p = s * r);
                            g = (c * r) - b;
                            // Each rotation mixes columns i and i+1 of matrix for every row.
                            if (evecflag != 0)
                            {
                                for (k = 0; k < count; k++)
                                {
                                    f = matrix[k][i + 1];
                                    matrix[k][i + 1] = (s * matrix[k][i]) + (c * f);
                                    matrix[k][i] = (c * matrix[k][i]) - (s * f);
                                }
                            }
                        }
                        if ((r != 0.0) || (i == 0))
                        {
                            diag[l] = diag[l] - p;
                            offDiag[l] = g;
                            offDiag[m] = 0.0;
                        }
                    }
                } while (m != l);
                if (iterations > 192)
                {
                    break;
                }
            }
            return vector;
        }
        /// <summary>
        /// Returns sqrt(a*a + b*b) by factoring out the larger magnitude, so squaring cannot
        /// overflow; e.g. (3,4) gives 4 * sqrt(1 + 0.5625) = 5.
        /// </summary>
        private static double Pythag(double a, double b)
        {
            double absA = Math.Abs(a);
            double absB = Math.Abs(b);
            if (absA > absB)
            {
                return (absA * Math.Sqrt(1.0 + Sqr(absB / absA)));
            }
            if (absB == 0.0)
            {
                return 0.0;
            }
            return (absB * Math.Sqrt(1.0 + Sqr(absA / absB)));
        }
        /// <summary>
        /// Magnitude of a with the sign of b, but b = 0 counts as negative: Sign(3,0) = -3.
        /// </summary>
        private static double Sign(double a, double b)
        {
            return (!(b > 0.0) ? -Math.Abs(a) : Math.Abs(a));
        }
        private static double Sqr(double a)
        {
            if (a != 0.0)
            {
                return (a * a);
            }
            return 0.0;
        }
        public MyMatrix()
        {
        }
        /// <summary>
        /// Sets the width only; rows are added later with AddRow or AddRows.
        /// </summary>
        public MyMatrix(int columnCount)
        {
            this.columnCount = columnCount;
        }
        /// <summary>
        /// Creates rowCount rows of width columnCount.
        /// </summary>
        public MyMatrix(int rowCount, int columnCount)
        {
            Initialize(rowCount, columnCount);
        }
        /// <summary>
        /// Copies through CopyInplace, so the new matrix gets its own row objects.
        /// </summary>
        public MyMatrix(MyMatrix src)
        {
            CopyInplace(src);
        }

        public string Name { get; set; }
        public int ID { get; set; }
        public int RowCount
        {
            get { return Count;  }
        }
        public int ColumnCount
        {
            get { return columnCount; }
        }

        /// <summary>
        /// Result element is val plus the element of m1; m1 is unchanged.
        /// </summary>
        public static MyMatrix operator +(MyMatrix m1, double val)
        {
            MyMatrix op = new MyMatrix(m1.ColumnCount);
            m1.ForEach(delegate(VectorRow row1)
                {
                    VectorRow row2 = op.AddRow();
                    row2.Set(val);
                    row2.Add(row1);
                });
            return op;
        }
        public static MyMatrix operator -(MyMatrix m1, double val)
        {
            MyMatrix op = new MyMatrix(m1.ColumnCount);
            m1.ForEach(delegate(VectorRow row1)
                {
                    VectorRow row2 = op.AddRow();
                    row2.Copy(row1);
                    row2.Sub(val);
                });
            return op;
        }
        public static MyMatrix operator *(MyMatrix m1, double val)
        {
            MyMatrix op = new MyMatrix(m1.ColumnCount);
            m1.ForEach(delegate(VectorRow row1)
                {
                    VectorRow row2 = op.AddRow();
                    row2.Set(val);
                    row2.Mul(row1);
                });
            return op;
        }
        public static MyMatrix operator /(MyMatrix m1, double val)
        {
            // Returns null on a zero divisor instead of dividing.
            if (val == 0) return null;
            MyMatrix op = new MyMatrix(m1.ColumnCount);
            m1.ForEach(delegate(VectorRow row1)
                {
                    VectorRow row2 = op.AddRow();
                    row2.Copy(row1);
                    row2.Div(val);
                });
            return op;
        }

        /// <summary>
        /// Only the common rows and columns are kept, e.g. a 3x4 plus a 2x5 gives a 2x4 result.
        /// </summary>
        public static MyMatrix operator +(MyMatrix m1, MyMatrix m2)
        {
            int rows = Math.Min(m1.RowCount, m2.RowCount);
            int cols = Math.Min(m1.ColumnCount, m2.ColumnCount);
            MyMatrix op = new MyMatrix(cols);

            for (int i = 0; i < rows; i++)
            {
                VectorRow op_row = op.AddRow();
                op_row.Add(m1[i]);
                op_row.Add(m2[i]);
            }
            return op;
        }
        public static MyMatrix operator -(MyMatrix m1, MyMatrix m2)
        {
            int rows = Math.Min(m1.RowCount, m2.RowCount);
            int cols = Math.Min(m1.ColumnCount, m2.ColumnCount);
            MyMatrix op = new MyMatrix(cols);

            for (int i = 0; i < rows; i++)
            {
                // AddRow(VectorRow) adds a row only when its length equals cols, so rows whose
                // difference has another length are not added.
                op.AddRow(new VectorRow(m1[i] - m2[i]));
            }
            return op;
        }
        // matrix mutliplication, columns of first count must be the same as rows of second
        public static MyMatrix operator *(MyMatrix m1, MyMatrix m2)
        {
            // Allocates an m1.RowCount x m2.ColumnCount result; Multiply returns null when
            // m1.ColumnCount differs from m2.RowCount.
            MyMatrix op = new MyMatrix(m1.RowCount, m2.ColumnCount);
            return op.Multiply(m1, m2);
        }

        /// <summary>
        /// Discards all existing rows before building new ones.
        /// </summary>
        public void Initialize(int rowCount, int colCount)
        {
            Clear();
            this.columnCount = colCount;
            for (int row = 0; row < rowCount; row++)
            {
                Add(new VectorRow(colCount));
            }
        }
        /// <summary>
        /// Removes all rows and keeps only the width.
        /// </summary>
        public void Initialize(int colCount)
        {
            this.columnCount = colCount;
            Clear();
        }
        /// <summary>
        /// Builds and returns a new matrix from m1; this matrix is not changed.
        /// </summary>
        public MyMatrix Copy(MyMatrix m1)
        {
            MyMatrix thism = new MyMatrix();
            thism.CopyInplace(m1);
            return thism;
        }
        /// <summary>
        /// Replaces the contents; new rows come from AddRow, so no row object is shared with m1.
        /// </summary>
        public MyMatrix CopyInplace(MyMatrix m1)
        {
            Clear();
            columnCount = m1.ColumnCount;
            m1.ForEach(delegate(VectorRow row1)
                {
                    VectorRow copyRow = this.AddRow();
                    copyRow.Copy(row1);
                });
            return this;
        }
        /// <summary>
        /// Shows the row count and at most 20 rows, then "..." if more exist.
        /// </summary>
        public override string  ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: ", RowCount);
            int count = Math.Min(RowCount, 20);
            for (int i = 0; i < count; i++)
            {
                sb.AppendLine(this[i].ToString());
            }
            if (count < RowCount) sb.AppendLine("...");
            return sb.ToString();
        }
        /// <summary>
        /// The new row has the current ColumnCount.
        /// </summary>
        public VectorRow AddRow()
        {
            VectorRow vec = new VectorRow(this.ColumnCount);
            base.Add(vec);
            return vec;
        }
        public VectorRow AddRow(VectorRow row)
        {
            // Adds the given object itself, not a copy, and returns null when its length differs
            // from ColumnCount.
            if (this.ColumnCount != row.Length) return null;
            base.Add(row);
            return row;
        }
        public void AddRows(int count)
        {
            for (int row = 0; row < count; row++)
            {
                VectorRow vec = new VectorRow(this.ColumnCount);
                base.Add(vec);
            }
        }

        public MyMatrix Set(double val)
        {
            int rowCount = RowCount;
            for (int i = 0; i < rowCount; i++)
            {
                this[i].Set(val);
            }
            return this;
        }
        /// <summary>
        /// Works on the min(rows, cols) leading diagonal and leaves other elements as they are.
        /// </summary>
        public MyMatrix SetDiag(double val)
        {
            int rowCount = RowCount;
            int colCount = ColumnCount;
            int rowcol = Math.Min(rowCount, colCount);
            for (int i = 0; i < rowcol; i++)
            {
                this[i][i] = val;
            }
            return this;
        }
        public MyMatrix SetDiag()
        {
            return SetDiag(1.0);
        }
        /// <summary>
        /// Zeroes the whole matrix first, so the result is a diagonal matrix; needs a square matrix
        /// of the vector's size.
        /// </summary>
        public MyMatrix SetDiag(MyVector vec)
        {
            if (this.RowCount != vec.Length || this.ColumnCount != vec.Length) return null;
            this.Set(0);
            int rowCount = RowCount;
            for (int i = 0; i < rowCount; i++)
            {
                this[i][i] = vec[i];
            }
            return this;
        }
        /// <summary>
        /// Sum of the diagonal; returns 0 for a non-square matrix.
        /// </summary>
        public double Spur()
        {
            if (this.ColumnCount != this.RowCount) return 0;
            int cnt = RowCount;
            double sum = 0;
            for (int i = 0; i < cnt; i++)
            {
                sum += this[i][i];
            }
            return sum;
        }
        public double Sum()
        {
            double sum = 0;
            base.ForEach(delegate(VectorRow row) { sum += row.Sum(); });
            return sum;
        }
        /// <summary>
        /// Returns 0 with imin 0 for a non-square matrix; an empty one returns Double.MaxValue;
        /// with ties the first index wins.
        /// </summary>
        public double MinDiag(out int imin)
        {
            imin = 0;
            if (this.ColumnCount != this.RowCount) return 0;
            imin = 0;
            int cnt = RowCount;
            double minVal = Double.MaxValue;
            for (int i = 0; i < cnt; i++)
            {
                if (this[i][i] < minVal)
                {
                    minVal = this[i][i];
                    imin = i;
                }
            }
            return minVal;
        }
        public double MinDiag()
        {
            int imin;
            return MinDiag(out imin);
        }

        /// <summary>
        /// Returns a new transposed matrix, e.g. 2x3 becomes 3x2 with op[2][1] = this[1][2].
        /// </summary>
        public MyMatrix T()
        {
            int rowc = this.RowCount;
            int colc = this.ColumnCount;
            MyMatrix op = new MyMatrix(colc, rowc);
            for (int row = 0; row < rowc; row++)
            {
                for (int col = 0; col < colc; col++)
                {
                    op[col][row] = this[row][col];
                }
            }
            return op;

        }
        public MyMatrix Rand(double factor, double offset)
        {
            base.ForEach(delegate(VectorRow row) { row.Random(factor, offset); });
            return this;
        }

        public MyMatrix Power(double exp)
        {
            base.ForEach(delegate(VectorRow row) { row.Power(exp); });
            return this;
        }
        public MyMatrix Add(double val)
        {
            base.ForEach(delegate(VectorRow row) { row.Add(val); });
            return this;
        }
        public MyMatrix Sub(double val)
        {
            base.ForEach(delegate(VectorRow row) { row.Sub(val); });
            return this;
        }
        public MyMatrix Mul(double val)
        {
            base.ForEach(delegate(VectorRow row) { row.Mul(val); });
            return this;
        }
        public MyMatrix Div(double val)
        {
            base.ForEach(delegate(VectorRow row) { row.Div(val); });
            return this;
        }

        /// <summary>
        /// Changes this in place; only the first min(rows) rows take part and further rows stay
        /// unchanged.
        /// </summary>
        public MyMatrix Sub(MyMatrix m1)
        {
            int rowcount = Math.Min(RowCount, m1.RowCount);
            for (int row = 0; row < rowcount; row++)
            {
                this[row].Sub(m1[row]);
            }
            return this;
        }
        public MyMatrix Mul(MyMatrix m1)
        {
            int rowcount = Math.Min(RowCount, m1.RowCount);
            for (int row = 0; row < rowcount; row++)
            {
                this[row].Mul(m1[row]);
            }
            return this;
        }
        public MyMatrix Add(MyMatrix m1)
        {
            int rowcount = Math.Min(RowCount, m1.RowCount);
            for (int row = 0; row < rowcount; row++)
            {
                this[row].Add(m1[row]);
            }
            return this;
        }

        // matrix mutliplication, columns of first count must be the same as rows of second
        public MyMatrix Multiply(MyMatrix src1, MyMatrix src2)
        {
            // this must already have src1.RowCount rows and src2.ColumnCount columns, otherwise
            // null; e.g. 2x3 times 3x4 fills a 2x4 this.
            if (this.ColumnCount != src2.ColumnCount ||
                this.RowCount != src1.RowCount ||
                src1.ColumnCount != src2.RowCount) return null;
            int rowcount = src1.RowCount;
            int colcount = src2.ColumnCount;
            int colrowcount = src1.ColumnCount;

            for (int i = 0; i < rowcount; i++)
            {
                for (int j = 0; j < colcount; j++)
                {
                    double sum = 0;
                    for (int ii = 0; ii < colrowcount; ii++)
                    {
                        sum += src1[i][ii]*src2[ii][j];
                    }
                    this[i][j] = sum;
                }
            }
            return this;
        }
        // matrix multiplication, columns of first must be the same as columns of second: transpose second
        public MyMatrix MultiplyTranspose(MyMatrix src1, MyMatrix src2)
        {
            // Computes src1 * src2 transposed into this without building the transpose: element
            // [i][j] is the dot product of row i of src1 and row j of src2, so a 2x3 and a 4x3
            // fill a 2x4 this.
            if (this.ColumnCount != src2.RowCount ||
               this.RowCount != src1.RowCount ||
               src1.ColumnCount != src2.ColumnCount) return null;

            int rowcount = src1.RowCount;
            int colcount = src2.RowCount;
            int colrowcount = src1.ColumnCount;

            for (int i = 0; i < rowcount; i++)
            {
                for (int j = 0; j < colcount; j++)
                {
                    double sum = 0;
                    for (int ii = 0; ii < colrowcount; ii++)
                    {
                        sum += src1[i][ii]*src2[j][ii];
                    }
                    this[i][j] = sum;
                }
            }
            return this;
        }

        // calculate a * bT
        public MyMatrix Multiply(VectorCol a, VectorRow b)
        {
            // Reinitializes this to the outer product, e.g. lengths 2 and 3 give a 2x3 matrix with
            // this[1][2] = a[1] * b[2].
            int rows = a.Length;
            int cols = b.Length;
            Initialize(rows, cols);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    this[i][j] = a[i]*b[j];
                }
            }
            return this;
        }

        /// <summary>
        /// Adds the vector to every row; with the wrong length the matrix is returned unchanged.
        /// </summary>
        public MyMatrix AddValues(VectorRow vec)
        {
            if (this.ColumnCount != vec.Length) return this;
            base.ForEach(delegate(VectorRow row) {row.Add(vec);});
            return this;
        }
        /// <summary>
        /// Overwrites row iRow element by element, so the row object stays in place; an index out
        /// of range throws from the List indexer.
        /// </summary>
        public MyMatrix SetValues(int iRow, VectorRow vec)
        {
            int colcount = this.ColumnCount;
            if (colcount != vec.Length) return this;
            VectorRow row = this[iRow];
            for (int i = 0; i < colcount; i++)
            {
                row[i] = vec[i];
            }
            return this;
        }
        /// <summary>
        /// Subtracts the vector from every row; with the wrong length nothing changes.
        /// </summary>
        public MyMatrix Subtract(VectorRow vec)
        {
            if (this.ColumnCount != vec.Length) return this;
            base.ForEach(delegate(VectorRow row) {row.Sub(vec);});
            return this;
        }
        /// <summary>
        /// Divides column ic by vec[ic]; a zero entry is replaced by POSMIN2 so there is no 0/0.
        /// </summary>
        public MyMatrix Div(VectorRow vec)
        {
            if (this.ColumnCount != vec.Length) return this;
            int colcount = this.ColumnCount;
            int rowcount = this.RowCount;

            for (int ic = 0; ic < colcount; ic++)
            {
                double val = vec[ic];
                if (val == 0) val += POSMIN2;
                // devide all values in this column by value at ic
                for (int ir = 0; ir < rowcount; ir++)
                {
                    this[ir][ic] = this[ir][ic]/val;
                }
            }
            return this;
        }
        /// <summary>
        /// Divides row il by vec[il], with the same zero guard as the column version.
        /// </summary>
        public MyMatrix Div(VectorCol vec)
        {
            if (this.RowCount != vec.Length) return this;
            int colcount = this.ColumnCount;
            for (int il = 0; il < this.RowCount; il++)
            {
                double val = vec[il];
                if (val == 0) val += POSMIN2;
                // divide all values in this row by value at il
                for (int ic = 0; ic < colcount; ic++)
                {
                    this[il][ic] = this[il][ic]/val;
                }
            }
            return this;
        }
        /// <summary>
        /// Fills this with the average of the outer products of src's rows, that is the transpose
        /// of src times src, divided by the row count; rows (1,2) and (3,4) give [[5,5],[5,10]].
        /// Needs this to be square with src's width.
        /// </summary>
        public MyMatrix Scatter(MyMatrix src)
        {
            if (ColumnCount != RowCount || ColumnCount != src.ColumnCount) return null;
            int cols = this.ColumnCount;
            int rows = src.RowCount;
            for (int ic = 0; ic < cols; ic++)
                for (int jc = 0; jc < cols; jc++)
                {
                    double s = 0;
                    for (int i = 0; i < rows; i++)
                    {
                        s += src[i][ic]*src[i][jc];
                    }
                    this[ic][jc] = s;
                }
            return Div(rows);
        }
        /// <summary>
        /// Column-wise minimum and maximum over all rows; with no rows the vectors keep their start
        /// values.
        /// </summary>
        public void MinMaxOfRows(VectorRow minvec, VectorRow maxvec)
        {
            if (minvec.Length != this.ColumnCount ||
                maxvec.Length != this.ColumnCount) return;
            int colcount = this.ColumnCount;
            minvec.Set(Double.MaxValue);
            // Double.MinValue is the most negative double, so any element replaces it.
            maxvec.Set(Double.MinValue);
            base.ForEach(delegate(VectorRow row)
            {
                for (int i = 0; i < colcount; i++)
                {
                    double d = row[i];
                    if (minvec[i] > d) minvec[i] = d;
                    if (maxvec[i] < d) maxvec[i] = d;
                }
            });
 
        }
        /// <summary>
        /// Writes every row to DebugTracer as space-separated values, with a line break after each
        /// row and an extra one at the end.
        /// </summary>
        public void s()
        {
            for (int i = 0; i < RowCount; i++)
            {
                MyVector vec = this[i];
                for (int j = 0; j < vec.Length; j++)
                {
                    string s = string.Format("{0} ", vec[j]);
                    Zenlelio.Micro.Diagnostics.DebugTracer.Write(s);
                }
                Zenlelio.Micro.Diagnostics.DebugTracer.WriteLine(string.Empty);
            }
            Zenlelio.Micro.Diagnostics.DebugTracer.WriteLine(string.Empty);
        }



        #region IXPersistable Members

        /// <summary>
        /// The width comes from the Columns attribute (0 if absent) and the rows from the child
        /// elements; the Rows attribute is not read, so RowCount is the number of children loaded.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Clear();
            IXStorage ms = st.GetElement("Matrix");
            columnCount = ms.GetAttributeValue("Columns", 0);
            if (st != null)
            {
                IXStorage[] xst = ms.GetElements(null);
                foreach (IXStorage xs in xst)
                {
                    VectorRow vec = new VectorRow();
                    vec.LoadFromXml(xs);
                    base.Add(vec);
                }
            }
        }

        /// <summary>
        /// Existing nodes are removed first so that a reload gives exactly these rows, each saved
        /// as a "Vector" element.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            IXStorage ms = st.OpenElement("Matrix");
            ms.SetAttributeValue("Rows", this.RowCount);
            ms.SetAttributeValue("Columns", this.ColumnCount);
            if (ms != null)
            {
                foreach (VectorRow vec in this)
                {
                    ms.SaveAddElementData("Vector", vec);
                }
            }
        }

        #endregion

        /// <summary>
        /// Used by the DebuggerDisplay attribute; shows size, name, ID and up to four rows with two
        /// decimals.
        /// </summary>
        protected string GetDebugText()
        {
            string s = string.Format("Size= {0}x{1}, Name={2}, ID={3} [", RowCount, ColumnCount, Name, ID);
            int max = Math.Min(4, RowCount);
            for (int i = 0; i < max; i++)
            {
                s += string.Format("[");
                VectorRow row = this[i];
                for (int j = 0; j < row.Length; j++)
                {
                    s += string.Format("{0:F2}, ", row[j]);
                }
                s += string.Format("], ");
            }
            s += string.Format("]");
            return s;
        }
        /// <summary>
        /// Returns the upper-triangular R with R transposed times R equal to this, reading only the
        /// upper triangle; e.g. [[4,2],[2,3]] gives R = [[2,1],[0,1.414]]. A pivot that is not
        /// positive gives a zero diagonal, and that row is then divided by POSMIN instead.
        /// </summary>
        public MyMatrix Cholesky()
        {
            MyMatrix r = new MyMatrix(this.RowCount, this.ColumnCount);
            MyMatrix A = this;
            int n = this.ColumnCount;

            for (int i = 0; i < RowCount; i++)
            {
                double s = A[i][i];
                // diagonal element
                for (int k = 0; k < i; k++)
                {
                    s -= r[k][i] * r[k][i];
                }
                if (s > 0) r[i][i] = Math.Sqrt(s);
                else r[i][i] = 0;       // numeric cleanup: sometimes close 0 values are negative which should not happen

                // all other elements in row
                for (int j = i + 1; j < n; j++)
                {
                    s = A[i][j];
                    for (int k = 0; k < i; k++)
                    {
                        s -= r[k][i]*r[k][j];
                    }
                    if (r[i][i] != 0)
                        r[i][j] = s/r[i][i];
                    else r[i][j] = s/(r[i][i]+POSMIN);
                }
            }
            return r;
        }
        /// <summary>
        /// Back substitution for an upper-triangular square matrix, from the last row up; returns
        /// null on size mismatch.
        /// </summary>
        public VectorCol SolveUpper(VectorCol b)
        {
            if (RowCount != b.Length || RowCount != ColumnCount) return null;
            VectorCol result = new VectorCol(RowCount);
            MyMatrix r = this;
            for (int i = RowCount - 1; i >= 0; i--)
            {
                double sum = b[i];
                for (int k = i + 1; k < RowCount; k++)
                {
                    sum -= r[i][k] * result[k];
                }
                // When a diagonal entry is near zero and the sum is near zero too, the entry is
                // set to 0; if the sum is not near zero, the entry keeps the value VectorCol gave
                // it.
                if (Math.Abs(r[i][i]) > POSMIN) 
                    result[i] = sum/r[i][i];
                else if (Math.Abs(sum) <= POSMIN) result[i] = 0; // no unambiguous solution, if tehre is a '0' diagonal, but a non '0' sum
            }
            return result;
        }
        /// <summary>
        /// Forward substitution for a lower-triangular square matrix; an entry whose diagonal is
        /// near zero is left as VectorCol created it.
        /// </summary>
        public VectorCol SolveLower(VectorCol b)
        {
            if (RowCount != b.Length || RowCount != ColumnCount) return null;
            VectorCol result = new VectorCol(RowCount);
            MyMatrix l = this;
            for (int i = 0; i < RowCount; i++)
            {
                double sum = 0;
                for (int k = 0; k < i; k++)
                {
                    sum += l[i][k] * result[k];
                }
                if (Math.Abs(l[i][i]) > POSMIN) 
                    result[i] = (b[i] - sum)/l[i][i];
            }
            return result;
        }
        // solve b = A*x with A positive symmetric
        public VectorCol SolvePosSym(VectorCol b)
        {
            // With this = R transposed times R, first solves R transposed y = b, then R x = y.
            MyMatrix r = Cholesky();
            return r.SolveUpper(r.T().SolveLower(b));
        }

        // gauss algorithm
        public VectorCol SolveGauss(VectorCol bb)
        {
            // Works on copies, so neither this nor bb is changed.
            MyMatrix A = new MyMatrix(this);
            VectorCol b = new VectorCol(bb);

            if (A.RowCount != b.Length || A.RowCount != ColumnCount) return null;
            // Partial pivoting elimination column by column; e.g. [[1,2],[3,4]] with b (5,6) swaps
            // the rows, gives [[3,4],[0,0.667]] with b (6,3), and SolveUpper returns (-4, 4.5).
            for (int i = 0; i < ColumnCount - 1; ++i)
            {
                double max = 0;
                int k = i;
                // search for row with max value at diagonal
                for (int j = i; j < RowCount; ++j)
                {
                    // Compares absolute values, so the largest magnitude in column i at or below
                    // row i becomes the pivot; with ties the first row wins.
                    if (Math.Abs(A[j][i]) > Math.Abs(max))
                    {
                        max = A[j][i];
                        k = j;
                    }
                }
                // A column that is all zero from row i down is skipped, and the zero diagonal is
                // left for SolveUpper.
                if (max != 0)
                {
                    // swap rows i and k
                    if (i != k)
                    {
                        // Swapping row references in the copy is enough; b is swapped too so the
                        // system stays the same.
                        VectorRow vec = A[i];
                        A[i] = A[k];
                        A[k] = vec;
                        double d = b[i];
                        b[i] = b[k];
                        b[k] = d;
                    }
                    // this row (k) by A(j,j)/A(i,j) minus row j (i)
                    for (int j = i + 1; j < RowCount; j++)
                    {
                        double w;
                        if (A[i][i] != 0)
                            w = A[j][i]/A[i][i];
                        else w = A[j][i]/(A[i][i] + POSMIN2);
                        A[j][i] = 0;
                        for (int iit = i + 1; iit < ColumnCount; iit++)
                        {
                            A[j][iit] -= w*A[i][iit];
                        }
                        b[j] -= w*b[i];
                    }
                }
            }
            // A is now upper triangular, so back substitution gives the solution.
            return A.SolveUpper(b);
        }
        private static Random rand = new Random();
    }
    /// <summary>
    /// Typed list used to hold several matrices together.
    /// </summary>
    public class MyMatrixCollection : List<MyMatrix>
    {
    }
}
