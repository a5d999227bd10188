/*
 * Generic k-d tree that maps fixed-length double keys to values and supports insert, exact lookup,
 * flag-only deletion, k-nearest-neighbour queries and axis-aligned range queries. Public methods
 * check the key length and pass the work to static recursive routines on the node class, which
 * split on coordinate lev modulo the dimension count at each depth. The nearest-neighbour search
 * keeps its best candidates in a bounded max-heap and prunes subtrees by hyper-rectangle. The
 * point, rectangle and heap types come from the non-generic KDTree class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Processing.DataStructures
{
    public class KDTree<T>
    {
        private readonly int numDim;
        private KDNode root;
        /// <summary>
        /// Count of live keys: Insert adds one, Delete removes one, and Nearest caps the requested
        /// neighbour count at this value.
        /// </summary>
        private int nNodes;

        public KDTree(int numDim)
        {
            this.numDim = numDim;
            root = null;
        }

        public void Insert(double[] key, T value)
        {
            if (key.Length != numDim) throw new Exception("Key size mismatch");
            // Insert returns the subtree root, which is new only when the tree was empty. A
            // duplicate live key throws before the count is raised.
            root = KDNode.Insert(new KDTree.HPoint(key), value, root, 0, numDim);
            nNodes++;
        }

        public bool HasKey(double[] key)
        {
            if (key.Length != numDim) throw new Exception("Key size mismatch");
            return KDNode.Search(new KDTree.HPoint(key), root, numDim) != null;
        }

        public T Search(double[] key)
        {
            if (key.Length != numDim) throw new Exception("Key size mismatch");
            KDNode ret = KDNode.Search(new KDTree.HPoint(key), root, numDim);
            // A missing key gives default(T), which looks the same as a stored default value;
            // HasKey tells the two apart.
            return ret != null ? ret.V : default(T);
        }

        public void Delete(double[] key)
        {
            if (key.Length != numDim) throw new Exception("Key size mismatch");

            KDNode foundNode = KDNode.Search(new KDTree.HPoint(key), root, numDim);
            if (foundNode == null) throw new Exception("Key not found");
            // Deletion only flags the node, so the tree shape and other keys' paths stay the same.
            // Inserting the same key again clears the flag and replaces the value.
            foundNode.Deleted = true;
            nNodes--;
        }

        public T Nearest(double[] key)
        {
            T[] nearest = Nearest(key, 1);
            return nearest.Length > 0 ? nearest[0] : default(T);
        }

        public T[] Nearest(double[] key, int numberOfNeighbours)
        {
            if (numberOfNeighbours < 0) numberOfNeighbours = 0;
            // A request for more neighbours than there are live keys is trimmed, and a negative
            // count becomes 0.
            if (numberOfNeighbours > nNodes) numberOfNeighbours = nNodes;
            if (key.Length != numDim) throw new Exception("Key size mismatch");

            T[] ret = new T[numberOfNeighbours];
            NearestNeighborList nnl
              = new NearestNeighborList(numberOfNeighbours);
            // initial call is with infinite hyper-rectangle and max distance
            KDTree.HRect hr = KDTree.HRect.InfiniteHRect(key.Length);
            double max_dist_sqd = Double.MaxValue;
            KDTree.HPoint keyp = new KDTree.HPoint(key);
            KDNode.Neighbour(root, keyp, hr, max_dist_sqd, 0, numDim, nnl);
            // The list is a max-heap on squared distance, so each removal gives the farthest
            // remaining candidate, and filling from the back leaves ret nearest-first. Example:
            // squared distances 1, 4 and 9 with k = 3 come out 9, 4, 1 and land in ret[2], ret[1],
            // ret[0].
            for (int i = 0; i < numberOfNeighbours; ++i)
            {
                KDNode node = nnl.RemoveHighest();
                ret[numberOfNeighbours - i - 1] = node.V;
            }
            return ret;
        }

        public T[] Range(double[] lowerBounds, double[] upperBounds)
        {
            // Both bounds are inclusive, and results come in the order RSearch visits the nodes,
            // not sorted by distance.
            if (lowerBounds.Length != upperBounds.Length) throw new ArgumentException("Key size mismatch");
            if (lowerBounds.Length != numDim) throw new Exception("Key size mismatch");

            List<KDNode> nodeList = new List<KDNode>();
            KDNode.RSearch(new KDTree.HPoint(lowerBounds), new KDTree.HPoint(upperBounds), root, 0, numDim, nodeList);
            T[] ret = new T[nodeList.Count];
            for (int i = 0; i < nodeList.Count; i++)
            {
                KDNode node = nodeList[i];
                ret[i] = node.V;
            }
            return ret;
        }

        public override string ToString()
        {
            // An empty tree prints as an empty string. Otherwise there is one line per node,
            // indented by depth, with L and R marking children and * marking deleted nodes.
            return root != null ? root.ToString(0) : string.Empty;
        }
        #region Nested type: KDNode

        /// <summary>
        /// Node holding its own key point, the value, two children and a deletion flag. The tree
        /// can set the flag, but only this class can read it.
        /// </summary>
        private sealed class KDNode
        {
            private readonly KDTree.HPoint k;
            private KDNode left;
            private KDNode right;

            #region Accessors

            public T V { get; private set; }
            public bool Deleted { private get; set; }
            #endregion

            #region Constructor

            private KDNode(KDTree.HPoint key, T val)
            {
                k = key;
                V = val;
                left = null;
                right = null;
                Deleted = false;
            }

            #endregion

            #region Static methods

            //-------------------------------------------------------------------------------
            // Insert -- Inserts a point into a KD-tree at the node below point t
            // by comparing key with t's key.  Increments lev as it recurses,
            // using it modulo K to determine which discriminator to use.
            // On a match, if t has been "deleted" then "undelete" it, otherwise
            // throw an exception.
            //-------------------------------------------------------------------------------

            public static KDNode Insert(KDTree.HPoint key, T val, KDNode t, int lev, int K)
            {
                if (t == null)
                {
                    t = new KDNode(key, val);
                }
                else if (key.Equals(t.k))
                {
                    if (t.Deleted)
                    {
                        t.Deleted = false;
                        t.V = val;
                    }
                    else
                    {
                        throw new Exception("Key already in tree");
                    }
                }
                else if (key.Coord[lev] > t.k.Coord[lev])
                {
                    // Only a strictly greater coordinate goes right and ties go left; Search and
                    // RSearch follow the same rule, so equal coordinates are found on the left.
                    t.right = Insert(key, val, t.right, (lev + 1) % K, K);
                }
                else
                {
                    t.left = Insert(key, val, t.left, (lev + 1) % K, K);
                }
                return t;
            }

            //-------------------------------------------------------------------------------
            // Search -- Search for key in the node below point t by comparing key 
            // with t's key.  Increments lev (used to select one of the k coordinates 
            // as a discriminator) as it recurses.  On a match, if t has been "deleted" 
            // then return NULL, otherwise return a pointer to the point.  If the search 
            // fails, return NULL.
            //-------------------------------------------------------------------------------

            public static KDNode Search(KDTree.HPoint key, KDNode t, int K)
            {
                // The discriminator starts at 0 at the root and cycles through 0..K-1 in step with
                // Insert, so the walk follows the path insertion took. A deleted match is passed
                // over and the walk goes on toward null.
                int lev = 0;
                while (t != null)
                {
                    if (!t.Deleted && key.Equals(t.k))
                    {
                        return t;
                    }
                    t = key.Coord[lev] > t.k.Coord[lev] ? t.right : t.left;
                    lev = (lev + 1) % K;
                }
                return null;
            }

            //-------------------------------------------------------------------------------
            // RSearch -- Range Search.
            // Find all points within the hyper-rectangle defined by lowk and uppk.
            // If point t is within hyper-rectangle, we add it to list v.  Clearly, 
            // we may need to search both subtrees of t, then.
            //-------------------------------------------------------------------------------

            public static void RSearch(KDTree.HPoint lowk, KDTree.HPoint uppk,
                                       KDNode t, int lev, int K, List<KDNode> v)
            {
                if (t == null) return;
                // The left subtree holds coordinates up to the pivot's, so it can hold matches
                // only when the lower bound does not exceed the pivot. The right subtree holds
                // strictly greater coordinates, which is why the upper-bound test below is strict.
                if (lowk.Coord[lev] <= t.k.Coord[lev])
                {
                    RSearch(lowk, uppk, t.left, (lev + 1) % K, K, v);
                }
                // whether this KDNode is within the rectangle 
                int i = 0;
                // The loop stops at the first coordinate outside [low, upp], so i reaches K only
                // when every coordinate is inside.
                while (i < K && lowk.Coord[i] <= t.k.Coord[i] &&
                       uppk.Coord[i] >= t.k.Coord[i])
                {
                    i++;
                }
                if (i == K && !t.Deleted)
                {
                    v.Add(t);
                }
                if (uppk.Coord[lev] > t.k.Coord[lev])
                {
                    RSearch(lowk, uppk, t.right, (lev + 1) % K, K, v);
                }
            }

            //-------------------------------------------------------------------------------
            // Neighbor Search
            // Nearest Neighbor search
            // This routine initializes with kd=KD-tree node to start search,
            // hr = an infinite hyper-rectangle, and max_dist_sqd = infinity.
            // kd nodes not in the defined hyper-rectangle and all sub-trees 
            // with roots of these nodes, need not be touched.
            //-------------------------------------------------------------------------------

            public static void Neighbour(KDNode kd, KDTree.HPoint target, KDTree.HRect hr,
                                         double max_dist_sqd, int lev, int K,
                                         NearestNeighborList nnl)
            {

                if (kd == null)
                {
                    return;
                }

                // Callers pass lev starting at 0 and add 1 for each level, so this splitting axis
                // matches the cycle Insert used.
                int s = lev % K;
                KDTree.HPoint pivot = kd.k;
                double pivot_to_target = KDTree.HPoint.SqrDist(pivot, target);

                // Cut hyperrect at pivot
                KDTree.HRect hr_left = hr;
                // The two halves split the current cell at the pivot's coordinate s: the left half
                // ends there and the right half starts there.
                KDTree.HRect hr_right = (KDTree.HRect)hr.Clone();
                hr_left.Max.Coord[s] = pivot.Coord[s];
                hr_right.Min.Coord[s] = pivot.Coord[s];

                // A target lying exactly on the splitting plane counts as right, so the right
                // child is searched first.
                bool target_in_left = target.Coord[s] < pivot.Coord[s];
                KDNode nearer_kd;
                KDTree.HRect nearer_hr;
                KDNode further_kd;
                KDTree.HRect further_hr;
                if (target_in_left)
                {
                    nearer_kd = kd.left;
                    nearer_hr = hr_left;
                    further_kd = kd.right;
                    further_hr = hr_right;
                }
                else
                {
                    nearer_kd = kd.right;
                    nearer_hr = hr_right;
                    further_kd = kd.left;
                    further_hr = hr_left;
                }
                // search nearer KDNode, further KDNode respectively
                Neighbour(nearer_kd, target, nearer_hr, max_dist_sqd, lev + 1, K, nnl);
                // Once the list is full, its largest squared distance becomes the pruning radius.
                // Until then the radius stays unbounded, so every node can be a candidate.
                double currentMaxdist = nnl.IsCapacityReached() ? nnl.GetMaxPriority() : double.MaxValue;
                max_dist_sqd = Math.Min(max_dist_sqd, currentMaxdist);

                KDTree.HPoint closestTarget = further_hr.Closest(target);
                // The further cell is visited only if its nearest point to the target is within
                // the current radius. Example: a further cell starting at x = 5, a target at x = 2
                // and a squared radius of 4 give distance 3, which is not under 2, so the whole
                // subtree is skipped.
                if (KDTree.HPoint.EucDist(closestTarget, target) < Math.Sqrt(max_dist_sqd))
                {
                    // The pivot lies on the boundary of the further cell, so it is tested only
                    // when that cell is in range. A deleted pivot is not added, and the radius is
                    // then recomputed from the list alone.
                    if (pivot_to_target < currentMaxdist)
                    {
                        currentMaxdist = pivot_to_target;
                        if (!kd.Deleted)
                        {
                            nnl.Insert(kd, currentMaxdist);
                        }
                        max_dist_sqd = nnl.IsCapacityReached() ? nnl.GetMaxPriority() : double.MaxValue;
                    }
                    Neighbour(further_kd, target, further_hr, max_dist_sqd, lev + 1, K, nnl);
                }
            }
            #endregion

            public string ToString(int depth)
            {
                string s = (k + "  " + V + (Deleted ? "*" : string.Empty));
                if (left != null) s += "\n" + Pad(depth) + "L " + left.ToString(depth + 1);
                if (right != null) s += "\n" + Pad(depth) + "R " + right.ToString(depth + 1);
                return s;
            }

            private static string Pad(int n)
            {
                string s = string.Empty;
                for (int i = 0; i < n; ++i) s += " ";
                return s;
            }
        }

        #endregion

        #region Nested type: NearestNeighborList

        /// <summary>
        /// Bounded set of best candidates: a max-heap keyed by squared distance that holds at most
        /// capacity nodes, so its top is the worst neighbour kept so far.
        /// </summary>
        private sealed class NearestNeighborList
        {
            private readonly int capacity;
            private readonly KDTree.PriorityQueue<KDNode> priorityQueue;

            public NearestNeighborList(int capacity)
            {
                this.capacity = capacity;
                priorityQueue = new KDTree.PriorityQueue<KDNode>(capacity, Double.PositiveInfinity);
            }

            public double GetMaxPriority()
            {
                // An empty list reports infinity, so nothing is pruned before the first candidate
                // exists.
                if (priorityQueue.Length() == 0)
                {
                    return double.PositiveInfinity;
                }
                else
                {
                    return priorityQueue.GetMaxPriority();
                }
            }

            public bool Insert(KDNode theObject, double priority)
            {
                if (priorityQueue.Length() < capacity)
                {
                    priorityQueue.AddElement(theObject, priority);
                    return true;
                }
                // When the list is full, a farther candidate is rejected. Otherwise the current
                // farthest is dropped first, so the size never exceeds capacity. A candidate
                // exactly at the current maximum replaces it.
                if (priority > priorityQueue.GetMaxPriority())
                {
                    return false;
                }
                else
                {
                    priorityQueue.Remove();
                    priorityQueue.AddElement(theObject, priority);
                    return true;
                }
            }

            public bool IsCapacityReached()
            {
                return priorityQueue.Length() >= capacity;
            }

            public KDNode GetHighest()
            {
                return priorityQueue.Front();
            }

            public bool IsEmpty()
            {
                return priorityQueue.Length() == 0;
            }

            public int GetSize()
            {
                return priorityQueue.Length();
            }

            public KDNode RemoveHighest()
            {
                return priorityQueue.Remove();
            }
        }

        #endregion
    }
}
