/*
 * Presents one contour of a Region2d as a crack region. Contour 0 is the region itself, and
 * contour k is InnerRegions[k - 1]. The start position and packed cracks are read from whichever
 * region the current contour number selects. SetContourNo lets an enumerator move one instance
 * through all contours of the region.
 */
using System;

using System.Windows;

using Zenlelio.Micro.Graphics;


namespace Zenlelio.Micro.Analyzing.Graphics
{
    class RegionContourCrackRegionDecorator : ICrackRegion
    {
        private Zenlelio.Micro.Analyzing.Regions.Region2d region = null;

        /// <summary>
        /// 0 selects the region itself. A higher value selects an inner region, one-based.
        /// </summary>
        private int contourNo = 0;

        public RegionContourCrackRegionDecorator(Zenlelio.Micro.Analyzing.Regions.Region2d region2D, int contourNo)
        {
            region = region2D;
            this.contourNo = contourNo;
        }

        #region ICrackRegion Members

        public Point StartPosition
        {
            get {
                
                // Without a region, StartPosition is the default point (0, 0).
                Zenlelio.Micro.Analyzing.Regions.Region2d curRegion = GetRegion();
                if (curRegion != null)
                {
                    return new Point(curRegion.StartX, curRegion.StartY);
                }

                return new Point();
            }
        }

        /// <summary>
        /// Without a region, p and count are left untouched and the result is false.
        /// </summary>
        public bool GetCracks(ref ushort[] p, ref int count)
        {
            Zenlelio.Micro.Analyzing.Regions.Region2d curRegion = GetRegion();
            if (curRegion != null)
            {
                p = curRegion.GetCracksPacked();
                count = curRegion.CrackCount;
                return true;
            }

            return false;
        }

        // not implemented for region
        public bool LockData(ref IntPtr ptr, ref int size, ref int cracksCount)
        {
            throw new NotImplementedException("Method currently not implemented");
        }

        public bool UnlockData(IntPtr ptr, int size)
        {
            throw new NotImplementedException("Method currently not implemented");
        }
        #endregion

        /// <summary>
        /// Changes the contour that later reads refer to. Existing references to this object see
        /// the change.
        /// </summary>
        public void SetContourNo(int contourNo)
        {
            this.contourNo = contourNo;
        }
        /// <summary>
        /// For example, contour number 2 resolves to InnerRegions[1], the second inner region.
        /// </summary>
        private Zenlelio.Micro.Analyzing.Regions.Region2d GetRegion()
        {
            if (region != null)
            {
                if (contourNo == 0)
                {
                    return region;
                }
                else
                {
                    return region.InnerRegions[contourNo - 1];
                }
            }
            
            return null;
        }
    }
}
