/*
 * Enumerates every way to split a sequence into unordered nonempty blocks, as restricted growth
 * strings. Entry i is the block of element i, element 0 is always in block 0, and each entry is at
 * most one more than the largest entry before it. PartitionEnumerator counts the elements once and
 * then steps the string, while IndicesToArray turns one string back into arrays of elements.
 * IndicesToArray enumerates the sequence again, so the sequence must yield the same items in the
 * same order each time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Zenlelio.Micro.Algorithm
{
    public class Partition<T> : IEnumerable<int[]>
    {
        private IEnumerable<T> elements;

        public Partition(IEnumerable<T> elements)
        {
            this.elements = elements;
        }

        public IEnumerable<T> Elements
        {
            get
            {
                return elements;
            }
        }

        public IEnumerator<int[]> GetEnumerator()
        {
            return new PartitionEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new PartitionEnumerator(this);
        }

        /// <summary>
        /// Sizes one array per block from the largest index and the per-block counts, then deals
        /// the elements out in sequence order; indices 0, 1, 0, 1 over A, B, C, D give {A, C} and
        /// {B, D}.
        /// </summary>
        public T[][] IndicesToArray(int[] indices)
        {
            int s = 0;
            int m = 0;
            foreach (int v in indices)
            {
                s++;
                m = Math.Max(m, v);
            }

            int[] partitions = new int[m + 1];
            foreach (int v in indices)
            {
                partitions[v]++;
            }

            T[][] result = new T[m + 1][];
            for (int v = 0; v <= m; v++)
            {
                result[v] = new T[partitions[v]];
            }

            // lastIndex[k] is the next free slot in block k.
            int[] lastIndex = new int[m + 1];
            int i = 0;
            foreach (T c in elements)
            {
                int k = indices[i];
                result[k][lastIndex[k]++] = c;
                i++;
            }

            return result;
        }

        /// <summary>
        /// Prints each of the 15 partitions of A, B, C, D, first as its index string and then as
        /// its blocks.
        /// </summary>
        public static void Test()
        {
            Console.WriteLine("*** Test Partition ***");
            Console.WriteLine();

            List<char> cl = new List<char>() { 'A', 'B', 'C', 'D' };
            Partition<char> p = new Partition<char>(cl);
            foreach (var ivs in p)
            {
                var cas = p.IndicesToArray(ivs);

                Console.WriteLine(string.Join(", ", ivs));

                List<string> strs = new List<string>();
                foreach (var ca in cas)
                {
                    strs.Add(new string(ca));
                }
                Console.WriteLine(string.Join(", ", strs));

                Console.WriteLine();
            }           
        }

        public sealed class PartitionEnumerator : IEnumerator<int[]>
        {
            private int n;
            /// <summary>
            /// K is the current restricted growth string; M[i] is the largest value among K[0]
            /// through K[i].
            /// </summary>
            private int[] K;
            private int[] M;
            private bool start;
            private bool end;

            public PartitionEnumerator(Partition<T> partition)
            {
                this.n = partition.elements.Count();
                this.K = new int[n];
                this.M = new int[n];
                for (int i = 0; i < n; i++)
                { 
                    K[i] = 0;
                    M[i] = 0;
                }
            }

            public int[] Current
            {
                get 
                {
                    if (!start || end)
                    {
                        // Reading before the first MoveNext or after the end throws.
                        throw new Exception();
                    }
                    // Returns a copy, so callers can keep it while enumeration continues.
                    return K.ToArray();
                }
            }

            public void Dispose()
            {
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // The first call yields the all-zero string, which is one block holding
                // everything.
                if (!start)
                {
                    start = true;
                    return true;
                }

                if (end)
                {
                    return false;
                }

                int i;
                // Find the rightmost element after the first that can move to a later block; it
                // may go up to one past the largest block used before it.
                for (i = n - 1; i > 0; i--)
                {
                    if (K[i] <= M[i - 1])
                    {
                        break;
                    }
                }

                if (i > 0)
                {
                    // Move element i up one block, then put every later element back in block 0
                    // and carry the running maximum to them; this gives the next string. Three
                    // elements give 000, 001, 010, 011, 012.
                    K[i]++;
                    M[i] = Math.Max(M[i], K[i]);
                    int j = i + 1;
                    while (j < n)
                    {
                        K[j] = 0;
                        M[j] = M[i];
                        j++;
                    }
                    return true;
                }
                else
                {
                    // No element can move once the string is 0, 1, ..., n - 1; with zero or one
                    // element this happens on the second call.
                    end = true;
                    return false;
                }
            }

            public void Reset()
            {
                for (int i = 0; i < n; i++)
                {
                    K[i] = 0;
                    M[i] = 0;
                }
                start = false;
                end = false;
            }
        }
    }
}
