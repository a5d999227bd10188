/*
 * Adapts a stored PolygonShapes collection to the shared polygon drawing interfaces, on two
 * levels. The outer level walks the polygons, wrapping the first in a PolygonAdapter and then
 * retargeting that wrapper to each following polygon. For the current polygon, PolygonPoints walks
 * its rings: the outer point array first, then each hole's array in list order. That walk again
 * uses one PolygonPointsAdapter, whose array is swapped on each step. Every returned element is
 * therefore only valid until the next Advance at its level.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    /// <summary>
    /// Draw and fill colors come from the ShapesAdapterDrawFillColor base. This class adds only the
    /// polygon walk.
    /// </summary>
    class PolygonShapesAdapter : ShapesAdapterDrawFillColor<PolygonShapes, PolygonShape>, Graphics.IPolygonShapes
    {
       
        public PolygonShapesAdapter(PolygonShapes s)
            : base(s)
        {
        }

        #region IPolygonShapes Members

        /// <summary>
        /// A new accessor per read. Begin every walk with Advance(null) on a fresh one.
        /// </summary>
        public IAccessElements<Graphics.IPolygonShape> ShapeCollection
        {
            get {
            return new ShapeAccessElementsPolygon(Shapes); 
            }
        }

        #endregion

        private sealed class ShapeAccessElementsPolygon : ShapeAccessElementsBase<PolygonShapes, PolygonShape>, IAccessElements<Graphics.IPolygonShape>
        {

            public ShapeAccessElementsPolygon(PolygonShapes polygonShapes)
                : base(polygonShapes)
            {
            }

            #region IAccessElements<Graphics.IPolygonShape> Members

            /// <summary>
            /// Null starts the walk and returns false when there are no polygons. Otherwise the
            /// element passed in, which is expected to be the last one returned, is moved on to the
            /// next polygon.
            /// </summary>
            public bool Advance(Graphics.IPolygonShape current, out Graphics.IPolygonShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }


                PolygonShape polygonShape = GetNext();
                
                if (polygonShape != null)
                {
                    // just re-use the current elem and wrap a new PolygonShape around it
                    PolygonAdapter polygonAdapter = current as PolygonAdapter;
                    polygonAdapter.PolygonShape = polygonShape;
                    next = current;

                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            /// <summary>
            /// Returns null for an empty collection, which Advance reports as an empty walk.
            /// </summary>
            private Graphics.IPolygonShape GetFirst()
            {
                PolygonShape res = base.GetFirstBase();
                if (res == null)
                    return null;

                return new PolygonAdapter(res);
            }

            private sealed class PolygonAdapter : Graphics.IPolygonShape
            {
                private PolygonShape polygonShape;

                public PolygonAdapter(PolygonShape ps)
                {
                    this.polygonShape = ps;
                }

                public PolygonShape PolygonShape
                {
                    set { this.polygonShape = value; }
                }

                #region IPolygonShape Members

                public int ShapeID
                {
                    get { return polygonShape.ShapeID; }
                }

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return polygonShape.GetBoundingBox(ref boundingBox);
                }

                public bool HasHoles
                {
                    get { 
                        // There are holes only when InnerPoints is non-null and non-empty. A null
                        // list counts as no holes.
                        if (polygonShape.InnerPoints != null && polygonShape.InnerPoints.Count > 0)
                            return true;
                        return false; 
                    }
                }

                public IAccessElements<Graphics.IPolygonPoints> PolygonPoints
                {
                    get { 
                        // With no outer ring there is nothing to walk, so null is returned instead
                        // of an accessor. Callers must check for that null.
                        if (polygonShape.OuterPoints == null)
                            return null;

                        return new PolygonPointsAccess(polygonShape.OuterPoints, polygonShape.InnerPoints); }
                }

                /// <summary>
                /// Ring walk: element 0 is the outer array and element k is InnerPoints[k - 1].
                /// </summary>
                private sealed class PolygonPointsAccess : IAccessElements<IPolygonPoints>
                {
                    private PolygonPointsAdapter polygonPointsAdapter = null;
                    /// <summary>
                    /// 0 means the walk has not started. Afterwards, pos - 1 indexes the next hole
                    /// to return.
                    /// </summary>
                    private int pos = 0;

                    private Point[] outerPoints = null;

                    private IList<Point[]> innerPoints = null;

                    public PolygonPointsAccess(Point[] outerPoints, IList<Point[]> innerPoints)
                    {
                        this.innerPoints = innerPoints;
                        this.outerPoints = outerPoints;
                    }

                    #region IAccessElements<IPolygonPoints> Members

                    public bool Advance(IPolygonPoints current, out IPolygonPoints next)
                    {
                        if (current == null)
                        {// 0, 1, 2, ... n-1
                            // A second start on the same accessor throws. A fresh walk needs a new
                            // PolygonPoints read.
                            if (pos != 0)
                                throw new InvalidOperationException("GetFirst can only be called once");

                            polygonPointsAdapter = new PolygonPointsAdapter(outerPoints);
                        
                            next = polygonPointsAdapter;

                            pos = 1;

                            return true;
                        }
                        else
                        {
                            if (pos == 0)
                                throw new InvalidOperationException("GetFirst must be called first");

                            // For example, with one hole: the start gives the outer ring and sets
                            // pos to 1, the next call gives InnerPoints[0] and sets pos to 2, and
                            // then 2 - 1 = 1 is not below 1, so the walk returns false. A null
                            // hole list ends right after the outer ring.
                            if (this.innerPoints != null && pos - 1 < innerPoints.Count)
                            {
                                PolygonPointsAdapter ccr = current as PolygonPointsAdapter;
                                ccr.Set(innerPoints[pos - 1]);

                                next = current;
                                pos++;
                                return true;
                            }
                            else
                            {
                                next = null;
                                return false;
                            }

                        }
                    }

                    #endregion

                    private sealed class PolygonPointsAdapter : IPolygonPoints
                    {

                        private Point[] p;
                        public PolygonPointsAdapter(Point[] p)
                        {
                            this.p = p;
                        }

                        /// <summary>
                        /// Swaps the array this wrapper exposes. The ring accessor uses it to move
                        /// one instance across all rings.
                        /// </summary>
                        public void Set(Point[] p)
                        {
                            this.p = p;
                        }

                        #region IPolygonPoints Members

                        public bool GetPoints(ref Point[] p, ref int count)
                        {
                            p = this.p;
                            // A null array reports a count of 0 and still returns true. Otherwise
                            // count is the array length, so the caller receives the whole array.
                            count = p != null ? p.Length : 0;
                            return true;
                        }

                        public bool LockData(ref IntPtr ptr, ref int size)
                        {
                            throw new NotImplementedException();
                        }

                        public bool UnlockData(IntPtr ptr, int size)
                        {
                            throw new NotImplementedException();
                        }

                        #endregion
                    }
                }

                #endregion

            }
        }
    }
}
