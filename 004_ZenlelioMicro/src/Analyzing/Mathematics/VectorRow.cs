/*
 * Row vectors for vector-matrix work: a dot product with a VectorCol, column sums and means of a
 * MyMatrix, products with a matrix or its transpose, and a neural-layer step that applies the
 * logistic to x·W plus a bias row. Size checks return the vector unchanged instead of throwing, so
 * callers must size it first. XML elements this class does not handle are kept per instance and
 * written back on save.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Mathematics {
    [DebuggerDisplay("{GetDebugText()}", Type = "VectorRow")]
    public class VectorRow : MyVector {
        /// <summary>
        /// Holds the extra XML elements collected by LoadFromXmlCore so that SaveToXmlCore can
        /// write them back.
        /// </summary>
        IXStorage storage = new XStorage("tmp");

        #region Construction
        public VectorRow() { }

        public VectorRow(int length)
            : base(length) { }

        public VectorRow(MyVector src)
            : base(src) { }
        #endregion

        #region Operators
        /// <summary>
        /// Dot product; it returns 0 when the lengths differ, and also for empty vectors.
        /// </summary>
        public static double operator *(VectorRow v1, VectorCol v2) {
            if (v1.Length != v2.Length)
                return 0;

            int MIN = v1.Length;
            double ret = 0.0;

            for (int i = 0; i < MIN; ++i)
                ret += v1[i] * v2[i];

            return ret;
        }
        #endregion

        #region Vecotr operations
        public VectorCol T() {
            return new VectorCol((double[])this.Values);
        }

        /// <summary>
        /// Column sums: [[1, 2, 3], [4, 5, 6]] gives (5, 7, 9), and this is resized to the column
        /// count.
        /// </summary>
        public VectorRow SumOfRows(MyMatrix m) {
            int rowCount = m.RowCount;
            int colCount = m.ColumnCount;

            this.Initialize(colCount);

            this.Set(0.0);
            for (int i = 0; i < rowCount; ++i) {
                var row = m[i];

                for (int j = 0; j < colCount; ++j) {
                    this[j] += row[j];
                }
            }

            return this;
        }

        /// <summary>
        /// Column means: (2.5, 3.5, 4.5) for the matrix above; with zero rows, Div skips the
        /// division.
        /// </summary>
        public VectorRow MeanOfRows(MyMatrix m) {
            this.SumOfRows(m);
            this.Div(m.RowCount);

            return this;
        }

        /// <summary>
        /// Computes A·xᵀ as a row, this[i] = Σ_j a[i, j]·x[j]. It does nothing unless this already
        /// has RowCount elements and x has ColumnCount elements.
        /// </summary>
        public VectorRow MultiplyTransposed(VectorRow x, MyMatrix a) {
            int aRowCount = a.RowCount;
            int aColCount = a.ColumnCount;

            if (this.Length != aRowCount || x.Length != aColCount)
                return this;

            for (int i = 0; i < aRowCount; ++i) {
                var aRow = a[i];
                double sum = 0.0;

                for (int j = 0; j < aColCount; ++j)
                    sum += aRow[j] * x[j];

                this[i] = sum;
            }

            return this;
        }

        /// <summary>
        /// Computes x·A, this[j] = Σ_i x[i]·a[i, j]; this must have ColumnCount elements and x must
        /// have RowCount elements.
        /// </summary>
        public VectorRow Multiply(VectorRow x, MyMatrix a) {
            int aRowCount = a.RowCount;
            int aColCount = a.ColumnCount;

            if (this.Length != aColCount || x.Length != aRowCount)
                return this;

            this.Set(0.0);
            for (int i = 0; i < aRowCount; ++i) {
                var aRow = a[i];
                var val = x[i];

                for (int j = 0; j < aColCount; ++j)
                    this[j] += aRow[j] * val;
            }

            return this;
        }

        /// <summary>
        /// Layer output sigmoid(x·wm + wr): the bias is copied first, the products are accumulated,
        /// and each entry is then mapped by 1/(1 + e^−v). Example: x = (1, 1), one column (0.5,
        /// −0.5) and bias 0 give 0.5. Only x's length is checked, so this must already hold
        /// ColumnCount entries.
        /// </summary>
        public void Neuro(VectorRow x, MyMatrix wm, VectorRow wr) {
            int aRowCount = wm.RowCount;
            int aColCount = wm.ColumnCount;

            if (x.Length != aRowCount)
                return;

            this.Copy(wr);
            for (int i = 0; i < aRowCount; ++i) {
                var aRow = wm[i];
                var val = x[i];

                for (int j = 0; j < aColCount; ++j)
                    this[j] += aRow[j] * val;
            }

            for (int j = 0; j < aColCount; ++j) {
                this[j] = 1.0 / (1.0 + Math.Exp(-this[j]));
            }
        }
        #endregion

        #region IXPersistable Members
        /// <summary>
        /// Skips Name, Source, MustExecute and IsInteractive and stores every other element for
        /// round-tripping.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st) {
            base.LoadFromXmlCore(st);
            foreach (IXStorage item in st.GetElements(null)) {
                switch (item.Name) {
                case @"Name":
                    continue;
                case @"Source":
                    continue;
                case @"MustExecute":
                    continue;
                case @"IsInteractive":
                    continue;
                default:
                    storage.SetElement(item);
                    break;
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st) {
            base.SaveToXmlCore(st);
            foreach (IXStorage item in storage.GetElements(null))
                st.SetElement(item);
        }
        #endregion
    }
}
