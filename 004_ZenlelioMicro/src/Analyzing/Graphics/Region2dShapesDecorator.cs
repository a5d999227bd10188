/*
 * Presents one region, chosen by an identifier inside a Regions2DCollectionShapesDataDecorator2,
 * as a crack-region shape collection holding just that region. Colors, fill switch and shapes ID
 * are looked up in the data decorator under the current identifier each time they are read. The
 * region itself is fetched when ShapeCollection is read. The walk yields exactly one
 * Region2dCrackRegionShapeDecorator and then ends. SetRegionIdentifier retargets all later
 * lookups.
 */
using System;

using System.Windows;
using System.Windows.Media;


using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    class Region2dShapesDecorator : Graphics.ICrackRegionShapes
    {
       
        

        /// <summary>
        /// Source of regions, colors and IDs. Every member below looks values up through it.
        /// </summary>
        Regions2DCollectionShapesDataDecorator2 shapesDataDecorator = null;

        Regions2DCollectionShapesDataDecorator2.RegionIdentifier regionIdentifier;

        public Region2dShapesDecorator(Regions2DCollectionShapesDataDecorator2 shapeDataDec, Regions2DCollectionShapesDataDecorator2.RegionIdentifier regionId)
        {
            this.shapesDataDecorator = shapeDataDec;
            regionIdentifier = regionId;
        }

        private Region2dShapesDecorator()
        {}

        /// <summary>
        /// Walks a collection of exactly one element: the region captured when ShapeCollection was
        /// read.
        /// </summary>
        private sealed class CrackRegionShapeEnumerator : Graphics.IAccessElements<Graphics.ICrackRegionShape>
        {
            private Zenlelio.Micro.Analyzing.Regions.Region2d region = null;
            private int curRegionNo = 0;

            public CrackRegionShapeEnumerator(Zenlelio.Micro.Analyzing.Regions.Region2d region)
            {
                this.region = region;
            }

            #region IAccessElements<ICrackRegionShape> Members

            /// <summary>
            /// The first call must pass null and returns a new shape wrapper for the region. Every
            /// later call returns false.
            /// </summary>
            public bool Advance(Graphics.ICrackRegionShape current, out Graphics.ICrackRegionShape next)
            {
                if (curRegionNo == 0)
                {
                    if (current != null)
                    {
                        throw new System.InvalidOperationException("on first call, current must be null");
                    }


                    Zenlelio.Micro.Analyzing.Regions.Region2d currRegion = region;
                    

                    if (currRegion == null)
                    {
                        next = null;
                        return false;
                    }

                    next = new Region2dCrackRegionShapeDecorator(currRegion);

                    curRegionNo++;

                    return true;
                }
                
                next = null;
                return false;
            }

            #endregion
        }

        #region ICrackRegionShapes Members

        public IAccessElements<Graphics.ICrackRegionShape> ShapeCollection
        {
            get {
                // The region is resolved now and captured by the enumerator, so a later
                // SetRegionIdentifier does not change a walk already in progress. An identifier
                // with no region gives null instead of an enumerator.
                Zenlelio.Micro.Analyzing.Regions.Region2d region2d = shapesDataDecorator.GetRegion2d(regionIdentifier);
                if (region2d == null)
                    return null;
                return new CrackRegionShapeEnumerator(region2d);
            }
        }

        #endregion

        #region IFilledOutlineShapesMembers

        public System.Windows.Media.Color DrawColor
        {
            get
            {
                Color col = new Color();
                // When the data decorator has no draw color for this identifier, pure red is used.
                if (shapesDataDecorator.GetDrawColor(regionIdentifier, ref col))
                {
                    return col;
                }
                else
                {
                    return System.Windows.Media.Color.FromRgb(255, 0, 0);
                }
            }
        }

        /// <summary>
        /// Outlines are always drawn. Only filling is configurable, through DrawRegionsFilled.
        /// </summary>
        public bool DrawOutline
        {
            get { return true; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { 
                Color col = new Color();
                // When no fill color is found for this identifier, pure blue is used.
                if (shapesDataDecorator.GetFillColor(regionIdentifier, ref col))
                {
                    return col;
                }
                else
                {
                    return System.Windows.Media.Color.FromRgb(0, 0, 255);
                }
            }
        }

        public bool DrawFilled
        {
            get { return shapesDataDecorator.DrawRegionsFilled; }
        }

        #endregion

        #region ShapesID support
        /// <summary>
        /// Always returns false and leaves the box unchanged, so no bounding box is reported for
        /// the collection as a whole.
        /// </summary>
        public bool GetBoundingBox(ref Rect boundingBox)
        {
            return false;
        }

        public int ShapesID
        {
            get {
                return shapesDataDecorator.GetShapesID(regionIdentifier);
            }
        }
        #endregion

        #region IShapes Members

        public ShapeType Type
        {
            get { return ShapeType.CrackRegion; }
        }

        /// <summary>
        /// Always zero, so the region's coordinates are used as they are.
        /// </summary>
        public System.Windows.Point Offset
        {
            get { return new Point(0, 0); }
        }

        #endregion

        /// <summary>
        /// Affects the colors, shapes ID and region looked up by later reads. Enumerators already
        /// created keep the region they captured.
        /// </summary>
        public void SetRegionIdentifier(Regions2DCollectionShapesDataDecorator2.RegionIdentifier regId)
        {
            this.regionIdentifier = regId;
        }
    }
}
