using System;

namespace Zenlelio.Micro.Algorithm;

/// <summary>
/// Class that represents an n-dimensional doubles vector.
/// </summary>
public class VectorND : ICloneable
{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="VectorND"/> class.
    /// </summary>
    public VectorND()
        : this(0, 0.0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VectorND"/> class.
    /// Initializes and sets all values to zero.
    /// </summary>
    /// <param name="dimension">
    /// The dimension.
    /// </param>
    public VectorND(int dimension)
        : this(dimension, 0.0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VectorND"/> class.
    /// </summary>
    /// <param name="dimension">
    /// Dimension of new vector.
    /// </param>
    /// <param name="defaultValue">
    /// Value to initialize all entries with.
    /// </param>
    public VectorND(int dimension, double defaultValue)
    {
        this.Initialize(dimension, defaultValue);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VectorND"/> class.
    /// </summary>
    /// <param name="srcVector">Vector used to initialize new one.
    /// </param>
    public VectorND(VectorND srcVector)
    {
        this.Copy(srcVector);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VectorND"/> class.
    /// </summary>
    /// <param name="srcVector">Vector used to initialize new one.</param>
    public VectorND(double[] srcVector)
    {
        this.Copy(srcVector);
    }

    #endregion

    #region Properties
    /// <summary>
    /// Gets Dimension of the vector.
    /// </summary>
    public int Dimension
    {
        get
        {
            // A vector without a data array reports dimension 0.
            if (this.vectorData == null)
            {
                return 0;
            }

            return this.vectorData.Length;
        }
    }

    /// <summary>
    /// Gets raw values of vector components. (*** dangerous ***.
    /// </summary>
    public double[] Values => this.vectorData;

    /// <summary>
    /// Gets Euclidean length of vector.
    /// </summary>
    public double Length
    {
        get
        {
            var dim = this.Dimension;
            // Empty vectors give NaN from every aggregate, not 0.
            if (dim <= 0)
            {
                return Double.NaN;
            }

            return Math.Sqrt(this.LengthSquared);
        }
    }

    /// <summary>
    /// Gets Squared length of vector.
    /// </summary>
    public double LengthSquared
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            var ret = 0.0;
            for (var i = 0; i < dim; i++)
            {
                ret += this.vectorData[i] * this.vectorData[i];
            }

            return ret;
        }
    }

    /// <summary>
    /// Gets the sum of all entries in vector.
    /// </summary>
    public double ElementsSum
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            var ret = 0.0;
            for (var i = 0; i < dim; i++)
            {
                ret += this.vectorData[i];
            }

            return ret;
        }
    }

    /// <summary>
    /// Gets the mean of all entries in vector.
    /// </summary>
    public double ElementsMean
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            return this.ElementsSum / dim;
        }
    }

    /// <summary>
    /// Gets the product of all entries in vector.
    /// </summary>
    public double ElementsProduct
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            double ret = 1;
            for (var i = 0; i < dim; i++)
            {
                ret *= this.vectorData[i];
            }

            return ret;
        }
    }

    /// <summary>
    /// Gets the maximum value of all entries in vector.
    /// </summary>
    public double ElementsMaximum
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            // The scan starts at MinValue, so an all-NaN vector returns MinValue rather than NaN.
            var maximum = Double.MinValue;
            for (var i = 0; i < dim; i++)
            {
                if (maximum < this.vectorData[i])
                {
                    maximum = this.vectorData[i];
                }
            }

            return maximum;
        }
    }

    /// <summary>
    /// Gets the smallest value of all entries in vector.
    /// </summary>
    public double ElementsMinimum
    {
        get
        {
            var dim = this.Dimension;
            if (dim <= 0)
            {
                return Double.NaN;
            }

            // The scan starts at MaxValue, so an all-NaN vector returns MaxValue rather than NaN.
            var minimum = Double.MaxValue;
            for (var i = 0; i < dim; i++)
            {
                if (minimum > this.vectorData[i])
                {
                    minimum = this.vectorData[i];
                }
            }

            return minimum;
        }
    }

    /// <summary>
    /// Gets or sets Epsilon-environment used for comparison operations.
    /// </summary>
    public double Epsilon
    {
        get { return this.epsilon; }

        set { this.epsilon = value; }
    }
    #endregion

    #region Indexers
    /// <summary>
    /// Access to vector components via index.
    /// </summary>
    /// <param name="index">Component index.</param>
    /// <returns>Component value.</returns>
    public double this[int index]
    {
        get
        {
            return this.vectorData[index];
        }

        set
        {
            this.vectorData[index] = value;
        }
    }
    #endregion

    #region Operators
    /// <summary>
    /// Adding one vector to another.
    /// </summary>
    /// <param name="vector1">Vector to add the other vector to.</param>
    /// <param name="vector2">Vector that is added to the other.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator +(VectorND vector1, VectorND vector2)
    {
        return Add(vector1, vector2);
    }

    /// <summary>
    /// Adding a scalar to the vector.
    /// </summary>
    /// <param name="vector1">Vector to add the scalar to.</param>
    /// <param name="scalar">Scalar that is added to the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator +(VectorND vector1, double scalar)
    {
        return Add(vector1, scalar);
    }

    /// <summary>
    /// Subtracting a scalar from the vector.
    /// </summary>
    /// <param name="vector1">Vector to subtract the scalar from.</param>
    /// <param name="scalar">Scalar that is subtracted from the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator -(VectorND vector1, double scalar)
    {
        return Subtract(vector1, scalar);
    }

    /// <summary>
    /// Subtracting one vector from another.
    /// </summary>
    /// <param name="vector1">Vector that the other vector is subtracted from.</param>
    /// <param name="vector2">Vector that is subtracted from the other.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator -(VectorND vector1, VectorND vector2)
    {
        return Subtract(vector1, vector2);
    }

    /// <summary>
    /// Checks if two vectors are equal. (each component compared
    /// with epsilon).
    /// </summary>
    /// <param name="vector1">First Vector.</param>
    /// <param name="vector2">Second Vector.</param>
    /// <returns>True, if vectors are equal</returns>
    public static bool operator ==(VectorND vector1, VectorND vector2)
    {
        // A null left operand throws here. Use ReferenceEquals when testing for null.
        return vector1.Equals(vector2);
    }

    /// <summary>
    /// Checks if two vectors arn't equal. (each component compared
    /// with epsilon).
    /// </summary>
    /// <param name="vector1">First Vector.</param>
    /// <param name="vector2">Second Vector.</param>
    /// <returns>True, if vectors arn't equal</returns>
    public static bool operator !=(VectorND vector1, VectorND vector2)
    {
        // This applies the same epsilon comparison as ==, negated.
        return vector1.Equals(vector2) == false;
    }

    /// <summary>
    /// Multiplying two vectors together to get their
    /// inner (or dot) product.
    /// </summary>
    /// <param name="vector1">First Vector.</param>
    /// <param name="vector2">Vector to be multiplies with First Vector.</param>
    /// <returns>Inner (or Dot) Product from vectors.</returns>
    public static double operator *(VectorND vector1, VectorND vector2)
    {
        return Multiply(vector1, vector2);
    }

    /// <summary>
    /// Multiplying a vector with a scalar.
    /// </summary>
    /// <param name="vector1">Vector to be multiplied with Scalar.</param>
    /// <param name="scalar">Scalar value that is multiplied with the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator *(VectorND vector1, double scalar)
    {
        return Multiply(vector1, scalar);
    }

    /// <summary>
    /// Dividing a vector by a scalar.
    /// </summary>
    /// <param name="vector1">Vector that is divided by scalar.</param>
    /// <param name="scalar">Scalar value that is divided by the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND operator /(VectorND vector1, double scalar)
    {
        return Divide(vector1, scalar);
    }
    #endregion

    #region StaticMethods
    /// <summary>
    /// Adding a scalar to the vector.
    /// </summary>
    /// <param name="vector1">Vector to add the scalar to.</param>
    /// <param name="scalar">Scalar that is added to the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Add(VectorND vector1, double scalar)
    {
        // The scalar and element-wise helpers return a new vector and leave the operands
        // unchanged.
        int dim = vector1.Dimension;

        var result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = vector1[i] + scalar;
        }

        return result;
    }

    /// <summary>
    /// Adding one vector to another.
    /// </summary>
    /// <param name="vector1">Vector to add the other vector to.</param>
    /// <param name="vector2">Vector that is added to the other.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Add(VectorND vector1, VectorND vector2)
    {
        int dim = vector1.Dimension;

        // Only the dimensions are compared, and both vectors must match exactly.
        if (dim != vector2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vectors.");
        }

        VectorND result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = vector1[i] + vector2[i];
        }

        return result;
    }

    /// <summary>
    /// Subtracting a scalar from the vector.
    /// </summary>
    /// <param name="vector1">Vector to subtract the scalar from.</param>
    /// <param name="scalar">Scalar that is subtracted from the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Subtract(VectorND vector1, double scalar)
    {
        var dim = vector1.Dimension;

        var result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = vector1[i] - scalar;
        }

        return result;
    }

    /// <summary>
    /// Subtracting one vector from another.
    /// </summary>
    /// <param name="v1">Vector that the other vector is subtracted from.</param>
    /// <param name="v2">Vector that is subtracted from the other.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Subtract(VectorND v1, VectorND v2)
    {
        var dim = v1.Dimension;

        if (dim != v2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vectors.");
        }

        var result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = v1[i] - v2[i];
        }

        return result;
    }

    /// <summary>
    /// Computes the cross product of the 2 3d vectors.
    /// </summary>
    /// <param name="vector1">3d vector.</param>
    /// <param name="vector2">3d vector.</param>
    /// <returns>3d vector.</returns>
    public static VectorND CrossProduct(VectorND vector1, VectorND vector2)
    {
        var dim = vector1.Dimension;
        if (dim != 3 || vector2.Dimension != 3)
        {
            throw new ArgumentException("Vectors must be 3d vectors");
        }

        var result = new VectorND(3);

        // The standard right-handed cross product: (a1b2−a2b1, a2b0−a0b2, a0b1−a1b0).
        result[0] = (vector1[1] * vector2[2]) - (vector1[2] * vector2[1]);
        result[1] = (vector1[2] * vector2[0]) - (vector1[0] * vector2[2]);
        result[2] = (vector1[0] * vector2[1]) - (vector1[1] * vector2[0]);
        return result;
    }

    /// <summary>
    /// Multiplying a vector with a scalar.
    /// </summary>
    /// <param name="vector1">Vector to be multiplied with Scalar.</param>
    /// <param name="scalar">Scalar value that is multiplied with the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Multiply(VectorND vector1, double scalar)
    {
        var dim = vector1.Dimension;

        var result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = vector1[i] * scalar;
        }

        return result;
    }

    /// <summary>
    /// Multiplying two vectors together to get their
    /// inner (or dot) product.
    /// </summary>
    /// <param name="vector1">First Vector.</param>
    /// <param name="vector2">Vector to be multiplies with First Vector.</param>
    /// <returns>Inner (or Dot) Product from vectors.</returns>
    public static double Multiply(VectorND vector1, VectorND vector2)
    {
        var dim = vector1.Dimension;

        if (dim != vector2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vectors.");
        }

        var dotProduct = 0.0;

        for (var i = 0; i < dim; i++)
        {
            dotProduct += vector1[i] * vector2[i];
        }

        return dotProduct;
    }

    /// <summary>
    /// Dividing a vector by a scalar.
    /// </summary>
    /// <param name="vector1">Vector that is divided by scalar.</param>
    /// <param name="scalar">Scalar value that is divided by the vector.</param>
    /// <returns>Resulting vector.</returns>
    public static VectorND Divide(VectorND vector1, double scalar)
    {
        int dim = vector1.Dimension;

        // Only exact zero is rejected here. The in-place Divide also rejects values within
        // ±double.Epsilon.
        if (scalar == 0)
        {
            throw new ArgumentException("Input value must not be 0");
        }

        var result = new VectorND(dim);

        for (var i = 0; i < dim; i++)
        {
            result[i] = vector1[i] / scalar;
        }

        return result;
    }

    /// <summary>
    /// Gets the angle between two vectors.
    /// </summary>
    /// <param name="vector1">First vector.</param>
    /// <param name="vector2">Second vector.</param>
    public static double AngleBetween(VectorND vector1, VectorND vector2)
    {
        var length1 = vector1.Length;
        var length2 = vector2.Length;

        // NaN lengths from empty vectors pass this test, because NaN ≤ 0 is false.
        if ((length1 <= 0) || (length2 <= 0))
        {
            throw new ArgumentException("One of vectors has zero length");
        }

        // The cosine is converted to degrees. Rounding can push it slightly beyond ±1, and then
        // Acos returns NaN.
        return (Math.Acos(vector1 * vector2 / (length1 * length2)) * 180.0) / Math.PI;
    }

    #endregion

    #region InstanceMethods

    /// <summary>
    /// Clones the vector.
    /// </summary>
    /// <returns>
    /// The clone.
    /// </returns>
    public object Clone()
    {
        // Cloning copies the values into a new array. The clone's Epsilon starts at 0 and is not
        // copied.
        return new VectorND(this.vectorData);
    }

    /// <summary>
    /// The to string.
    /// </summary>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public override string ToString()
    {
        // Output is capped at 20 values, and "..." marks the truncation.
        const int maxOut = 20;
        var sb = new System.Text.StringBuilder();

        var dim = this.Dimension;
        sb.Append($"Dimension [{dim}]: ");

        var minDim = Math.Min(dim, maxOut);
        for (var i = 0; i < minDim; i++)
        {
            sb.Append($"{this.vectorData[i]} ");
        }

        if (minDim < dim)
        {
            sb.Append("...");
        }

        return sb.ToString();
    }

    /* VECTOR METHODS THAT CHANGE THE VECTOR ITSELF */

    /// <summary>
    /// Initializes a vector with specific value.
    /// </summary>
    /// <param name="defaultValue">
    /// Value to initialize all entries with.
    /// </param>
    public void Initialize(double defaultValue)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] = defaultValue;
        }
    }

    /// <summary>
    /// Initializes a vector with specific value and defines
    /// new dimension.
    /// </summary>
    /// <param name="dimension">
    /// Target dimension. May be 0, but not negative!
    /// </param>
    /// <param name="defaultValue">
    /// Value to initialize all entries with.
    /// </param>
    public void Initialize(int dimension, double defaultValue)
    {
        // The array is reused when the length matches, so views created with Attach keep seeing
        // the new values.
        if ((this.vectorData == null) || (dimension != this.vectorData.Length))
        {
            this.vectorData = new double[dimension];
        }

        for (var i = 0; i < dimension; i++)
        {
            this.vectorData[i] = defaultValue;
        }
    }

    /// <summary>
    /// Initializes a block within the vector with specific value.
    /// </summary>
    /// <param name="defaultValue">
    /// Value to initialize all entries with.
    /// </param>
    /// <param name="startInd">
    /// Index of first vector component to initialize. (Must not be &lt; 0 or &gt;= dimension).
    /// </param>
    /// <param name="stopInd">
    /// Index of last vector component to initialize. (Must not be &gt; dimension or &lt; startInd).
    /// </param>
    public void Initialize(double defaultValue, int startInd, int stopInd)
    {
        var dim = this.Dimension;
        if ((startInd < 0) || (startInd >= dim))
        {
            throw new ArgumentException("VectorND.Initialize with illegal start index.");
        }

        // stopInd is inclusive and must be a valid index.
        if ((stopInd < startInd) || (stopInd >= dim))
        {
            throw new ArgumentException("VectorND.Initialize with illegal stop index.");
        }

        for (var i = startInd; i <= stopInd; i++)
        {
            this.vectorData[i] = defaultValue;
        }
    }

    /// <summary>
    /// Copies vector data.
    /// </summary>
    /// <param name="srcVector">Vector to copy data from.</param>
    public void Copy(VectorND srcVector)
    {
        var dim = srcVector.Dimension;
        // The existing array is reused when the lengths match, otherwise it is replaced. Copying
        // from itself is harmless.
        if ((this.vectorData == null) || (dim != this.vectorData.Length))
        {
            this.vectorData = new double[dim];
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] = srcVector[i];
        }
    }

    /// <summary>
    /// Copies vector data.
    /// </summary>
    /// <param name="srcVector">Vector to copy data from.</param>
    public void Copy(double[] srcVector)
    {
        var dim = srcVector.Length;
        if ((this.vectorData == null) || (dim != this.vectorData.Length))
        {
            this.vectorData = new double[dim];
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] = srcVector[i];
        }
    }

    /// <summary>
    /// Attaches a vector (no copy operation).
    /// </summary>
    /// <param name="srcVector">The source vector to attach.</param>
    public void Attach(double[] srcVector)
    {
        // The array is shared, not copied, so changes on either side are visible to both.
        this.vectorData = srcVector;
    }

    /// <summary>
    /// Normalizes the vector.
    /// </summary>
    public void Normalize()
    {
        var dim = this.Dimension;
        var tempFloat = this.Length;

        // A zero-length or empty vector is left unchanged. The NaN length of an empty vector also
        // fails the test and returns here.
        if (tempFloat <= 0)
        {
            return;
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] /= tempFloat;
        }
    }

    /// <summary>
    /// Negates the vector.
    /// </summary>
    public void Negate()
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] = -this.vectorData[i];
        }
    }

    /// <summary>
    /// Inverts components of the vector.
    /// </summary>
    public void Invert()
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            // Values within ±double.Epsilon, including zeros, map to an infinity whose sign
            // follows the value.
            if ((this.vectorData[i] >= -double.Epsilon) &&
                (this.vectorData[i] <= double.Epsilon))
            {
                // A negative zero compares equal to 0, so it becomes positive infinity.
                if (this.vectorData[i] < 0)
                {
                    this.vectorData[i] = double.NegativeInfinity;
                }
                else
                {
                    this.vectorData[i] = double.PositiveInfinity;
                }
            }
            else
            {
                this.vectorData[i] = 1 / this.vectorData[i];
            }
        }
    }

    /// <summary>
    /// Calculate square root for all components.
    /// </summary>
    /// <returns>square root of component else <see cref="double.NaN"/>.</returns>
    public void Sqrt()
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            // Negative components become NaN instead of throwing.
            if (this.vectorData[i] >= 0)
            {
                this.vectorData[i] = Math.Sqrt(this.vectorData[i]);
            }
            else
            {
                this.vectorData[i] = Double.NaN;
            }
        }
    }

    /// <summary>
    /// Calculates the power of component.
    ///   (This method doesnt' raise an Exception! Even incorrect actions like 0^0 are handled silently by returning NaN.).
    /// </summary>
    /// <param name="exponent">The exponent.</param>
    public void Power(double exponent)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] = Math.Pow(this.vectorData[i], exponent);
        }
    }

    /// <summary>
    /// Calculates sigmoid for each component.
    /// </summary>
    /// <param name="x0">Position of sigmoid.</param>
    /// <param name="g">Steepness of sigmoid.</param>
    public void Sigmoid(double x0, double g)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            // The logistic function is 1/(1+e^(g(x0−v))). At v=x0 it gives 0.5, and a larger g
            // makes the step steeper.
            this.vectorData[i] = 1 / (1 + Math.Exp(g * (x0 - this.vectorData[i])));
        }
    }

    /// <summary>
    /// Adds a scalar to the vector.
    /// </summary>
    /// <param name="scalar">Scalar that is added to the vector.</param>
    public void Add(double scalar)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] += scalar;
        }
    }

    /// <summary>
    /// Adds the given vector to this.
    /// </summary>
    /// <param name="vector2">Vector that should be added to this.</param>
    public void Add(VectorND vector2)
    {
        var dim = this.Dimension;

        if (dim != vector2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vector and this-vector.");
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] += vector2[i];
        }
    }

    /// <summary>
    /// Subtracts a scalar to the vector.
    /// </summary>
    /// <param name="scalar">Scalar that is subtracted from the vector.</param>
    public void Subtract(double scalar)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] -= scalar;
        }
    }

    /// <summary>
    /// Subtracts the given vector from this.
    /// </summary>
    /// <param name="vector2">Vector that should be subtracted from this.</param>
    public void Subtract(VectorND vector2)
    {
        var dim = this.Dimension;

        if (dim != vector2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vector and this vector.");
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] -= vector2[i];
        }
    }

    /// <summary>
    /// Multiplies this with a scalar.
    /// </summary>
    /// <param name="scalar">Scalar that is multiplied with this.</param>
    public void Multiply(double scalar)
    {
        var dim = this.Dimension;
        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] *= scalar;
        }
    }

    /// <summary>
    /// Multiplies this with the given vector.
    /// </summary>
    /// <param name="vector2">Vector this should be multiplied with.</param>
    /// <returns>Vector product.</returns>
    public double Multiply(VectorND vector2)
    {
        var dim = this.Dimension;

        if (dim != vector2.Dimension)
        {
            throw new ArgumentException("Different dimension of input vector and this-vector.");
        }

        var innerProduct = 0.0;

        for (var i = 0; i < dim; i++)
        {
            innerProduct += this.vectorData[i] * vector2[i];
        }

        return innerProduct;
    }

    /// <summary>
    /// Divides this by a scalar.
    /// </summary>
    /// <param name="scalar">Scalar that is divided by this.</param>
    public void Divide(double scalar)
    {
        int dim = this.Dimension;

        if ((scalar >= -double.Epsilon) && (scalar <= double.Epsilon))
        {
            throw new ArgumentException("Input value must not be 0");
        }

        for (var i = 0; i < dim; i++)
        {
            this.vectorData[i] /= scalar;
        }
    }

    /// <summary>
    /// Compares this with a given object for equality.
    /// </summary>
    /// <param name="obj">Object to compare with.</param>
    /// <returns>Equality result.</returns>
    public override bool Equals(object? obj)
    {
        // Objects that are not VectorND, including null, are never equal.
        return obj is VectorND other && Equals(this, other);
    }

    /// <summary>
    /// Checks if two vectors are equal.
    /// </summary>
    /// <param name="vector2">Vector to compare to 'this' vector.
    /// </param>
    /// <returns>true, if the two vectors are equal.
    /// </returns>
    public bool Equals(VectorND vector2)
    {
        if (ReferenceEquals(this, vector2))
        {
            return true;
        }

        if (vector2 is null)
        {
            return false;
        }

        var dim = this.Dimension;
        if (dim != vector2.Dimension)
        {
            return false;
        }

        // Make epsilon environment to the higher value of both vectors
        var epsilonTest = Math.Max(this.epsilon, vector2.Epsilon);
        // A zero epsilon on both vectors means exact comparison. Otherwise the larger of the two
        // tolerances applies.
        if (epsilonTest == 0)
        {
            for (var i = 0; i < dim; i++)
            {
                if (this.vectorData[i] != vector2[i])
                {
                    return false;
                }
            }
        }
        else
        {
            for (var i = 0; i < dim; i++)
            {
                // With epsilon 0.1, 1.0 and 1.05 compare equal. Equality is therefore not
                // transitive, and hashing cannot depend on the values.
                if (Math.Abs(this.vectorData[i] - vector2[i]) > epsilonTest)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Checks if two vectors are equal.
    /// </summary>
    /// <param name="vector1">First Vector.
    /// </param>
    /// <param name="vector2">Second Vector.
    /// </param>
    /// <returns>true, if the two vectors are equal.
    /// </returns>
    public bool Equals(VectorND vector1, VectorND vector2)
    {
        // This member ignores this and compares only the two arguments.
        if (ReferenceEquals(vector1, vector2))
        {
            return true;
        }

        var dim = vector1.Dimension;

        if (dim != vector2.Dimension)
        {
            return false;
        }

        // Make epsilon environment to the higher value of both vectors
        var epsilonTest = Math.Max(vector1.Epsilon, vector2.Epsilon);
        if (epsilonTest == 0)
        {
            for (var i = 0; i < dim; i++)
            {
                if (vector1[i] != vector2[i])
                {
                    return false;
                }
            }
        }
        else
        {
            for (var i = 0; i < dim; i++)
            {
                if (Math.Abs(vector1[i] - vector2[i]) > epsilonTest)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Transforms this into the cross product of the two 3d vectors.
    /// </summary>
    /// <param name="vector2">3d vector.</param>
    public void CrossProduct(VectorND vector2)
    {
        var dim = this.Dimension;
        if (dim != 3 || vector2.Dimension != 3)
        {
            throw new ArgumentException("Vectors must be 3d vectors");
        }

        // All three components are computed before any is written, because each uses the old
        // values.
        var x = (this.vectorData[1] * vector2[2]) - (this.vectorData[2] * vector2[1]);
        var y = (this.vectorData[2] * vector2[0]) - (this.vectorData[0] * vector2[2]);
        var z = (this.vectorData[0] * vector2[1]) - (this.vectorData[1] * vector2[0]);
        this.vectorData[0] = x;
        this.vectorData[1] = y;
        this.vectorData[2] = z;
    }

    /// <summary>
    /// Gets this vector's hash code.
    /// </summary>
    /// <returns>Vector hash code.</returns>
    // ReSharper disable once NonReadonlyMemberInGetHashCode
    public override int GetHashCode()
    {
        // ReSharper disable once NonReadonlyMemberInGetHashCode
        return this.Dimension;
    }

    #endregion

    #region Variables
    /// <summary>
    /// vectorData is the vector's actual data field.
    /// </summary>
    private double[] vectorData;

    /// <summary>
    /// Epsilon environment: Entries in two vectors
    /// are considered equal if they differ by less than
    /// epsilon value.
    /// </summary>
    private double epsilon;
    #endregion
}
