/*
 * Non-generic k-d tree that forwards every call to a KDTree<object>. It also holds the helper
 * types the generic tree uses: a growable binary max-heap, a point that owns a copied coordinate
 * array, and an axis-aligned hyper-rectangle. Points and rectangles copy their coordinates on
 * construction and on Clone, so the nearest-neighbour search can narrow rectangle bounds in place
 * without changing any stored key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Processing.DataStructures
{
    public class KDTree
    {
        private readonly KDTree<object> genericTree;

        public KDTree(int numDim)
        {
            genericTree = new KDTree<object>(numDim);
        }

        public void Insert(double[] key, object value)
        {
            genericTree.Insert(key, value);
        }

        public bool HasKey(double[] key)
        {
            return genericTree.HasKey(key);
        }

        public object Search(double[] key)
        { 
            return genericTree.Search(key);
        }

        public void Delete(double[] key)
        {
            genericTree.Delete(key);
        }

        public object Nearest(double[] key)
        {
            return genericTree.Nearest(key);
        }

        public object[] Nearest(double[] key, int numberOfNeighbours)
        {
            return genericTree.Nearest(key, numberOfNeighbours);
        }

        public object[] Range(double[] lowerBounds, double[] upperBounds)
        {
            return genericTree.Range(lowerBounds, upperBounds);
        }

        public override string ToString()
        {
            return genericTree.ToString();
        }

        #region KDTree helper types

        /// <summary>
        /// Max-heap of elements with double priorities, stored from index 1 in parallel arrays: the
        /// children of slot i are 2i and 2i+1, and its parent is i/2.
        /// </summary>
        internal sealed class PriorityQueue<V>
        {
            /// <summary>
            /// Written into slot 0 as a value above every real priority, which stops BubbleUp at
            /// the root without a bounds check.
            /// </summary>
            private readonly double maxPriority;

            //PriorityQueue forms complete, balanced binary tree
            //Index from 1 to capacity store values, index 0 not used
            private V[] data;
            private double[] value;

            //tracks number of elements in binary tree
            private int count;

            private int capacity;

            public PriorityQueue(int capacity, double maxPriority)
            {
                this.maxPriority = maxPriority;
                Init(capacity);
            }

            public void AddElement(V element, double priority)
            {
                //expand capacity
                if (count++ >= capacity)
                {
                    // count is raised before the test but compared by its old value, so the heap
                    // grows only when it was already full. The new capacity is the new count
                    // doubled; for example, a heap full at 3 grows to 8 on the fourth add.
                    ExpandCapacity();
                }
                //append to end of tree
                value[count] = priority;
                data[count] = element;
                BubbleUp(count);
            }

            public V Remove()
            {
                //returns element with the highest priority
                if (count == 0)
                {
                    return default(V);
                }
                // The root is taken out, the last element moves into the root, its old slot is
                // cleared, and BubbleDown restores heap order. An empty heap returns default(V).
                V removed = data[1],
                    movedKey = data[count];
                double morePriority = value[count];

                data[1] = movedKey;
                value[1] = morePriority;
                data[count] = default(V);
                value[count] = 0;
                count--;
                BubbleDown(1);
                return removed;
            }

            /// <summary>
            /// Reads slot 1 without checking count; NearestNeighborList.GetMaxPriority guards the
            /// empty case before calling the matching priority reader.
            /// </summary>
            public V Front()
            {
                //returns element with the highest priority without removing it
                return data[1];
            }

            public double GetMaxPriority()
            {
                return value[1];
            }

            public int Length()
            {
                return count;
            }

            private void Init(int size)
            {
                capacity = size;
                data = new V[capacity + 1];
                value = new double[capacity + 1];
                value[0] = maxPriority;
                data[0] = default(V);
            }
            //------------------------------- Private methods ---------------------------

            private void BubbleDown(int pos)
            {
                // The displaced element is held aside while larger children move up, then written
                // once into the final hole. child != count checks that a right child exists before
                // the two children are compared.
                V parentData = data[pos];
                double parentValue = value[pos];

                while (pos * 2 <= count)
                {
                    int child = pos * 2;
                    if (child != count && value[child] < value[child + 1])
                    {
                        child++;
                    }
                    if (parentValue < value[child])
                    {
                        value[pos] = value[child];
                        data[pos] = data[child];    // move child up
                        pos = child;
                    }
                    else
                    {
                        break;
                    }
                }
                value[pos] = parentValue;
                data[pos] = parentData;
            }

            private void BubbleUp(int pos)
            {
                V leafData = data[pos];
                double leafValue = value[pos];

                // Parents move down until one is at least as large, and the sentinel in slot 0
                // ends the loop at the root. Example: adding 8 to [5,3] at slot 3 moves 5 down
                // from slot 1, meets the sentinel and lands in slot 1.
                while (value[pos / 2] < leafValue)
                {
                    value[pos] = value[pos / 2];
                    data[pos] = data[pos / 2];
                    pos = pos / 2;
                }
                value[pos] = leafValue;
                data[pos] = leafData;
            }

            private void ExpandCapacity()
            {
                capacity = count * 2;
                V[] newData = new V[capacity + 1];
                double[] newValue = new double[capacity + 1];
                // Copies the old arrays in full, slot 0 included, into arrays sized to the new
                // capacity plus one.
                Array.Copy(data, 0, newData, 0, data.Length);
                Array.Copy(value, 0, newValue, 0, data.Length);
                data = newData;
                value = newValue;
            }
        }

        /// <summary>
        /// Point that owns a copy of its coordinates. The array reference is readonly, but its
        /// entries can still be changed, which the search uses to narrow rectangle bounds.
        /// </summary>
        internal sealed class HPoint
        {
            public readonly double[] Coord;

            public HPoint(int n)
            {
                Coord = new double[n];
            }

            public HPoint(double[] x)
            {
                Coord = new double[x.Length];
                for (int i = 0; i < x.Length; i++)
                {
                    Coord[i] = x[i];
                }
            }

            /// <summary>
            /// Squared Euclidean distance over x's coordinates, so y needs at least as many. The
            /// nearest-neighbour list is keyed on this squared value.
            /// </summary>
            public static double SqrDist(HPoint x, HPoint y)
            {
                double distSqd = 0.0;
                for (int i = 0; i < x.Coord.Length; i++)
                {
                    double diff = (x.Coord[i] - y.Coord[i]);
                    distSqd += (diff * diff);
                }
                return distSqd;
            }

            public static double EucDist(HPoint x, HPoint y)
            {
                return Math.Sqrt(HPoint.SqrDist(x, y));
            }

            public object Clone()
            {
                return new HPoint(Coord);
            }

            /// <summary>
            /// Exact floating-point equality on every coordinate, so keys that differ only by
            /// rounding count as distinct. p needs at least as many coordinates as this point.
            /// </summary>
            public bool Equals(HPoint p)
            {
                for (int i = 0; i < Coord.Length; i++)
                {
                    if (Coord[i] != p.Coord[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public override string ToString()
            {
                return string.Join(" ", Coord);
            }
        }

        internal sealed class HRect
        {
            public readonly HPoint Max;
            public readonly HPoint Min;

            /// <summary>
            /// Both corners are cloned, so each rectangle owns its bounds, and narrowing one leaves
            /// the points it was built from unchanged.
            /// </summary>
            private HRect(HPoint vmin, HPoint vmax)
            {
                Min = (HPoint) vmin.Clone();
                Max = (HPoint) vmax.Clone();
            }

            /// <summary>
            /// Bounds of minus and plus infinity on every axis give a root cell that contains every
            /// point.
            /// </summary>
            public static HRect InfiniteHRect(int d)
            {
                HPoint vmin = new HPoint(d), vmax = new HPoint(d);
                for (int i = 0; i < d; ++i)
                {
                    vmin.Coord[i] = double.NegativeInfinity;
                    vmax.Coord[i] = double.PositiveInfinity;
                }
                return new HRect(vmin, vmax);
            }

            public object Clone()
            {
                return new HRect(Min, Max);
            }

            /// <summary>
            /// Clamps each coordinate of t into [Min, Max], which gives the rectangle's closest
            /// point to t, or t itself when t is inside. Example: Min (0,0), Max (2,2) and t (3,1)
            /// give (2,1).
            /// </summary>
            public HPoint Closest(HPoint t)
            {
                HPoint p = new HPoint(t.Coord.Length);
                for (int i = 0; i < t.Coord.Length; ++i)
                {
                    if (t.Coord[i] <= Min.Coord[i])
                    {
                        p.Coord[i] = Min.Coord[i];
                    }
                    else if (t.Coord[i] >= Max.Coord[i])
                    {
                        p.Coord[i] = Max.Coord[i];
                    }
                    else
                    {
                        p.Coord[i] = t.Coord[i];
                    }
                }
                return p;
            }

            public override string ToString()
            {
                return Min + "\n" +
                       Max + "\n";
            }
        }

        #endregion
    }
}
