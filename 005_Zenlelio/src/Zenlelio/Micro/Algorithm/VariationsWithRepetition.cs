/*
 * Enumerates every ordered k-tuple drawn from an array with repeats allowed, n to the power k in
 * all. It works as a base-n counter over element indices whose last digit changes fastest. The
 * outer class checks k and gives Count. Each enumerator owns its own counter, which Reset sets to
 * all zeros, and Current copies the indexed elements into a new array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class VariationsWithRepetition<T> : IEnumerable<T[]>
    {
        T[] elements;
        int n;
        int k;

        public VariationsWithRepetition(T[] elements, int k)
        {
            if (k < 0)
            {
                throw new ArithmeticException("VariationsWithRepetition require that n and k are not negative");
            }

            this.elements = elements;
            this.n = elements.Length;
            this.k = k;
        }

        public long Count
        {
            get
            {
                return Combinatorics.NumberOfVariationsWithRepetition(n, k);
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

        /// <summary>
        /// Unlike the other enumerators here, this one is not sealed. Dispose forwards to a virtual
        /// Dispose(bool) that does nothing, so a subclass can add cleanup there.
        /// </summary>
        public class Enumerator : IEnumerator<T[]>
        {
			private T[] elements;
			private int n;
			private int k;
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
				// Only an empty array with k above zero yields nothing; k = 0 yields one empty
				// tuple, which matches Count 1.
				isVoid = n == 0 && this.k > n;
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

				// The first call yields the all-zero tuple without advancing.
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
				// Find the rightmost digit below n - 1; if there is none, the last tuple, all n -
				// 1, was already returned.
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

				for (int j = i + 1; j < k; ++j)
				{
					// Digits to the right roll over to zero: n = 2, k = 2 gives 00, 01, 10, 11.
					indices[j] = 0;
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
                Dispose(true);
			}

            protected virtual void Dispose( bool disposing)
            {
            }
    	}
	}
}
