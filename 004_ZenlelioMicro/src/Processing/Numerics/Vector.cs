/*
 * Wraps a double array as a vector with element-wise arithmetic against vectors and scalars, plus
 * dot, cross and summary functions, and stores it in XML nodes. Every arithmetic operator
 * allocates a new Vector. Only the indexer, Set, Append, Prepend and LoadFromXml change an
 * existing instance, and the last three do so by replacing the backing array. The Vector[]
 * operators apply one vector to every array element, splitting the work into processor-count
 * stripes run in parallel. SaveToXml and LoadFromXml share a naming scheme: short vectors use
 * single-character element names, longer ones use indexed names.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;
using dbl = System.Double;

namespace Zenlelio.Micro.Processing.Numerics
{
	/// <summary>
	/// 1D Vector implementation (really any size possible, but opertaions beyond 3D are not implemented.
	/// </summary>
	public class Vector : IXPersistable
	{
		#region Construction etc.

		/// <summary>
		/// Null after the default constructor until LoadFromXml allocates it, so Length and every
		/// operation throw NullReferenceException before that. The implicit double[] conversion
		/// hands out this very array.
		/// </summary>
		private double[] vector;

		/// <summary>
		/// Default Constructor (no values are allocated)
		/// </summary>
		public Vector()
		{
		}

		/// <summary>
		/// Constructore with fixed amount of axes to create
		/// </summary>
		/// <param name="length">amount of axes to create</param>
		public Vector(int length)
		{
			Alloc(length);
		}

		/// <summary>
		/// Constructor of variable length of values to take
		/// </summary>
		/// <param name="other">values to be inserted</param>
		public Vector(params double[] other)
		{
			// Copying means later changes to the caller's array do not reach the vector. Clone
			// depends on this.
			vector = other.Clone() as double[];
		}

		/// <summary>
		/// Gets the length of the vector.
		/// </summary>
		public int Length { get { return vector.Length; } }

		/// <summary>
		/// Gets a value indicating whether this instance is finite.
		/// </summary>
		/// <value><c>true</c> if this instance is finite; otherwise, <c>false</c>.</value>
		public bool IsFinite
		{
			get
			{
				// An empty vector counts as finite.
				foreach (double d in vector)
				{
					if (double.IsInfinity(d) || double.IsNaN(d))
					{
						return false;
					}
				}

				return true;
			}
		}
		#endregion

		#region "Misc" operators

		/// <summary>
		/// Get/Set axes over index
		/// </summary>
		/// <param name="index">specified index</param>
		/// <returns>Value of specified axis</returns>
		public double this[int index]
		{
			get { return vector[index]; }
			set { vector[index] = value; }
		}
		#endregion

		#region Operators

		/// <summary>
		/// Mathematic operation addition "+" in regard of vector addition
		/// </summary>
		/// <param name="a">vector 1</param>
		/// <param name="b">vector 2</param>
		/// <returns>Sum of vector a and b</returns>
		public static Vector operator +(Vector a, Vector b)
		{
			// Vector-with-vector operators require equal lengths. The scalar forms have no check.
			if (a.Length != b.Length)
			{
				throw new ArgumentException("Vector lengths do not agree!");
			}
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] + b.vector[i];
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation addition "+" in regard of vector addition
		/// </summary>
		/// <param name="a">first summand vector</param>
		/// <param name="b">second summand value</param>
		/// <returns>vector scalar summ</returns>
		public static Vector operator +(Vector a, dbl b)
		{
			// The scalar applies to each component: [1, 2] + 3 = [4, 5].
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] + b;
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation addition "+" in regard of vector addition
		/// </summary>
		/// <param name="b">first summand value</param>
		/// <param name="a">second summand vector</param>
		/// <returns>value vector sum</returns>
		public static Vector operator +(dbl b, Vector a)
		{
			return a + b;
		}

		/// <summary>
		/// Mathematic operation subtraction "-" in regard of vector subtraction
		/// </summary>
		/// <param name="a">miniand vector</param>
		/// <param name="b">subtrahend vector</param>
		/// <returns>difference of vector a and vector b</returns>
		public static Vector operator -(Vector a, Vector b)
		{
			if (a.Length != b.Length)
			{
				throw new ArgumentException("Vector lengths do not agree!");
			}
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] - b.vector[i];
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation subtraction "-" in regard of vector subtraction
		/// </summary>
		/// <param name="a">miniand vector</param>
		/// <param name="b">subtrahend value</param>
		/// <returns>difference of vector a and value b</returns>
		public static Vector operator -(Vector a, dbl b)
		{
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] - b;
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation subtraction "-" in regard of vector subtraction
		/// </summary>
		/// <param name="b">decreasing value </param>
		/// <param name="a">increasing vector</param>
		/// <returns>difference of specified value and vector</returns>
		public static Vector operator -(dbl b, Vector a)
		{
			// Subtracts each component from the scalar: 10 - [1, 4] = [9, 6].
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = b - a.vector[i];
			}

			return c;
		}

		/// <summary>
		/// Mathematic operation multiplication "*" in regard of vector multiplication
		/// </summary>
		/// <param name="a">multiplier vector </param>
		/// <param name="b">multiplicand vector</param>
		/// <returns>product of vector a and vector b</returns>
		public static Vector operator *(Vector a, Vector b)
		{
			// Element-wise, not a dot product: [1, 2] * [3, 4] = [3, 8].
			if (a.Length != b.Length)
			{
				throw new ArgumentException("Vector lengths do not agree!");
			}
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] * b.vector[i];
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation multiplication "*" in regard of vector multiplication
		/// </summary>
		/// <param name="a">multiplier vector</param>
		/// <param name="b">multiplicand value</param>
		/// <returns>product of vector a and specified value</returns>
		public static Vector operator *(Vector a, dbl b)
		{
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] * b;
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation multiplication "*" in regard of vector multiplication
		/// </summary>
		/// <param name="b">multipler value </param>
		/// <param name="a">multiplicand vector</param>
		/// <returns>product of specified value and vector b</returns>
		public static Vector operator *(dbl b, Vector a)
		{
			return a * b;
		}

		/// <summary>
		/// Mathematic operation division "/" in regard of vector division
		/// </summary>
		/// <param name="a">dividend vector</param>
		/// <param name="b">divisor vector</param>
		/// <returns>quotient of vector a and vector b</returns>
		public static Vector operator /(Vector a, Vector b)
		{
			if (a.Length != b.Length)
			{
				throw new ArgumentException("Vector lengths do not agree!");
			}
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				// A zero divisor component gives Infinity or NaN under IEEE rules rather than an
				// exception.
				c.vector[i] = a.vector[i] / b.vector[i];
			}
			return c;
		}

		/// <summary>
		/// Mathematic operation division "/" in regard of vector division
		/// </summary>
		/// <param name="a">dividend vector</param>
		/// <param name="b">divisor value</param>
		/// <returns>quotient of vector a and specified value</returns>
		public static Vector operator /(Vector a, dbl b)
		{
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = a.vector[i] / b;
			}
			return c;

		}

		/// <summary>
		/// Mathematic operation division "/" in regard of vector division
		/// </summary>
		/// <param name="b">dividend value</param>
		/// <param name="a">divisor vector</param>
		/// <returns>quotient of specified value and vector b</returns>
		public static Vector operator /(dbl b, Vector a)
		{
			Vector c = new Vector(a.Length);
			for (int i = 0; i < a.Length; i++)
			{
				c.vector[i] = b / a.vector[i];
			}
			return c;
		}

		/// <summary>
		/// Equality operator "==" comparing all components
		/// </summary>
		/// <param name="a"> first operand</param>
		/// <param name="b"> second operand</param>
		/// <returns>a equals b</returns>
		public static bool operator ==(Vector a, Vector b)
		{
			// Both null gives true and only a null gives false. When only b is null, Equals
			// returns false. Object.Equals is used so the check does not re-enter this operator.
			if (Object.Equals(a, null) && Object.Equals(b, null))
			{
				return true;
			}
			else if (Object.Equals(a, null))
			{
				return false;
			}

			return a.Equals(b);
		}

		/// <summary>
		/// Inequality operator "!=" comparing all components
		/// </summary>
		/// <param name="a"> first operand</param>
		/// <param name="b"> second operand</param>
		/// <returns> a unequal to b</returns>
		public static bool operator !=(Vector a, Vector b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Conversion from Vector into Matrix
		/// </summary>
		/// <param name="a">converted vector</param>
		/// <returns>single column matrix holding the values of the vector</returns>
		public static implicit operator Matrix(Vector a)
		{
			// Produces Length rows by one column, with row i holding component i. SolveSVD relies
			// on this to multiply b.
			Matrix temp = new Matrix(a.vector.Length, 1);
			for (int i = 0; i < a.vector.Length; i++)
			{
				temp[i, 0] = a[i];
			}
			return temp;
		}

		/// <summary>
		/// Conversion from vector into array with doubles
		/// </summary>
		/// <param name="a">converted vector</param>
		/// <returns>Array with corresponding values of the vector</returns>
		public static implicit operator double[](Vector a)
		{
			// Returns the backing array without copying, so writes through it change the vector,
			// until Append or Prepend replace the array.
			return a.vector;
		}
		#endregion

		#region Vector array operators

		/// <summary>
		/// Mathematic operation addition "+" in regard of vector addition
		/// </summary>
		/// <param name="a"> vector array</param>
		/// <param name="b">vector added to each element</param>
		/// <returns>sums of each element of a and b</returns>
		public static Vector[] operator +(Vector[] a, Vector b)
		{
			Vector[] vectors = new Vector[a.Length];

			// Each of the ProcessorCount workers takes [i·size, (i+1)·size), and the last worker
			// runs to the end to absorb the remainder. With 10 vectors on 4 processors, size is 2
			// and the ranges are [0,2), [2,4), [4,6), [6,10). With fewer vectors than processors,
			// size is 0 and the last worker does everything. Workers write disjoint slots, so no
			// locking is needed.
			int stratumSize = a.Length / Environment.ProcessorCount;

			Parallel.For(0, Environment.ProcessorCount, i =>
			{
				int start = i * stratumSize;
				int end = start + stratumSize;
				if (i == Environment.ProcessorCount - 1)
				{
					end = a.Length;
				}

				for (int j = start; j < end; j++)
				{
					// A length mismatch throws ArgumentException inside a worker, which
					// Parallel.For rethrows wrapped in an AggregateException.
					vectors[j] = a[j] + b;
				}
			});

			return vectors;
		}

		/// <summary>
		/// Mathematic operation addition "+" in regard of vector addition
		/// </summary>
		/// <param name="a">vector added to each element</param>
		/// <param name="b">vector array</param>
		/// <returns>sums of each element of b and a</returns>
		public static Vector[] operator +(Vector a, Vector[] b)
		{
			// Addition commutes, so the array-first form is reused.
			return b + a;
		}

		/// <summary>
		/// Mathematic operation subtraction "-" in regard of vector subtraction
		/// </summary>
		/// <param name="a"> vector array</param>
		/// <param name="b">vector subtracted from each element</param>
		/// <returns>differences of each element of a and b</returns>
		public static Vector[] operator -(Vector[] a, Vector b)
		{
			Vector[] result = new Vector[a.Length];

			int stratumSize = a.Length / Environment.ProcessorCount;

			Parallel.For(0, Environment.ProcessorCount, i =>
			{
				int start = i * stratumSize;
				int end = start + stratumSize;
				if (i == Environment.ProcessorCount - 1)
				{
					end = a.Length;
				}

				for (int j = start; j < end; j++)
				{
					result[j] = a[j] - b;
				}
			});

			return result;
		}

		/// <summary>
		/// Mathematic operation subtraction "-" in regard of vector subtraction
		/// </summary>
		/// <param name="a">vector subtracted from each element</param>
		/// <param name="b">vector array</param>
		/// <returns>differences of each element of b and a</returns>
		public static Vector[] operator -(Vector a, Vector[] b)
		{
			// Returns b - a, so each result is the array element minus the single vector, the same
			// as the array-first form.
			return b - a;
		}

		/// <summary>
		/// Mathematic operation multiplication "*" in regard of vector multiplication
		/// </summary>
		/// <param name="a"> vector array</param>
		/// <param name="b">vector multiplied with each element</param>
		/// <returns>products of each element of a and b</returns>
		public static Vector[] operator *(Vector[] a, Vector b)
		{
			Vector[] result = new Vector[a.Length];

			int stratumSize = a.Length / Environment.ProcessorCount;

			Parallel.For(0, Environment.ProcessorCount, i =>
			{
				int start = i * stratumSize;
				int end = start + stratumSize;
				if (i == Environment.ProcessorCount - 1)
				{
					end = a.Length;
				}

				for (int j = start; j < end; j++)
				{
					result[j] = a[j] * b;
				}
			});

			return result;
		}

		/// <summary>
		/// Mathematic operation multiplication "*" in regard of vector multiplication
		/// </summary>
		/// <param name="a">vector multiplied with each element</param>
		/// <param name="b">vector array</param>
		/// <returns>products of each element of b and a</returns>
		public static Vector[] operator *(Vector a, Vector[] b)
		{
			return b * a;
		}

		/// <summary>
		/// Mathematic operation division "/" in regard of vector division
		/// </summary>
		/// <param name="a"> vector array</param>
		/// <param name="b">divisor vector for each element</param>
		/// <returns>quotients of each element of a and b</returns>
		public static Vector[] operator /(Vector[] a, Vector b)
		{
			Vector[] result = new Vector[a.Length];

			int stratumSize = a.Length / Environment.ProcessorCount;

			Parallel.For(0, Environment.ProcessorCount, i =>
			{
				int start = i * stratumSize;
				int end = start + stratumSize;
				if (i == Environment.ProcessorCount - 1)
				{
					end = a.Length;
				}

				for (int j = start; j < end; j++)
				{
					result[j] = a[j] / b;
				}
			});

			return result;
		}

		/// <summary>
		/// Mathematic operation division "/" in regard of vector division
		/// </summary>
		/// <param name="a">divisor vector for each element</param>
		/// <param name="b">vector array</param>
		/// <returns>quotients of each element of b and a</returns>
		public static Vector[] operator /(Vector a, Vector[] b)
		{
			// Each array element is divided by a, the same as the array-first form.
			return b / a;
		}

		#endregion

		#region Functions

		/// <summary>
		/// Concatenates teh vector with another one
		/// </summary>
		/// <param name="other">vector to be appended</param>
		public void Append(Vector other)
		{
			// Builds a new array of the combined length: [1, 2] appended with [3] gives [1, 2, 3].
			// Arrays previously taken through the double[] conversion keep the old contents.
			Vector temp = new Vector(vector.Length + other.vector.Length);

			for (int i = 0; i < vector.Length; i++)
			{
				temp[i] = vector[i];
			}

			for (int i = 0; i < other.vector.Length; i++)
			{
				temp[vector.Length + i] = other[i];
			}

			vector = temp.vector;

		}

		/// <summary>
		/// Prepends another vector.
		/// </summary>
		/// <param name="other">The other vector.</param>
		public void Prepend(Vector other)
		{
			// Places other first: [1, 2] prepended with [3] gives [3, 1, 2].
			Vector temp = new Vector(other.vector.Length + vector.Length);

			for (int i = 0; i < other.vector.Length; i++)
			{
				temp[i] = other[i];
			}

			for (int i = 0; i < vector.Length; i++)
			{
				temp[other.vector.Length + i] = vector[i];
			}

			vector = temp.vector;
		}

		/// <summary>
		/// Sets all values to specified value.
		/// </summary>
		/// <param name="value">value to set to</param>
		public void Set(double value)
		{
			for (int i = 0; i < Length; i++)
			{
				vector[i] = value;
			}
		}

		/// <summary>
		/// Sets the values within the specified range.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="start">The start index.</param>
		/// <param name="size">The size.</param>
		public void Set(double value, int start, int size)
		{
			// The start is clamped to Length - 1 and the exclusive end is capped at Length.
			// With Length 5, start 1 and size 2, the end is 3, so indices 1 and 2 are set.
			start = Math.Min(start, Length - 1);
			size = Math.Min(start + size, Length);

			for (int i = start; i < size; i++)
			{
				vector[i] = value;
			}
		}

		/// <summary>
		/// Gets the dot product (innner product) with another vector
		/// </summary>
		/// <param name="other">other vector/matrix</param>
		/// <returns>product as scalar</returns>
		public double DotProduct(Vector other)
		{
			double sum = 0;
			// Only the shorter length is used and extra components are ignored: [1, 2, 3]·[4, 5] =
			// 4 + 10 = 14.
			int count = Math.Min(other.Length, this.Length);
			for (int i = 0; i < count; i++)
			{
				double a = vector[i];
				double b = other.vector[i];
				sum += a * b;
			}

			return sum;
		}

		/// <summary>
		/// Gets the dot product with itself
		/// </summary>
		/// <returns>product as scalar</returns>
		public double DotProduct()
		{
			double sum = 0;
			for (int i = 0; i < Length; i++)
			{
				double a = vector[i];
				sum += a * a;
			}

			return sum;
		}
		/// <summary>
		/// Calculates euclidian distance
		/// </summary>
		/// <returns>distance</returns>
		public double Norm()
		{
			// Euclidean length, for example [3, 4] gives 5.
			return Math.Sqrt(DotProduct());
		}
		/// <summary>
		/// Cross product of 3D Vectors
		/// </summary>
		/// <param name="other">vector which is multiplied with the first one</param>
		/// <returns>new vector which is the result</returns>
		public Vector CrossProduct(Vector other)
		{
			if (Length != 3 || other.Length != 3)
			{
				throw new ArgumentException("Cross product is only possible between vectors of length 3");
			}

			// Uses the standard component formula: (1, 0, 0) × (0, 1, 0) = (0, 0, 1).
			return new Vector(vector[1] * other[2] - vector[2] * other[1], vector[2] * other[0] - vector[0] * other[2],
				vector[0] * other[1] - vector[1] * other[0]);
		}

		/// <summary>
		/// Makes the vector consisting of all positive values
		/// </summary>
		/// <returns>new vector with the absolute values</returns>
		public Vector Absolute()
		{
			Vector t = new Vector(Length);

			for (int i = 0; i < Length; i++)
			{
				t[i] = Math.Abs(vector[i]);
			}

			return t;
		}
		/// <summary>
		/// Sum of all components
		/// </summary>
		/// <returns>sum of the components</returns>
		public double Sum()
		{
			double res = 0;
			for (int i = 0; i < Length; i++)
			{
				res += vector[i];
			}

			return res;
		}
		/// <summary>
		/// Product of all components
		/// </summary>
		/// <returns>product of the components</returns>
		public double Product()
		{
			// An empty vector yields 1, and an empty Sum yields 0.
			double res = 1;

			for (int i = 0; i < Length; i++)
			{
				res = res * vector[i];
			}

			return res;
		}
		/// <summary>
		/// Smallest value of all components
		/// </summary>
		/// <returns>Value of the smallest component</returns>
		public double Min()
		{
			// An empty vector returns double.MaxValue. NaN comparisons are false, so NaN
			// components are passed over.
			double min = double.MaxValue;

			for (int i = 0; i < Length; i++)
			{
				if (vector[i] < min)
				{
					min = vector[i];
				}
			}
			return min;
		}
		/// <summary>
		/// Greatest component of the vector
		/// </summary>
		/// <returns>Value of the greatest component</returns>
		public double Max()
		{
			// An empty vector returns double.MinValue, the most negative finite double.
			double max = double.MinValue;

			for (int i = 0; i < Length; i++)
			{
				if (vector[i] > max)
				{
					max = vector[i];
				}
			}

			return max;
		}
		/// <summary>
		/// Check if all components of the vector equal 1
		/// </summary>
		/// <returns>true if all components equal 1, otherwise false</returns>
		public bool IsUnitVector()
		{
			// Tests that every component is exactly 1, not that the length is 1: [1, 1] passes
			// with norm √2, and an empty vector passes.
			for (int i = 0; i < Length; i++)
			{
				if (vector[i] != 1)
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region General stuff

		/// <summary>
		/// Clones the instance
		/// </summary>
		/// <returns>new Vector</returns>
		public Vector Clone()
		{
			// this converts implicitly to its backing array, which the params constructor copies,
			// so the clone is independent.
			return new Vector(this);
		}

		/// <summary>
		/// Text representation
		/// </summary>
		/// <returns>content</returns>
		public override string ToString()
		{
			// One component is labelled z. More than three components show the first three and
			// then the last after "...".
			if (vector.Length == 0)
				return string.Empty;
			if (vector.Length == 1)
				return string.Format("z={0:g4}", vector[0]);
			if (vector.Length == 2)
				return string.Format("x={0:g4} y={1:g4}", vector[0], vector[1]);
			if (vector.Length == 3)
				return string.Format("x={0:g4} y={1:g4} z={2:g4}", vector[0], vector[1], vector[2]);

			return string.Format("x={0:g4} y={1:g4} z={2:g4} ... {3:g4}", vector[0], vector[1], vector[2],
				vector[vector.Length - 1]);
		}
        
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			// The truncated norm keeps equal vectors at equal hashes, for example [3, 4] gives 5.
			// Every vector with norm below 1 hashes to 0.
			return (int)(this.Norm());
		}
        
		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="otherVector">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object otherVector)
		{
			// Compares components exactly, with no tolerance. A NaN component makes a vector
			// unequal even to itself.
			if (otherVector is Vector)
			{
				Vector temp = otherVector as Vector;

				if(Length != temp.Length)
				{
					return false;
				}

				for (int i = 0; i < Length; i++)
				{
					if(vector[i] != temp.vector[i])
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		#region Serialization

		/// <summary>
		/// Helper for serialization
		/// </summary>
		/// <param name="st">the storage</param>
		public void LoadFromXml(IXStorage st)
		{
			int size = 0;

			// The first pass only decides the size and the second fills values.
			IXStorage[] values = st.GetElements();

			foreach (IXStorage el in values)
			{
				string name = el.Name;
				int index = 0;
				// One to three child elements take the size from the element count, which matches
				// the single-character names SaveToXml writes for short vectors.
				if (values.Length < 4 && values.Length > 0)
				{
					size = values.Length;
					break;
				}
				// Otherwise each v_ suffix within [0, element count) sets the size to suffix + 1.
				// SaveToXml writes v_0 up to v_{n-1} in order, so the last one yields n. A failed
				// parse leaves 0.
				if (name.StartsWith("v_"))
				{
					int parsed;
					int.TryParse(name.Substring(2), out parsed);
					if (parsed >= 0 && parsed < values.Length)
					{
						index = Math.Max(index, parsed);
						size = index + 1;
					}
				}
			}

			// The fresh array is all zeros, so any component not found stays 0.
			Alloc(size);

			// num and cur start at the same character code, and both move up by 2 for a
			// one-element vector, mirroring SaveToXml.
			int num = 120;
			{
				int cur = 120;
				if (size == 1)
				{
					num += 2;
					cur = num;
				}

				foreach (IXStorage el in values)
				{
					string name = el.Name;
					if (name.StartsWith("v_"))
					{
						int index;
						int.TryParse(name.Substring(2), out index);
						if (index >= 0 && index < vector.Length)
						{
							vector[index] = el.Value.ObjectToDouble(true);
						}
					}
					else if (name.StartsWith(((char)cur).ToString()))
					{
						// Index is cur - num before cur advances, so names must arrive in order.
						// Three elements with codes 120, 121, 122 fill indices 0, 1, 2, and one
						// element with code 122 fills index 0.
						this[-num + cur++] = el.Value.ObjectToDouble(true);
					}
				}
			}
		}

		/// <summary>
		/// Helper for serialization
		/// </summary>
		/// <param name="st">the storage</param>
		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();

			// Starts at character code 120, or 122 for a one-element vector. LoadFromXml uses the
			// same offsets.
			int curname = 120;

			if (vector.Length == 1)
			{
				curname += 2;
			}

			for (int i = 0, curname2 = curname; i < vector.Length; i++)
			{
				string name = String.Empty;
				// Lengths one to three get one-character names with consecutive codes. Longer
				// vectors use "v_" plus the index, and an empty vector writes nothing.
				if (vector.Length < 4 && vector.Length > 0)
				{
					name = ((char)curname2++).ToString();
				}
				else
				{
					name = "v_" + i.ToString();
				}
				// Each value is written as its double.ToString() text.
				st.OpenElement(name).SetValue(vector[i].ToString());
			}
		}

		#endregion

		#endregion

		#region operator helpers

		private void Alloc(int length)
		{
			// A new double array starts zeroed, and it replaces any previous array.
			vector = new double[length];
		}

		#endregion
	}

	/// <summary>
	/// The Matrix operations that give vectors.
	/// </summary>
	public static class MatrixVectorExtensions
	{
		/// <summary>
		/// The first column (<paramref name="column"/> true) or the first row of the matrix.
		/// </summary>
		public static Vector GetVector(this Matrix matrix, bool column)
		{
			int length = column ? matrix.Height : matrix.Width;
			var result = new Vector(length);
			for (int i = 0; i < length; i++)
			{
				result[i] = column ? matrix[i, 0] : matrix[0, i];
			}
			return result;
		}

		/// <summary>
		/// Solves matrix · x = b for x; the matrix must be square and regular.
		/// </summary>
		public static Vector Solve(this Matrix matrix, Vector b)
		{
			return new Vector(matrix.SolveLinear(b));
		}
	}
}
