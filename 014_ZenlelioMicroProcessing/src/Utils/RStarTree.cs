/*
 * Stores values with their bounding rectangles in an R*-tree. Leaf nodes (level 0) hold the
 * values, inner nodes hold child nodes, and every entry carries a rectangle that covers everything
 * beneath it. Insertion descends from the root to pick the child that needs the least overlap
 * increase or enlargement, adds the entry there, and then walks back up. On that way up, a full
 * node first has its farthest entries reinserted, once per level, and is split otherwise. Deletion
 * matches the exact rectangle and reference, then condenses the path by detaching under-filled
 * nodes and reinserting their entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Processing.Utils
{
    // this implementation is threadunsafe

    internal class RStarTree<tType> where tType : class
    {
        #region Constants

        /// <summary>
        /// Fraction of branchFactor that sets the smallest group a split may produce; with the
        /// default 32 this is floor(12.8) = 12.
        /// </summary>
        private const double SPLITFACTOR = 40.0 / 100.0;
        /// <summary>
        /// Serves both as the default branch factor and as the cap on how many children get the
        /// costly overlap test when choosing among leaves.
        /// </summary>
        private const Int32 NEARMINIMUMOVERLAPFACTOR = 32;
        /// <summary>
        /// Fraction of branchFactor removed and reinserted on a first overflow; with 32 that is
        /// floor(9.6) = 9 entries.
        /// </summary>
        private const double REINSERTFACTOR = 30.0 / 100.0;
        /// <summary>
        /// Tolerance for treating an enlargement or overlap area as zero; equal to the
        /// double-precision machine epsilon.
        /// </summary>
        private const double EPSILON = 2.220446049250313e-16;

        #endregion

        #region Private members

        /// <summary>
        /// A node that reaches exactly this many entries counts as overflowing and is reinserted or
        /// split, so nodes hold at most branchFactor - 1 entries between operations.
        /// </summary>
        private readonly Int32 branchFactor;
        /// <summary>
        /// Fraction of branchFactor below which CondenseTree detaches a node after a deletion; 32 ×
        /// 0.7 gives a minimum of 22.
        /// </summary>
        private readonly double fillFactor;
        /// <summary>
        /// Replaced when the root splits, or when CondenseTree collapses a root left with a single
        /// child.
        /// </summary>
        private Node rootNode;

        #endregion

        #region Default constructor

        /// <summary>
        /// Defaults to a branch factor of 32 and a fill factor of 0.7.
        /// </summary>
        public RStarTree()
            : this(NEARMINIMUMOVERLAPFACTOR, 70.0 / 100.0)
        {
            // A new Node has Level 0, so the tree starts as a single empty leaf.
            rootNode = new Node();
        }

        public RStarTree(Int32 branchFactor, double fillFactor)
        {
            this.branchFactor = branchFactor;
            this.fillFactor = fillFactor;
            rootNode = new Node();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Nothing checks for duplicates, so the same value may be stored under several rectangles,
        /// or twice under one.
        /// </summary>
        public void InsertData(Rect r, tType value)
        {
            Node node = GetRootNode();
            // Holds one flag per level below the root; the root always splits instead of
            // reinserting, so its own level is never used as an index.
            var overflowArray = new BitArray(node.Level, false);
            InsertData(new StoredObject { Id = value, Mbr = r }, 0, overflowArray);
        }

        public IList<tType> RangeQuery(Rect range)
        {
            // Stays null unless something matches: the method returns null rather than an empty
            // list when no rectangle intersects range.
            List<tType> result = null;
            RangeQuery(range, GetRootNode(), ref result);
            return result;
        }

        /// <summary>
        /// Removes only the entry whose value is the same reference as item and whose rectangle
        /// equals r exactly; the same value stored under another rectangle is left alone.
        /// </summary>
        public void DeleteData(Rect r, tType item)
        {
            var path = new Stack<Node>();
            // The recursive search keeps only the nodes on the path it is following; after a
            // successful removal, the leaf that lost the entry is on top.
            DeleteData(r, item, path, GetRootNode());
            if (path.Count != 0)
            {
                Node n = path.Pop();

                // CondenseTree fills this with under-filled nodes it detached; each of their
                // entries goes back in at the node's own level, so subtrees return as whole
                // branches.
                var needReinsertion = new Stack<Node>();
                CondenseTree(n, path, needReinsertion);
                while (needReinsertion.Count != 0)
                {
                    Node m = needReinsertion.Pop();

                    for (Int32 i = 0; i < m.NumberOfChildren; ++i)
                    {
                        // Each reinsertion starts with no levels marked, so it may reinsert once
                        // more before it has to split.
                        var overflow = new BitArray(rootNode.Level, false);
                        InsertData(m.GetObjectNo(i), m.Level, overflow);
                    }
                }
            }
        }

        #endregion

        #region Private helpers

        private Node GetRootNode()
        {
            return rootNode;
        }

        private void SetRootNode(Node node)
        {
            rootNode = node;
        }

        private void CondenseTree(Node node, Stack<Node> path, Stack<Node> needReinsertion)
        {
            // Minimum fill; with the defaults, floor(32 × 0.7) = 22. A node with fewer entries is
            // detached from its parent.
            var count = (Int32)Math.Floor(branchFactor * fillFactor);

            if (path.Count == 0)
            {
                // An inner root left with one child is replaced by that child, which lowers the
                // tree by one level.
                if (!node.IsLeaf && node.NumberOfChildren == 1)
                {
                    SetRootNode(node.GetObjectNo(0).SubNode);
                }
            }
            else
            {
                Node parent = path.Pop();

                Int32 i;
                // Finds node's entry in the parent by reference; the loop body is empty because
                // the condition does the search.
                for (i = 0; i < parent.NumberOfChildren && !ReferenceEquals(parent.GetObjectNo(i).SubNode, node); ++i) { }

                if (node.NumberOfChildren < count)
                {
                    // The removal swaps the parent's last entry into slot i, so entry order is not
                    // kept.
                    parent.DeleteObjectNo(i);
                    needReinsertion.Push(node);
                }
                else
                {
                    // A node that stays gets its current rectangle copied into its parent entry.
                    parent.GetObjectNo(i).Mbr = node.Mbr;
                }

                // When Touches holds for the two rectangles, the parent's rectangle is recomputed
                // as the union of its remaining entries.
                if (parent.Mbr.Touches(node.Mbr))
                {
                    AdjustNode(parent);
                }

                CondenseTree(parent, path, needReinsertion);
            }
        }

        /// <summary>
        /// Depth-first search that returns true once the item is removed. A subtree is searched
        /// only when its entry rectangle Contains r.
        /// </summary>
        private bool DeleteData(Rect r, tType item, Stack<Node> path, Node node)
        {
            path.Push(node);

            Boolean found = false;
            if (node.IsLeaf)
            {
                for (Int32 i = 0; i < node.NumberOfChildren; ++i)
                {
                    // A match needs reference equality on the value and exact equality of the
                    // rectangle.
                    if (ReferenceEquals(node.GetObjectNo(i).Id, item) && r == node.GetObjectNo(i).Mbr)
                    {
                        Rect mbr = node.GetObjectNo(i).Mbr;
                        node.DeleteObjectNo(i);

                        // The child-count check keeps AdjustNode from reading entry 0 of a leaf
                        // that is now empty.
                        if (node.Mbr.Touches(mbr) && node.NumberOfChildren > 0)
                        {
                            AdjustNode(node);
                        }
                        return true;
                    }
                }
            }
            else
            {
                for (Int32 i = 0; i < node.NumberOfChildren; ++i)
                {
                    if (node.GetObjectNo(i).Mbr.Contains(r))
                    {
                        found = DeleteData(r, item, path, node.GetObjectNo(i).SubNode);
                        if (found)
                        {
                            return true;
                        }
                    }
                }
            }

            path.Pop();
            return false;
        }

        /// <summary>
        /// result is passed by ref so that every recursive call shares the list created on the
        /// first hit.
        /// </summary>
        private void RangeQuery(Rect range, Node node, ref List<tType> result)
        {
            for (Int32 i = 0; i < node.NumberOfChildren; ++i)
            {
                if (node.GetObjectNo(i).Mbr.IntersectsInclusiveWith(range))
                {
                    if (node.IsLeaf)
                    {
                        if (result == null)
                        {
                            result = new List<tType>();
                        }

                        result.Add(node.GetObjectNo(i).Id);
                    }
                    else
                    {
                        RangeQuery(range, node.GetObjectNo(i).SubNode, ref result);
                    }
                }
            }
        }

        /// <summary>
        /// Adds item as an entry of a node at desiredLevel: 0 for values, higher for subtrees being
        /// reinserted. index records each visited node's position in its parent, with 0 as a
        /// placeholder for the root.
        /// </summary>
        private void InsertData(StoredObject item, Int32 desiredLevel, BitArray overflowArray)
        {
            var path = new Stack<Node>();
            var index = new Stack<Int32>();

            Node node = GetRootNode();
            path.Push(node);
            index.Push(0);

            //ChooseSubTree
            Int32 position = 0;
            while (node.Level > desiredLevel)
            {
                position = 0;
                double minimumOverlapArea = Double.MaxValue;
                double minimumEnlargedArea = Double.MaxValue;

                // When the children are leaves, the choice minimises overlap increase; at higher
                // levels it minimises area enlargement.
                if (node.Level == 1)
                {
                    Int32 insertNum;
                    var entries = new List<EntryValue>();
                    for (Int32 i = 0; i < node.NumberOfChildren; ++i)
                    {
                        var entry = new EntryValue { Object = node.GetObjectNo(i) };
                        entry.Value = node.GetObjectNo(i).Mbr.EnlargedArea(item.Mbr);
                        entries.Add(entry);

                        if (entry.Value < minimumEnlargedArea)
                        {
                            minimumEnlargedArea = entry.Value;
                            position = i;
                        }
                    }

                    // If some child needs no enlargement (within EPSILON), the first such child is
                    // kept and the overlap test is skipped.
                    if (minimumEnlargedArea < -EPSILON || minimumEnlargedArea > EPSILON)
                    {
                        minimumEnlargedArea = Double.MaxValue;

                        // With more than 32 children, only the 32 with the least enlargement are
                        // tried; otherwise all children are tried in stored, unsorted order.
                        if (node.NumberOfChildren > NEARMINIMUMOVERLAPFACTOR)
                        {
                            entries.Sort();
                            insertNum = NEARMINIMUMOVERLAPFACTOR;
                        }
                        else
                        {
                            insertNum = node.NumberOfChildren;
                        }

                        Double minOverlapValue = Double.MaxValue;
                        Int32 pos2 = 0;
                        for (Int32 i = 0; i < insertNum; ++i)
                        {
                            Rect rect = entries[i].Object.Mbr;
                            Rect enlargedRect = rect.Enlarge(item.Mbr);

                            double difference = 0;
                            for (Int32 j = 0; j < node.NumberOfChildren; ++j)
                            {
                                if (!ReferenceEquals(node.GetObjectNo(j), entries[i].Object))
                                {
                                    double overlap = enlargedRect.OverlappedArea(node.GetObjectNo(j).Mbr);
                                    if (overlap < -EPSILON || overlap > EPSILON)
                                    {
                                        // Adds how much each overlapping sibling's overlap grows;
                                        // for example, an overlap rising from 2 to 5 adds 3.
                                        difference += overlap - rect.OverlappedArea(node.GetObjectNo(j).Mbr);
                                    }
                                }
                                else
                                {
                                    // Records where the candidate sits in the node, since after
                                    // sorting its list index no longer matches.
                                    pos2 = j;
                                }
                            }

                            double enlargedArea = entries[i].Object.Mbr.EnlargedArea(item.Mbr);
                            double area = entries[i].Object.Mbr.Area();

                            // Ties on overlap increase are broken by smaller enlargement, then by
                            // smaller area.
                            if (difference < minOverlapValue ||
                                (difference == minOverlapValue && enlargedArea < minimumEnlargedArea) ||
                                (difference == minOverlapValue && enlargedArea == minimumEnlargedArea && area < minimumOverlapArea))
                            {
                                minOverlapValue = difference;
                                minimumEnlargedArea = enlargedArea;
                                minimumOverlapArea = area;
                                position = pos2;
                            }
                        }
                    }
                }
                else
                {
                    // Picks the least enlargement; ties go to the smaller area.
                    for (Int32 i = 0; i < node.NumberOfChildren; ++i)
                    {
                        double enlargedArea = node.GetObjectNo(i).Mbr.EnlargedArea(item.Mbr);
                        double area = node.GetObjectNo(i).Mbr.Area();

                        if ((enlargedArea < minimumEnlargedArea) || ((enlargedArea == minimumEnlargedArea) && (area < minimumOverlapArea)))
                        {
                            minimumEnlargedArea = enlargedArea;
                            minimumOverlapArea = area;
                            position = i;
                        }
                    }
                }

                {
                    // The chosen entry and the current node are enlarged on the way down, so
                    // ancestors already cover the item before it is placed.
                    Rect r = node.GetObjectNo(position).Mbr;
                    node.GetObjectNo(position).Mbr = r.Enlarge(item.Mbr);

                    r = node.Mbr;
                    node.Mbr = r.Enlarge(item.Mbr);

                    node = node.GetObjectNo(position).SubNode;
                    path.Push(node);
                    index.Push(position);
                }
            }

            //InsertData
            node.AddObject(item);
            node.Mbr = node.Mbr.Enlarge(item.Mbr);

            //AdjustTree
            while (path.Count != 0)
            {
                // Nodes come back leaf first; pos is this node's slot in the parent that is now on
                // top of path.
                node = path.Pop();
                Int32 pos = index.Pop();

                Node n = node;
                //AdjustSingleNode
                if (node.NumberOfChildren == branchFactor)
                {
                    // Only the first overflow at a level in this insertion, and never at the root,
                    // reinserts; setting the flag makes any later overflow at that level split.
                    if (path.Count != 0 && !overflowArray[node.Level])
                    {
                        overflowArray[node.Level] = true;

                        // Building from the reversed enumeration keeps the parent on top; the copy
                        // lets Reinsert pop ancestors without emptying this loop's path.
                        var pathStack2 = new Stack<Node>(path.Reverse());
                        // Reinsert
                        Reinsert(node, pathStack2, desiredLevel, pos, overflowArray);
                    }
                    else
                    {
                        var left = new StoredObject();
                        var right = new StoredObject();
                        // Split keeps node as the first half and moves the rest into a new node of
                        // the same level.
                        Split(node, left, right);

                        if (path.Count == 0)
                        {
                            // A root split adds a level: the new root holds only the two halves.
                            var newRoot = new Node();
                            SetRootNode(newRoot);
                            newRoot.Level = node.Level + 1;

                            newRoot.AddObject(left);
                            newRoot.AddObject(right);

                            newRoot.Mbr = left.Mbr.Enlarge(right.Mbr);
                        }
                        else
                        {
                            // The parent's entry for the old node becomes left and right is
                            // appended; if this fills the parent, the next pass handles it.
                            Node parent = path.Peek();
                            for (Int32 i = 0; i < parent.NumberOfChildren; ++i)
                            {
                                if (ReferenceEquals(parent.GetObjectNo(i).SubNode, n))
                                {
                                    parent.SetObjectNo(i, left);
                                    break;
                                }
                            }

                            parent.AddObject(right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves entries whose centres lie farthest from the centre of node's parent-entry
        /// rectangle, shrinks the rectangles, then reinserts the moved entries at node's level. It
        /// expects node to hold exactly branchFactor entries.
        /// </summary>
        private void Reinsert(Node node, Stack<Node> path, Int32 desiredLevel, Int32 position, BitArray overflowArray)
        {
            var np = new Point();

            var p = new Point();
            p.X = path.Peek().GetObjectNo(position).Mbr.X + 0.5 * path.Peek().GetObjectNo(position).Mbr.Width;
            p.Y = path.Peek().GetObjectNo(position).Mbr.Y + 0.5 * path.Peek().GetObjectNo(position).Mbr.Height;

            var entries = new List<CenterDistance>();
            for (Int32 i = 0; i < node.NumberOfChildren; ++i)
            {
                np.X = node.GetObjectNo(i).Mbr.X + 0.5 * node.GetObjectNo(i).Mbr.Width - p.X;
                np.Y = node.GetObjectNo(i).Mbr.Y + 0.5 * node.GetObjectNo(i).Mbr.Height - p.Y;

                var entry = new CenterDistance();
                entry.Object = new StoredObject();
                entry.Object.Id = node.GetObjectNo(i).Id;
                entry.Object.SubNode = node.GetObjectNo(i).SubNode;
                entry.Object.Mbr = node.GetObjectNo(i).Mbr;
                // Squared distance is enough for ordering; for example, offsets of 3 and 4 give
                // 25.
                entry.Distance = np.X * np.X + np.Y * np.Y;
                entries.Add(entry);
            }

            // Farthest first.
            entries.Sort((x, y) => y.Distance.CompareTo(x.Distance));

            // With the defaults, the 9 farthest entries are removed.
            var count = (Int32)Math.Floor(branchFactor * REINSERTFACTOR);
            Int32 i2;
            for (i2 = 0; i2 < count; ++i2)
            {
                // Inner entries are matched by child node, leaf entries by value reference.
                if (entries[i2].Object.SubNode != null)
                {
                    DeleteNode(node, entries[i2].Object.SubNode);
                }
                else
                {
                    DeleteNode(node, entries[i2].Object.Id);
                }
            }

            // Rebuilds both rectangles from the kept entries, starting with entries[count], the
            // farthest one kept.
            path.Peek().GetObjectNo(position).Mbr = entries[i2].Object.Mbr;
            node.Mbr = entries[i2].Object.Mbr;

            for (++i2; i2 < branchFactor; ++i2)
            {
                Rect r = path.Peek().GetObjectNo(position).Mbr;
                path.Peek().GetObjectNo(position).Mbr = r.Enlarge(entries[i2].Object.Mbr);
                r = node.Mbr.Enlarge(entries[i2].Object.Mbr);
                node.Mbr = r;
            }

            // Refits each ancestor from its entries when Touches holds for its rectangle and
            // node's rectangle.
            while (path.Count != 0)
            {
                Node n = path.Pop();

                if (n.Mbr.Touches(node.Mbr))
                {
                    AdjustNode(n);
                }
            }

            // Removed entries go back in farthest first and share overflowArray, so another
            // overflow at this level splits.
            for (Int32 i = 0; i < count; ++i)
            {
                InsertData(entries[i].Object, node.Level, overflowArray);
            }
        }

        /// <summary>
        /// Removes the first entry that points at subNode, with a swap-removal; if none matches,
        /// nothing changes.
        /// </summary>
        private void DeleteNode(Node node, Node subNode)
        {
            for (Int32 i = 0; i < node.NumberOfChildren; ++i)
            {
                if (ReferenceEquals(node.GetObjectNo(i).SubNode, subNode))
                {
                    node.DeleteObjectNo(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Matches leaf entries by value reference; if a value appears twice in the node, only the
        /// first one found is removed.
        /// </summary>
        private void DeleteNode(Node node, tType id)
        {
            for (Int32 i = 0; i < node.NumberOfChildren; ++i)
            {
                if (ReferenceEquals(node.GetObjectNo(i).Id, id))
                {
                    node.DeleteObjectNo(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks an axis and a split point, then divides node's entries between node and a new
        /// sibling; a and b receive the two halves' rectangles and nodes. It expects exactly
        /// branchFactor entries.
        /// </summary>
        private void Split(Node node, StoredObject a, StoredObject b)
        {
            var count = (Int32)Math.Floor(branchFactor * SPLITFACTOR);
            // With the defaults, 32 - 1 - 24 + 2 = 9, so k runs from 1 to 8 and size1 = 11 + k.
            // The first group holds 12 to 19 entries and the second the remaining 20 to 13.
            Int32 number = branchFactor - 1 - 2 * count + 2;
            var minimumMarginValue = Double.MaxValue;

            Rect r1, r2, m1, m2;
            var normalOverlap = 0.0;
            var reverseOverlap = 0.0;
            var normalArea = 0.0;
            var reverseArea = 0.0;
            var normalMinOverlapVal = new double[2];
            var reverseMinOverlapVal = new double[2];
            var normalMinArea = new double[2];
            var reverseMinArea = new double[2];

            var normalind = new int[2];
            var reverseind = new int[2];
            var growingStrategy = 0;

            var nd = new List<List<EntryValue>>();
            var rd = new List<List<EntryValue>>();

            var xmp = Int32.MaxValue;

            // i = 0 uses X edges and i = 1 uses Y edges; nd is sorted by the lower edge and rd by
            // the upper edge (X + Width or Y + Height).
            for (Int32 i = 0; i < 2; ++i)
            {
                var xd = new List<EntryValue>();
                var yd = new List<EntryValue>();
                for (Int32 j = 0; j < node.NumberOfChildren; ++j)
                {
                    // Entries are copies, so the rebuilt nodes get fresh StoredObject instances.
                    var entry = new EntryValue();
                    entry.Object = new StoredObject();
                    entry.Object.Id = node.GetObjectNo(j).Id;
                    entry.Object.SubNode = node.GetObjectNo(j).SubNode;
                    entry.Object.Mbr = node.GetObjectNo(j).Mbr;
                    entry.Value = (i == 0) ? node.GetObjectNo(j).Mbr.X : node.GetObjectNo(j).Mbr.Y;
                    xd.Add(entry);

                    entry = new EntryValue();
                    entry.Object = new StoredObject();
                    entry.Object.Id = node.GetObjectNo(j).Id;
                    entry.Object.SubNode = node.GetObjectNo(j).SubNode;
                    entry.Object.Mbr = node.GetObjectNo(j).Mbr;
                    entry.Value = (i == 0) ? node.GetObjectNo(j).Mbr.X + node.GetObjectNo(j).Mbr.Width :
                        node.GetObjectNo(j).Mbr.Y + node.GetObjectNo(j).Mbr.Height;
                    yd.Add(entry);
                }
                nd.Add(xd);
                rd.Add(yd);

                nd[i].Sort();
                rd[i].Sort();

                normalMinOverlapVal[i] = Double.MaxValue;
                reverseMinOverlapVal[i] = Double.MaxValue;
                normalMinArea[i] = Double.MaxValue;
                reverseMinArea[i] = Double.MaxValue;
                double normalMinimumMarginValue = 0.0;
                double reverseMinimumMarginValue = 0.0;

                for (Int32 k = 1; k < number; ++k)
                {
                    Int32 size1 = count - 1 + k;
                    r1 = nd[i][0].Object.Mbr;
                    r2 = rd[i][0].Object.Mbr;

                    //find MBR of node
                    for (Int32 j = 1; j < size1; ++j)
                    {
                        r1 = r1.Enlarge(nd[i][j].Object.Mbr);
                        r2 = r2.Enlarge(rd[i][j].Object.Mbr);
                    }

                    m1 = nd[i][size1].Object.Mbr;
                    m2 = rd[i][size1].Object.Mbr;
                    for (Int32 j = size1 + 1; j < branchFactor; ++j)
                    {
                        m1 = m1.Enlarge(nd[i][j].Object.Mbr);
                        m2 = m2.Enlarge(rd[i][j].Object.Mbr);
                    }

                    // Margins are summed over every distribution; the axis and sort order with the
                    // smallest sum win.
                    normalMinimumMarginValue += r1.Margin() + m1.Margin();
                    reverseMinimumMarginValue += r2.Margin() + m2.Margin();

                    normalOverlap = r1.OverlappedArea(m1);
                    reverseOverlap = r2.OverlappedArea(m2);
                    normalArea = r1.Area() + m1.Area();
                    reverseArea = r2.Area() + m2.Area();

                    // For each sort order, the best split point has the least overlap between
                    // halves, then the least total area.
                    if (normalOverlap < normalMinOverlapVal[i] || (normalOverlap == normalMinOverlapVal[i] && normalArea < normalMinArea[i]))
                    {
                        normalMinOverlapVal[i] = normalOverlap;
                        normalMinArea[i] = normalArea;
                        normalind[i] = size1;
                    }

                    if (reverseOverlap < reverseMinOverlapVal[i] || (reverseOverlap == reverseMinOverlapVal[i] && reverseArea < reverseMinArea[i]))
                    {
                        reverseMinOverlapVal[i] = reverseOverlap;
                        reverseMinArea[i] = reverseArea;
                        reverseind[i] = size1;
                    }
                }

                var minimum = Math.Min(normalMinimumMarginValue, reverseMinimumMarginValue);
                // The strict comparison keeps X when the axes tie; growingStrategy picks the sort
                // with the smaller margin sum, and the upper-edge sort when they are equal.
                if (minimum < minimumMarginValue)
                {
                    minimumMarginValue = minimum;
                    xmp = i;
                    growingStrategy = normalMinimumMarginValue < reverseMinimumMarginValue ? 0 : 1;
                }
            }

            // node is reused for the first half, so references to it stay valid for the left
            // entry.
            a.SubNode = node;
            var newNode = new Node();
            newNode.Level = node.Level;
            newNode.ClearObjects();
            b.SubNode = newNode;

            if (growingStrategy == 0)
            {
                AdjustNode(node, a, nd[xmp], 0, normalind[xmp]);
                AdjustNode(newNode, b, nd[xmp], normalind[xmp], nd[xmp].Count);
            }
            else
            {
                AdjustNode(node, a, rd[xmp], 0, reverseind[xmp]);
                AdjustNode(newNode, b, rd[xmp], reverseind[xmp], rd[xmp].Count);
            }

            node.Mbr = a.Mbr;
            newNode.Mbr = b.Mbr;
        }

        /// <summary>
        /// Recomputes node's rectangle as the union of its entries; the node must have at least one
        /// entry.
        /// </summary>
        private void AdjustNode(Node node)
        {
            Rect r = node.GetObjectNo(0).Mbr;
            for (Int32 i = 1; i < node.NumberOfChildren; ++i)
            {
                r = r.Enlarge(node.GetObjectNo(i).Mbr);
            }
            node.Mbr = r;
        }

        /// <summary>
        /// Refills node with entries[startIndex, endIndex) in order and sets a.Mbr to their union;
        /// startIndex must be a valid index.
        /// </summary>
        private void AdjustNode(Node node, StoredObject a, List<EntryValue> entries, Int32 startIndex, Int32 endIndex)
        {
            a.Mbr = entries[startIndex].Object.Mbr;
            node.ClearObjects();
            node.AddObject(entries[startIndex].Object);
            for (Int32 i = startIndex + 1; i < endIndex; ++i)
            {
                a.Mbr = a.Mbr.Enlarge(entries[i].Object.Mbr);
                node.AddObject(entries[i].Object);
            }
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// A tree entry: leaf entries use Id, inner entries use SubNode, and Mbr covers the value
        /// or the whole subtree.
        /// </summary>
        private class StoredObject
        {
            public tType Id { get; set; }
            public Rect Mbr { get; set; }
            public Node SubNode { get; set; }
        }

        /// <summary>
        /// Level 0 marks a leaf. The entry list is created on the first add and set back to null by
        /// ClearObjects, so an empty node reports zero children.
        /// </summary>
        private class Node
        {
            private List<StoredObject> objects;

            public Int32 Level { get; set; }

            public Int32 NumberOfChildren
            {
                get { return objects != null ? objects.Count : 0; }
            }

            public Rect Mbr { get; set; }

            public Boolean IsLeaf
            {
                get { return Level == 0; }
            }

            public StoredObject GetObjectNo(Int32 i)
            {
                return objects[i];
            }

            ///<summary>
            /// Replaces the given object at position i with the top-most object
            /// and then removes that top-most object.
            ///</summary>
            ///<param name="i"></param>
            public void DeleteObjectNo(Int32 i)
            {
                objects[i] = objects[objects.Count - 1];
                objects.RemoveAt(objects.Count - 1);
            }

            public void SetObjectNo(Int32 i, StoredObject n)
            {
                objects[i] = n;
            }

            public void AddObject(StoredObject item)
            {
                if (objects == null)
                {
                    objects = new List<StoredObject>();
                }
                objects.Add(item);
            }

            public void ClearObjects()
            {
                objects = null;
            }
        }

        /// <summary>
        /// Sorts ascending by Value, which is the enlargement in ChooseSubTree and the edge
        /// coordinate in Split.
        /// </summary>
        private class EntryValue : IComparable<EntryValue>
        {
            public StoredObject Object { get; set; }
            public Double Value { get; set; }

            public Int32 CompareTo(EntryValue other)
            {
                double diff = Value - other.Value;
                if (diff > 0)
                    return 1;
                if (diff < 0)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Sorts ascending by distance; Reinsert passes its own descending comparison instead.
        /// </summary>
        private class CenterDistance : IComparable<CenterDistance>
        {
            public StoredObject Object { get; set; }
            public Double Distance { get; set; }

            public Int32 CompareTo(CenterDistance other)
            {
                return (Distance < other.Distance) ? -1 : (Distance > other.Distance) ? 1 : 0;
            }
        }

        #endregion
    }
}
