using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Class describing MatrixND with nD columns x mD rows
    /// </summary>
    public class MatrixND : ICloneable, IXPersistable
    {
        #region Enums

        public enum MatrixProperty
        {
            SquareMatrix,
            DiagonalMatrix,
            IdentityMatrix,
            AllZeroMatrix,
            Symmetric,
            SkewSymmetric,
        }

        public enum TransposeMatrix
        {
            Left,
            Right,
        }

        public enum VectorType
        {
            Column,
            Row,
        }
        #endregion

        #region Member variables

        /// <summary>
        /// This is the absolute tolerance used by IsMatrix and Equals. It is 0.0 unless set, which
        /// means an exact comparison.
        /// </summary>
        private double epsilon; // parameter for numerical operations

        /// <summary>
        /// This is the row count, kept equal to the number of entries in matrixData.
        /// </summary>
        private int dimensionRow; // maximum index in row direction

        private int dimensionColumn; // maximum index in column direction

        /// <summary>
        /// Each entry is one row of dimensionColumn values.
        /// </summary>
        private List<VectorND> matrixData = new List<VectorND>(); // storage object of matrix

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixND"/> class.
        /// </summary>
        public MatrixND() : this(0, 0, 0.0) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixND"/> class.
        /// </summary>
        /// <param name="dimension">
        /// The dimension, i.e. number of rows AND columns
        /// </param>
        public MatrixND(int dimension) : this(dimension, dimension, 0.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixND"/> class.
        /// </summary>
        /// <param name="dimensionRows">
        /// The number of rows.
        /// </param>
        /// <param name="dimensionColumns">
        /// The number of columns.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        public MatrixND(int dimensionRows, int dimensionColumns, double defaultValue)
        {
            // set dimension and initialze matrix cells
            this.Initialize(dimensionRows, dimensionColumns, defaultValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixND"/> class by copy construction.
        /// </summary>
        /// <param name="sourceMatrix">
        /// The source Matrix to copy from.
        /// </param>
        public MatrixND(MatrixND sourceMatrix)
        {
            // copy matrix
            this.Copy(sourceMatrix);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixND"/> class.
        /// </summary>
        /// <param name="sourceMatrix">
        /// The source matrix.
        /// </param>
        public MatrixND(double[,] sourceMatrix)
        {
            // copy matrix
            this.Copy(sourceMatrix);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets DimensionRow.
        /// </summary>
        public int DimensionRow
        {
            get
            {
                return this.dimensionRow;
            }
        }

        /// <summary>
        /// Gets DimensionColumn.
        /// </summary>
        public int DimensionColumn
        {
            get
            {
                return this.dimensionColumn;
            }
        }

        /// <summary>
        /// Gets Trace. NaN if matrix is not a quadratic matrix.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Throws exception if dimensions of matrix are negativ or zero.
        /// </exception>
        public double Trace
        {
            get
            {
                // A matrix with no rows or no columns throws instead of returning 0.
                if ((dimensionColumn <= 0) || (dimensionRow <= 0))
                {
                    throw new ArgumentException("Matrix is not initialized.");
                }

                // A non-square matrix returns NaN instead of throwing, so callers must test for
                // it.
                if (dimensionColumn != dimensionRow)
                {
                    return double.NaN;
                }

                double trace = 0.0;
                for (int index = 0; index < dimensionRow; index++)
                {
                    trace += matrixData[index][index];
                }

                return trace;
            }
        }

        /// <summary>
        /// Gets Maximum value of Matrix
        /// </summary>
        public double Maximum
        {
            get
            {
                // An empty matrix throws, so the double.MinValue start value below is never
                // returned as a result.
                if ((dimensionColumn <= 0) || (dimensionRow <= 0))
                {
                    throw new ArgumentException("Matrix is not initialized.");
                }

                // Any finite element replaces this start value. NaN elements never pass the
                // comparison, so they are skipped.
                double maximum = double.MinValue;

                for (int rowIndex = 0; rowIndex < dimensionRow; rowIndex++)
                {
                    double[] rowData = this.matrixData[rowIndex].Values;
                    for (int colIndex = 0; colIndex < dimensionColumn; colIndex++)
                    {
                        if (maximum < rowData[colIndex])
                        {
                            maximum = rowData[colIndex];
                        }
                    }
                }
                return maximum;
            }
        }

        /// <summary>
        /// Gets Minimum value of Matrix
        /// </summary>
        public double Minimum
        {
            get
            {
                // An empty matrix throws, so the double.MaxValue start value is never returned.
                if ((dimensionColumn <= 0) || (dimensionRow <= 0))
                {
                    throw new ArgumentException("Matrix is not initialized.");
                }

                // Any finite element replaces this start value. NaN elements never pass the
                // comparison, so they are skipped.
                double minimum = double.MaxValue;

                for (int rowIndex = 0; rowIndex < dimensionRow; rowIndex++)
                {
                    double[] rowData = this.matrixData[rowIndex].Values;
                    for (int colIndex = 0; colIndex < dimensionColumn; colIndex++)
                    {
                        if (minimum > rowData[colIndex])
                        {
                            minimum = rowData[colIndex];
                        }
                    }
                }
                return minimum;
            }
        }

        /// <summary>
        /// Gets or sets Epsilon. Defines parameter for numerical operations
        /// </summary>
        public double Epsilon
        {
            get
            {
                return this.epsilon;
            }

            set
            {
                this.epsilon = value;
            }
        }

        /// <summary>
        /// Gets or sets Value of element in specified row and column.
        /// </summary>
        public double this[int rowIndex, int columnIndex]
        {
            get
            {
                return this.matrixData[rowIndex][columnIndex];
            }
            set
            {
                this.matrixData[rowIndex][columnIndex] = value;
            }
        }
        #endregion

        #region Operator functions

        public static MatrixND operator *(MatrixND matrix1, MatrixND matrix2)
        {
            return Multiply(matrix1, matrix2);
        }

        public static VectorND operator *(MatrixND matrix1, VectorND vector1)
        {
            return Multiply(matrix1, vector1);
        }

        public static MatrixND operator +(MatrixND matrix1, double scalar)
        {
            return Add(matrix1, scalar);
        }

        public static MatrixND operator +(double scalar, MatrixND matrix1)
        {
            return Add(matrix1, scalar);
        }

        public static MatrixND operator +(MatrixND matrix1, MatrixND matrix2)
        {
            return Add(matrix1, matrix2);
        }

        public static MatrixND operator -(MatrixND matrix1, double scalar)
        {
            return Subtract(matrix1, scalar);
        }

        public static MatrixND operator -(double scalar, MatrixND matrix1)
        {
            return Subtract(scalar, matrix1);
        }

        public static MatrixND operator -(MatrixND matrix1, MatrixND matrix2)
        {
            return Subtract(matrix1, matrix2);
        }

        public static VectorND operator *(VectorND vector1, MatrixND matrix1)
        {
            return Multiply(vector1, matrix1);
        }

        /// <summary>
        /// This calls Equals on matrix1, so the tolerance rules of Equals apply and a null left
        /// side throws.
        /// </summary>
        public static bool operator ==(MatrixND matrix1, MatrixND matrix2)
        {
            return (matrix1.Equals(matrix2));
        }

        public static bool operator !=(MatrixND matrix1, MatrixND matrix2)
        {
            return (!matrix1.Equals(matrix2));
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Multiply a matrix with a column vector, i.e. M * v. If the number of columns
        /// in Matrix1 is not equal the dimension of the vector, an exception is thrown.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix1 .
        /// </param>
        /// <param name="vector1">
        /// The vector.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when Column number of matrix and dimension of vector doesn't fit.
        /// </exception>
        public static VectorND Multiply(MatrixND matrix1, VectorND vector1)
        {
            // The vector is taken as a column vector, so its length must equal the column count. A
            // 2x3 matrix times a 3-vector gives a 2-vector.
            if (vector1.Dimension != matrix1.DimensionColumn)
            {
                throw new ArgumentException("Column number of matrix does not fit to dimension of vector");
            }

            VectorND vector2 = new VectorND(matrix1.DimensionRow, 0.0);
            for (int rowIndex = 0; rowIndex < matrix1.DimensionRow; rowIndex++)
            {
                double[] rowData1 = matrix1.GetRowReference(rowIndex).Values;
                for (int colIndex = 0; colIndex < matrix1.DimensionColumn; colIndex++)
                {
                    vector2[rowIndex] += rowData1[colIndex] * vector1[colIndex];
                }
            }

            return vector2;
        }

        /// <summary>
        /// Multiply a vector with a matrix, i.e. v'^T * M. If the number of rows
        /// in Matrix1 is not equal the dimension of the vector, an exception is thrown.
        /// If row vectors are to be used, i.e. v^T * M, please use
        /// Multiply(matrix, vector, MatrixND.VectorType.Row).
        /// </summary>
        /// <param name="vector1">
        /// The vector 1.
        /// </param>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when row number of matrix and dimension of vector doesn't fit.
        /// </exception>
        public static VectorND Multiply(VectorND vector1, MatrixND matrix1)
        {
            // The vector is taken as a row vector on the left, so its length must equal the row
            // count. A 3-vector times a 3x2 matrix gives a 2-vector.
            if (vector1.Dimension != matrix1.DimensionRow)
            {
                throw new ArgumentException("Row number of matrix does not fit to dimension of vector");
            }

            VectorND vector2 = new VectorND(matrix1.DimensionColumn, 0.0);
            for (int colIndex = 0; colIndex < matrix1.DimensionColumn; colIndex++)
            {
                for (int rowIndex = 0; rowIndex < matrix1.DimensionRow; rowIndex++)
                {
                    vector2[colIndex] += matrix1[rowIndex, colIndex] * vector1[rowIndex];
                }
            }

            return vector2;
        }

        /// <summary>
        /// Multiply every matrix element with a scalar value.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Multiply(MatrixND matrix1, double scalar)
        {
            // The copy keeps the input unchanged. Only the copy's row arrays are scaled in place.
            MatrixND retMatrix = new MatrixND(matrix1);
            for (int rowIndex = 0; rowIndex < retMatrix.DimensionRow; rowIndex++)
            {
                // get reference to values
                double[] rowData = retMatrix.GetRowReference(rowIndex).Values;
                for (int colIndex = 0; colIndex < retMatrix.DimensionColumn; colIndex++)
                {
                    rowData[colIndex] = rowData[colIndex] * scalar;
                }
            }

            return retMatrix;
        }

        /// <summary>
        /// Multiply every matrix element with a scalar value.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Multiply(double scalar, MatrixND matrix1)
        {
            return Multiply(matrix1, scalar);
        }

        /// <summary>
        /// Multiplies matrices transposing one of the input matrices.
        /// Be aware that matrices used in right multiplication must have row number.
        /// Therefore, matrix2 has to row expanded version of left (normal) std array of column number
        /// of left matrix, likeint matrix2[3][3] = {{1, 2, 2}, {1, 2, 2}, {1, 1, 1}}
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <param name="mode">
        /// The mode.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Some dims don't fit.
        /// </exception>
        public static MatrixND MultiplyTransposed(MatrixND matrix1, MatrixND matrix2, MatrixND.TransposeMatrix mode)
        {
            // With Right, the result is matrix1 * matrix2^T. For a 2x3 matrix1 and a 4x3 matrix2
            // the result is 2x4, with entry (i,j) the dot product of row i of matrix1 and row j of
            // matrix2.
            if (mode == TransposeMatrix.Right)
            {
                // matrix2 is transposed
                if (matrix2.DimensionColumn != matrix1.DimensionColumn)
                {
                    throw new ArgumentException("Column number of first matrix does not fit to column number of second matrix");
                }

                MatrixND retMatrix = new MatrixND(matrix1.DimensionRow, matrix2.DimensionRow, 0.0);

                for (int rowIndex1 = 0; rowIndex1 < retMatrix.DimensionRow; rowIndex1++)
                {
                    // get references to values
                    double[] rowData1 = matrix1.GetRowReference(rowIndex1).Values;
                    double[] rowData3 = retMatrix.GetRowReference(rowIndex1).Values;

                    // use transpose of matrix2
                    for (int colIndex2 = 0; colIndex2 < retMatrix.DimensionColumn; colIndex2++)
                    {
                        for (int index = 0; index < matrix1.DimensionColumn; index++)
                        {
                            rowData3[colIndex2] = rowData3[colIndex2] + (rowData1[index] * matrix2[colIndex2, index]);
                        }
                    }
                }

                return retMatrix;
            }

            // With Left, the result is matrix1^T * matrix2. For a 3x2 matrix1 and a 3x4 matrix2
            // the result is 2x4, with entry (i,j) the dot product of column i of matrix1 and
            // column j of matrix2.
            if (mode == TransposeMatrix.Left)
            {
                // matrix1 is transposed, so the row numbers of both matrices must fit
                if (matrix2.DimensionRow != matrix1.DimensionRow)
                {
                    throw new ArgumentException("Row number of first matrix does not fit to row number of second matrix");
                }

                MatrixND retMatrix = new MatrixND(matrix1.DimensionColumn, matrix2.DimensionColumn, 0.0);

                for (int rowIndex3 = 0; rowIndex3 < retMatrix.DimensionRow; rowIndex3++)
                {
                    // get references to values of retMatrix
                    double[] rowData3 = retMatrix.GetRowReference(rowIndex3).Values;

                    //// use transpose of matrix1
                    for (int colIndex3 = 0; colIndex3 < retMatrix.DimensionColumn; colIndex3++)
                    {
                        for (int index = 0; index < matrix1.DimensionRow; index++)
                        {
                            rowData3[colIndex3] = rowData3[colIndex3] + (matrix1[index, rowIndex3] * matrix2[index, colIndex3]);
                        }
                    }
                }

                return retMatrix;
            }

            // Only reached for a mode value outside the two enum members, since enum parameters
            // accept any integer cast.
            return null;
        }

        /// <summary>
        /// Multiply two matrices matrix1 * matrix2. If the number of columns
        /// in Matrix1 is not equal the number of of rows in matrix2, an exception is thrown.
        /// </summary>
        /// <param name="matrix1">the first matrix</param>
        /// <param name="matrix2">the second matrix to multiply with, Dimension: dim3^T = dim1^T * dim2^T</param>
        /// <returns>Returns Multiplied matrix with Dimension: dim3 = dim1 * dim2</returns>
        /// <exception cref="ArgumentException">
        /// Column number of first matrix does not fit to row number of second matrix.
        /// </exception>
        public static MatrixND Multiply(MatrixND matrix1, MatrixND matrix2)
        {
            if (matrix2.DimensionRow != matrix1.DimensionColumn)
            {
                throw new ArgumentException("Column number of first matrix does not fit to row number of second matrix");
            }

            MatrixND retMatrix = new MatrixND(matrix1.DimensionRow, matrix2.DimensionColumn, 0.0);

            // Each task writes only its own output row and only reads matrix1 and matrix2, so the
            // rows can be computed at the same time without locking. Neither input may be changed
            // while the product is being computed.
            Parallel.For(0,
                retMatrix.DimensionRow,
                rowIndex =>
                {
                    double[] rowData1 = matrix1.GetRowReference(rowIndex).Values;
                    double[] rowData3 = retMatrix.GetRowReference(rowIndex).Values;

                    // The k-j order walks a row of matrix2 sequentially instead of jumping down a
                    // column. rowData3 starts at 0.0 from the constructor.
                    for (int j = 0; j < retMatrix.DimensionColumn; j++)
                    {
                        for (int index = 0; index < matrix1.DimensionColumn; index++)
                        {
                            // matrix2 row 'index' multiplied by element (rowIndex, index) of
                            // matrix1 adds into every output column of this row.
                            double[] rowData2 = matrix2.GetRowReference(index).Values;
                            rowData3[j] += rowData1[index] * rowData2[j];
                        }
                    }
                });

            return retMatrix;
        }

        /// <summary>
        /// Add a scalar value to every matrix element.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Add(MatrixND matrix1, double scalar)
        {
            MatrixND retMatrix = new MatrixND(matrix1);
            for (int rowIndex1 = 0; rowIndex1 < retMatrix.DimensionRow; rowIndex1++)
            {
                double[] rowData1 = retMatrix.GetRowReference(rowIndex1).Values;
                for (int colIndex1 = 0; colIndex1 < retMatrix.DimensionColumn; colIndex1++)
                {
                    rowData1[colIndex1] = rowData1[colIndex1] + scalar;
                }
            }

            return retMatrix;
        }

        /// <summary>
        /// Add a scalar value to every matrix element.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Add(double scalar, MatrixND matrix1)
        {
            return Add(matrix1, scalar);
        }

        /// <summary>
        /// Add two matrices. Rows and columns of both matrices need to be equal
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
       /// <exception cref="ArgumentException">
        /// Column dimension or row dimension of first matrix does not fit to second matrix.
        /// </exception>
        public static MatrixND Add(MatrixND matrix1, MatrixND matrix2)
        {
            if ((matrix2.DimensionRow != matrix1.DimensionRow) || (matrix2.DimensionColumn != matrix1.DimensionColumn))
            {
                throw new ArgumentException("Column dimension or row dimension of first matrix does not fit to second matrix");
            }

            MatrixND retMatrix = new MatrixND(matrix1);
            for (int rowIndex = 0; rowIndex < retMatrix.DimensionRow; rowIndex++)
            {
                double[] rowData2 = matrix2.GetRowReference(rowIndex).Values;
                double[] rowData3 = retMatrix.GetRowReference(rowIndex).Values;

                for (int colIndex = 0; colIndex < retMatrix.DimensionColumn; colIndex++)
                {
                    rowData3[colIndex] = rowData3[colIndex] + rowData2[colIndex];
                }
            }

            return retMatrix;
        }

        /// <summary>
        /// Subtract a scalar value from every matrix element.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Subtract(MatrixND matrix1, double scalar)
        {
            // Subtracting a scalar is the same as adding its negative.
            return Add(matrix1, -scalar);
        }

        /// <summary>
        /// Subtract all elements of a matrix from a scalar value.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="scalar">
        /// The scalar.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public static MatrixND Subtract(double scalar, MatrixND matrix1)
        {
            // scalar - M is computed as -(M - scalar). For example, 5 - [1, 2] = -([1, 2] - 5) =
            // [4, 3].
            MatrixND retMatrix = Add(matrix1, -scalar);
            retMatrix.Negate();
            return retMatrix;
        }

        /// <summary>
        /// Subtract one matrix from another matrix.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Column dimension or row dimension of first matrix does not fit to second matrix.
        /// </exception>
        public static MatrixND Subtract(MatrixND matrix1, MatrixND matrix2)
        {
            if ((matrix2.DimensionRow != matrix1.DimensionRow) || (matrix2.DimensionColumn != matrix1.DimensionColumn))
            {
                throw new ArgumentException("Column dimension or row dimension of first matrix does not fit to second matrix");
            }

            MatrixND retMatrix = new MatrixND(matrix1);
            for (int rowIndex = 0; rowIndex < retMatrix.DimensionRow; rowIndex++)
            {
                double[] rowData2 = matrix2.GetRowReference(rowIndex).Values;
                double[] rowData3 = retMatrix.GetRowReference(rowIndex).Values;

                for (int colIndex = 0; colIndex < retMatrix.DimensionColumn; colIndex++)
                {
                    rowData3[colIndex] = rowData3[colIndex] - rowData2[colIndex];
                }
            }

            return retMatrix;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy of this matrix.
        /// </summary>
        /// <returns>
        /// returns new matrix with the same dimensions and values.
        /// </returns>
        public object Clone()
        {
            return new MatrixND(this);
        }

        /// <summary>
        /// initialize the given matrix with defined rows, columns and defaultValue
        /// </summary>
        /// <param name="dimensionRows">
        /// The dimension rows.
        /// </param>
        /// <param name="dimensionColumns">
        /// The dimension columns.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        public void Initialize(int dimensionRows, int dimensionColumns, double defaultValue)
        {
            // set dimensions
            this.dimensionRow = dimensionRows;
            this.dimensionColumn = dimensionColumns;
            // The old rows are dropped, so references obtained earlier from GetRowReference are no
            // longer part of this matrix.
            this.matrixData.Clear();

            // store vectors for rows in list
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                // Each row gets its own VectorND, so writing into one row never changes another.
                this.matrixData.Add(new VectorND(this.dimensionColumn, defaultValue));
            }
        }
        
        /// <summary>
        /// initializes all elements of matrix with the desired value
        /// </summary>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        public void Initialize(double defaultValue)
        {
            // store values of rows in vector
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData[colIndex] = defaultValue;
                }
            }
        }

        /// <summary>
        /// Copy a matrix to this instance of MatrixND.
        /// </summary>
        /// <param name="srcMatrix">
        /// The source matrix to copy.
        /// </param>
        public void Copy(MatrixND srcMatrix)
        {
            // The list is cleared before the source is read. Copying from this same instance would
            // therefore see zero rows while the dimensions are kept.
            this.matrixData.Clear();

            this.dimensionRow = srcMatrix.DimensionRow;
            this.dimensionColumn = srcMatrix.DimensionColumn;

            // store vectors for rows in std list
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                // GetRow returns a new vector, so the rows are not shared with the source matrix.
                this.matrixData.Add(srcMatrix.GetRow(rowIndex));
            }
        }

        /// <summary>
        /// Copy a two-dimensional array to this instance of MatrixND.
        /// </summary>
        /// <param name="srcMatrix">
        /// The source matrix.
        /// </param>
        public void Copy(double[,] srcMatrix)
        {
            // determine dimension of source matrix
            this.dimensionRow = srcMatrix.GetLength(0);
            // Dimension 0 is the row count and dimension 1 the column count, so a double[2,3]
            // becomes 2 rows with 3 columns.
            this.dimensionColumn = srcMatrix.GetLength(1);

            // clear own matrix
            this.matrixData.Clear();

            // store vectore per row in list
            double[] rowValues = new double[this.dimensionColumn];

            for (int row = 0; row < this.dimensionRow; row++)
            {
                // store values of row in vectore
                for (int column = 0; column < this.dimensionColumn; column++)
                {
                    rowValues[column] = srcMatrix[row, column];
                }
                this.matrixData.Add(new VectorND(rowValues));
            }
        }

        /// <summary>
        /// Check wether or not a matrix has the given property. Apart from
        /// AllZeroMatrix, the properties can only hold for quadratic matrices.
        /// </summary>
        /// <param name="test">
        /// The property to test.
        /// </param>
        /// <returns>
        /// Returns true if matrix has the property, false otherwise
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if matrix is not initialized.
        /// </exception>
        public bool IsMatrix(MatrixProperty test)
        {
            // Every property test, AllZeroMatrix included, throws on a matrix with no rows or no
            // columns.
            if ((dimensionColumn <= 0) || (dimensionRow <= 0))
            {
                throw new ArgumentException("Matrix is not initialized.");
            }

            if (test == MatrixProperty.SquareMatrix)
            {
                if (dimensionColumn == this.DimensionRow)
                {
                    return true;
                }

                return false;
            }

            if (test == MatrixProperty.DiagonalMatrix)
            {
                // is the matrix a quadratic matrix
                if (this.dimensionColumn != this.DimensionRow)
                {
                    return false;
                }

                // check that all off-diagonal elements are zero
                for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
                {
                    double[] rowData = this.matrixData[rowIndex].Values;
                    for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                    {
                        if (rowIndex != colIndex)
                        {
                            // epsilon is the allowed absolute deviation. At the default of 0.0 the
                            // off-diagonal elements must be exactly zero.
                            if (Math.Abs(rowData[colIndex]) > this.epsilon)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            if (test == MatrixProperty.IdentityMatrix)
            {
                // is the matrix a quadratic matrix
                if (this.dimensionColumn != this.DimensionRow)
                {
                    return false;
                }

                // check that all off-diagonal elements are zero and diagonal elements are 1
                for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
                {
                    double[] rowData = this.matrixData[rowIndex].Values;
                    for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                    {
                        if (rowIndex == colIndex)
                        {
                            // Diagonal elements must lie within epsilon of 1.0. For example, with
                            // epsilon 1e-9 the value 1.0000000001 is accepted.
                            if (Math.Abs(rowData[colIndex] - 1.0) > this.epsilon)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (Math.Abs(rowData[colIndex]) > this.epsilon)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            if (test == MatrixProperty.Symmetric)
            {
                // is the matrix a quadratic matrix
                if (this.dimensionColumn != this.DimensionRow)
                {
                    return false;
                }

                // check that all off-diagonal elements are equal
                for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
                {
                    // Only the upper triangle is walked, and each pair is compared with its
                    // mirror, so every pair is checked once.
                    for (int colIndex = rowIndex + 1; colIndex < this.dimensionColumn; colIndex++)
                    {
                        if (Math.Abs(this.matrixData[rowIndex][colIndex] - this.matrixData[colIndex][rowIndex]) > this.epsilon)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            if (test == MatrixProperty.SkewSymmetric)
            {
                // is the matrix a quadratic matrix
                if (this.dimensionColumn != this.DimensionRow)
                {
                    return false;
                }

                // check that all diagonal elements are zero and transpose matrix has 
                // same but negative entries
                for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
                {
                    // A skew-symmetric matrix needs a zero diagonal, because a value that equals
                    // its own negative is zero.
                    if (Math.Abs(this.matrixData[rowIndex][rowIndex]) > this.epsilon)
                    {
                        return false;
                    }

                    for (int colIndex = rowIndex + 1; colIndex < this.dimensionColumn; colIndex++)
                    {
                        // A pair passes when the sum of an element and its mirror is within
                        // epsilon, for example 2 and -2.
                        if (Math.Abs(this.matrixData[rowIndex][colIndex] + this.matrixData[colIndex][rowIndex]) > this.epsilon)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            if (test == MatrixProperty.AllZeroMatrix)
            {
                for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
                {
                    double[] rowData = this.matrixData[rowIndex].Values;
                    for (int columnIndex = 0; columnIndex < this.dimensionColumn; columnIndex++)
                    {
                        if (Math.Abs(rowData[columnIndex]) > this.epsilon)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            // Only reached for a property outside the defined enum members.
            return false;
        }

        /// <summary>
        /// Set diagonal entries of a matrix to a fixed value. This function can only be used
        /// for quadratic matrices.
        /// </summary>
        /// <param name="value">
        /// The value to be set in the diagonal. 
        /// </param>
        /// <exception cref="ArithmeticException">
        /// Thrown if matrix is not quadratic
        /// </exception>
        public void SetValuesDiagonal(double value)
        {
            if (this.dimensionColumn != this.dimensionRow)
            {
                throw new ArithmeticException("SetValuesDiagonal can only be used for quadratic matrices.");
            }

            for (int indx = 0; indx < this.dimensionRow; indx++)
            {
                this.matrixData[indx][indx] = value;
            }
        }

        /// <summary>
        /// Set all diagonal entries of a quadratic  matrix to a multi
        /// dimensional container (array, vector, ...).
        /// </summary>
        /// <param name="value">
        /// The value to be set in the diagonal. 
        /// </param>
        /// <exception cref="ArithmeticException">
        /// Thrown if matrix is not quadratic or dimensions do not fit.
        /// </exception>
        public void SetValuesDiagonal(double[] value)
        {
            if (this.dimensionColumn != this.dimensionRow)
            {
                throw new ArithmeticException("SetValuesDiagonal can only be used for quadratic matrices.");
            }

            // The array length must equal the matrix dimension, since each entry goes onto exactly
            // one diagonal cell.
            if (value.GetLength(0) != this.dimensionColumn)
            {
                throw new ArithmeticException("Length of vector does not fit to size of matrix.");
            }

            for (int indx = 0; indx < this.dimensionRow; indx++)
            {
                this.matrixData[indx][indx] = value[indx];
            }
        }

        /// <summary>
        /// Set all diagonal entries of a quadratic  matrix to a multi
        /// dimensional container (array, vector, ...).
        /// </summary>
        /// <param name="value">
        /// The value to be set in the diagonal. 
        /// </param>
        /// <exception cref="ArithmeticException">
        /// Thrown if matrix is not quadratic or dimensions do not fit.
        /// </exception>
        public void SetValuesDiagonal(VectorND value)
        {
            if (this.dimensionColumn != this.dimensionRow)
            {
                throw new ArithmeticException("SetValuesDiagonal can only be used for quadratic matrices.");
            }

            if (value.Dimension != this.dimensionColumn)
            {
                throw new ArithmeticException("Length of data does not fit to size of matrix.");
            }

            for (int indx = 0; indx < this.dimensionRow; indx++)
            {
                this.matrixData[indx][indx] = value[indx];
            }
        }

        /// <summary>
        /// Set off diagonal entries of a matrix to a fixed value. This function can only be used
        /// for quadratic matrices.
        /// </summary>
        /// <param name="value">
        /// The value to be set outside the diagonal. 
        /// </param>
        /// <exception cref="ArithmeticException">
        /// Thrown if matrix is not quadratic
        /// </exception>
        public void SetValuesOffDiagonal(double value)
        {
            if (this.dimensionColumn != this.dimensionRow)
            {
                throw new ArithmeticException("SetValuesOffDiagonal can only be used for quadratic matrices.");
            }

            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    if (rowIndex != colIndex)
                    {
                        rowData[colIndex] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set the entries of the matrix to a fixed value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void SetValues(double value)
        {
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowValues = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    // set ouput value
                    rowValues[colIndex] = value;
                }
            }
        }

        /// <summary>
        /// Append a row vector of the correct dimension to the end of the matrix.
        /// </summary>
        /// <param name="rowVector">
        /// The row Vector.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Number of columns does not fit
        /// </exception>
        public void AppendRow(VectorND rowVector)
        {
            if (rowVector.Dimension != this.dimensionColumn)
            {
                throw new ArgumentException("Number of columns does not fit");
            }

            // The vector itself is stored, not a copy, so later changes to rowVector show up in
            // this matrix.
            this.matrixData.Add(rowVector);
            // The row count is taken from the list so that it always matches the stored rows.
            this.dimensionRow = this.matrixData.Count;
        }

        /// <summary>
        /// Append a row vector of the correct dimension to the end of the matrix.
        /// </summary>
        /// <param name="rowVector">
        /// The row vector.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Number of columns does not fit
        /// </exception>
        public void AppendRow(double[] rowVector)
        {
            if (rowVector.GetLength(0) != this.dimensionColumn)
            {
                throw new ArgumentException("Number of columns does not fit");
            }

            // The column count is unchanged. An empty matrix with zero columns accepts only rows
            // of length 0.
            this.matrixData.Add(new VectorND(rowVector));
            this.dimensionRow = this.matrixData.Count;
        }

        /// <summary>
        /// Get a copy of a row vector of this instance of MatrixND.
        /// </summary>
        /// <param name="rowIndex">
        /// The row index.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Index out of range
        /// </exception>
        public VectorND GetRow(int rowIndex)
        {
            if ((rowIndex < 0) || (rowIndex >= this.DimensionRow))
            {
                throw new ArgumentException("MatrixND: GetRow" + (": RowIndex " + rowIndex.ToString() + " out of range [0,...," + this.DimensionRow.ToString() + "]"));
            }

            // This returns a copy, so changes to it never reach the matrix. Use GetRowReference to
            // write in place.
            return new VectorND(this.matrixData[rowIndex]);
        }

        /// <summary>
        /// Gets a reference to an internal vector of the desired row index.
        /// Thus, changes of this returned vector also changed the matrix.
        /// </summary>
        /// <param name="rowIndex">
        /// Index of row from 0...DimensionRow - 1
        /// </param>
        /// <returns>
        /// Returns internal reference of selected row
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when index is out of range.
        /// </exception>
        public VectorND GetRowReference(int rowIndex)
        {
            if ((rowIndex < 0) || (rowIndex >= this.DimensionRow))
            {
                throw new ArgumentException("MatrixND: GetRowReference" + (": RowIndex " + rowIndex.ToString() + " out of range [0,...," + this.DimensionRow.ToString() + "]"));
            }

            // This returns the stored row itself. The arithmetic loops rely on this to write into
            // result rows without an indexer call per element.
            return this.matrixData[rowIndex];
        }

        /// <summary>
        /// Get a column vector of this instance of MatrixND.
        /// </summary>
        /// <param name="columnIndex">
        /// The column index.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Index out of range
        /// </exception>
        public VectorND GetColumn(int columnIndex)
        {
            if ((columnIndex < 0) || (columnIndex >= this.DimensionColumn))
            {
                throw new ArgumentException("ColumnIndex out of range");
            }

            // Unlike a row, a column is not stored contiguously, so it is always gathered element
            // by element into a new vector.
            VectorND columnVector = new VectorND(this.DimensionRow, 0);
            for (int rowIndex = 0; rowIndex < this.DimensionRow; rowIndex++)
            {
                columnVector[rowIndex] = this[rowIndex, columnIndex];
            }

            return columnVector;
        }

        /// <summary>
        ///  Returns a string representation of a matrix. Since the number of 
        /// rows and columns might be large, it returns the first 20 starting 
        /// from upper left.
        /// </summary>
        /// <returns>
        /// string containing the first values
        /// </returns>
        public override string ToString()
        {
            StringBuilder returnStr = new StringBuilder();

            returnStr.Append($"{dimensionRow}x{dimensionColumn}: ");

            // At most 20 rows and 20 columns are printed. For example, a 30x5 matrix shows 20 rows
            // of 5 values followed by "...".
            int i_end = Math.Min(dimensionRow, 20);
            int j_end = Math.Min(dimensionColumn, 20);

            for (int i = 0; i < i_end; i++)
            {
                for (int j = 0; j < j_end; j++)
                {
                    returnStr.Append(matrixData[i][j].ToString() + " ");
                }

                returnStr.AppendLine(string.Empty);
            }

            // Add ... if not all rows are displayed
            if (i_end < dimensionRow)
            {
                returnStr.AppendLine("...");
            }

            return returnStr.ToString();
        }

        /// <summary>
        /// This function negates all entries of a matrix.
        /// </summary>
        public void Negate()
        {
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowValues = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    // set ouput value as negated value
                    rowValues[colIndex] = -rowValues[colIndex];
                }
            }
        }

        /// <summary>
        /// Transpose this matrix.
        /// </summary>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public MatrixND Transpose()
        {
            // This returns a new matrix with rows and columns swapped, and this matrix is left
            // unchanged. A 2x3 matrix gives a 3x2 one.
            MatrixND retMatrix = new MatrixND(this.DimensionColumn, this.DimensionRow, 0.0);
            for (int rowIndex = 0; rowIndex < retMatrix.DimensionRow; rowIndex++)
            {
                double[] rowValues = retMatrix.GetRowReference(rowIndex).Values;
                for (int colIndex = 0; colIndex < retMatrix.DimensionColumn; colIndex++)
                {
                    rowValues[colIndex] = this[colIndex, rowIndex];
                }
            }

            return retMatrix;
        }

        /// <summary>
        /// Add a datum of same type to every matrix element.
        /// </summary>
        /// <param name="scalar">
        /// The datum to add.
        /// </param>
        public void Add(double scalar)
        {
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] + scalar;
                }
            }
        }

        /// <summary>
        /// Subtract a datum of same type from every matrix element.
        /// </summary>
        /// <param name="scalar">
        /// The datum to subtract.
        /// </param>
        public void Subtract(double scalar)
        {
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] - scalar;
                }
            }
        }

        /// <summary>
        /// Multiply every matrix element with a datum of same type.
        /// </summary>
        /// <param name="scalar">
        /// The datum to multiply with.
        /// </param>
        public void Multiply(double scalar)
        {
            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] * scalar;
                }
            }
        }

        /// <summary>
        /// Divide every matrix element by a constant datum.
        /// </summary>
        /// <param name="scalar">
        /// The datum to divide by. This value cannot be 0!
        /// </param>
        /// <exception cref="ArgumentException">
        /// Throws exception when scalar is zero.
        /// </exception>
        public void Divide(double scalar)
        {
            // Only an exact zero is rejected. Very small divisors are allowed and can overflow to
            // infinity.
            if (scalar == 0.0)
            {
                throw new ArgumentException("Input value must not be 0");
            }

            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] / scalar;
                }
            }
        }

        /// <summary>
        /// Add another matrix to this matrix.
        /// </summary>
        /// <param name="matrix2">
        /// The matrix to add. Both matrices need the same dimensions. 
        /// </param>
        /// <exception cref="ArgumentException">
        /// Throws exception when dimensions are incorrect
        /// </exception>
        public void Add(MatrixND matrix2)
        {
            // The shapes must match exactly. The rows of this matrix are changed in place.
            if ((matrix2.DimensionColumn != this.dimensionColumn) || (matrix2.DimensionRow != this.DimensionRow))
            {
                throw new ArgumentException("The dimensions of matrix does not fit");
            }

            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                // Rows of matrix2 are read through its field directly, so no copy is made. Passing
                // this same matrix doubles every element.
                double[] rowData2 = matrix2.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] + rowData2[colIndex];
                }
            }
        }

        /// <summary>
        /// Subtract another matrix from this matrix.
        /// </summary>
        /// <param name="matrix2">
        /// The matrix to subtract. Both matrices need the same dimensions.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Throws exception when dimensions are incorrect
        /// </exception>
        public void Subtract(MatrixND matrix2)
        {
            // The shapes must match exactly. The rows of this matrix are changed in place.
            if ((matrix2.DimensionColumn != this.dimensionColumn) || (matrix2.DimensionRow != this.DimensionRow))
            {
                throw new ArgumentException("The dimensions of matrix does not fit");
            }

            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                double[] rowData1 = this.matrixData[rowIndex].Values;
                // Passing this same matrix sets every element to zero.
                double[] rowData2 = matrix2.matrixData[rowIndex].Values;
                for (int colIndex = 0; colIndex < this.dimensionColumn; colIndex++)
                {
                    rowData1[colIndex] = rowData1[colIndex] - rowData2[colIndex];
                }
            }
        }

        /// <summary>
        /// Multiply this matrix with anther matrix, i.e. M1 * M2). If the number 
        /// of columns in this matrix is not equal the number of of rows in matrix2, 
        /// an exception is thrown.
        /// </summary>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        public MatrixND Multiply(MatrixND matrix2)
        {
            // This is the sequential counterpart of the static Multiply and gives the same result
            // without the Task Parallel Library.
            if (matrix2.DimensionRow != this.DimensionColumn)
            {
                throw new ArgumentException("Column number of first matrix does not fit to row number of second matrix");
            }

            MatrixND retMatrix = new MatrixND(this.DimensionRow, matrix2.DimensionColumn, 0.0);
            for (int rowIndex1 = 0; rowIndex1 < retMatrix.DimensionRow; rowIndex1++)
            {
                // store references to values of this matrix and output matrix for 
                // rowIndex1
                double[] rowData1 = this.GetRowReference(rowIndex1).Values;
                double[] rowDataR = retMatrix.GetRowReference(rowIndex1).Values;

                for (int colIndex2 = 0; colIndex2 < retMatrix.DimensionColumn; colIndex2++)
                {
                    for (int index = 0; index < this.DimensionColumn; index++)
                    {
                        rowDataR[colIndex2] = rowDataR[colIndex2] + (rowData1[index] * matrix2[index, colIndex2]);
                    }
                }
            }

            return retMatrix;
        }

        /// <summary>
        /// Multiplies this matrix with a matrix, where one matrix is transposed. If this matrix is
        /// transposed, i.e. M^T*M2), the number of of rows between both matrices must be 
        /// equal, othwise an exception is thrown. If matrix2 is transposed (M*M2^T), the column
        /// number of both matrices needs to be equal. In this case,
        /// matrix2 has to row expanded version of left (normal) std array of column number
        /// of left matrix, likeint matrix2[3][3] = {{1, 2, 2}, {1, 2, 2}, {1, 1, 1}}
        /// </summary>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <param name="mode">
        /// Left = first (this) matrix is transposed.
        /// Right = second input matrix is transposed.
        /// </param>
        /// <returns>
        /// Returns MatrixND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when dimension of matrices do not fit.
        /// </exception>
        public MatrixND MultiplyTransposed(MatrixND matrix2, MatrixND.TransposeMatrix mode)
        {
            // With Right, the result is this * matrix2^T. Its column count is the row count of
            // matrix2, and both matrices must have the same column count.
            if (mode == TransposeMatrix.Right)
            {
                // matrix2 is transposed
                if (matrix2.DimensionColumn != this.DimensionColumn)
                {
                    throw new ArgumentException("Column number of first matrix does not fit to column number of second matrix");
                }

                MatrixND retMatrix = new MatrixND(this.DimensionRow, matrix2.DimensionRow, 0.0);
                for (int rowIndex1 = 0; rowIndex1 < retMatrix.DimensionRow; rowIndex1++)
                {
                    // store references to values of this matrix and output matrix for 
                    // rowIndex1
                    double[] rowData1 = this.GetRowReference(rowIndex1).Values;
                    double[] rowData3 = retMatrix.GetRowReference(rowIndex1).Values;

                    // insert transpose of matrix2
                    for (int colIndex2 = 0; colIndex2 < retMatrix.DimensionColumn; colIndex2++)
                    {
                        for (int index = 0; index < this.DimensionColumn; index++)
                        {
                            rowData3[colIndex2] = rowData3[colIndex2] + (rowData1[index] * matrix2[colIndex2, index]);
                        }
                    }
                }

                return retMatrix;
            }

            // With Left, the result is this^T * matrix2. It has as many rows as this has columns.
            if (mode == TransposeMatrix.Left)
            {
                // matrix1 is transposed, so the row numbers of both matrices must fit
                if (matrix2.DimensionRow != this.DimensionRow)
                {
                    throw new ArgumentException("Row number of first matrix does not fit to row number of second matrix");
                }

                MatrixND retMatrix = new MatrixND(this.DimensionColumn, matrix2.DimensionColumn, 0.0);
                for (int rowIndex3 = 0; rowIndex3 < retMatrix.DimensionRow; rowIndex3++)
                {
                    // store reference to values of retMatrix
                    double[] rowData3 = retMatrix.GetRowReference(rowIndex3).Values;

                    //// insert transpose of matrix1
                    for (int colIndex3 = 0; colIndex3 < retMatrix.DimensionColumn; colIndex3++)
                    {
                        for (int index = 0; index < this.DimensionRow; index++)
                        {
                            rowData3[colIndex3] = rowData3[colIndex3] + (this[index, rowIndex3] * matrix2[index, colIndex3]);
                        }
                    }
                }

                return retMatrix;
            }

            // Only reached for a mode outside the defined enum members.
            return null;
        }

        /// <summary>
        /// Multiply this vector (matrix * vector) with this matrix. The convention is
        /// that standard vectors are column vectors. Thus, vector1 is assumed to be a column
        /// vector as well. If you work with standard std array of vector arrays instead,
        /// i.e. column vector is transposed, you need to use the mode parameter
        /// to indicate whether or not the input vector is a row or column vector.
        /// </summary>
        /// <param name="vector1">
        /// The vector 1.
        /// </param>
        /// <param name="vectormode">
        /// The vector type to be multiplied with.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        public VectorND Multiply(VectorND vector1, MatrixND.VectorType vectormode)
        {
            // With Column, the result is M * v, which has DimensionRow entries. With Row, the
            // result is v^T * M, which has DimensionColumn entries.
            if (vectormode == VectorType.Column)
            {
                if (vector1.Dimension != this.DimensionColumn)
                {
                    throw new ArgumentException("Column number of matrix does not fit to dimension of vector");
                }

                VectorND vector2 = new VectorND(this.DimensionRow, 0.0);
                for (int rowIndex = 0; rowIndex < this.DimensionRow; rowIndex++)
                {
                    double[] rowData1 = this.GetRowReference(rowIndex).Values;
                    for (int colIndex = 0; colIndex < this.DimensionColumn; colIndex++)
                    {
                        vector2[rowIndex] = vector2[rowIndex] + (rowData1[colIndex] * vector1[colIndex]);
                    }
                }

                return vector2;
            }

            if (vectormode == VectorType.Row)
            {
                if (vector1.Dimension != this.DimensionRow)
                {
                    throw new ArgumentException("Row number of matrix does not fit to dimension of vector");
                }

                VectorND vector2 = new VectorND(this.DimensionColumn, 0.0);
                for (int colIndex = 0; colIndex < this.DimensionColumn; colIndex++)
                {
                    for (int index = 0; index < this.DimensionRow; index++)
                    {
                        vector2[colIndex] = vector2[colIndex] + (this[index, colIndex] * vector1[index]);
                    }
                }

                return vector2;
            }

            // Only reached for a vectormode outside the defined enum members.
            return null;
        }

        /// <summary>
        /// Override of equals function. The function is numerically stable depending on the epsilon 
        /// values. It has to be equals to zero if two values can be considered as 
        /// the same. If the epsilon values are zero the function is performed 
        /// exactly, i.e. the matrices must contain identical std array of elements otherwise.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// Returns true if objects are equal, false otherwise
        /// </returns>
        public override bool Equals(object obj)
        {
            // This compares this instance with obj and goes through the two-argument overload.
            if (!(obj is MatrixND))
            {
                return false;
            }

            return this.Equals(this, (MatrixND)obj);
        }

        /// <summary>
        /// Override of equals function. The function is numerically stable depending on the epsilon 
        /// values. It has to be equals to zero if two values can be considered as 
        /// the same. If the epsilon values are zero the function is performed 
        /// exactly, i.e. the matrices must contain identical std array of elements otherwise.
        /// </summary>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <returns>
        /// Returns true if objects are equal, false otherwise
        /// </returns>
        public bool Equals(MatrixND matrix2)
        {
            if (ReferenceEquals(this, matrix2))
            {
                return true;
            }

            if (matrix2 is null)
            {
                return false;
            }

            int nDimRow = this.DimensionRow;
            if (nDimRow != matrix2.DimensionRow)
            {
                return false;
            }

            int nDimCol = this.DimensionColumn;
            if (nDimCol != matrix2.DimensionColumn)
            {
                return false;
            }

            // The looser of the two tolerances wins, so comparing a matrix with epsilon 0 against
            // one with epsilon 0.1 allows a difference of 0.1 per element. An element differing by
            // exactly the tolerance still counts as equal.
            double epsilon = Math.Max(this.epsilon, matrix2.Epsilon);

            // if no epsilon value is given compare exactly
            if (epsilon == 0.0)
            {
                // walk over rows
                for (int indexrow1 = 0; indexrow1 < nDimRow; indexrow1++)
                {
                    // aquire pointers to actual rows
                    double[] rowData1 = this.matrixData[indexrow1].Values;
                    double[] rowData2 = matrix2.GetRow(indexrow1).Values;
                    for (int indexcol1 = 0; indexcol1 < nDimCol; indexcol1++)
                    {
                        if (rowData1[indexcol1] != rowData2[indexcol1])
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // epsilon values given, allow small difference
                for (int indexrow = 0; indexrow < nDimRow; indexrow++)
                {
                    // aquire pointers to actual rows
                    double[] rowData1 = this.matrixData[indexrow].Values;
                    double[] rowData2 = matrix2.GetRow(indexrow).Values;

                    for (int indexcol = 0; indexcol < nDimCol; indexcol++)
                    {
                        if (Math.Abs(rowData1[indexcol] - rowData2[indexcol]) > epsilon)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Override of equals function. The function is numerically stable depending on the epsilon 
        /// values. It has to be equals to zero if two values can be considered as 
        /// the same. If the epsilon values are zero the function is performed 
        /// exactly, i.e. the matrices must contain identical std array of elements otherwise.
        /// </summary>
        /// <param name="matrix1">
        /// The matrix 1.
        /// </param>
        /// <param name="matrix2">
        /// The matrix 2.
        /// </param>
        /// <returns>
        /// Returns true if objects are equal, false otherwise
        /// </returns>
        public bool Equals(MatrixND matrix1, MatrixND matrix2)
        {
            // The same instance is equal before any tolerance is applied, and the element loops
            // are skipped.
            if (ReferenceEquals(matrix1, matrix2))
            {
                return true;
            }

            int nDimRow = matrix1.DimensionRow;
            if (nDimRow != matrix2.DimensionRow)
            {
                return false;
            }

            int nDimCol = matrix1.DimensionColumn;
            if (nDimCol != matrix2.DimensionColumn)
            {
                return false;
            }

            // use only the higher value
            double epsilon = Math.Max(matrix1.Epsilon, matrix2.Epsilon);

            // if no epsilon value is given compare exactly
            if (epsilon == 0.0)
            {
                // walk over rows
                for (int rowIndex = 0; rowIndex < nDimRow; rowIndex++)
                {
                    // aquire pointers to actual rows
                    double[] rowData1 = matrix1.GetRow(rowIndex).Values;
                    double[] rowData2 = matrix2.GetRow(rowIndex).Values;

                    for (int colIndex = 0; colIndex < nDimCol; colIndex++)
                    {
                        if (rowData1[colIndex] != rowData2[colIndex])
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // epsilon values given, allow small difference
                for (int rowIndex = 0; rowIndex < nDimRow; rowIndex++)
                {
                    // aquire pointers to actual rows
                    double[] rowData1 = matrix1.GetRow(rowIndex).Values;
                    double[] rowData2 = matrix2.GetRow(rowIndex).Values;

                    for (int colIndex = 0; colIndex < nDimCol; colIndex++)
                    {
                        if (Math.Abs(rowData1[colIndex] - rowData2[colIndex]) > epsilon)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Solves Linear equation Ax = b by backward substitution. Therefore, 
        /// this Matrix has to be an upper triangular. In case of A^T the Matrix 
        /// has to be transposed with function Transpose.
        /// </summary>
        /// <param name="vectorB">
        /// The vector b.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when matrix is not quadratic or vector dimension does not fit.
        /// </exception>
        /// <exception cref="ArithmeticException">
        /// Thrown when solution cannot be calculated.
        /// </exception>
        public VectorND SolveUpperMatrix(VectorND vectorB)
        {
            if (this.DimensionRow != vectorB.Dimension || this.DimensionRow != this.DimensionColumn)
            {
                throw new ArgumentException("Matrix is not quadratic or input vector dimension does not fit");
            }

            int matrixDimension = this.DimensionRow;

            // create return vector
            VectorND vectorX = new VectorND(matrixDimension);

            // backward substitution
            for (int indx = matrixDimension - 1; indx >= 0; indx--)
            {
                // Entries left of the diagonal are never read, so whatever the lower triangle
                // holds does not affect the result.
                double[] rowData = this.matrixData[indx].Values;
                double sum = vectorB[indx];
                // vectorX is filled from the last index down, so every vectorX[jindx] used here
                // has already been solved.
                for (int jindx = indx + 1; jindx < matrixDimension; jindx++)
                {
                    sum = sum - (rowData[jindx] * vectorX[jindx]);
                }

                // A diagonal smaller than double.Epsilon counts as zero. For a zero pivot, a zero
                // residual gives 0.0, one free choice among many solutions, and any other residual
                // means there is no solution.
                if (Math.Abs(rowData[indx]) > double.Epsilon)
                {
                    vectorX[indx] = sum / rowData[indx];
                }
                else
                {
                    if (Math.Abs(sum) <= double.Epsilon)
                    {
                        vectorX[indx] = 0.0;
                    }
                    else
                    {
                        throw new ArithmeticException("Solution can not be computet");
                    }
                }
            }

            return vectorX;
        }

        /// <summary>
        /// Solve Linear equation Ax = b by forward substitution. Therefore, 
        /// this Matrix has to be an lower triangular.
        /// </summary>
        /// <param name="vectorB">
        /// The vector b.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown when matrix is not quadratic or vector dimension does not fit.
        /// </exception>
        public VectorND SolveLowerMatrix(VectorND vectorB)
        {
            if (this.DimensionRow != vectorB.Dimension || this.DimensionRow != this.DimensionColumn)
            {
                throw new ArgumentException("Matrix is not quadratic or input vector dimension does not fit");
            }

            int matrixDimension = this.DimensionRow;

            // create return vector
            VectorND vectorX = new VectorND(matrixDimension);

            // forward substitution
            for (int indx = 0; indx < matrixDimension; indx++)
            {
                // Entries right of the diagonal are never read, and vectorX is filled from index 0
                // upward.
                double[] rowData = this.matrixData[indx].Values;
                double sum = 0.0;
                for (int jindx = 0; jindx < indx; jindx++)
                {
                    sum = sum + (rowData[jindx] * vectorX[jindx]);
                }

                // A diagonal smaller than double.Epsilon is treated as zero, and that component is
                // not assigned here.
                if (Math.Abs(rowData[indx]) > double.Epsilon)
                {
                    vectorX[indx] = (vectorB[indx] - sum) / rowData[indx];
                }
            }

            return vectorX;
        }

        /// <summary>
        /// Calculate reduced Cholesky foactorization L of this matrix with 
        /// the structure M = C*C^T. Just works with positiv definit matrices.
        /// </summary>
        /// <returns>Returns the lower triangular Cholesky factor</returns>
        /// <exception cref="MatrixNotPositivDefiniteException">
        /// Thrown when cholesky cannot be calculated
        /// </exception>
        public MatrixND Cholesky()
        {
            // the resulting matrix has the same dimension as the input matrix
            MatrixND result = new MatrixND(this.DimensionRow, this.DimensionColumn, 0.0);

            // Rows are walked one at a time, and each row's diagonal must be final before the
            // entries below it in that column can be divided by it. For example, A = [[4,2],[2,3]]
            // gives L00 = 2, then L10 = 2/2 = 1, then L11 = sqrt(3 - 1*1) = sqrt(2).
            int dimColumn = this.DimensionColumn;
            int dimRow = this.DimensionRow;
            for (int rowIndex = 0; rowIndex < dimRow; rowIndex++)
            {
                // calculate diagonal element
                double sum = this.matrixData[rowIndex][rowIndex];
                for (int colIndex = 0; colIndex < rowIndex; colIndex++)
                {
                    sum = sum - (result[rowIndex, colIndex] * result[rowIndex, colIndex]);
                }

                // A sum of zero or below means the matrix is not positive definite, because the
                // square root would be zero or not real. Zero is rejected as well, so the division
                // further down always has a nonzero divisor.
                if (sum > 0.0)
                {
                    result[rowIndex, rowIndex] = Math.Sqrt(sum);
                }
                else
                {
                    throw new MatrixNotPositivDefiniteException("The matrix used to calculate the Cholesky matrix is not positiv definite.");
                }

                // The off-diagonal elements are different of zero only after the diagonal element
                for (int rowIndex2 = rowIndex + 1; rowIndex2 < dimColumn; rowIndex2++)
                {
                    // This reuses sum, which by now holds the diagonal of this column. It is
                    // overwritten with the input entry in row rowIndex2 before any subtraction, so
                    // nothing is carried over.
                    sum = this.matrixData[rowIndex2][rowIndex];
                    for (int colIndex = 0; colIndex < rowIndex; colIndex++)
                    {
                        sum = sum - (result[rowIndex, colIndex] * result[rowIndex2, colIndex]);
                    }

                    // Once the check above has passed, this diagonal is already a positive square
                    // root, so this branch is a second guard only.
                    if (result[rowIndex, rowIndex] != 0.0)
                    {
                        result[rowIndex2, rowIndex] = sum / result[rowIndex, rowIndex];
                    }
                    else
                    {
                        throw new MatrixNotPositivDefiniteException("The matrix used to calculate the Cholesky matrix is not positiv definite.");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Solve Linear equation Ax = b by using Cholesky factorization. Therefore, 
        /// this Matrix has to be positive definite. In this case the solution x 
        /// c^T * (c * x) = A * x = b = c^T * y is found choosing y as the solution 
        /// to c * y = b by forward substitution and solving c^T * x = y by 
        /// backward substitution. A matrix is positive definite if x^tAx > 0 
        /// for all x != 0. If A is positive definite all eigenvalues are positive. 
        /// </summary>
        /// <param name="vectorB">
        /// The vector b.
        /// </param>
        /// <returns>
        /// Returns VectorND
        /// </returns>
        public VectorND SolvePositiveSymmetricMatrix(VectorND vectorB)
        {
            // This throws MatrixNotPositivDefiniteException before any substitution is done when
            // the factor cannot be built. Only the lower triangle of this matrix is used, so the
            // input is treated as symmetric without checking it.
            MatrixND l = this.Cholesky();

            // first solve lz = b, z = c^T * x
            VectorND z = l.SolveLowerMatrix(vectorB);

            // second solve L^T x = z
            MatrixND LT = l.Transpose();

            // find x
            return LT.SolveUpperMatrix(z);
        }
        #endregion

        /// <summary>
        /// The get hash code function.
        /// </summary>
        /// <returns>
        /// Returns int
        /// </returns>
        public override int GetHashCode()
        {
            // This hash depends only on the dimensions, so matrices that are equal within
            // tolerance always share a hash. For example, a 2x3 and a 3x2 matrix both give 5.
            return this.DimensionColumn + this.DimensionRow;
        }

        /// <summary>
        /// Loads this instance of MatrixND from XStorage.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public void LoadFromXml(IXStorage st)
        {
            // load row and column number
            int rowCount = st.GetAttributeValue("MatrixRowsCount", 3);
            int colCount = st.GetAttributeValue("MatrixColumnsCount", 3);

            // initialize matrix
            this.Initialize(rowCount, colCount, 0.0);

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // read from structure
                double[] rowValues = st.GetConvertedDoubleArrayElementValue("row" + rowIndex.ToString());

                // copy row values to matrix
                for (int colIndex = 0; colIndex < colCount; colIndex++)
                {
                    this.matrixData[rowIndex].Values[colIndex] = rowValues[colIndex];
                }
            }
        }

        /// <summary>
        /// Save this instance of MatrixND to an instance of XStorage.
        /// </summary>
        /// <param name="st">
        /// The st.
        /// </param>
        public void SaveToXml(IXStorage st)
        {
            // save row and column number
            st.SetAttributeValue("MatrixRowsCount", this.dimensionRow);
            st.SetAttributeValue("MatrixColumnsCount", this.dimensionColumn);

            for (int rowIndex = 0; rowIndex < this.dimensionRow; rowIndex++)
            {
                // save every row of matrix
                st.SetConvertedElementValue("row" + rowIndex.ToString(), this.matrixData[rowIndex].Values);
            }
        }

        public unsafe void CopyToArray(double* dest)
        {
            // dest is filled row by row, so element (r, c) goes to index r * dimensionColumn + c.
            // For a 2x3 matrix, (1, 2) lands at 5. dest must hold at least DimensionRow *
            // DimensionColumn values.
            for (int r = 0; r < dimensionRow; r++)
                for (int c = 0; c < dimensionColumn; c++)
                    dest[r * dimensionColumn + c] = matrixData[r].Values[c];
        }

        public unsafe void CopyToArray(float* dest)
        {
            // This uses the same row-by-row layout as the double overload. Each value is narrowed
            // to float, so precision beyond float is lost.
            for (int r = 0; r < dimensionRow; r++)
                for (int c = 0; c < dimensionColumn; c++)
                    dest[r * dimensionColumn + c] = (float)matrixData[r].Values[c];
        }
    }
}
