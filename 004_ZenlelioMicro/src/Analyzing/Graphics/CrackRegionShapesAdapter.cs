/*
 * Adapts a stored CrackRegionShapes collection to the shared crack-region drawing interfaces, so
 * that a renderer can walk every shape and then every contour of each shape. ShapeCollection
 * returns a new accessor whose Advance(null) wraps the first stored shape in a CrackRegionAdapter.
 * Each later Advance call points that same wrapper at the next stored shape instead of allocating
 * a new one. Inside a shape, CrackRegions walks the outer contour first and then each inner
 * contour, again through one reused wrapper. A caller must therefore finish reading an element
 * before advancing, because every element it was given now shows the newest position.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using System.Windows;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    /// <summary>
    /// Draw and fill colors come from the ShapesAdapterDrawFillColor base. This class adds only the
    /// per-shape walk.
    /// </summary>
    class CrackRegionShapesAdapter : ShapesAdapterDrawFillColor<CrackRegionShapes, CrackRegionShape>, Graphics.ICrackRegionShapes
    {
        
        public CrackRegionShapesAdapter(CrackRegionShapes s)
            : base(s)
        {
        }

        #region ICrackRegionShapes Members

        /// <summary>
        /// Every read builds a new accessor over Shapes. A walk should start from a fresh read with
        /// Advance(null).
        /// </summary>
        public IAccessElements<Graphics.ICrackRegionShape> ShapeCollection
        {
            get {
            return new ShapeAccessElementsCrackRegion(Shapes); 
            }
        }

        #endregion


        private class ShapeAccessElementsCrackRegion : ShapeAccessElementsBase<CrackRegionShapes, CrackRegionShape>, IAccessElements<Graphics.ICrackRegionShape>
        {

            public ShapeAccessElementsCrackRegion(CrackRegionShapes crackRegionShapes)
                : base(crackRegionShapes)
            {
            }

            #region IAccessElements<Graphics.ICrackRegionShape> Members

            /// <summary>
            /// Passing null starts the walk and returns false if the collection holds no shapes.
            /// Any other value continues the walk, and the value passed is expected to be the
            /// element returned by the previous call.
            /// </summary>
            public bool Advance(Graphics.ICrackRegionShape current, out Graphics.ICrackRegionShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }


                // The element passed in is not used to find the next shape. The position comes
                // from the base's GetNext.
                CrackRegionShape crackRegionShape = GetNext();
                
                if (crackRegionShape != null)
                {
                    // just re-use the current elem and wrap a new CrackRegionShape around it
                    CrackRegionAdapter crackRegionAdapter = current as CrackRegionAdapter;
                    // The wrapper is changed in place, so the object returned by the previous call
                    // now describes the new shape as well. When the walk ends, next is null and
                    // the wrapper keeps the last shape.
                    crackRegionAdapter.CrackRegionShape = crackRegionShape;
                    next = current;

                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            /// <summary>
            /// Returns null for an empty collection, and Advance reports that null as an empty
            /// walk.
            /// </summary>
            private Graphics.ICrackRegionShape GetFirst()
            {
                CrackRegionShape res = base.GetFirstBase();
                if (res == null)
                    return null;

                return new CrackRegionAdapter(res);
            }

            /// <summary>
            /// Holds only a reference to a stored shape and reads every value from it at the moment
            /// it is asked, so it never goes stale against that shape.
            /// </summary>
            private sealed class CrackRegionAdapter : Graphics.ICrackRegionShape
            {
                private CrackRegionShape crackRegionShape;

                public CrackRegionAdapter(CrackRegionShape crs)
                {
                    this.crackRegionShape = crs;
                }

                public CrackRegionShape CrackRegionShape
                {
                    set { this.crackRegionShape = value; }
                }

                #region ICrackRegionShape Members

                public int ShapeID
                {
                    get { return crackRegionShape.ShapeID; }
                }

                public bool HasHoles
                {
                    get { 
                        // A hole exists only when the inner contour list is present and has at
                        // least one entry. A null list counts as no holes.
                        if (crackRegionShape.InnerCrackRegions != null && crackRegionShape.InnerCrackRegions.Count > 0)
                            return true;
                        return false;
                    }
                }

                public IAccessElements<Graphics.ICrackRegion> CrackRegions
                {
                    get {
                        // An empty outer contour gives null rather than an accessor, so callers
                        // must check for null before walking the contours.
                        if (crackRegionShape.OuterCrackRegion.IsEmpty)
                            return null;
                        return new CrackRegionsAccess(crackRegionShape.OuterCrackRegion, crackRegionShape.InnerCrackRegions); }
                }

                #endregion

                #region IShape Members

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return crackRegionShape.GetBoundingBox(ref boundingBox);
                }

                #endregion

                /// <summary>
                /// Yields the outer contour as element 0 and then the inner contours in list order,
                /// all through one wrapper created on the first call.
                /// </summary>
                private class CrackRegionsAccess : IAccessElements<ICrackRegion>
                {
                    private CrackRegionAdapter crackRegionAdapter = null;
                    /// <summary>
                    /// 0 means the walk has not started. After that, pos - 1 is the index of the
                    /// next inner contour to hand out.
                    /// </summary>
                    private int pos = 0;

                    private Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo outerCrackRegion;

                    private IList<Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo> innerCrackRegions = null;

                    public CrackRegionsAccess(Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo outerCrackRegion, IList<Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo> innerCrackRegions)
                    {
                        this.innerCrackRegions = innerCrackRegions;
                        this.outerCrackRegion = outerCrackRegion;
                    }

                    #region IAccessElements<ICrackRegion> Members

                    public bool Advance(ICrackRegion current, out ICrackRegion next)
                    {
                        if (current == null)
                        {// 0, 1, 2, ... n-1
                            // Restarting the walk on the same accessor throws, so a second walk
                            // needs a new CrackRegions read.
                            if (pos != 0)
                                throw new InvalidOperationException("GetFirst can only be called once");

                            crackRegionAdapter = new CrackRegionAdapter(outerCrackRegion);
 
                            next = crackRegionAdapter;

                            pos = 1;

                            return true;
                        }
                        else
                        {
                            if (pos == 0)
                                throw new InvalidOperationException("GetFirst must be called first");

                            // For example, with two inner contours: the start sets pos to 1, the
                            // next calls give inner[0] (pos becomes 2) and inner[1] (pos becomes
                            // 3), and then 3 - 1 = 2 is not below 2, so the walk ends. A null
                            // inner list ends the walk right after the outer contour.
                            if (this.innerCrackRegions != null && pos - 1 < innerCrackRegions.Count)
                            {
                                CrackRegionAdapter ccr = current as CrackRegionAdapter;
                                ccr.CrackContour = innerCrackRegions[pos - 1];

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

                    /// <summary>
                    /// Wraps one ContourInfo. Its CrackContour setter is how the accessor moves
                    /// this single instance from contour to contour.
                    /// </summary>
                    private class CrackRegionAdapter : ICrackRegion
                    {

                        private Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo ci;
                        public CrackRegionAdapter(Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo ci)
                        {
                            this.ci = ci;
                        }

                        public Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo CrackContour
                        {
                            set { ci = value; }
                        }
                        
                        #region ICrackRegion Members

                        public Point StartPosition
                        {
                            get
                            { 
                                return ci.Start;
                            }
                        }

                        /// <summary>
                        /// Hands back whatever PackedCracks and CracksCount hold and always reports
                        /// success. The count comes from CracksCount, not from the array length.
                        /// </summary>
                        public bool GetCracks(ref ushort[] p, ref int count)
                        {
                            p = ci.PackedCracks;
                            count = ci.CracksCount;
                            return true;
                        }

                        public bool LockData(ref IntPtr ptr, ref int size, ref int cracksCount)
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

            }
        }

    }
}
