/*
 * Represents one node of a region tree: an instance ID, its parent's ID, a region class, an
 * optional 2D region, and child parts, along with feature, shape and statistic data that are
 * filled in later. Callers outside the assembly can read most members, but only internal code can
 * change IDs, class and measurement data. Lookups and list-building walk the tree recursively
 * through Parts. GetRegionInstance searches depth-first for the first instance whose class name
 * matches. The GetList and GenerateList pairs flatten a subtree either top-down or bottom-up, or
 * keep only the nodes whose class type matches.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Zenlelio.Micro.Analyzing.Measurement;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Represents a region instance in a region instance collection.
    /// This is the result of a splitting process -- each instance represents a 
    /// separable but connect-able region.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public class Region2dInstance
    {
        /// <summary>
        /// Unique within a tree; the collection's root uses 0, and the collection's ID counter
        /// starts at 1.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;
        /// <summary>
        /// Holds the parent's ID rather than a reference, so the parent cannot be reached from a
        /// child; trees are walked only downward through Parts.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int parentID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RegionClass regionClass;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Region2d region;
        /// <summary>
        /// Created on first access through Parts, so nodes with no children do not allocate a
        /// collection until asked.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Region2dInstanceParts parts;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FeatureVector featureVector;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FeatureVector shapeVector;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MeasureStatisticCollection measureStatisticCollection;

        /// <summary>
        /// Initializes a new instance of the Region2dInstance class.
        /// </summary>
        /// <param name="parentID">The parent instance ID for this object.</param>
        /// <param name="id">The Region ID</param>
        /// <param name="regionClass">self-explanatory</param>
        public Region2dInstance(int parentID, int id, RegionClass regionClass)
        {
            this.parentID = parentID;
            ID = id;
            this.regionClass = regionClass;
        }

        /// <summary>
        /// Initializes a new instance of the Region2dInstance class.
        /// </summary>
        /// <param name="parentID">The parent instance ID for this object.</param>
        /// <param name="id">The Region ID</param>
        /// <param name="regionClass">self-explanatory</param>
        /// <param name="region">self-explanatory</param>
        public Region2dInstance(int parentID, int id, RegionClass regionClass, Region2d region)
        {
            this.parentID = parentID;
            ID = id;
            this.regionClass = regionClass;
            this.region = region;
        }

        /// <summary>
        /// Gets the ID of this Region.
        /// </summary>
        public int ID
        {
            get { return id; }
            internal set { id = value; }
        }

        /// <summary>
        /// Gets the parent instance ID of this instance.
        /// </summary>
        public int ParentID
        {
            get { return parentID; }
            internal set { parentID = value; }
        }

        /// <summary>
        /// Gets the parts list of this region. This region is splitted by these 
        /// parts (regions).
        /// </summary>
        public Region2dInstanceParts Parts
        {
            get
            {
                // Lazy creation means Parts never returns null. Merely reading it, even from the
                // debugger display, leaves an empty collection in place.
                if (parts == null)
                {
                    parts = new Region2dInstanceParts();
                }
                return parts;
            }
        }

        /// <summary>
        /// Gets/Sets the Region of this instance.
        /// </summary>
        public Region2d Region
        {
            get { return region; }
            set { region = value; }
        }

        /// <summary>
        /// Gets the region class.
        /// </summary>
        public RegionClass RegionClass
        {
            get { return regionClass; }
            internal set { regionClass = value; }
        }

        /// <summary>
        /// Gets the region class name. If the region class is null, "Unknown" is returned.
        /// </summary>
        public string ClassName
        {
            get
            {
                // A null class yields the fallback name rather than throwing, so display code can
                // use ClassName on any instance.
                if (this.RegionClass != null)
                {
                    return this.RegionClass.Name;
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Gets the region class ID.  If the region class is null, -1 is returned.
        /// </summary>
        public int ClassID
        {
            get
            {
                if (this.RegionClass != null)
                {
                    return this.RegionClass.ID;
                }
                // -1 marks a missing class; Region2dInstanceCollection.GetList treats a negative
                // class ID as "match every class".
                return -1;
            }
        }

        /// <summary>
        /// Gets the feature vector.
        /// </summary>
        public FeatureVector FeatureVector
        {
            get { return featureVector; }
            internal set { featureVector = value; }
        }

        /// <summary>
        /// Gets the shape vector.
        /// </summary>
        public FeatureVector ShapeVector
        {
            get { return shapeVector; }
            internal set { shapeVector = value; }
        }

        /// <summary>
        /// Gets the MeasureStatisticCollection.
        /// </summary>
        public MeasureStatisticCollection MeasureStatisticCollection
        {
            get { return measureStatisticCollection; }
            internal set { measureStatisticCollection = value; }
        }

        /// <summary>
        /// Gets a display friendly string of this region instance.
        /// </summary>
        /// <value>
        /// A full name of this instance.
        /// </value>
        [Browsable(false)]
        public string NameAndID
        {
            get
            {
                // For example, class "Cell" with class ID 3 on instance 7 gives "Cell(3) 7"; a
                // classless instance with ID 7 gives "Unknown(-1) 7".
                string fullName = string.Format("{0}({1}) {2}", ClassName, ClassID, ID);
                return fullName;
            }
        }

        /// <summary>
        /// Gets a specified region instance with the specified class name.
        /// </summary>
        /// <param name="className">The class name of the specified region.</param>
        /// <returns>
        /// The first Region2dInstance which belongs to the specified class.
        /// </returns>
        public Region2dInstance GetRegionInstance(string className)
        {
            // Starts the depth-first search at this instance, so this instance itself is returned
            // if its class name matches.
            Region2dInstance result = GetRegionInstance(this, className);
            return result;
        }

        /// <summary>
        /// Gets a list of instances by specified class type and type.
        /// </summary>
        /// <param name="list">The result container.</param>
        /// <param name="type">The acceptable type of instances.</param>
        /// <returns>
        /// The result list.
        /// </returns>
        internal Collection<Region2dInstance> GetList(
           Collection<Region2dInstance> list,
           RegionClassType type)
        {
            // RegionClass must not be null on this instance or any descendant, otherwise a
            // NullReferenceException is thrown during the walk.
            if (this.RegionClass.RegionClassType == type)
            {
                // Put this object into the list if class type is matched.
                list.Add(this);
            }

            // Grow the tree with matched class type.
            foreach (Region2dInstance regionInstance in this.Parts)
            {
                // Children are handled by the static overload, which applies the same type test
                // recursively, so the result is pre-order: each matching node comes before its
                // matching descendants.
                GenerateList(list, regionInstance, type);
            }

            return list;
        }

        /// <summary>
        /// Generates a list of instances from the given instance.
        /// </summary>
        /// <param name="list">The result container.</param>
        /// <param name="ri">The given instance.</param>
        /// <param name="topDown">Indicates whether the sequence is top-down.</param>
        internal static void GenerateList(Collection<Region2dInstance> list, Region2dInstance ri, bool topDown)
        {
            // Top-down adds the node before its children (pre-order). Bottom-up adds it after all
            // of them (post-order). For A with children B and C, top-down gives A, B, C and
            // bottom-up gives B, C, A.
            if (topDown)
            {
                list.Add(ri);
            }

            // generate the parts list.
            foreach (Region2dInstance region in ri.Parts)
            {
                GenerateList(list, region, topDown);
            }

            // In bottom-up order, every node appears after all of its descendants, so processing
            // in list order handles children before parents.
            if (topDown == false)
            {
                list.Add(ri);
            }
        }

        /// <summary>
        /// Generates a list of instances with the specified type.
        /// </summary>
        /// <param name="list">The result container.</param>
        /// <param name="ri">The start point.</param>
        /// <param name="type">The RegionClassType value in which instances are interested.</param>
        internal static void GenerateList(
             Collection<Region2dInstance> list,
             Region2dInstance ri,
             RegionClassType type)
        {
            // Unlike the by-name search, a null RegionClass is not tolerated here and throws.
            if (ri.RegionClass.RegionClassType == type)
            {
                // Put this object into the list if class type is matched.
                list.Add(ri);
            }

            // generate the parts list.
            foreach (Region2dInstance child in ri.Parts)
            {
                GenerateList(list, child, type);
            }
        }

        /// <summary>
        /// A node without a class ends the search on that branch: its children are not searched,
        /// even if one of them would match.
        /// </summary>
        internal static Region2dInstance GetRegionInstance(Region2dInstance ri, string className)
        {
            RegionClass rc = ri.RegionClass;
            if (rc == null)
            {
                return null;
            }

            // Ordinal, case-sensitive comparison. The first match found in pre-order wins, so an
            // ancestor is preferred over its descendants, and earlier parts over later ones.
            if (rc.Name == className)
            {
                return ri;
            }

            foreach (Region2dInstance r2i in ri.Parts)
            {
                // The search stops at the first match, so later siblings are never visited once
                // one subtree returns an instance.
                Region2dInstance result = GetRegionInstance(r2i, className);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Generates a list of instances from this instance.
        /// </summary>
        /// <param name="list">The result container.</param>
        /// <param name="topDown">Indicates whether the sequence is top-down.</param>
        internal Collection<Region2dInstance> GetList(Collection<Region2dInstance> list, bool topDown)
        {
            // Same ordering rules as the static GenerateList; this overload also includes this
            // instance itself and returns the passed list for chaining.
            if (topDown)
            {
                list.Add(this);
            }
            // generate the parts list.
            foreach (Region2dInstance region in this.Parts)
            {
                GenerateList(list, region, topDown);
            }

            if (topDown == false)
            {
                list.Add(this);
            }

            return list;
        }

        private string GetDebugText()
        {
            // For example, "Class=Cell( 3 ), ID=1->7, Count=2" describes instance 7 of class 3
            // under parent 1 with two parts.
            return string.Format("Class={0}( {1} ), ID={2}->{3}, Count={4}", ClassName, ClassID, ParentID, ID, Parts.Count);
        }
    }
}
