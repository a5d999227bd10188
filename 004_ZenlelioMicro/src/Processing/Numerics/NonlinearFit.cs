/*
 * Fits model parameters by damped least squares. One way fits x/y data through a
 * FunctionalDelegate, which returns the model value and fills in the parameter derivatives. The
 * other way uses a MeritFunctionDelegate with a fixed hessian and gradient. Each FindFit overload
 * repeats one trial step up to Iterations times. The step is solved from an SVD of the hessian
 * with its enabled diagonal scaled by 1 + lambda. Lambda is divided by LambdaScale after an
 * accepted step and grows after a rejected one. The fields hessian, gradient, chiSq and lambda
 * carry state between steps, and a negated chiSq ends the loop.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
	/// <summary>
	/// Runs nonlinear fit.
	/// </summary>
	public class NonlinearFit
	{
		/// <summary>
		/// Relative cut-off for small singular values, used by the constructor that takes a first
		/// chi-squared value.
		/// </summary>
		private const double Eps = 1.192092896e-7;

		/// <summary>
		/// Functional delegate.
		/// </summary>
		/// <param name="x">X value.</param>
		/// <param name="fPar">Fit parameters. On input, we have our initial guess at parameters.</param>
		/// <param name="dydfPar">Derivatives of function with each parameter.</param>
		/// <param name="par">Possible additional parameters.</param>
		/// <returns>The functional value.</returns>
		public delegate double FunctionalDelegate(double x, Vector fPar, Vector dydfPar, params object[] par);

		/// <summary>
		/// Merit function delegate.
		/// </summary>
		/// <param name="dTry">The computed signal for the functional.</param>
		/// <param name="nfObj">The nonlinear fit object.</param>
		/// <param name="par">Auxiliary parameters.</param>
		/// <returns>The sigma squared between the signal and the functional.</returns>
		public delegate double MeritFunctionDelegate(Vector dTry, NonlinearFit nfObj, params object[]? par);

		private object? functional;
		private Matrix? hessian;
		private Matrix? coVariance;
		private Vector? gradient;
		private double lambda;
		private double lambdaScale;
		private double firstLambda;
		private double minGain;
		private double chiSq;
		private double epsilon;
		private bool[]? enableParams;
		private int nIterations;
		private string? status;

		/// <summary>
		/// Initializes a new instance of the <see cref="NonlinearFit"/> class.
		/// </summary>
		public NonlinearFit()
		{
			this.minGain = 0.0;
			this.firstLambda = 1.0e-3;
			this.lambdaScale = 10.0;
			this.lambda = this.firstLambda;
			// This large start value lets the merit-function fit accept its first merit value. The
			// data fit recomputes chiSq from the initial guess anyway.
			this.chiSq = float.MaxValue;
			this.nIterations = 200;
			// float.Epsilon is the smallest positive float, so with this default only singular
			// values that are zero, or nearly zero next to the largest one, are dropped.
			this.epsilon = float.Epsilon;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NonlinearFit"/> class.
		/// </summary>
		/// <param name="firstChiSquared">First chi squared value.</param>
		public NonlinearFit(double firstChiSquared)
		{
			this.minGain = 0.0;
			this.firstLambda = 1.0;
			this.lambdaScale = 4.0;
			this.lambda = this.firstLambda;
			// The merit-function fit accepts a step only when its merit is below this value.
			this.chiSq = firstChiSquared;
			this.nIterations = 200;
			this.epsilon = Eps;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the objective function.
		/// </summary>
		public object? Functional
		{
			get
			{
				return this.functional;
			}

			set
			{
				this.functional = value;
			}
		}

		/// <summary>
		/// Gets the co-variance matrix.
		/// </summary>
		public Matrix? CoVariance => this.coVariance;

		/// <summary>
		/// Gets the hessian.
		/// </summary>
		public Matrix? Hessian => this.hessian;

		/// <summary>
		/// Gets the gradient;
		/// </summary>
		public Vector? Gradient => this.gradient;

		/// <summary>
		/// Gets the chi squared value.
		/// </summary>
		public double ChiSquared => this.chiSq;

		/// <summary>
		/// Gets the current lambda value.
		/// </summary>
		public double Lambda => this.lambda;

		/// <summary>
		/// Gets or sets the parameters which will be enabled.
		/// </summary>
		public bool[]? SelectedParameters
		{
			get
			{
				return this.enableParams;
			}

			set
			{
				this.enableParams = value;
			}
		}

		/// <summary>
		/// Gets or sets the desired epsilon criteria.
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
		/// Gets or sets the lambda scale.
		/// </summary>
		public double LambdaScale
		{
			get
			{
				return this.lambdaScale;
			}

			set
			{
				this.lambdaScale = value;
			}
		}

		/// <summary>
		/// Gets or sets the first lambda value.
		/// </summary>
		public double FirstLambda
		{
			get
			{
				return this.firstLambda;
			}

			set
			{
				this.firstLambda = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum gain value.
		/// </summary>
		public double MinGain
		{
			get
			{
				return this.minGain;
			}

			set
			{
				this.minGain = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of iterations.
		/// </summary>
		public int Iterations
		{
			get
			{
				return this.nIterations;
			}

			set
			{
				this.nIterations = value;
			}
		}

		#endregion

		#region Finding fit

		/// <summary>
		/// Finds the fit.
		/// </summary>
		/// <param name="fPar">The fit parameters.</param>
		/// <param name="dataX">The x data.</param>
		/// <param name="dataY">The y data.</param>
		/// <param name="sigma">The sigma.</param>
		/// <param name="list">The auxiliary parameters.</param>
		/// <returns>Convergence achieved if true else not.</returns>
		public bool FindFit(ref Vector fPar, Vector dataX, Vector dataY, double sigma, params object[] list)
		{
			// The per-point sigma is proportional to the data. With sigma 0.1, a point with y = 50
			// gets sigma 5 and weight 1/25, while y = 0 gives sigma 0, which Coeff treats as
			// weight 1.
			return this.FindFit(ref fPar, dataX, dataY, dataY.Clone() * sigma, list);
		}

		/// <summary>
		/// Finds the fit along with data sigma value.
		/// </summary>
		/// <param name="fPar">The fit parameters.</param>
		/// <param name="dataX">The x data.</param>
		/// <param name="dataY">The y data.</param>
		/// <param name="dataSigma">The vector containing sigma value.</param>
		/// <param name="list">The auxillary parameters.</param>
		/// <returns>Convergence achieved if true else not.</returns>
		public bool FindFit(ref Vector fPar, Vector dataX, Vector dataY, Vector dataSigma, params object[] list)
		{
			// The elements of fPar are overwritten in place each time a step is accepted.
			if (this.functional is FunctionalDelegate)
			{
				this.status = "started";
				this.lambda = this.firstLambda;

				// Size of fit:
				int size = fPar.Length;

				// If there is no initial constraint set - enable all parameters.
				if (this.enableParams == null || this.enableParams.Length != size)
				{
					// A selection of another length is replaced, so that every parameter is
					// fitted, just as when no selection was given.
					this.enableParams = new bool[size];
					for (int i = 0; i < size; i++)
					{
						this.enableParams[i] = true;
					}
				}

				if (this.enableParams.Length < size)
				{
					throw new ArgumentException("The constraining vector must not be smaller than the Hessian!");
				}

				// The matrices are new for each fit. RunFitPar fills hessian and gradient on its
				// first call, because lambda equals firstLambda at that point.
				this.coVariance = new Matrix(size, size);
				this.hessian = new Matrix(size, size);
				this.gradient = new Vector(size);

				bool converged = true;
				bool isConverged = false;

				for (int i = 0; i < this.nIterations; i++)
				{
					converged = this.RunFitPar(fPar, dataX, dataY, dataSigma, list);

					if (converged)
					{
						isConverged = true;
					}

					// A negative chiSq means the last accepted step lowered chi-squared by no more
					// than the fraction MinGain, and the value is made positive again here. With
					// MinGain 0 this never happens, and all iterations run.
					if (this.chiSq < 0.0)
					{
						this.chiSq = -this.chiSq;
						this.status = $"Converged with {i + 1} iterations";
						break;
					}

					if (i == this.nIterations - 1)
					{
						if (!isConverged)
						{
							this.status = $"Did not converge within {this.nIterations} iterations";
						}
					}
				}

				// A last, undamped step with lambda 0 is tried. If it does not improve the fit,
				// the result is true only when some earlier step was accepted.
				this.lambda = 0.0;
				converged = this.RunFitPar(fPar, dataX, dataY, dataSigma, list);
				this.chiSq = Math.Abs(this.chiSq);

				// The status is still "started" only when the loop ran to its end and at least one
				// step was accepted. It also stays "started" when Iterations is 0.
				if (this.status == "started")
				{
					this.status = $"completed within {this.nIterations} iterations";
				}

				if (!converged)
				{
					return isConverged;
				}

				return true;
			}
			else
			{
				throw new ArgumentException("No suitable functional found");
			}
		}

		/// <summary>
		/// Finds the fit.
		/// </summary>
		/// <param name="gradient">The gradient.</param>
		/// <param name="hessian">The vector containing fit parameters.</param>
		/// <param name="list">The auxillary parameters.</param>
		/// <returns>Convergence achieved if true else not.</returns>
		public bool FindFit(Vector gradient, Matrix hessian, params object[] list)
		{
			// The caller's MeritFunctionDelegate receives each proposed step and must compute the
			// merit itself. The hessian and gradient are copied once and never changed here, so
			// only lambda changes between iterations.
			if (this.functional is MeritFunctionDelegate)
			{
				this.status = "started";
				this.lambda = this.firstLambda;
				this.hessian = hessian.Clone();
				this.gradient = gradient.Clone();

				int size = gradient.Length;
				// Unlike the data fit, a selection longer than the gradient is kept, and only a
				// shorter one throws.
				if (this.enableParams == null)
				{
					this.enableParams = new bool[size];
					for (int i = 0; i < size; i++)
					{
						this.enableParams[i] = true;
					}
				}

				if (this.enableParams.Length < size)
				{
					throw new ArgumentException("The constraining vector must not be smaller than the Hessian!");
				}

				this.coVariance = new Matrix(hessian.Width, hessian.Height);

				bool converged = true;
				bool isConverged = false;

				for (int i = 0; i < this.nIterations; i++)
				{
					converged = this.RunFitGen(list);
					if (converged)
					{
						isConverged = true;
					}

					if (this.chiSq < 0.0)
					{
						this.chiSq = -this.chiSq;
						this.status = $"Converged with {i + 1} iterations";
						break;
					}

					if (i == this.nIterations - 1 && !isConverged)
					{
						this.status = $"Did not converge within {this.nIterations} iterations";
					}
				}

				this.lambda = 0.0;
				converged = this.RunFitGen(list);
				this.chiSq = Math.Abs(this.chiSq);

				if (this.status == "started")
				{
					this.status = $"completed within {this.nIterations} iterations";
				}

				if (!converged)
				{
					return isConverged;
				}

				return true;
			}
			else
			{
				throw new ArgumentException("No suitable functional found");
			}
		}

		#endregion

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.status))
			{
				return base.ToString()!;
			}

			return this.status!;
		}

		#region Running fit

		/// <summary>
		/// One damped step of the merit-function fit. It returns true and lowers lambda when the
		/// merit is below chiSq.
		/// </summary>
		private bool RunFitGen(params object[] list)
		{
			int size = this.gradient!.Length;
			Matrix hessTry = this.hessian!.Clone();

			bool[]? constraint = this.enableParams;
			for (int i = 0; i < size; i++)
			{
				for (int j = 0; j < size; j++)
				{
					// Clearing the rows and columns that don't have constraints enabled!
					if (!constraint![i] || !constraint[j])
					{
						// Rows and columns of disabled parameters are cleared, and only the
						// diagonals of enabled parameters are damped. For example, with lambda
						// 0.001 a diagonal of 4 becomes 4.004.
						hessTry[i, j] = 0.0;
					}
				}

				if (constraint![i])
				{
					hessTry[i, i] *= 1.0 + this.lambda;
				}
			}

			// Singular value decomposition to obtain diagonalized hessian. That's the problem of eigenvalues.
			// U.CxU = diag(w)
			// d = BackSubstitution(U, w, C, derFobj)
			// OR d = derFobj.Transpose*(InvertCx)

			// d holds the change in parameters, U and C are Matrices (used in solving SVD)
			Matrix u, c;
			Vector w;

			SVD.EvaluateSVD(hessTry, out u, out w, out c);

			// Set elements of 'w' whose ratio to the largest is less than epsilon
			// to zero. To account for singularities/small values.
			// and vanish corrisponding row and column of matrix V, U.
			double wMax = w.Max();
			// Example: with epsilon 1e-7 and a largest singular value of 1e4, values below 1e-3
			// are dropped. If all singular values are 0, the threshold is 0 and nothing is
			// dropped.
			double threshold = this.epsilon * wMax;
			for (int i = 0; i < size; i++)
			{
				if (w[i] < threshold)
				{
					w[i] = 0.0;
					for (int j = 0; j < size; j++)
					{
						u[j, i] = 0.0;
						c[j, i] = 0.0;
					}
				}

				// Zeroing row i of c for a disabled parameter leaves that row out of the
				// covariance computed below.
				if (!constraint![i])
				{
					for (int j = 0; j < size; j++)
					{
						c[i, j] = 0.0;
					}
				}
			}

			// Compute co-variance:
			for (int i = 0; i < size; i++)
			{
				// Only the upper triangle is summed, over the singular values that were kept, and
				// the next loop mirrors it into the lower triangle.
				for (int j = i; j < size; j++)
				{
					this.coVariance![i, j] = 0.0;
					for (int k = 0; k < size; k++)
					{
						if (w[k] != 0.0)
						{
							this.coVariance[i, j] += c[i, k] * u[j, k] / w[k];
						}
					}
				}
			}

			for (int i = 1; i < size; i++)
			{
				for (int j = 0; j < i; j++)
				{
					this.coVariance![i, j] = this.coVariance[j, i];
				}
			}

			// Solve for the parameter change 'dtTry':
			Vector dtTry = SVD.BackSubstitution(u, w, c, this.gradient);

			// Now our merit function:
			double bTry = (this.functional as MeritFunctionDelegate)!(dtTry, this, list);

			// An improvement lowers lambda. A gain of no more than MinGain times chiSq is flagged
			// by storing the value negated. For example, with MinGain 0.01 and chiSq 100, a bTry
			// of 99.5 is stored as -99.5.
			if (bTry < this.chiSq)
			{
				this.lambda /= this.lambdaScale;
				if (bTry > (1.0 - this.minGain) * this.chiSq)
				{
					this.chiSq = -bTry;
				}
				else
				{
					this.chiSq = bTry;
				}

				return true;
			}
			else
			{
				// On failure, lambda first jumps back up to firstLambda if it had shrunk below it.
				// Otherwise it is multiplied by LambdaScale, and it stops growing once it reaches
				// float.MaxValue.
				if (this.lambda < this.firstLambda)
				{
					this.lambda = this.firstLambda;
				}
				else if (this.lambda < float.MaxValue)
				{
					this.lambda *= this.lambdaScale;
				}

				return false;
			}
		}

		/// <summary>
		/// One damped step of the data fit. It starts from the hessian and gradient of the current
		/// parameters and proposes fParms plus the step for each enabled parameter. It then
		/// evaluates chi-squared there through Coeff. Only if that value is lower does it copy the
		/// trial into fParms and keep the trial point's curvature and gradient for the next call.
		/// </summary>
		private bool RunFitPar(Vector fParms, Vector dataX, Vector dataY, Vector dataSigma, params object[] list)
		{
			bool[]? constraint = this.enableParams;
			int size = fParms.Length;

			// Whenever lambda equals firstLambda, chi-squared, hessian and gradient are recomputed
			// for the current parameters. This happens on the first call of a fit and again after
			// a rejected step has reset lambda.
			if (this.lambda == this.firstLambda)
			{
				// Compute chiSquare of the initial guess.
				this.chiSq = this.Coeff(dataX, dataY, dataSigma, fParms, this.hessian!, this.gradient!, list);
			}

			// coVariance serves as scratch space here. It first holds the damped hessian for the
			// SVD, and then, through Coeff, the curvature at the trial point.
			this.coVariance = this.hessian!.Clone();
			for (int i = 0; i < size; i++)
			{
				// Unlike in RunFitGen, disabled parameters keep their rows and columns here. They
				// are left out through row i of c and by ignoring their step when bTry is built.
				this.coVariance[i, i] = this.hessian[i, i] * (1.0 + this.lambda);
			}

			// Singular value decomposition to obtain diagonalized hessian. That's the problem of eigenvalues.
			// U.CxU = diag(w), d = BackSubstitution(U, w, C, derFobj), OR d = derFobj.Transpose*(InvertCx)
			// d holds the change in parameters, U and C are Matrices (used in solving SVD)
			Matrix u, c;
			Vector w;

			SVD.EvaluateSVD(this.coVariance, out u, out w, out c);

			// Set elements of 'w' whose ratio to the largest is less than epsilon to zero. To account for singularities/small values
			// and vanish corrisponding row and column of matrix V, U
			double wMax = w.Max();
			double threshold = this.epsilon * wMax;
			for (int i = 0; i < size; i++)
			{
				if (w[i] < threshold)
				{
					w[i] = 0.0;
					for (int j = 0; j < size; j++)
					{
						u[j, i] = 0.0;
						c[j, i] = 0.0;
					}
				}

				if (!constraint![i])
				{
					for (int j = 0; j < size; j++)
					{
						c[i, j] = 0.0;
					}
				}
			}

			// Solve for the parameter change 'dtTry':
			Vector dtTry = SVD.BackSubstitution(u, w, c, this.gradient!);

			// enable all parameters you are fitting here
			// d (dtTry) represents incremental change in fit parameters
			Vector bTry = new Vector(size);
			for (int i = 0; i < size; i++)
			{
				if (constraint![i])
				{
					// fParams contains the original fit parameters d(= dtTry) is change in fit parameters obtained from SVD
					bTry[i] = fParms[i] + dtTry[i];
				}
				else
				{
					// Retaining the default values for parameters not enabled
					bTry[i] = fParms[i];
				}
			}

			// Compute chiSquare
			double chiSquare = this.Coeff(dataX, dataY, dataSigma, bTry, this.coVariance, dtTry, list);
			// Coeff has overwritten coVariance with the curvature and dtTry with the gradient at
			// bTry. On acceptance these become the next hessian and gradient. A rejected step
			// keeps the previous ones, which are retried with a larger lambda.
			if (chiSquare < this.chiSq)
			{
				this.hessian = this.coVariance.Clone();
				this.gradient = dtTry.Clone();
				for (int i = 0; i < size; i++)
				{
					// Update the current fit parameters.
					fParms[i] = bTry[i];
				}

				this.lambda /= this.lambdaScale;
				if (chiSquare > (1.0 - this.minGain) * this.chiSq)
				{
					this.chiSq = -chiSquare;
				}
				else
				{
					this.chiSq = chiSquare;
				}

				return true;
			}
			else
			{
				if (this.lambda < this.firstLambda)
				{
					this.lambda = this.firstLambda;
				}
				else if (this.lambda < float.MaxValue)
				{
					this.lambda *= this.lambdaScale;
				}

				return false;
			}
		}

		/// <summary>
		/// Returns the weighted sum of squared residuals at aTry. It fills alpha with the sum of w
		/// times dyda times dyda transposed, and beta with the sum of w times dy times dyda, over
		/// all points. Here w is 1/sigma², or 1 when sigma is zero. The delegate must fill dyda at
		/// each x, because dyda is reused from one point to the next.
		/// </summary>
		private double Coeff(Vector dataX, Vector dataY, Vector dataS, Vector aTry, Matrix alpha, Vector beta, params object[] list)
		{
			// Number of fit parameters
			int ma = aTry.Length;

			// Number of data points
			int ndata = dataY.Length;
			Vector dyda = new Vector(ma);
			for (int i = 0; i < ma; i++)
			{
				// Only the lower triangle is cleared and accumulated, and the upper half is copied
				// from it at the end.
				for (int j = 0; j <= i; j++)
				{
					// alpha is the hessian
					alpha[i, j] = 0.0F;
				}

				// beta holds the derivatives with respect to given fit parameters
				// Initialize beta, which will contain surface normals, which will sum and vanish.
				// This will reflect steepest descent direction for chisquared
				beta[i] = 0.0F;
			}

			double chiSq = 0.0;
			FunctionalDelegate derFobj = (FunctionalDelegate)this.functional!;

			for (int j = 0; j < ndata; j++)
			{
				// Loop through data points contributing the hessian and gradient
				double sigSq = dataS[j] != 0.0F ? 1.0F / (dataS[j] * dataS[j]) : 1.0F;
				// Example: sigma 2 gives a weight of 0.25, so a residual dy of 3 adds 2.25 to
				// chi-squared.
				double dy = dataY[j] - derFobj(dataX[j], aTry, dyda, list); // Difference between data and function
				for (int i = 0; i < ma; i++)
				{
					// Loop through all the fit parameters and compute derivatives
					double wt = dyda[i] * sigSq;
					for (int k = 0; k <= i; k++)
					{
						alpha[i, k] += wt * dyda[k];
					}

					// Gradient = derFobj(transpose)*dy(difference)
					beta[i] += dy * wt;
				}

				// This is an equivalent for computing chisquare:
				chiSq += (dy * dy) * sigSq;
			}

			// Fill in the symmetric side of the matrix alpha:
			for (int i = 1; i < ma; i++)
			{
				for (int j = 0; j < i; j++)
				{
					alpha[j, i] = alpha[i, j];
				}
			}

			return chiSq;
		}

		#endregion
	}
}
