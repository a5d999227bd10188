/*
 * Holds the top-level region instances of an analysis result. It also keeps a separate root
 * instance and an ID counter that hands out instance numbers from 1, since 0 belongs to the root.
 * Class-ID queries walk each top-level instance and all of its descendants. MakeRootInstance wraps
 * the current items under a fresh parent node. SubDivide builds work packages for parallel
 * processing: each top-level instance is copied, and its direct parts are dealt round-robin over
 * the copies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Represents a collection of region instances.
    /// </summary>
    public class Region2dInstanceCollection : List<Region2dInstance>
    {
        /// <summary>
        /// The number of packages SubDivide makes per top-level instance when no count, or zero, is
        /// given.
        /// </summary>
        private const int SubDivideRegionsCount = 24;
        private int currentID;
        /// <summary>
        /// Created in the constructor and never added to the list itself, so enumeration and
        /// GetList never include it.
        /// </summary>
        private Region2dInstance root;

        /// <summary>
        /// Initializes a new instance of the Region2dInstanceCollection class.
        /// </summary>
        /// <param name="rootRegionClass">The RegionClass object for the "Root" node.</param>
        public Region2dInstanceCollection(RegionClass rootRegionClass)
        {
            // The counter starts at 1 because ID 0 is taken by the root.
            currentID = 1;
            this.root = new Region2dInstance(0, 0, rootRegionClass);
        }

        /// <summary>
        /// Initializes a new instance of the Region2dInstanceCollection class.
        /// </summary>
        public Region2dInstanceCollection()
        {
            currentID = 1;
            this.root = new Region2dInstance(0, 0, new RegionClass("Root", 0, Colors.White));
        }

        /// <summary>
        /// Gets the root instance of this collection.  The root instance itself never 
        /// has a Region2d. It only contains the parts.
        /// </summary>
        public Region2dInstance Root
        {
            get
            {
                return root;
            }
        }

        /// <summary>
        /// Gets the latest instance ID.
        /// Each time the GetNextInstanceID() method is called, the value returned in an auto-incremented value from the previous one, staring with 1 ;
        /// </summary>
        public int CurrentID
        {
            get { return currentID; }
            internal set { currentID = value; }
        }

        /// <summary>
        /// Gets the next instance ID.
        /// </summary>
        /// <returns>An automatically incremented id.</returns>
        public int GetNextInstanceID()
        {
            // Post-increment: a fresh collection returns 1 and then 2; the value of CurrentID is
            // always the next ID to be handed out.
            return currentID++;
        }

        /// <summary>
        /// Resets the current ID to 1 and clears the items.
        /// </summary>
        protected void ClearItems()
        {
            // Only the ID counter and the list are reset; the root instance and its parts are left
            // as they are.
            currentID = 1;
            Clear();
        }

        /// <summary>
        /// Gets a list of Region2dInstance objects with the specified class ID.
        /// </summary>
        /// <param name="classID">The class ID of the region instances you want to retrieve.</param>
        /// <returns>A list of matched instances.</returns>
        public List<Region2dInstance> GetList(int classID)
        {
            List<Region2dInstance> list = new List<Region2dInstance>();
            foreach (Region2dInstance instance in this)
            {
                // Each top-level item is walked with all of its descendants, so one instance can
                // appear more than once if it is reachable along several paths.
                GenerateList(list, instance, classID);
            }

            return list;
        }

        /// <summary>
        /// Creates a root instance whose parts are the instances of this collection.
        /// </summary>
        /// <param name="rootRegionClass">The region class of the root instance.</param>
        /// <returns>The new root instance.</returns>
        public Region2dInstance MakeRootInstance(RegionClass rootRegionClass = null)
        {
            if (rootRegionClass == null)
            {
                // Without a class, the root gets an empty name and ID 0, not the "Root" class that
                // the parameterless constructor uses.
                rootRegionClass = new RegionClass(string.Empty, 0, Colors.White);
            }

            Region2dInstance rootIntance = new Region2dInstance(0, 0, rootRegionClass);
            foreach (Region2dInstance r2dInstance in this)
            {
                // The same instance objects are added, not copies, and their ParentID values are
                // not changed to point at the new root.
                rootIntance.Parts.Add(r2dInstance);
            }

            return rootIntance;
        }

        /// <summary>
        /// Splits this RegionInstances into multiple ones with a default processor count.
        /// Now this features only works fine if there are more than one root nodes children.
        /// </summary>
        /// <returns>A list of RegionInstances</returns>
        public List<Region2dInstanceCollection> SubDivide()
        {
            return this.SubDivide(SubDivideRegionsCount);
        }

        /// <summary>
        /// Splits this RegionInstances into multiple ones with a specified procesor count.
        /// </summary>
        /// <param name="procCount">The procssor count</param>
        /// <returns>A list of RegionInstances</returns>
        public List<Region2dInstanceCollection> SubDivide(int procCount)
        {
            // Zero falls back to the default of 24 packages.
            if (procCount == 0)
            {
                procCount = SubDivideRegionsCount;
            }

            List<Region2dInstanceCollection> list = new List<Region2dInstanceCollection>();
            // An empty collection yields no packages at all.
            if (this.Count < 1)
            {
                return list;
            }

            for (int u = 0; u < this.Count; u++)
            {
                Region2dInstance ri = this[u];
                int length = ri.Parts.Count;

                // Allocate region instances by a round robin method
                int li = 0;
                List<Region2dInstanceParts> pList = new List<Region2dInstanceParts>();
                for (li = 0; li < procCount; li++)
                {
                    Region2dInstanceCollection rdic = new Region2dInstanceCollection();
                    list.Add(rdic);
                    // The copy takes only the ID, class and region. Parent ID becomes 0, and the
                    // feature vector, shape vector and statistics are not carried over.
                    Region2dInstance r2di = new Region2dInstance(0, ri.ID, ri.RegionClass, ri.Region);
                    rdic.Add(r2di); // One Shot
                    // Remembers each copy's parts list so the dealing loop below can fill them by
                    // index.
                    pList.Add(r2di.Parts);
                }

                li = 0;
                for (int p = 0; p < length; p++)
                {
                    Region2dInstance pri = ri.Parts[p];
                    // Round robin: with 5 parts and procCount 2, package 0 gets parts 0, 2 and 4,
                    // and package 1 gets parts 1 and 3. With fewer parts than packages, the later
                    // packages keep empty parts.
                    pList[li++].Add(pri);
                    if (li >= procCount)
                    {
                        li = 0;
                    }
                }
            }

            // The result holds Count × procCount collections, grouped by top-level instance. Each
            // has a fresh ID counter, and the parts are shared with the original tree.
            return list;
        }

        private static void GenerateList(List<Region2dInstance> list, Region2dInstance ri, int classID)
        {
            // A negative class ID matches every instance, so GetList(-1) flattens the whole tree
            // in pre-order.
            if (classID < 0 || ri.RegionClass.ID == classID)
            {
                list.Add(ri);
            }

            for (int i = 0; i < ri.Parts.Count; i++)
            {
                Region2dInstance riChild = ri.Parts[i];
                GenerateList(list, riChild, classID);
            }
        }
    }
}
