/*
 * Computes the singular value decomposition of a matrix and uses it to solve linear systems.
 * EvaluateSVD factors A into U, singular values d and V such that A = U·diag(d)·Vᵀ. SolveSVD and
 * BackSubstitution take those three results plus a right-hand side b and return x =
 * V·diag(1/d)·Uᵀ·b. The two private helpers supply the sign transfer and the overflow-safe
 * hypotenuse that the decomposition needs. Nothing is kept between calls.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
	public static class SVD
	{
		/// <summary>
		/// Builds the pseudo-inverse product x = V·diag(1/d)·Uᵀ·b. Singular values at or below 1e-7
		/// keep a zero reciprocal, so their directions are dropped instead of divided by nearly
		/// zero. For example, d = [4, 1e-9] gives diag = [0.25, 0]. A null U returns null.
		/// </summary>
		public static Vector SolveSVD(Matrix U, Vector d, Matrix V, Vector b)
		{
			if (U == null)
			{
				return null;
			}

			Matrix TU = U.Clone();
			TU.Transpose();

			Matrix diag = new Matrix(d.Length, d.Length);
			diag.SetValues(0.0);

			for (int i = 0; i < d.Length; i++)
			{
				if (d[i] > 1e-7f)
				{
					diag[i, i] = 1.0 / d[i];
				}
			}

			// The products associate left to right: V·diag, then ·Uᵀ, then · b as a one-column
			// matrix, whose single column is read back as the result.
			return (V * diag * TU * (Matrix)b).GetVector(true);
		}

		/// <summary>
		/// Treats A as Height n rows by Width mn columns. U starts as a copy of A and is
		/// overwritten in place. It runs three phases: Householder reduction to bidiagonal form,
		/// with the diagonal in d and the superdiagonal in rv1; accumulation of the right and then
		/// the left transformations into V and U; and shifted QR sweeps that drive rv1 to zero.
		/// Returns false for a null A, or when a value fails to converge.
		/// </summary>
		public static bool EvaluateSVD(Matrix A, out Matrix U, out Vector d, out Matrix V)
		{
			if (A == null)
			{
				U = V = null;
				d = null;

				return false;
			}

			// anorm is the largest |d[i]| + |rv1[i]|. A value x counts as negligible when |x| +
			// anorm == anorm in floating point.
			double anorm = 0.0;
			double c, f, g = 0.0;
			double h;
			double s;
			double scale = 0.0;
			double x, y, z;

			int l = 0;
			int n = A.Height;
			int mn = A.Width;

			U = A.Clone();

			d = new Vector(mn);
			d.Set(0.0);
			V = new Matrix(mn, mn);
			V.SetValues(0.0);

			Vector rv1 = new Vector(mn);
			rv1.Set(0.0);


			for (int i = 0; i < mn; i++)
			{
				l = i + 1;
				// Receives the superdiagonal produced by the previous column's row reflection. On
				// the first pass scale and g are still 0, so rv1[0] is always 0.
				rv1[i] = scale * g;
				g = s = scale = 0.0;

				if (i < n)
				{
					// Dividing by the column's absolute sum before squaring keeps s from
					// overflowing or underflowing. An all-zero column skips the reflection and
					// leaves d[i] = 0.
					for (int k = i; k < n; k++)
					{
						scale += Math.Abs(U[k, i]);
					}

					if (scale != 0.0)
					{
						for (int k = i; k < n; k++)
						{
							U[k, i] = U[k, i] / scale;
							s += U[k, i] * U[k, i];
						}

						f = U[i, i];
						// g takes the sign opposite to f, so f - g adds magnitudes rather than
						// cancelling. With f = 3 and sqrt(s) = 5: g = -5, U[i,i] = 8, h = -15 - 25
						// = -40.
						g = -Sign_NR(Math.Sqrt(s), f);
						h = f * g - s;
						U[i, i] = f - g;

						for (int j = l; j < mn; j++)
						{
							s = 0.0;
							for (int k = i; k < n; k++)
							{
								s += U[k, i] * U[k, j];
							}
							f = s / h;
							for (int k = i; k < n; k++)
							{
								U[k, j] = U[k, j] + f * U[k, i];
							}
						}

						// Undoes the scaling so the stored reflection vector can be reused when U
						// is accumulated.
						for (int k = i; k < n; k++)
						{
							U[k, i] = U[k, i] * scale;
						}
					}
				}

				d[i] = scale * g;
				g = s = scale = 0.0;

				// The last column has no superdiagonal entry, so no row reflection is done for it.
				if (i < n && i != mn - 1)
				{
					for (int k = l; k < mn; k++)
					{
						scale += Math.Abs(U[i, k]);
					}

					if (scale != 0.0)
					{
						for (int k = l; k < mn; k++)
						{
							U[i, k] = U[i, k] / scale;
							s += U[i, k] * U[i, k];
						}

						f = U[i, l];
						g = -Sign_NR(Math.Sqrt(s), f);
						h = f * g - s;
						U[i, l] = f - g;

						for (int k = l; k < mn; k++)
						{
							// rv1 temporarily holds the row reflection divided by h. The next
							// iteration overwrites rv1[i+1] before anything else reads it.
							rv1[k] = U[i, k] / h;
						}

						for (int j = l; j < n; j++)
						{
							s = 0.0;
							for (int k = l; k < mn; k++)
							{
								s += U[j, k] * U[i, k];
							}
							for (int k = l; k < mn; k++)
							{
								U[j, k] = U[j, k] + s * rv1[k];
							}
						}

						for (int k = l; k < mn; k++)
						{
							U[i, k] = U[i, k] * scale;
						}
					}
				}

				anorm = Math.Max(anorm, (Math.Abs(d[i]) + Math.Abs(rv1[i])));
			}


			for (int i = mn - 1; i >= 0; i--)
			{ // Accumulation of right-hand transformations
				if (i < mn - 1)
				{
					if (g != 0.0)
					{
						for (int j = l; j < mn; j++)
						{ // Double division to avoid possible underflow
							V[j, i] = (U[i, j] / U[i, l]) / g;
						}
						for (int j = l; j < mn; j++)
						{
							s = 0.0;
							for (int k = l; k < mn; k++)
							{
								s += U[i, k] * V[k, j];
							}
							for (int k = l; k < mn; k++)
							{
								V[k, j] = V[k, j] + s * V[k, i];
							}
						}
					}
					for (int j = l; j < mn; j++)
					{
						V[i, j] = 0.0;
						V[j, i] = 0.0;
					}
				}
				V[i, i] = 1.0;
				g = rv1[i];
				l = i;
			}

			// Starts at min(n, mn) - 1, so when there are fewer rows than columns only the first n
			// columns receive reflections.
			for (int i = Math.Min(n - 1, mn - 1); i >= 0; i--)
			{ // Accumulation of left-hand transformations
				l = i + 1;
				g = d[i];

				for (int j = l; j < mn; j++)
				{
					U[i, j] = 0.0;
				}

				if (g != 0.0)
				{
					g = 1.0 / g;
					for (int j = l; j < mn; j++)
					{
						s = 0.0;
						for (int k = l; k < n; k++)
						{
							s += U[k, i] * U[k, j];
						}

						// Double division to avoid possible underflow:
						f = (s / U[i, i]) * g;

						for (int k = i; k < n; k++)
						{
							U[k, j] = U[k, j] + f * U[k, i];
						}
					}

					for (int j = i; j < n; j++)
					{
						U[j, i] = U[j, i] * g;
					}
				}
				else
				{
					for (int j = i; j < n; j++)
					{
						U[j, i] = 0.0;
					}
				}

				// A column whose diagonal value is zero becomes a unit column here, after being
				// zeroed above.
				U[i, i] = U[i, i] + 1.0;
			}


			for (int k = mn - 1; k >= 0; k--)
			{ // Diagonalization of the bidiagonal form
				int nm = 0;
				int its;

				// Each singular value, from the last to the first, gets at most 30 QR sweeps.
				for (its = 1; its <= 30; its++)
				{ // Loop over allowed iterations
					int flag = 1;
					//Test for splitting:
					for (l = k; l >= 0; l--)
					{ // Note that rv1[0] is always zero.
						nm = l - 1;
						if (l == 0 || Math.Abs(rv1[l]) + anorm == anorm)
						{
							flag = 0;
							break;
						}
						if (Math.Abs(d[nm]) + anorm == anorm)
						{
							break;
						}
					}
					// flag stays 1 only when d[l-1] is negligible. Givens rotations then push
					// rv1[l] into zero, updating columns nm and i of U.
					if (flag != 0)
					{
						c = 0.0; // Cancellation of rv1[l], if l > 0.
						s = 1.0;
						for (int i = l; i <= k; i++)
						{
							f = s * rv1[i];
							rv1[i] = c * rv1[i];
							if (Math.Abs(f) + anorm == anorm)
							{
								break;
							}
							g = d[i];
							h = PYTHAG(f, g);
							d[i] = h;
							h = 1.0 / h;
							c = g * h;
							s = -f * h;

							for (int j = 0; j < n; j++)
							{
								y = U[j, nm];
								z = U[j, i];

								U[j, nm] = y * c + z * s;
								U[j, i] = z * c - y * s;
							}
						}
					}

					z = d[k];
					// l == k means rv1[k] is negligible, so d[k] has converged. A negative value
					// is negated together with column k of V, which leaves the product unchanged.
					if (l == k)
					{ // Convergence.
						if (z < 0.0)
						{ // d[k] is made non-negative.
							d[k] = -z;
							for (int j = 0; j < mn; j++)
							{
								V[j, k] = -V[j, k];
							}
						}
						break;
					}

					// On failure U, d and V are left partially updated.
					if (its == 30)
					{
						Console.WriteLine("No convergence in " + 30 + " iterations");
						return false;
					}

					// Shift from bottom 2-by-2 minor:
					x = d[l];

					nm = k - 1;
					y = d[nm];
					g = rv1[nm];
					h = rv1[k];

					//Next QR transformation:
					f = ((y - z) * (y + z) + (g - h) * (g + h)) / (2.0 * h * y);
					g = PYTHAG(f, 1.0);
					f = ((x - z) * (x + z) + h * ((y / (f + Sign_NR(g, f))) - h)) / x;
					c = s = 1.0;

					// One implicit QR sweep chases the bulge from l to k, alternating rotations on
					// V columns and U columns.
					for (int j = l; j <= nm; j++)
					{
						int i = j + 1;
						g = rv1[i];
						y = d[i];
						h = s * g;
						g = c * g;
						z = PYTHAG(f, h);
						rv1[j] = z;
						c = f / z;
						s = h / z;
						f = x * c + g * s;
						g = g * c - x * s;
						h = y * s;
						y = y * c;
						for (int jj = 0; jj < mn; jj++)
						{
							x = V[jj, j];
							z = V[jj, i];
							V[jj, j] = x * c + z * s;
							V[jj, i] = z * c - x * s;
						}

						z = PYTHAG(f, h);
						d[j] = z;
						if (z != 0.0)
						{ // Rotation can be arbitrary if z = 0
							z = 1.0 / z;
							c = f * z;
							s = h * z;
						}
						f = c * g + s * y;
						x = c * y - s * g;

						for (int jj = 0; jj < n; jj++)
						{
							y = U[jj, j];
							z = U[jj, i];
							U[jj, j] = y * c + z * s;
							U[jj, i] = z * c - y * s;
						}
					}
					
					// Stores the new superdiagonal and diagonal. The outer loop repeats until
					// rv1[k] becomes negligible.
					rv1[l] = 0.0;
					rv1[k] = f;
					d[k] = x;
				}
			}

			// d holds non-negative values in no particular order.
			return true;
		}

		/// <summary>
		/// Computes the same x as SolveSVD with explicit loops. Only exactly zero singular values
		/// are skipped, so tiny nonzero ones are still inverted. Expects U of m×n, V of n×n, d of
		/// length n and b of length m, and throws ArgumentException otherwise.
		/// </summary>
		public static Vector BackSubstitution(Matrix U, Vector d, Matrix V, Vector b)
		{
			if (U == null || V == null || d == null || b == null)
			{
				throw new ArgumentException("Improper input arguments provided");
			}

			int m = U.Height;
			int n = U.Width;

			if (V.Width != n || V.Height != n || d.Length != n || b.Length != m)
			{
				throw new ArgumentException("Dimensions do not match");
			}

			Vector x = new Vector(n);
			Vector tmp = new Vector(n);

			// tmp = diag(1/d)·Uᵀ·b. For example, d = [2, 0] with Uᵀb = [4, 5] gives tmp = [2, 0].
			for (int j = 0; j < n; j++)
			{
				double s = 0.0;

				if (d[j] != 0.0)
				{
					for (int i = 0; i < m; i++)
					{
						s += U[i, j] * b[i];
					}
					s /= d[j];
				}

				tmp[j] = s;
			}

			// x = V·tmp.
			for (int j = 0; j < n; j++)
			{
				double s = 0.0;
				for (int jj = 0; jj < n; jj++)
				{
					s += V[j, jj] * tmp[jj];
				}
				x[j] = s;
			}
			return x;
		}

		#region Power functions

		/// <summary>
		/// Returns |a| with the sign of b, where b = 0 counts as non-negative: Sign_NR(-3, 0) = 3
		/// and Sign_NR(3, -0.5) = -3.
		/// </summary>
		private static double Sign_NR(double a, double b)
		{
			//From NR in C, p.20

			double x = (a >= 0 ? a : -a);

			return (b < 0 ? -x : x);
		}

		private static double PYTHAG(double a, double b)
		{
			//Compute (a*a + b*b)^0.5 without destructive underflow or overflow
			double absa = (a >= 0 ? a : -a);
			double absb = (b >= 0 ? b : -b);

			// Dividing the smaller magnitude by the larger keeps q at most 1. For a = 3, b = 4: q
			// = 0.75 and 4·sqrt(1.5625) = 5.
			if (absa > absb)
			{
				double q;
				q = absb / absa;
				return absa * Math.Sqrt(1.0 + q * q);
			}
			else if (absb != 0.0)
			{
				double q;
				q = absa / absb;
				return absb * Math.Sqrt(1.0 + q * q);
			}

			// Reached only when both inputs are zero.
			return 0.0;
		}
		#endregion
	}
}
