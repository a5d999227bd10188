/*
 * Enumerates every k-element multiset of an array as index tuples kept in nondecreasing order, so
 * each combination with repetition appears once. The outer enumerable only validates k and reports
 * Count through Combinatorics. Each GetEnumerator call builds an independent Enumerator with its
 * own index state. MoveNext advances the tuple like an odometer, and Current maps the indices to a
 * newly allocated element array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class CombinationsWithRepetition<T> : IEnumerable<T[]>
    {
        private T[] elements;
        private int n;
        private int k;

        /// <summary>
        /// Null elements throws at Length. A k larger than the array length is allowed, because
        /// elements may repeat.
        /// </summary>
        public CombinationsWithRepetition(T[] elements, int k)
        {
            if (k < 0)
            {
                throw new ArithmeticException("CombinationsWithRepetition require that n and k are not negative");
            }

			this.elements = elements;
			this.n = elements.Length;
            this.k = k;
        }

        public long Count
        {
            get
            {
                return Combinatorics.NumberOfCombinationsWithRepetition(n, k);
            }
        }

        public IEnumerator<T[]> GetEnumerator()
        {
            return new Enumerator(elements, k);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public sealed class Enumerator : IEnumerator<T[]>
		{
			private T[] elements;
			private int n;
			private int k;
			/// <summary>
			/// indices holds one position per output slot and never decreases from left to right;
			/// bounds caps every slot at n - 1.
			/// </summary>
			private int[] indices;
			private int[] bounds;
			private bool beforeFirst;
			private bool afterLast;
            private bool isVoid;

			public Enumerator(T[] elements, int k)
			{
				this.elements = elements;
				this.n = elements.Length;
				this.k = k;
                // Only an empty array with k above zero has nothing to yield. n = 0 and k = 0
                // still yields one empty combination, which matches Count 1.
                isVoid = this.n == 0 && this.k > n;
                indices = new int[k];
				bounds = new int[k];
				Reset();
			}

            public T[] Current
			{
				get
				{
                    if (isVoid || beforeFirst || afterLast)
                    {
                        return null;
                    }
                    else
                    {
					    T[] result = new T[k];
					    for (int i = 0; i < k; i++)
					    {
						    int index = indices[i];
						    result[i] = elements[index];
					    }
					    return result;
                    }
				}
			}


			/// <summary>
			/// The non-generic view builds an object array rather than a T array, with the same
			/// contents.
			/// </summary>
			object IEnumerator.Current
			{
				get
				{
                    if (isVoid || beforeFirst || afterLast)
                    {
                        return null;
                    }
                    else
                    {
					    object[] result = new object[k];
					    for (int i = 0; i < k; i++)
					    {
						    int index = indices[i];
						    result[i] = elements[index];
					    }
					    return result;
                    }
				}
			}

			public bool MoveNext()
			{
				if (isVoid)
				{
					return false;
				}

				// The first call only leaves the before-first state, exposing the all-zero tuple
				// that Reset built.
				if (beforeFirst == true)
				{
					beforeFirst = false;
					return true;
				}

				if (afterLast == true)
				{
					return false;
				}

				int i;
				// Find the rightmost slot still below its cap; if there is none, the last tuple,
				// all n - 1, was just returned.
				for (i = k - 1; i >= 0; --i)
				{
					if (indices[i] < bounds[i])
					{
						break;
					}
				}

				if (i == -1)
				{
					afterLast = true;
					return false;
				}

				indices[i]++;

				// Copying the incremented value rightward keeps the tuple nondecreasing and gives
				// the smallest successor: for n = 2, k = 2 the order is 00, 01, 11.
				for (int j = i + 1; j < k; ++j)
				{
					indices[j] = indices[j - 1];
				}

				return true;
			}

			public void Reset()
			{
				for (int i = 0; i < k; i++)
				{
					indices[i] = 0;
					bounds[i] = n - 1;
				}
				beforeFirst = true;
				afterLast = false;
			}

			public void Dispose()
			{
			}
    	}
	}
}
