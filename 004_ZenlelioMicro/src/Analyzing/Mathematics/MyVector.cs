/*
 * Holds dense double vectors and the numeric routines built on them. MyVector wraps one double
 * array that every element operation, statistic, sort and XML load reads or replaces. Most
 * in-place methods return the same instance so calls chain, while the static operators build new
 * vectors of the shorter operand's length. MatrixDiag reuses that array as the diagonal of a
 * square matrix and scales MyMatrix rows or columns by it. MatrixOperations works on 1-based
 * double[,] arrays: Reduction brings a matrix to upper Hessenberg form and Hessenberg then
 * extracts all eigenvalues into wr and wi, so Reduction must run first; Balance may run before
 * both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Mathematics {
    /// <summary>
    /// The debugger shows GetDebugText instead of ToString, so every element appears rather than
    /// only the first 20.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}", Type = "MyVector")]
    public class MyVector : IXPersistable {
        /// <summary>
        /// Div(double) treats any divisor smaller than this in magnitude as zero and then leaves
        /// the vector unchanged.
        /// </summary>
        internal const double MYEPS = 1e-32;
        internal const int MAXDIM = 64;
        internal const double POSMIN = 5.562684646268003e-309;
        internal const double POSMIN2 = 1.1125369292536007e-308;

        // Parameters
        private double[] values = null;

        /// <summary>
        /// One generator is shared by all instances, so Random(factor, offset) calls on different
        /// vectors draw from a single sequence.
        /// </summary>
        private static Random rand = new Random();

        #region Construction
        public MyVector() {
            this.Initialize(0);
        }

        public MyVector(int length) {
            this.Initialize(length);
        }

        /// <summary>
        /// Allocates a fresh array of src's length and copies into it, so the new vector never
        /// shares storage with src; the double[] constructor does the same.
        /// </summary>
        public MyVector(MyVector src) {
            this.Initialize(src.Length);
            this.Copy(src);
        }

        public MyVector(double[] src) {
            this.Initialize(src.Length);
            this.Copy(src);
        }

        public MyVector(double x, double y, double z) {
            this.Initialize(3);
            this[0] = x;
            this[1] = y;
            this[2] = z;
        }

        /// <summary>
        /// Fills a length-3 vector from the point's X, Y and Z, the layout CrossProduct requires.
        /// </summary>
        public MyVector(Point3D point) {
        this.Initialize(3);
        this[0] = point.X;
        this[1] = point.Y;
        this[2] = point.Z;
    }
        #endregion

        #region Indexer
        public int Length => this.values.Length;

        /// <summary>
        /// Returns the backing array itself, not a copy: writes through it change this vector, and
        /// the sort methods cast it back to double[] to sort in place.
        /// </summary>
        public Array Values => this.values;

        public double this[int index] {
            get {
                return this.values[index];
            }
            set {
                this.values[index] = value;
            }
        }
        #endregion

        #region Operators
        /// <summary>
        /// The binary operators pair elements only over the shorter length and return a new vector,
        /// e.g. a length-3 plus a length-5 vector gives a length-3 sum and the extra two elements
        /// are dropped.
        /// </summary>
        public static MyVector operator +(MyVector v1, MyVector v2) {
            int len = Math.Min(v1.Length, v2.Length);
            var res = new MyVector(len);

            for (int i = 0; i < len; ++i)
                res[i] = v1[i] + v2[i];

            return res;
        }

        public static MyVector operator -(MyVector v1, MyVector v2) {
            int len = Math.Min(v1.Length, v2.Length);
            var res = new MyVector(len);

            for (int i = 0; i < len; ++i)
                res[i] = v1[i] - v2[i];

            return res;
        }

        public static MyVector operator *(MyVector v1, MyVector v2) {
            int len = Math.Min(v1.Length, v2.Length);
            var res = new MyVector(len);

            for (int i = 0; i < len; ++i)
                res[i] = v1[i] * v2[i];

            return res;
        }

		/// <summary>
		/// Squared Euclidean distance over the common prefix, with no square root: (0, 0) against
		/// (3, 4) gives 9 + 16 = 25.
		/// </summary>
		public static double Distance2(MyVector v1, MyVector v2) {
            int len = Math.Min(v1.Length, v2.Length);
            double distance = 0.0;

            for (int i = 0; i < len; ++i) {
                double d = v1[i] - v2[i];
                distance += d * d;
            }
            return distance;
        }

		public static double Distance2(double[] v1, MyVector v2) {
            int len = Math.Min(v1.Length, v2.Length);
            double distance = 0.0;

            for (int i = 0; i < len; ++i) {
                double d = v1[i] - v2[i];
                distance += d * d;
            }
            return distance;
        }
        #endregion

        #region Vector operations
        /// <summary>
        /// Replaces the array with a new zero-filled one of the given length and discards the old
        /// contents; the matrix products in derived classes call it to resize before writing
        /// results.
        /// </summary>
        public void Initialize(int length) {
            this.values = new double[length];
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString() {
            // Prints the length, a colon, then at most 20 space-separated values, so (1, 2, 3)
            // prints as "3: 1 2 3 "; longer vectors end with "...".
            var bldr = new StringBuilder();

            bldr.AppendFormat("{0}: ", this.Length);

            int disp = Math.Min(this.Length, 20);
            for (int i = 0; i < disp; i++)
                bldr.AppendFormat("{0} ", this.values[i]);

            if (disp < this.Length)
                bldr.Append("...");

            return bldr.ToString();
        }

        /// <summary>
        /// Sets every element to val and returns this, as all in-place methods here do, so calls
        /// chain like v.Set(1).Mul(3).
        /// </summary>
        public MyVector Set(double val) {
            int MIN = this.Length;
            for (int i = 0; i < MIN; i++)
                this[i] = val;

            return this;
        }

        /// <summary>
        /// Writes an arithmetic sequence: Fill(2, 0.5) on a length-4 vector gives 2, 2.5, 3, 3.5;
        /// the overloads default start to 0 and step to 1.
        /// </summary>
        public MyVector Fill(double start, double inc) {
            int MIN = this.Length;
            double val = start;
            for (int i = 0; i < MIN; ++i) {
                this[i] = val;
                val += inc;
            }

            return this;
        }

        public MyVector Fill(double start) {
            return this.Fill(start, 1.0);
        }

        public MyVector Fill() {
            return this.Fill(0.0, 1.0);
        }

        public MyVector Add(double val) {
            int MIN = this.Length;
            for (int i = 0; i < MIN; ++i)
                this[i] += val;

            return this;
        }

        public MyVector Sub(double val) {
            int MIN = this.Length;
            for (int i = 0; i < MIN; ++i)
                this[i] -= val;

            return this;
        }

        public MyVector Mul(double val) {
            int MIN = this.Length;
            for (int i = 0; i < MIN; ++i)
                this[i] *= val;

            return this;
        }

        /// <summary>
        /// A divisor this close to zero counts as zero; the method then returns at once and the
        /// values stay as they were.
        /// </summary>
        public MyVector Div(double val) {
            if (Math.Abs(val) < MyVector.MYEPS)
                return this;

            int MIN = this.Length;
            for (int i = 0; i < MIN; ++i)
                this[i] /= val;

            return this;
        }

        /// <summary>
        /// Copies only the common prefix: if v1 is shorter, this vector's trailing elements keep
        /// their old values, and if v1 is longer, its extra elements are ignored.
        /// </summary>
        public MyVector Copy(MyVector v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] = v1[i];

            return this;
        }

        public MyVector Copy(double[] v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] = v1[i];

            return this;
        }

        /// <summary>
        /// Works element-wise in place over the common prefix; any elements of this beyond v1's
        /// length stay unchanged.
        /// </summary>
        public MyVector Add(MyVector v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] += v1[i];

            return this;
        }

        public MyVector Sub(MyVector v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] -= v1[i];

            return this;
        }

        public MyVector Mul(MyVector v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] *= v1[i];

            return this;
        }

        /// <summary>
        /// Unlike Div(double) there is no threshold here, so a zero entry in v1 gives infinity or
        /// NaN by IEEE double division.
        /// </summary>
        public MyVector Div(MyVector v1) {
            int MIN = Math.Min(this.Length, v1.Length);
            for (int i = 0; i < MIN; ++i)
                this[i] /= v1[i];

            return this;
        }

        public void Inverse() {
            int MIN = this.Length;
            for (int i = 0; i < MIN; i++) {
                if (this[i] > 0.0 && this[i] < POSMIN2)
                    this[i] = POSMIN2;
                if (this[i] < 0.0 && -this[i] < POSMIN2)
                    this[i] = -POSMIN2;

                this[i] = 1.0 / this[i];
            }
        }

        /// <summary>
        /// An empty vector sums to 0.
        /// </summary>
        public double Sum() {
            int MIN = this.Length;
            double sum = 0.0;

            for (int i = 0; i < MIN; ++i)
                sum += this[i];

            return sum;
        }

        /// <summary>
        /// Returns 0 for an empty vector instead of dividing by zero.
        /// </summary>
        public double Mean() {
            int MIN = this.Length;
            if (MIN < 1)
                return 0;

            return Sum() / MIN;
        }

        /// <summary>
        /// Sum of squares, equal to Distance2 against a zero vector of the same length.
        /// </summary>
        public double Sum2() {
            int MIN = this.Length;
            double sum = 0.0;

            for (int i = 0; i < MIN; ++i)
                sum += this[i] * this[i];

            return sum;
        }

        /// <summary>
        /// An empty vector gives the empty product 1.
        /// </summary>
        public double Prod() {
            int MIN = this.Length;
            double prod = 1.0;

            for (int i = 0; i < MIN; ++i)
                prod *= this[i];

            return prod;
        }

        /// <summary>
        /// Starts from the most negative finite double, so an empty vector returns double.MinValue;
        /// Min likewise returns double.MaxValue when empty. NaN elements never pass the comparison
        /// and are skipped.
        /// </summary>
        public double Max() {
            int MIN = this.Length;

            double max = double.MinValue;
            for (int i = 0; i < this.Length; i++)
                if (this[i] > max)
                    max = this[i];

            return max;
        }

        public double Min() {
            int MIN = this.Length;
            double min = double.MaxValue;

            for (int i = 0; i < MIN; ++i)
                if (this[i] < min)
                    min = this[i];

            return min;
        }

        /// <summary>
        /// Negative elements become NaN.
        /// </summary>
        public void Sqrt() {
            int MIN = this.Length;

            for (int i = 0; i < MIN; ++i)
                this[i] = (double)Math.Sqrt(this[i]);
        }

        public void Power(double exp) {
            int MIN = this.Length;

            for (int i = 0; i < this.Length; i++)
                this[i] = Math.Pow(this[i], exp);
        }

        /// <summary>
        /// Throws unless both vectors have length 3. Example: (1, 0, 0) × (0, 1, 0) gives (0, 0,
        /// 1), since ret[2] = 1·1 − 0·0.
        /// </summary>
        public static MyVector CrossProduct(MyVector v1, MyVector v2) {
            if (v1.Length != 3 || v2.Length != 3)
                throw new ArgumentException("Cross product is only possible between vectors of length 3");

            var ret = new MyVector(3);

            ret[0] = v1[1] * v2[2] - v1[2] * v2[1];
            ret[1] = v1[2] * v2[0] - v1[0] * v2[2];
            ret[2] = v1[0] * v2[1] - v1[1] * v2[0];

            return ret;
        }

        /// <summary>
        /// Applies the standard logistic 1/(1 + e^−x): 0 maps to 0.5, large positive values
        /// approach 1 and large negative values approach 0.
        /// </summary>
        public void Sigmoid() {
            Sigmoid(0, 1);
        }

        // 0         : low value
        // 1         : high value
        // x0        : inflection point
        // g gradiant
        // f(x) = 1 / (1 + EXP(g * (x0 - x)))
        public void Sigmoid(double x0, double g) {
            int len = this.Length;

            for (int i = 0; i < len; i++) {
                // Positive g gives a rising curve that passes 0.5 at x0. With x0 = 20 and g ≈
                // 0.1386, x = 10 gives exp(1.386) ≈ 4, so the result is 1/(1 + 4) = 0.2; if the
                // exponent overflows to infinity, the result is 0, its limit.
                this[i] = 1.0 / (1.0 + Math.Exp(g * (x0 - this[i])));
            }
        }

        /// <summary>
        /// Splits the elements at the mean and reports the mean of the lower group, the overall
        /// mean and the mean of the upper group, matching the parameters of
        /// Sigmoider.Initialize(meanLow, mean, meanHigh). Example: (1, 2, 6) has sum 9 and mean 3;
        /// 1 and 2 lie below it, so meanLow = 1.5 and meanHigh = 6 / 1 = 6.
        /// </summary>
        public void Mean3(out double meanLow, out double mean, out double meanHigh) {
            int len = this.Length;
            if (len < 1) {
                meanLow = mean = meanHigh = 0;
                return;
            }

            double sum = this.Sum();
            mean = this.Mean();

            double low = 0;
            double lowc = 0;

            for (int i = 0; i < len; i++) {
                if (this[i] < mean) {
                    low += this[i];
                    lowc++;
                }
            }

            // When either group would be empty, as when all elements are equal, all three outputs
            // become the mean instead of dividing by zero.
            if (lowc == 0 || (len - lowc) == 0) {
                meanLow = mean = meanHigh = mean;
                return;
            }

            meanLow = low / lowc;
            mean = mean;
            // The upper group is every element not below the mean, so its sum is the total minus
            // the lower sum.
            meanHigh = (sum - low) / (len - lowc);
        }

        /// <summary>
        /// Each element becomes factor × (u + offset), with u uniform in [0, 1); factor 2 and
        /// offset −0.5 give values in [−1, 1).
        /// </summary>
        public void Random(double factor, double offset) {
            int len = this.Length;

            for (int i = 0; i < len; i++) {
                this[i] = factor * (rand.NextDouble() + offset);
            }
        }

        public void SortAsc() {
            Array.Sort((double[])Values);
        }

        /// <summary>
        /// Sorts in place and returns, for each sorted position, the element's original index: (3,
        /// 1, 2) becomes (1, 2, 3) and the result is {1, 2, 0}. Equal values may come out in any
        /// order, since Array.Sort is not stable.
        /// </summary>
        public int[] SortAscIndices() {
            var indexArray = new int[this.Length];
            for (int i = 0; i < this.Length; i++)
                indexArray[i] = i;

            Array.Sort((double[])Values, indexArray);

            return indexArray;
        }

        public void SortDesc() {
           Array.Sort((double[])Values, new ReverseComparer());
        }

        /// <summary>
        /// Descending counterpart: (3, 1, 2) becomes (3, 2, 1) and the result is {0, 2, 1}.
        /// </summary>
        public int[] SortDescIndices() {
           IComparer<double> cmp = new ReverseComparer();
            var indexArray = new int[this.Length];

            for (int i = 0; i < this.Length; i++)
                indexArray[i] = i;

            Array.Sort((double[])Values, indexArray, cmp);

            return indexArray;
        }

        /// <summary>
        /// Swaps the operands of CompareTo so that larger values sort first.
        /// </summary>
        class ReverseComparer : IComparer<double> {
            #region IComparer<Double> Members

            public int Compare(double x, double y) {
                return y.CompareTo(x);
            }

            #endregion
        }

        /// <summary>
        /// Writes each element followed by a space through DebugTracer, then ends the line.
        /// </summary>
        public void s() {
            for (int i = 0; i < this.Length; i++) {
                var s = string.Format("{0} ", this[i]);
                DebugTracer.Write(s);
            }

            DebugTracer.WriteLine(string.Empty);
        }

        #endregion

        #region IXPersistable Members

        /// <summary>
        /// Replaces the backing array with the parsed Values element, so the length follows the
        /// stored data; the derived hook runs afterwards even when st is null.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st) {
            if (st != null)
                values = PropertyConverter.GetDoubleArrayFromInvariantString(st.GetElementValue("Values", string.Empty));

            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Writes the whole array as one invariant-culture string under Values before the derived
        /// hook adds its own elements.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st) {
            st.SetElementValue("Values", PropertyConverter.GetInvariantStringFromDoubleArray(this.values));

            this.SaveToXmlCore(st);
        }

        /// <summary>
        /// Empty hooks that derived classes override to load or save extra elements; VectorRow
        /// overrides both.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st) {
        }

        protected virtual void SaveToXmlCore(IXStorage st) {
        }
#endregion

        #region Private methods
        /// <summary>
        /// Lists every element with two decimals, each followed by ", ", e.g. "Length=2 [1.00,
        /// 2.50, ], "; the DebuggerDisplay attributes here show this text.
        /// </summary>
        protected string GetDebugText() {
            var str = $"Length={Length} [";
                for (int i = 0; i < Length; i++) {
                    str += $"{this[i]:F2}, ";
                }

            str += $"], ";

            return str;
        }
        #endregion
    }

    /// <summary>
    /// A diagonal matrix stored as the vector of its diagonal entries, so RowCount and ColCount
    /// both equal the vector length and every MyVector operation acts on the diagonal.
    /// </summary>
    public class MatrixDiag : MyVector {
        #region Construction
        public MatrixDiag(int length)
            : base(length) {
        }

        public MatrixDiag(MyVector src)
            : base(src) {
        }
        #endregion

        #region Indexer
        public int RowCount => this.Length;

        public int ColCount => this.Length;

        /// <summary>
        /// D × M scales row i of the matrix built by new MyMatrix(mat) by diag[i]. It returns null
        /// unless mat is square and its size equals the diagonal length. Example: diag (2, 3) times
        /// [[1, 1], [1, 1]] gives [[2, 2], [3, 3]].
        /// </summary>
        public static MyMatrix operator *(MatrixDiag diag, MyMatrix mat) {

            if (mat.RowCount != diag.RowCount || mat.ColumnCount != mat.RowCount)
                return null;

            var res = new MyMatrix(mat);
            int rowCount = diag.RowCount;

            for (int i = 0; i < rowCount; ++i) {
                var cRow = res[i];
                double dVal = diag[i];

                for (int j = 0; j < rowCount; ++j)
                    cRow[j] *= dVal;
            }

            return res;
        }

        /// <summary>
        /// M × D scales column j by diag[j] instead: [[1, 1], [1, 1]] times diag (2, 3) gives [[2,
        /// 3], [2, 3]]. The same size check applies.
        /// </summary>
        public static MyMatrix operator *(MyMatrix mat, MatrixDiag diag) {

            if (mat.RowCount != diag.RowCount || mat.ColumnCount != mat.RowCount)
                return null;

			var res = new MyMatrix(mat);
            int rowCount = diag.RowCount;

            for (int i = 0; i < rowCount; ++i) {
                var cRow = res[i];

                for (int j = 0; j < rowCount; ++j)
                    cRow[j] *= diag[j];
            }

            return res;
        }
        #endregion

        #region Matrix operations
        #endregion
    }

    /// <summary>
    /// These routines index double[,] arrays from 1 and work on a[1..n, 1..n], so the arrays need
    /// at least n + 1 rows and columns.
    /// </summary>
    public class MatrixOperations {
        /// <summary>
        /// Scaling factors are powers of two, which change only a normal double's exponent, so
        /// Balance adds no rounding.
        /// </summary>
        const int RADIX = 2;
        
        /// <summary>
        /// Scales row i by 1/r and column i by r until off-diagonal row and column norms are of
        /// similar size. Each step is a similarity transform, so the eigenvalues are kept.
        /// </summary>
        public static void Balance(double[,] a, int n) {
            int last;
            int i, j;
            double c, f, g, r, s;

            const double b2 = RADIX * RADIX;

            last = 0;
            // Repeats full passes until one pass makes no change; last stays 1 only then.
            while (last == 0) {
                last = 1;
                for (i = 1; i <= n; i++) { /* Calculate row and column norms. */
                    f = s = 0.0;
                    for (j = 1; j <= n; j++)
                        if (j != i) {
                            s += Math.Abs(a[j, i]); /* Column norm. */
                            f += Math.Abs(a[i, j]); /* Row norm. */
                        }
                    // A row or column whose off-diagonal entries are all zero cannot be balanced
                    // and is skipped.
                    if (s != 0.0 && f != 0.0) {
                        g = f / RADIX;
                        r = 1.0;
                        c = s + f;
                        // Finds the power of two r that brings the column norm times r² within a
                        // factor of two of the row norm. s tracks that scaled column norm, so
                        // after scaling the row and column norms sum to (s + f)/r.
                        while (s < g) {
                            r *= RADIX;
                            s *= b2;
                        }
                        g = f * RADIX;
                        while (s > g) {
                            r /= RADIX;
                            s /= b2;
                        }
                        // Applies the scaling only when it cuts the combined norm by more than 5%.
                        // Example with n = 2, a[1,2] = 8 and a[2,1] = 2: for i = 1, s = 2 and f =
                        // 8, so r becomes 2 and s becomes 8; (8 + 8)/2 = 8 < 9.5, so both
                        // off-diagonal entries become 4 and the diagonal keeps its value. The next
                        // pass changes nothing.
                        if ((s + f) / r < 0.95 * c) {
                            last = 0;
                            g = 1.0 / r;
                            for (j = 1; j <= n; j++)
                                a[i, j] *= g;
                            for (j = 1; j <= n; j++)
                                a[j, i] *= r;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a to upper Hessenberg form by Gaussian elimination with pivoting, column by
        /// column for m = 2 to n − 1. Every row operation is paired with the matching column
        /// operation, so the result is similar to the input and keeps its eigenvalues. The
        /// multipliers stay in the positions below the subdiagonal rather than being zeroed.
        /// </summary>
        public static void Reduction(double[,] a, int n) {
            int m, j, i;
            double y, x;

            for (m = 2; m < n; ++m) { /* Hessenberg reduction. */
                x = 0.0;
                i = m;
                // The pivot is the entry of largest magnitude in column m − 1 at or below row m; x
                // keeps its value and i its row.
                for (j = m; j <= n; j++) {
                    if (Math.Abs(a[j, m - 1]) > Math.Abs(x)) {
                        x = a[j, m - 1];
                        i = j;
                    }
                }
                // Swapping rows i and m and then columns i and m forms one permutation similarity;
                // the row swap starts at column m − 1 because the columns to its left are already
                // done.
                if (i != m) {
                    for (j = m - 1; j <= n; j++)
                        Common.Swap<double>(ref a[i, j], ref a[m, j]);
                    for (j = 1; j <= n; j++)
                        Common.Swap<double>(ref a[j, i], ref a[j, m]);
                }
                // A zero pivot means nothing is left to eliminate in this column. Otherwise row i
                // loses y × row m, with y = a[i, m−1]/x, and column m gains y × column i to keep
                // the similarity; y is stored where the zero would go.
                if (x != 0.0) {
                    for (i = m + 1; i <= n; ++i) {
                        y = a[i, m - 1];
                        if (y != 0.0) {
                            y /= x;
                            a[i, m - 1] = y;
                            for (j = m; j <= n; j++)
                                a[i, j] -= y * a[m, j];
                            for (j = 1; j <= n; j++)
                                a[j, m] += y * a[j, i];
                    }
                  }
                }
            }
        }

        /// <summary>
        /// Finds all eigenvalues of an upper Hessenberg a by the shifted QR method, deflating from
        /// the bottom. nn is the size of the block still active; it shrinks by one for each real
        /// root and by two for each 2×2 block. Real parts go to wr[1..n] and imaginary parts to
        /// wi[1..n], with complex pairs in adjacent slots. Returns false as soon as one eigenvalue
        /// takes 30 iterations, and a is overwritten.
        /// </summary>
        public static bool Hessenberg(double[,] a, int n, double[] wr, double[] wi) {
            int nn, m, l, k, j, its, i, mmin;
            double z, y, x, w, v, u, t, s, r, q, p, anorm;

            r = q = p = 0.0;
            // Sum of magnitudes over the subdiagonal and above, used as the scale when both
            // neighbouring diagonal entries are zero.
            anorm = Math.Abs(a[1, 1]); /* Compute matrix norm for possible use in locating single small subdiagonal element. */
            for (i = 2; i <= n; i++) {
                for (j = i - 1; j <= n; j++)
                    anorm += Math.Abs(a[i, j]);
            }

            nn = n;
            t = 0.0;
            while (nn >= 1) { /* Gets new eigenvalues */
                its = 0;
                // Iterates on the active block until its bottom one or two rows split off (l ≥ nn
                // − 1), then starts over on the smaller block with a fresh iteration count.
                do {
                    // Scans upward for a subdiagonal entry too small to change s when added in
                    // double precision; l becomes the top row of the unreduced block below that
                    // entry, or 1 if there is none.
                    for (l = nn; l >= 2; l--) { /* Look for single small sub-diagonal element */
                        s = Math.Abs(a[l - 1, l - 1]) + Math.Abs(a[l, l]);
                        if (s == 0.0)
                            s = anorm;
                        if ((double)(Math.Abs(a[l, l - 1]) + s) == s)
                            break;
                    }
                    x = a[nn, nn];
                    // A 1×1 block at the bottom: its entry plus the accumulated exceptional shift
                    // t is a real eigenvalue.
                    if (l == nn) { /* One root found. */
                        wr[nn] = x + t;
                        wi[nn--] = 0.0;
                    }
                    else {
                        y = a[nn - 1, nn - 1];
                        w = a[nn, nn - 1] * a[nn - 1, nn];
                        // A 2×2 block [[y, ·], [·, x]] at the bottom has the eigenvalues x + p ±
                        // √q, with p = (y − x)/2, q = p² + w, and w the product of the
                        // off-diagonal pair.
                        if (l == nn - 1) { /* Two roots found... */
                            p = 0.5 * (y - x);
                            q = p * p + w;
                            z = Math.Sqrt(Math.Abs(q));
                            x += t;
                            if (q >= 0.0) { /* ...a real pair. */
                                // Real pair: the two offsets from x multiply to −w, so the second
                                // root is wr[nn] = x − w/z; when z = 0 both roots stay at x.
                                z = p + Common.Sign(z, p);
                                wr[nn - 1] = wr[nn] = x + z;
                                if (z != 0.0)
                                    wr[nn] = x - w / z;
                                wi[nn - 1] = wi[nn] = 0.0;
                            }
                            else { /* ...a complex pair. */
                                // Complex pair: the real part is x + p and the imaginary parts are
                                // −√|q| and then +√|q|. Example: y = x = 0 with off-diagonals 1
                                // and −1 gives w = −1 and q = −1, so the pair is ±i.
                                wr[nn - 1] = wr[nn] = x + p;
                                wi[nn - 1] = -(wi[nn] = z);
                            }
                            nn -= 2;
                        }
                        else { /* No roots found... */
                            if (its == 30)
                                return false;
                            // At iterations 10 and 20 the usual shift is replaced: x is added to t
                            // and subtracted from diagonal entries 1..nn. Then x, y and w are set
                            // from the last two subdiagonal magnitudes, so the next sweep uses a
                            // different shift.
                            if (its == 10 || its == 20) { /* Form exceptional shift. */
                                t += x;
                                for (i = 1; i <= nn; i++)
                                    a[i, i] -= x;
                                s = Math.Abs(a[nn, nn - 1]) + Math.Abs(a[nn - 1, nn - 2]);
                                y = x = 0.75 * s;
                                w = -0.4375 * s * s;
                            }
                            ++its;
                            // Works upward, computing the scaled first column (p, q, r) of the
                            // double-shift product for a sweep that starts at row m. It stops at
                            // l, or where a[m, m−1] is negligible against that column, so the
                            // sweep starts as low as possible.
                            for (m = nn - 2; m >= l; m--) { /* Form shift and look for two consecutive small sub-diagonal elements. */
                                z = a[m, m];
                                r = x - z;
                                s = y - z;
                                p = (r * s - w) / a[m + 1, m] + a[m, m + 1];
                                q = a[m + 1, m + 1] - z - r - s;
                                r = a[m + 2, m + 1];
                                s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                                p /= s;
                                q /= s;
                                r /= s;
                                if (m == l)
                                    break;
                                u = Math.Abs(a[m, m - 1]) * (Math.Abs(q) + Math.Abs(r));
                                v = Math.Abs(p) * (Math.Abs(a[m - 1, m - 1]) + Math.Abs(z) + Math.Abs(a[m + 1, m + 1]));
                                if ((double)(u + v) == v)
                                    break;
                            }
                            // Zeros the two diagonals below the subdiagonal in the sweep range,
                            // where the bulge from the reflections will appear; this also discards
                            // any values left there before.
                            for (i = m + 2; i <= nn; i++) { /* Clear the elements below the first sub-diagonal. */
                                a[i, i - 2] = 0.0;
                                if (i != m + 2)
                                    a[i, i - 3] = 0.0;
                            }
                            // Chases the bulge down with 3-element Householder reflections, or a
                            // 2-element one at the last step k = nn − 1. For k > m, the vector
                            // comes from the bulge in column k − 1 and is scaled by its 1-norm x;
                            // each reflection is applied first to rows k..k+2 and then to columns
                            // k..k+2.
                            for (k = m; k <= nn - 1; k++) {
                                if (k != m) {
                                    p = a[k, k - 1];
                                    q = a[k + 1, k - 1];
                                    r = 0.0;
                                    if (k != nn - 1)
                                        r = a[k + 2, k - 1];
                                    if ((x = Math.Abs(p) + Math.Abs(q) + Math.Abs(r)) != 0.0) {
                                        p /= x;
                                        q /= x;
                                        r /= x;
                                    }
                                }
                                if ((s = Common.Sign(Math.Sqrt(p * p + q * q + r * r), p)) != 0.0) {
                                    if (k == m) {
                                        if (l != m)
                                            a[k, k - 1] = -a[k, k - 1];
                                    }
                                    else
                                        a[k, k - 1] = -s * x;
                                    p += s;
                                    x = p / s;
                                    y = q / s;
                                    z = r / s;
                                    q /= p;
                                    r /= p;
                                    // Only eigenvalues are wanted, so the row update covers
                                    // columns k..nn and the column update starts at row l; entries
                                    // outside the active block are left alone.
                                    for (j = k; j <= nn; j++) { /* Row modification. */
                                        p = a[k, j] + q * a[k + 1, j];
                                        if (k != nn - 1) {
                                            p += r * a[k + 2, j];
                                            a[k + 2, j] -= p * z;
                                        }
                                        a[k + 1, j] -= p * y;
                                        a[k, j] -= p * x;
                                    }
                                    // Below row k + 3, columns k..k+2 are zero in Hessenberg form
                                    // with one bulge, so the column update stops there.
                                    mmin = nn < k + 3 ? nn : k + 3;
                                    for (i = l; i <= mmin; i++) { /* Column modification. */
                                        p = x * a[i, k] + y * a[i, k + 1];
                                        if (k != nn - 1) {
                                            p += z * a[i, k + 2];
                                            a[i, k + 2] -= p * r;
                                        }
                                        a[i, k + 1] -= p * q;
                                        a[i, k] -= p;
                                    }
                                }
                            }
                        }
                    }
                } while (l < nn - 1);
            }
            return true;
        }
    }

}
