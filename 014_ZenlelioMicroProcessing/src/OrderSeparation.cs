/*
 * Builds the linear model that links phase-shifted SIM images to their illumination orders. Each
 * phase angle gets one row in the reconstruction matrix: a constant term followed by cosine and
 * sine pairs of odd harmonics scaled by 1/n. The separation matrix is the inverse of
 * reconstructionMatrix ^ reconstructionMatrix and is recomputed whenever the reconstruction matrix
 * changes. The constructor must initialize the angles before the weights, because the weight count
 * comes from the stored phases.
 */
#region Using directives

using System;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

#endregion

namespace Zenlelio.Micro.Processing
{
    public class OrderSeparation
    {
        #region Constants

        /// <summary>
        /// Degrees per radian (180/π ≈ 57.296); dividing an angle in degrees by it gives radians,
        /// e.g. 120° becomes about 2.094.
        /// </summary>
        private const double Deg = 360.0 / Math.PI / 2.0;

        #endregion Constants

        #region Fields

        private int orderCount;
        private double[] weights; // Correction weights
        private double[] phases;
        private Matrix separationMatrix;
        private Matrix reconstructionMatrix;
        private SimCorrectionMode correctionMode;

        #endregion Fields

        /// <summary>
        /// Usual constructor.
        /// </summary>
        /// <param name="phaseAngles">Angles of the hexagons.</param>
        /// <param name="orderCount">Number of orders: e.g. 3.</param>
        /// <param name="correctionMode">The used correction mode.</param>
        public OrderSeparation(double[] phaseAngles, int orderCount, SimCorrectionMode correctionMode)
        {
            if (phaseAngles == null)
            {
                throw new ArgumentNullException("phaseAngles");
            }
            InitializeAngles(phaseAngles, orderCount);
            InitializeWeights();
            this.correctionMode = correctionMode;
        }


        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">OrderSeparation to copy from.</param>
        protected OrderSeparation(OrderSeparation other)
        {
            orderCount = other.orderCount;
            // Cloned arrays and matrices make the copy independent of the source, which must
            // already be fully initialized.
            weights = other.weights.Clone() as double[];
            phases = other.phases.Clone() as double[];
            separationMatrix = other.separationMatrix.Clone();
            reconstructionMatrix = other.reconstructionMatrix.Clone();
            correctionMode = other.correctionMode;
        }

        #region Public properties (for API)

        /// <summary>
        /// Gets the phase angle array.
        /// </summary>
        public double[] PhaseAngles
        {
            // Returns the stored array itself, unlike the matrix getters, which hand out copies;
            // changing its entries does not rebuild the matrices.
            get { return phases; }
        }

        /// <summary>
        /// Gets the matrix used for object separation.
        /// </summary>
        public Matrix SeparationMatrix
        {
            get { return separationMatrix.Clone(); }
        }


        /// <summary>
        /// Gets the matrix used for object reconstruction.
        /// </summary>
        public Matrix ReconstructionMatrix
        {
            get { return reconstructionMatrix.Clone(); }
        }

        /// <summary>
        /// Gets the number of used orders.
        /// </summary>
        public int OrderCount
        {
            get
            {
                return orderCount;
            }
        }

        /// <summary>
        /// Gets the weight array
        /// </summary>
        public double[] CorrectionWeights
        {
            get { return weights; }
        }

        /// <summary>
        /// Gets the simCorrectionMode
        /// </summary>
        public SimCorrectionMode CorrectionMode
        {
            get
            {
                return this.correctionMode;
            }
        }

        #endregion

        #region Methods

        public void InitializeAngles(double[] phaseAngles, int orderCount)
        {
            this.phases = phaseAngles.Clone() as double[];

            int numberOfHexagons = phaseAngles.Length;
            // Each order above zero adds a cosine and a sine unknown, so 3 orders give 5 columns
            // and require at least 5 phase angles.
            int numberOfImages = (orderCount - 1) * 2 + 1;

            // The number of describing equations must not be smaller than the number of unknowns
            if (numberOfHexagons < numberOfImages)
            {
                throw new System.ArgumentException("Indeterminate, not enough equations");
            }

            this.orderCount = orderCount;
            this.reconstructionMatrix = new Matrix(numberOfHexagons, numberOfImages);
            // Iterate over all angles
            for (int i = 0; i < numberOfHexagons; i++)
            {
                double current = phaseAngles[i];
                // Wraps the angle into the range 0 to 360 degrees, e.g. -90 becomes 270, before
                // converting it to radians.
                while (current < 0)
                {
                    current += 360;
                }
                while (current > 360)
                {
                    current -= 360;
                }
                current /= OrderSeparation.Deg; // current is phi here
                double n = 1;

                // Set the first column of the reconstruction matrix to "1"
                reconstructionMatrix[i, 0] = 1;

                // Set the rest of the reconstruction matrix
                int j = 1;
                while (j < numberOfImages)
                {
                    // Column pairs hold cos(nφ)/n and sin(nφ)/n for n = 1, 3, 5 and so on; the
                    // column count is odd, so j + 1 stays in range. For 3 orders and φ = 90° the
                    // row is [1, 0, 1, 0, -1/3].
                    reconstructionMatrix[i, j] = Math.Cos(n * current) / n;
                    reconstructionMatrix[i, j + 1] = Math.Sin(n * current) / n;
                    j += 2;
                    n += 2;
                }
            }

            // Derived from the finished reconstruction matrix, so both matrices describe the same
            // angles.
            this.separationMatrix = Matrix.Inverse(this.reconstructionMatrix ^ this.reconstructionMatrix);
        }

        public void InitializeWeights()
        {
            int numberOfHexagons = this.phases.Length;
            // Sized from the stored phases, so InitializeAngles must have run first; every angle
            // starts with weight 1.
            this.weights = new double[numberOfHexagons];
            for (int i = 0; i < numberOfHexagons; ++i)
            {
                this.weights[i] = 1;
            }
        }


        /// <summary>
        /// Returns a full copy of the current object.
        /// </summary>
        public OrderSeparation Clone()
        {
            return new OrderSeparation(this);
        }

        /// <summary>
        /// This function is used to change the shift direction of the reconstruction matrix
        /// from -phi to +phi or the other way round. 
        ///  Usually the separation matrix assumes the imaging equation
        /// I = OTF * (1 - c * cos(g*x + phi)). In very rare cases, it must be changed to I = OTF * (1 + c * cos(g*x + phi))
        /// by exchanging a minus by a plus sign, which means changing the shift direction from -phi to +phi.
        /// This is accomplished by multiplying every sine column of the reconstruction matrix with -1,
        /// since sin(-x) = -sin(x) while the cosine columns stay unchanged.
        /// </summary>
        protected void RevertShiftDirection()
        {
            double dTemp = -1;

            int nOR = this.reconstructionMatrix.Height;
            // Same column count as in InitializeAngles, so j + 1 always addresses a sine column;
            // for 3 orders, columns 2 and 4 are negated, and a second call restores the original
            // matrix.
            int nRC = (this.orderCount - 1) * 2 + 1;

            // Iterating through all rows of the matrix
            for (int i = 0; i < nOR; ++i)
            {
                // Cosine and sine columns alternate after the first column, thus the cosine columns are skipped.
                for (int j = 1; j < nRC; j += 2)
                {
                    // Equivalent to multiplying every item in the sine column with -1
                    this.reconstructionMatrix[i, j + 1] = this.reconstructionMatrix[i, j + 1] * dTemp;
                }
            }
            // Calculate and store the inverse of the new separation matrix
            this.separationMatrix = Matrix.Inverse(this.reconstructionMatrix ^ this.reconstructionMatrix);
        }

        #endregion Methods
    }
}
