/*
 * Enumerates every ordered k-tuple of distinct elements from an array, n!/(n-k)! in all, in
 * lexicographic order of the index tuples. The enumerator runs a base-n counter over indices, as
 * the with-repetition version does, and skips any tuple with a repeated index. To emit the valid
 * tuples it can visit up to n to the power k candidates. Count comes from the falling factorial,
 * and each Current read returns a new array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class VariationsWithoutRepetition<T> : IEnumerable<T[]>
    {
        private T[] elements;
        private int n;
        private int k;

        public VariationsWithoutRepetition(T[] elements, int k)
        {
            if (k < 0)
            {
                throw new ArithmeticException("VariationsWithoutRepetition require that n and k are not negative");
            }

			this.elements = elements;
			this.n = elements.Length;
            this.k = k;
        }

        public long Count
        {
            get
            {
                return Combinatorics.NumberOfVariationsWithoutRepetition(n, k);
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
                // No tuple of distinct elements exists with more slots than elements; k = 0 yields
                // one empty tuple.
                isVoid = this.k > n;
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

				if (beforeFirst == true)
				{
					beforeFirst = false;
					return true;
				}

				if (afterLast == true)
				{
					return false;
				}

                // Advance the counter repeatedly until its digits are pairwise distinct or the
                // counter runs out.
                bool found = false;
                while (!found)
                {
                    int i;
                    bool foundAny = false;
                    // Increment the rightmost digit below n - 1 and zero the digits to its right,
                    // as an odometer does.
                    for (i = k - 1; i >= 0; --i)
                    {
					    if (indices[i] < bounds[i])
					    {
                            indices[i]++;
                            for (int j = i + 1; j < k; ++j)
                            {
                                indices[j] = 0;
                            }
                            foundAny = true;
						    break;
					    }
				    }

                    // When every digit is at n - 1 the counter is exhausted.
                    if (!foundAny)
                    {
                        afterLast = true;
                        return false;
                    }

                    bool foundEqual = false;
                    // Compare every pair of digits; any match rejects this candidate, and the
                    // outer loop advances again.
                    for (int a = 0; a < k; ++a)
                    {
                        int va = indices[a];
                        for (int b = a + 1; b < k; ++b)
                        {
                            int vb = indices[b];
                            if (va == vb)
                            {
                                foundEqual = true;
                                break;
                            }
                        }
                        if (foundEqual)
                        {
                            break;
                        }
                    }

                    if (!foundEqual)
                    {
                        found = true;
                    }
                }

                return true;
            }

            public void Reset()
			{
				for (int i = 0; i < k; i++)
				{
					// Starting at 0, 1, ..., k - 1 gives the smallest distinct tuple first. n = 3,
					// k = 2 yields 01, 02, 10, 12, 20, 21; it skips 11, and stops once 22 fails
					// and nothing can advance.
					indices[i] = i;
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
