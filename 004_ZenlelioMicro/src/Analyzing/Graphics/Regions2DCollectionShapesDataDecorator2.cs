/*
 * Presents a collection of region sets as a single stream of shape objects, one per region, for
 * overlay drawing. The enumerator returned by ShapesCollection walks a two-level position (set
 * index, region index) through GetNextRegion. GetNextRegion skips whole sets rejected by Filter
 * and steps into the next set when one runs out. The first Advance call must pass null and creates
 * one Region2dShapesDecorator. Every later call must pass back that same object, which is moved to
 * the new position rather than replaced. The color, region and ID lookups resolve a position
 * against the collection and report an out-of-range position with null, false or -1.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using System.Windows.Media;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    public class Regions2DCollectionShapesDataDecorator2 : IShapesData, IRegion2dDecoratorOptions
    {
        #region Fields

        Regions2dCollection collection;
        bool drawRegionsFilled = false;
        #endregion

        /// <summary>
        /// Applied per region set, not per region: a set for which it returns false is skipped as a
        /// whole. Null means every set is used.
        /// </summary>
        Func<Regions2d, bool> filter;


        public Regions2DCollectionShapesDataDecorator2(Regions2dCollection coll)
            : this(coll, false)
        {
        }

        public Regions2DCollectionShapesDataDecorator2(Regions2dCollection coll, bool drawRegionsFilled)
        {
            this.collection = coll;
            this.drawRegionsFilled = drawRegionsFilled;
        }
        
        private Regions2DCollectionShapesDataDecorator2()
        {

        }

        /// <summary>
        /// Each read returns a new enumerator that starts at the first region. It returns null when
        /// the decorator holds no collection.
        /// </summary>
        public IAccessElements<IShapes> ShapesCollection
        {
            get
            {
                if (null == collection)
                {
                    return null;
                }
                return new RegionShapesEnumerator(this);
            }
        }

        

        

        
        public bool DrawRegionsFilled
        {
            get
            {
                return drawRegionsFilled;
            }
            set
            {
                drawRegionsFilled = value;
            }
        }
        
        public Func<Regions2d, bool> Filter
        {
            get
            {
                return filter;
            }

            set
            {
                filter = value;
            }
        }

        #region Region id encapsulation


        /// <summary>
        /// RegionsCollIndex selects a set in the collection and RegionIndex selects a region within
        /// that set. The default value (0,0) is what IsFirst uses to tell that an enumerator has
        /// not returned anything yet.
        /// </summary>
        internal struct RegionIdentifier
        {
            public int RegionsCollIndex;
            public int RegionIndex;

            public bool IsFirst()
            {
                if (this.RegionsCollIndex != 0 || this.RegionIndex != 0)
                    return false;
                return true;
            }

            
        }
        
        /// <summary>
        /// Returns null instead of throwing when either index is past the end of its level.
        /// </summary>
        internal Region2d GetRegion2d(RegionIdentifier regId)
        {
            if (regId.RegionsCollIndex >= collection.Count)
            {
                return null;
            }
            Regions2d reg = collection[regId.RegionsCollIndex];
            if (regId.RegionIndex >= reg.Count)
            {
                return null;
            }
            return reg[regId.RegionIndex];
        }

        /// <summary>
        /// When the position is out of range, col is left unchanged and the method returns false.
        /// Otherwise the color comes from the owning set and is chosen by the region's Class.
        /// </summary>
        internal bool GetDrawColor(RegionIdentifier regId, ref Color col)
        {
            if (regId.RegionsCollIndex >= collection.Count)
            {
                return false;
            }
            Regions2d reg = collection[regId.RegionsCollIndex];

            if (regId.RegionIndex >= reg.Count)
            {
                return false;
            }
            Region2d curRegion = reg[regId.RegionIndex];
            col = reg.GetDrawColor(curRegion.Class);
            return true;
        }

        /// <summary>
        /// Same range checks as GetDrawColor, but it reads the set's fill color for the region's
        /// Class.
        /// </summary>
        internal bool GetFillColor(RegionIdentifier regId, ref Color col)
        {
            if (regId.RegionsCollIndex >= collection.Count)
            {
                return false;
            }
            Regions2d reg = collection[regId.RegionsCollIndex];

            if (regId.RegionIndex >= reg.Count)
            {
                return false;
            }
            Region2d curRegion = reg[regId.RegionIndex];
            col = reg.GetFillColor(curRegion.Class);
            return true;
        }

        /// <summary>
        /// All regions of one set share the set's ID, and -1 marks a set index past the end.
        /// </summary>
        internal int GetShapesID(RegionIdentifier regId)
        {
            if (regId.RegionsCollIndex >= collection.Count)
            {
                return -1;
            }
            return collection[regId.RegionsCollIndex].ID;
        }



        /// <summary>
        /// Moves regId forward to the next region that exists and passes the filter, writes that
        /// position back through regId, and sets incrementedId to the position after it. Example:
        /// if set 0 holds two regions, regId (0,2) is past set 0, so it becomes (1,0) and the
        /// method calls itself again. If set 1 has a region, regId stays (1,0) and incrementedId
        /// becomes (1,1). The method returns null once all sets are used up.
        /// </summary>
        private Region2d GetNextRegion(ref RegionIdentifier regId, ref RegionIdentifier incrementedId)
        {
            if (regId.RegionsCollIndex >= collection.Count)
            {
                return null;
            }

            if (this.filter != null)
            {
                // Skip regions that don't match the filter
                do
                {
                    if (this.filter(this.collection[regId.RegionsCollIndex]))
                        break;      // filter matches, don't skip this region
                    // RegionIndex must be reset here. Otherwise a position carried over from the
                    // skipped set would start partway into the next set.
                    regId.RegionsCollIndex++;
                    regId.RegionIndex = 0;
                }
                while (regId.RegionsCollIndex < collection.Count);      // avoid index out of range exceptions

                if (regId.RegionsCollIndex >= collection.Count)
                {
                    return null;
                }
            }

            Regions2d reg = collection[regId.RegionsCollIndex];

            // An exhausted or empty set is handled by recursion, which also applies the filter
            // again to the following set.
            if (regId.RegionIndex >= reg.Count)
            {
                regId.RegionIndex = 0;
                regId.RegionsCollIndex++;
                return GetNextRegion(ref regId, ref incrementedId);
            }

            Region2d curRegion = reg[regId.RegionIndex];

            incrementedId = regId;
            incrementedId.RegionIndex++;

            return curRegion;
        }
        #endregion

        /// <summary>
        /// Adapter for a Zenlelio.Micor.Analyzing.Regions.Regions2d object. Returns a RegionShapesDecorator for each Region2d in the
        /// Regions2D object.
        /// </summary>
        private sealed class RegionShapesEnumerator : IAccessElements<IShapes>
        {
            #region Fields
            // Reference to the shapesAdapter that created the enumerator. This is to access the members of the shapes Adapter
            // to access the region coordinates.
            private readonly Regions2DCollectionShapesDataDecorator2 shapesAdapter;

            // Current index to RegionShapesDecorator objects
            RegionIdentifier curRegionId;
            #endregion

            public RegionShapesEnumerator(Regions2DCollectionShapesDataDecorator2 shapesDecorator)
            {
                this.shapesAdapter = shapesDecorator;
            }

            /// <summary>
            /// Each call turns the stored position into the returned decorator and then stores the
            /// position after it, so the enumerator only moves forward and cannot be restarted.
            /// </summary>
            public bool Advance(IShapes current, out IShapes next)
            {
                RegionIdentifier incrementedId = new RegionIdentifier();

                if (curRegionId.IsFirst())
                {
                    if (current != null)
                    {
                        // The first call is the one that creates the decorator, so any object
                        // passed in here cannot belong to this enumerator.
                        throw new System.InvalidOperationException("on first call, current must be null");
                    }
                    
                    Region2d curRegion = shapesAdapter.GetNextRegion(ref curRegionId, ref incrementedId);
                    if (curRegion == null)
                    {
                        next = null;
                        return false;
                    }

                    // curRegionId now holds the position actually found. It is not (0,0) when
                    // leading sets were empty or filtered out.
                    next = new Region2dShapesDecorator(shapesAdapter, curRegionId);
                    curRegionId = incrementedId;

                    return true;
                }
                else
                {
                    Region2d curRegion = shapesAdapter.GetNextRegion(ref curRegionId, ref incrementedId);
                    if (curRegion != null)
                    {
                        // The decorator handed out earlier is retargeted and returned again, so no
                        // new object is allocated per region. This means current must be the
                        // object this enumerator returned.
                        Region2dShapesDecorator decorator = current as Region2dShapesDecorator;
                        decorator.SetRegionIdentifier(curRegionId);
                        next = current;

                        curRegionId = incrementedId;
                        return true;
                    }
                    else
                    {
                        next = null;
                        return false;
                    }
                }
            }
        }       
    }

}
