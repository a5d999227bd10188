/*
 * A dense matrix of doubles, Height rows by Width columns, indexed [row, column]. Column vectors
 * are Height by 1 matrices (the Vector conversion gives one). Transpose and Inverse work in
 * place; the operators allocate: * is the matrix product (or the product with a scalar), ^ the
 * product of the transposed left operand with the right one (AᵀB), + and - the element-wise sum
 * and difference, | and & the element-wise maximum and minimum.
 * Affine transforms act on column vectors. The affine form used by the processing functions is 3
 * by 4: the linear part in the upper left and the translation in the last column, identity where
 * a 2D transform leaves the third axis alone. The square form is the homogeneous (n + 1) by
 * (n + 1) matrix of an n-dimensional transform.
 */
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing.Numerics
{
	/// <summary>
	/// Dense matrix of doubles.
	/// </summary>
	public class Matrix : IXPersistable
	{
		private double[,] values;

		public Matrix()
			: this(0, 0)
		{
		}

		public Matrix(int rows, int columns)
		{
			values = new double[rows, columns];
		}

		/// <summary>
		/// With <paramref name="identity"/> the diagonal is 1 and everything else 0.
		/// </summary>
		public Matrix(int rows, int columns, bool identity)
			: this(rows, columns)
		{
			if (identity)
			{
				SetIdentity();
			}
		}

		public Matrix(double[,] values)
		{
			this.values = (double[,])values.Clone();
		}

		public Matrix(Matrix other)
			: this(other.values)
		{
		}

		/// <summary>
		/// Number of rows.
		/// </summary>
		public int Height => values.GetLength(0);

		/// <summary>
		/// Number of columns.
		/// </summary>
		public int Width => values.GetLength(1);

		public double this[int row, int column]
		{
			get => values[row, column];
			set => values[row, column] = value;
		}

		public bool IsFinite => values.Cast<double>().All(v => !double.IsNaN(v) && !double.IsInfinity(v));

		/// <summary>
		/// True when every element is a whole number (within 1e-4).
		/// </summary>
		public bool IsInteger()
		{
			return values.Cast<double>().All(v => Math.Abs(v - Math.Round(v)) <= 1e-4);
		}

		public Matrix Clone()
		{
			return new Matrix(values);
		}

		public void SetValues(double value)
		{
			for (int r = 0; r < Height; r++)
			{
				for (int c = 0; c < Width; c++)
				{
					values[r, c] = value;
				}
			}
		}

		public void SetIdentity()
		{
			for (int r = 0; r < Height; r++)
			{
				for (int c = 0; c < Width; c++)
				{
					values[r, c] = r == c ? 1.0 : 0.0;
				}
			}
		}

		/// <summary>
		/// Makes this a diagonal matrix with the given diagonal; diagonal entries beyond it are 1.
		/// </summary>
		public void Diagonalize(double[] diagonal)
		{
			SetValues(0.0);
			for (int i = 0; i < Math.Min(Height, Width); i++)
			{
				values[i, i] = i < diagonal.Length ? diagonal[i] : 1.0;
			}
		}

		public void Transpose()
		{
			var t = new double[Width, Height];
			for (int r = 0; r < Height; r++)
			{
				for (int c = 0; c < Width; c++)
				{
					t[c, r] = values[r, c];
				}
			}
			values = t;
		}

		/// <summary>
		/// Inverts this square matrix in place (Gauss-Jordan elimination with partial pivoting).
		/// </summary>
		/// <exception cref="InvalidOperationException">The matrix is not square or is singular.</exception>
		public void Inverse()
		{
			int n = Height;
			if (n != Width)
			{
				throw new InvalidOperationException("Only a square matrix can be inverted.");
			}

			var a = (double[,])values.Clone();
			var inv = new double[n, n];
			for (int i = 0; i < n; i++)
			{
				inv[i, i] = 1.0;
			}

			for (int col = 0; col < n; col++)
			{
				int pivot = col;
				for (int r = col + 1; r < n; r++)
				{
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
					{
						pivot = r;
					}
				}

				if (a[pivot, col] == 0.0 || double.IsNaN(a[pivot, col]))
				{
					throw new InvalidOperationException("The matrix is singular.");
				}

				if (pivot != col)
				{
					SwapRows(a, pivot, col);
					SwapRows(inv, pivot, col);
				}

				double p = a[col, col];
				for (int c = 0; c < n; c++)
				{
					a[col, c] /= p;
					inv[col, c] /= p;
				}

				for (int r = 0; r < n; r++)
				{
					double f = a[r, col];
					if (r == col || f == 0.0)
					{
						continue;
					}

					for (int c = 0; c < n; c++)
					{
						a[r, c] -= f * a[col, c];
						inv[r, c] -= f * inv[col, c];
					}
				}
			}

			values = inv;
		}

		public static Matrix Inverse(Matrix matrix)
		{
			Matrix result = matrix.Clone();
			result.Inverse();
			return result;
		}

		/// <summary>
		/// Solves this · x = b for x (Gaussian elimination with partial pivoting); this must be square.
		/// </summary>
		/// <exception cref="InvalidOperationException">The matrix is not square or is singular.</exception>
		internal double[] SolveLinear(double[] b)
		{
			int n = Height;
			if (n != Width || b.Length != n)
			{
				throw new InvalidOperationException("Dimensions do not match.");
			}

			var a = (double[,])values.Clone();
			var x = (double[])b.Clone();
			for (int col = 0; col < n; col++)
			{
				int pivot = col;
				for (int r = col + 1; r < n; r++)
				{
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
					{
						pivot = r;
					}
				}

				if (a[pivot, col] == 0.0 || double.IsNaN(a[pivot, col]))
				{
					throw new InvalidOperationException("The matrix is singular.");
				}

				if (pivot != col)
				{
					SwapRows(a, pivot, col);
					(x[pivot], x[col]) = (x[col], x[pivot]);
				}

				for (int r = col + 1; r < n; r++)
				{
					double f = a[r, col] / a[col, col];
					if (f == 0.0)
					{
						continue;
					}

					for (int c = col; c < n; c++)
					{
						a[r, c] -= f * a[col, c];
					}
					x[r] -= f * x[col];
				}
			}

			for (int r = n - 1; r >= 0; r--)
			{
				double s = x[r];
				for (int c = r + 1; c < n; c++)
				{
					s -= a[r, c] * x[c];
				}
				x[r] = s / a[r, r];
			}

			return x;
		}

		/// <summary>
		/// The affine transform of this one for other origins: it maps x to a + M·(x − b), where M
		/// is this transform, a the origin on the output side and b the one on the input side
		/// (column vectors of the transform's dimension). The linear part is kept; the translation,
		/// in the last column, becomes a + t − L·b.
		/// </summary>
		public Matrix GetOriginTransform(Matrix a, Matrix b)
		{
			int d = a.Height;
			Matrix result = Clone();
			int t = Width - 1;
			for (int r = 0; r < d; r++)
			{
				double s = a[r, 0] + values[r, t];
				for (int c = 0; c < d; c++)
				{
					s -= values[r, c] * b[c, 0];
				}
				result[r, t] = s;
			}

			return result;
		}

		/// <summary>
		/// The 3 by 4 affine form of this n-dimensional transform: linear part n by n, translation
		/// from the last column, identity on the axes beyond n.
		/// </summary>
		public Matrix GetZisAffineMatrix(int numberOfDimensions)
		{
			var result = new Matrix(3, 4, true);
			for (int r = 0; r < numberOfDimensions; r++)
			{
				for (int c = 0; c < numberOfDimensions; c++)
				{
					result[r, c] = values[r, c];
				}
				result[r, 3] = Width > numberOfDimensions ? values[r, Width - 1] : 0.0;
			}

			return result;
		}

		/// <summary>
		/// The homogeneous (n + 1) by (n + 1) form of an affine transform (identity for null).
		/// </summary>
		public static Matrix GetZisAffineSquareMatrix(Matrix matrix, int numberOfDimensions)
		{
			int n = numberOfDimensions;
			var result = new Matrix(n + 1, n + 1, true);
			if (matrix == null)
			{
				return result;
			}

			for (int r = 0; r < n; r++)
			{
				for (int c = 0; c < n; c++)
				{
					result[r, c] = matrix[r, c];
				}
				result[r, n] = matrix.Width > n ? matrix[r, matrix.Width - 1] : 0.0;
			}

			return result;
		}

		/// <summary>
		/// Makes this the homogeneous square form of the given affine transform.
		/// </summary>
		public void SetZisAffineMatrix(Matrix matrix, int numberOfDimensions)
		{
			values = GetZisAffineSquareMatrix(matrix, numberOfDimensions).values;
		}

		/// <summary>
		/// Makes this the homogeneous square form of the given affine transform, as
		/// <see cref="SetZisAffineMatrix"/>.
		/// </summary>
		public void SetObbevikAffineMatrix(Matrix matrix, int numberOfDimensions)
		{
			SetZisAffineMatrix(matrix, numberOfDimensions);
		}

		public static implicit operator Matrix(double[,] values)
		{
			return values == null ? null : new Matrix(values);
		}

		public static implicit operator double[,](Matrix matrix)
		{
			return matrix == null ? null : (double[,])matrix.values.Clone();
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			if (a.Width != b.Height)
			{
				throw new ArgumentException("Dimensions do not match.");
			}

			var result = new Matrix(a.Height, b.Width);
			for (int r = 0; r < a.Height; r++)
			{
				for (int c = 0; c < b.Width; c++)
				{
					double s = 0.0;
					for (int k = 0; k < a.Width; k++)
					{
						s += a.values[r, k] * b.values[k, c];
					}
					result.values[r, c] = s;
				}
			}

			return result;
		}

		/// <summary>
		/// Aᵀ·B.
		/// </summary>
		public static Matrix operator ^(Matrix a, Matrix b)
		{
			Matrix t = a.Clone();
			t.Transpose();
			return t * b;
		}

		/// <summary>
		/// Element-wise maximum.
		/// </summary>
		public static Matrix operator |(Matrix a, Matrix b)
		{
			return Combine(a, b, Math.Max);
		}

		/// <summary>
		/// Element-wise sum.
		/// </summary>
		public static Matrix operator +(Matrix a, Matrix b)
		{
			return Combine(a, b, (x, y) => x + y);
		}

		/// <summary>
		/// Element-wise difference.
		/// </summary>
		public static Matrix operator -(Matrix a, Matrix b)
		{
			return Combine(a, b, (x, y) => x - y);
		}

		/// <summary>
		/// Every element times a scalar.
		/// </summary>
		public static Matrix operator *(Matrix a, double b)
		{
			var result = new Matrix(a.Height, a.Width);
			for (int r = 0; r < a.Height; r++)
			{
				for (int c = 0; c < a.Width; c++)
				{
					result.values[r, c] = a.values[r, c] * b;
				}
			}

			return result;
		}

		/// <summary>
		/// Element-wise minimum.
		/// </summary>
		public static Matrix operator &(Matrix a, Matrix b)
		{
			return Combine(a, b, Math.Min);
		}

		public void LoadFromXml(IXStorage st)
		{
			int rows = st.GetAttributeValue("Rows", 0);
			int columns = st.GetAttributeValue("Columns", 0);
			values = new double[rows, columns];
			for (int r = 0; r < rows; r++)
			{
				string row = st.GetElementValue("r_" + r.ToString(CultureInfo.InvariantCulture), string.Empty);
				string[] items = row.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				for (int c = 0; c < Math.Min(columns, items.Length); c++)
				{
					values[r, c] = double.Parse(items[c], CultureInfo.InvariantCulture);
				}
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			st.SetAttributeValue("Rows", Height);
			st.SetAttributeValue("Columns", Width);
			for (int r = 0; r < Height; r++)
			{
				string row = string.Join(";", Enumerable.Range(0, Width).Select(c => values[r, c].ToString("R", CultureInfo.InvariantCulture)));
				st.SetElementValue("r_" + r.ToString(CultureInfo.InvariantCulture), row);
			}
		}

		private static Matrix Combine(Matrix a, Matrix b, Func<double, double, double> f)
		{
			if (a.Height != b.Height || a.Width != b.Width)
			{
				throw new ArgumentException("Dimensions do not match.");
			}

			var result = new Matrix(a.Height, a.Width);
			for (int r = 0; r < a.Height; r++)
			{
				for (int c = 0; c < a.Width; c++)
				{
					result.values[r, c] = f(a.values[r, c], b.values[r, c]);
				}
			}

			return result;
		}

		private static void SwapRows(double[,] m, int r1, int r2)
		{
			for (int c = 0; c < m.GetLength(1); c++)
			{
				(m[r1, c], m[r2, c]) = (m[r2, c], m[r1, c]);
			}
		}
	}
}
