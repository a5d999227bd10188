/*
 * Column vectors for matrix-vector products. A × x fills entry i with row i of the MyMatrix times
 * x, T turns a column into a separate VectorRow copy, and SumOfCols collapses a matrix to its row
 * sums. Results overwrite and resize the receiving vector.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Mathematics {
    [DebuggerDisplay("{GetDebugText()}", Type = "VectorCol")]
    public class VectorCol : MyVector {
        #region Construction
        public VectorCol(int length)
            : base(length) {
        }

        public VectorCol(VectorCol src)
            : base(src)
        { }

        public VectorCol(double[] src)
            : base(src)
        { }
        #endregion

        #region Operators
        #endregion

        #region Vecotr operations
        /// <summary>
        /// Returns null, not a vector, when the matrix column count differs from x's length.
        /// </summary>
        public static VectorCol operator *(MyMatrix a, VectorCol x) {
            VectorCol ret = new VectorCol(a.RowCount);
            return ret.Multiply(a, x);
        }

        public VectorRow T() {
            return new VectorRow(this);
        }

        // c = (A x b).x
        // [n][n] x [n] = [n] 

        public VectorCol Multiply(MyMatrix a, VectorCol x) {
            // On a size mismatch it returns null and leaves this unchanged; otherwise this is
            // resized to the row count.
            if (a.ColumnCount != x.Length)
                return null;

            int mRows = a.RowCount;
            int mCols = a.ColumnCount;

            this.Initialize(mRows);

            for (int i = 0; i < mRows; ++i)
                this[i] = a[i] * x;

            return this;
        }

        /// <summary>
        /// Sums across each row: [[1, 2, 3], [4, 5, 6]] gives (6, 15).
        /// </summary>
        public VectorCol SumOfCols(MyMatrix m) {
            int rowCount = m.RowCount;
            int colCount = m.ColumnCount;

            this.Initialize(rowCount);
            for (int i = 0; i < rowCount; i++) {
                var row = m[i];
                double s = 0.0;

                for (int j = 0; j < colCount; ++j) {
                    s += row[j];
                }

                this[i] = s;
            }

            return this;
        }
        #endregion
    }
}
