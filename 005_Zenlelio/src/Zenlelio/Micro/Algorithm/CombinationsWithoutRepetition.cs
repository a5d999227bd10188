/*
 * Enumerates every k-element subset of an array in lexicographic order of strictly increasing
 * index tuples. The outer class validates k and computes Count as the binomial coefficient. Each
 * enumerator keeps its own index state, starting at 0, 1, ..., k - 1 after Reset and stepping with
 * MoveNext until the last tuple. Current copies the selected elements into a new array on each
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class CombinationsWithoutRepetition<T> : IEnumerable<T[]>
    {
        private T[] elements;
        private int n;
        private int k;

        public CombinationsWithoutRepetition(T[] elements, int k)
        {
            if (k < 0)
            {
                throw new ArithmeticException("CombinationsWithoutRepetition require that n and k are not negative");
            }

			this.elements = elements;
			this.n = elements.Length;
            this.k = k;
        }

        public long Count
        {
            get
            {
                return Combinatorics.NumberOfCombinationsWithoutRepetition(n, k);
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
				n = elements.Length;
				this.k = k;
				// With more slots than elements no subset exists, so nothing is yielded; k = 0
				// yields one empty array.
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

				// The first call only exposes the starting tuple built by Reset, without advancing
				// it.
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
				// Scan from the right for the first slot not yet at its cap; -1 means the tuple
				// was the final one, n - k through n - 1.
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
					// Refilling later slots with consecutive values restores strict increase: n =
					// 4, k = 2 runs 01, 02, 03, 12, 13, 23.
					indices[j] = indices[j - 1] + 1;
				}

				return true;
			}

			public void Reset()
			{
				for (int i = 0; i < k; i++)
				{
					indices[i] = i;
					// Slot i can hold at most n - (k - i), so that the k - i - 1 slots after it
					// still have room for strictly larger indices; for n = 4, k = 2 the caps are 2
					// and 3.
					bounds[i] = n - (k - i);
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
