/*
 * Holds one node of a tree of region classes. Each node carries a name, an image channel name, a
 * colour, a type and an integer ID, plus a parent link and a child list. The static Walk methods
 * go through the tree depth-first, parent before children, and flatten it into arrays that the
 * caller supplies, indexed by each node's ID. Every ID in the tree must therefore be a valid index
 * into the array that is passed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Regions
{
    [DebuggerDisplay("{GetDebugText()}")]
    public class RegionClassNode
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int id = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string imageChannelName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Color color;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        RegionClassType regionClassType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        RegionClassNode parent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<RegionClassNode> parts;

        #region "Constructors"
        /// <summary>
        /// Sets every field through its property. It does not add this node to the parent's Parts,
        /// so the caller must do that, or the walks will never reach the node.
        /// </summary>
        public RegionClassNode(RegionClassNode parent, string name, int id, Color color, RegionClassType regionClassType
            , string imageChannelName)
        {
            this.Parent = parent;
            this.Name = name;
            this.ImageChannelName = imageChannelName;
            this.RegionClassType = regionClassType;
            this.ID = id;
            this.Color = color;
        }
        /// <summary>
        /// Leaves every field at its default, so ID is 0 and the name, channel name and parent are
        /// null.
        /// </summary>
        internal RegionClassNode() { }
        #endregion

        #region "Properties"
        public string Name
        {
            set { this.name = value; }
            get { return name; }
        }
        public string ImageChannelName
        {
            set { this.imageChannelName = value; }
            get { return imageChannelName; }
        }
        public int ID
        {
            set { this.id = value; }
            get { return id; }
        }
        public Color Color
        {
            set { this.color = value; }
            get { return color; }
        }
        public RegionClassType RegionClassType
        {
            set { this.regionClassType = value; }
            get { return regionClassType; }
        }
        public RegionClassNode Parent
        {
            set { this.parent = value; }
            get { return parent; }
        }
        /// <summary>
        /// The list is created on first read, so Parts never returns null. Walking a leaf node
        /// therefore allocates an empty list for it.
        /// </summary>
        public List<RegionClassNode> Parts
        {
            get
            {
                if (parts == null)
                    parts = new List<RegionClassNode>();
                return parts;
            }
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Copies only the scalar attributes. Parent and Parts are left as they are, so this node
        /// keeps its own place in its own tree.
        /// </summary>
        public void Copy(RegionClassNode rcn)
        {
            Name = rcn.Name;
            ImageChannelName = rcn.ImageChannelName;
            RegionClassType = rcn.RegionClassType;
            ID = rcn.ID;
            Color = rcn.Color;
        }
        /// <summary>
        /// Stores each node at list[node.ID] and then recurses into its children; a null root
        /// writes nothing. If two nodes share an ID, the one visited later in pre-order overwrites
        /// the other. An ID outside the array's bounds throws IndexOutOfRangeException. Example: a
        /// root with ID 0 and children with IDs 1 and 2 needs an array of length at least 3.
        /// </summary>
        public static void Walk(RegionClassNode rc, RegionClassNode[] list)
        {
            if (rc == null)
            {
                return;
            }

            list[rc.ID] = rc;
            foreach (RegionClassNode r in rc.Parts)
            {
                Walk(r, list);
            }
        }
        /// <summary>
        /// Uses the same traversal as Walk and fills in names by ID. Slots whose index is not the
        /// ID of any node keep their old value.
        /// </summary>
        public static void WalkNames(RegionClassNode rc, string[] names)
        {
            if (rc == null)
            {
                return;
            }

            names[rc.ID] = rc.Name;
            foreach (RegionClassNode r in rc.Parts)
            {
                WalkNames(r, names);
            }
        }
        /// <summary>
        /// Uses the same traversal and array rules, storing each node's channel name at its ID.
        /// </summary>
        public static void WalkImageChannelNames(RegionClassNode rc, string[] names)
        {
            if (rc == null)
            {
                return;
            }

            names[rc.ID] = rc.ImageChannelName;
            foreach (RegionClassNode r in rc.Parts)
            {
                WalkImageChannelNames(r, names);
            }
        }
         /// <summary>
         /// Uses the same traversal and array rules, storing each node's colour at its ID.
         /// </summary>
         public static void WalkColors(RegionClassNode rc, Color[] colors)
        {
            if (rc == null)
            {
                return;
            }

            colors[rc.ID] = rc.Color;
            foreach (RegionClassNode r in rc.Parts)
            {
                WalkColors(r, colors);
            }
        }
        #endregion

        #region "Helper methods"
        string GetDebugText()
        {
            return(string.Format("RegionClassNode: Name({0}), ID({1}), Channel({2}, Type({3})", Name, ID
                                , ImageChannelName, RegionClassType));
        }
        #endregion
    }
}
