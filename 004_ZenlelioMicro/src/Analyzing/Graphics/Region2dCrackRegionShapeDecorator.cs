/*
 * Presents one analysed Region2d as a crack-region shape, so region results can be drawn like
 * stored crack-region shapes. The shape's identity, class, holes and bounding box come straight
 * from the region. All answers fall back to 0, false or null when no region is set. CrackRegions
 * walks contour 0 (the region itself) and then each inner region, through one
 * RegionContourCrackRegionDecorator whose contour number is advanced on every step.
 */
using System;

using System.Windows;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Analyzing.Regions;


namespace Zenlelio.Micro.Analyzing.Graphics
{
    class Region2dCrackRegionShapeDecorator : ICrackRegionShape
    {
        private Region2d region = null;

        public Region2dCrackRegionShapeDecorator(Region2d region2d)
        {
            SetRegion2d(region2d);
        }

        /// <summary>
        /// Each CrackRegions read makes a new enumerator starting at contour 0.
        /// </summary>
        private sealed class CrackRegionEnumerator : IAccessElements<ICrackRegion>
        {
            private Region2d region = null;

            /// <summary>
            /// Number of the contour the next call will return. 0 means the walk has not started.
            /// </summary>
            private int curContour = 0;

            public CrackRegionEnumerator(Region2d region2d)
            {
                region = region2d;
            }

            #region IAccessElements<ICrackRegion> Members

            public bool Advance(ICrackRegion current, out ICrackRegion next)
            {
                // The first call must pass null. It creates the single contour wrapper for contour
                // 0, and every later call reuses that wrapper.
                if (curContour == 0)
                {
                    if (current != null)
                    {
                        throw new System.InvalidOperationException("on first call, current must be null");
                    }

                    int contourNo = GetContourCount();

                    if (contourNo == 0)
                    {
                        next = null;
                        return false;
                    }

                    next = new RegionContourCrackRegionDecorator(region, curContour);

                    curContour++;

                    return true;	
                }

                // For example, a region with two inner regions has 3 contours: the calls return
                // contours 0, 1 and 2, and the fourth call finds 3 >= 3 and returns false.
                int contourCount = GetContourCount();

                if (curContour >= contourCount)
                {
                    next = null;
                    return false;
                }
                
                // Moves the wrapper already handed out to the next contour, so an earlier
                // reference now shows the new contour.
                RegionContourCrackRegionDecorator rcrd = current as RegionContourCrackRegionDecorator;
                rcrd.SetContourNo(curContour);
                next = current;

                curContour++;
                return true;
            }

            private int GetContourCount()
            {
                if (region != null)
                {
                    // One outer contour plus one per inner region, since region.Count is also what
                    // HasHoles tests.
                    int contours = region.Count + 1;
                    return contours;
                }
                else
                    return 0;
            }
            #endregion
        }

        #region ICrackRegionShape Members

        /// <summary>
        /// True only when a region is set and it has at least one inner region.
        /// </summary>
        public bool HasHoles
        {
            get {
                if (region != null)
                {
                    if (region.Count > 0)
                        return true;
                    return false;
                }
                return false; 
            }
        }

        public IAccessElements<ICrackRegion> CrackRegions
        {
            get { 
                if (region != null)
                    return new CrackRegionEnumerator(region);
                return null;
            }
        }

        /// <summary>
        /// Without a region the ID is 0, and ClassID below likewise falls back to 0.
        /// </summary>
        public int ShapeID
        {
            get {
                if (region != null)
                    return region.ID;
                return 0; }
        }

        public int ClassID
        {
            get
            {
                if (region != null)
                    return region.Class;
                return 0;
            }
        }
        #endregion

        #region IShape Members

        /// <summary>
        /// Fills the box from the region and returns true. Without a region the box is left
        /// unchanged and the result is false.
        /// </summary>
        public bool GetBoundingBox(ref Rect boundingBox)
        {
            if (region != null)
            {
                boundingBox = region.GetBoundingRectangle();
                return true;
            }
            return false;
        }

        #endregion

        public void SetRegion2d(Region2d region2d)
        {
            region = region2d;
        }
    }
}
