/*
 * Enumerates the Cartesian product of several arrays, taking one element from each, as a
 * mixed-radix counter whose last position changes fastest. The constructor rejects an empty list
 * of sets and any empty set. The enumerator relies on that check and does not repeat it. Count
 * multiplies the set lengths, and each Current read builds a new tuple array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class CrossProduct<T> : IEnumerable<T[]>
    {
		private T[][] sets;
		private int[] ns;
		private int k;

		/// <summary>
		/// Only the outer array and the set lengths are checked. The enumerator reads the sets
		/// through the same reference, so later edits to them show up in its output.
		/// </summary>
		public CrossProduct(T[][] sets)
		{
			if (sets.Length == 0)
			{
				throw new ArithmeticException("CrossProduct requires at least one set");
			}
			
			this.sets = sets;

		    this.k = sets.Length;
			this.ns = new int[k];
			for (int i = 0; i < k; i++)
			{
				int l = sets[i].Length;
				if (l == 0) 
				{
					throw new ArithmeticException("CrossProduct requires at least one element per set");
				}
				ns[i] = l;
			}
		}

        public long Count
        {
            get
            {
                return Combinatorics.MagnitudeOfCrossProduct(this.sets);
            }
        }

        public IEnumerator<T[]> GetEnumerator()
        {
            return new Enumerator(sets);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public sealed class Enumerator : IEnumerator<T[]>
		{
			private T[][] sets;
			private int[] ns;
			private int k;
			private int[] indices;
			/// <summary>
			/// bounds[i] is the last valid index in set i, as set by Reset.
			/// </summary>
			private int[] bounds;
			private bool beforeFirst;
			private bool afterLast;

			public Enumerator(T[][] sets)
			{
				this.sets = sets;
				k = sets.Length;
				ns = new int[k];
				for (int i = 0; i < k; i++)
				{
					ns[i] = sets[i].Length;
				}
				indices = new int[k];
				bounds = new int[k];
				Reset();
			}
			
			public T[] Current
			{
				get
				{
					if (beforeFirst == true || afterLast == true) 
					{
						return null;
					} 
					else
					{
						T[] result = new T[k];
						for (int i = 0; i < k; i++)
						{
							int index = indices[i];
							result[i] = sets[i][index];
						}
						return result;
					}
				}
			}
			
			object IEnumerator.Current
			{
				get
				{
					if (beforeFirst == true || afterLast == true) 
					{
						return null;
					} 
					else
					{
						object[] result = new object[k];
						for (int i = 0; i < k; i++) 
						{
							int index = indices[i];
							result[i] = sets[i][index];
						}
						return result;
					}
				}
			}
			
			public bool MoveNext()
			{
				// The first call exposes the all-zero tuple built by Reset, without advancing it.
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
				// Find the rightmost position that can still advance; if none is left, every
				// position sits at its last index.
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
					// Positions to the right restart at zero, so sets {a, b} and {x, y, z} give
					// ax, ay, az, bx, by, bz.
					indices[j] = 0;
				}

				return true;
			}
			
			public void Reset()
			{
				for (int i = 0; i < k; i++)
				{
					indices[i] = 0;
					bounds[i] = ns[i] - 1;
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
