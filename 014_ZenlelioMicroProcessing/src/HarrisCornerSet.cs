/*
 * Holds the corners found for one image subset, together with a copy of that subset's bounds.
 */
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    public class HarrisCornerSet
    {
        #region Properties

        public SubsetBounds OwnerBounds
        {
            get;
            set;
        }

        public List<HarrisCorner> HarrisCorners
        {
            get;
            set;
        }

        #endregion
    }
}
