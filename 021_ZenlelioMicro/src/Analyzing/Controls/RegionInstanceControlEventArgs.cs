/*
 * Carries the region picked in a region control to SelectedItemChanged listeners; the constructor
 * stores it, null included, as given.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// RegionInstance选取改变事件类
    /// </summary>
    public class RegionInstanceControlEventArgs:EventArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public RegionInstanceControlEventArgs(Region2dInstance selectedRegionInstance)
        {
            this.selectedRegionInstance = selectedRegionInstance;
        }

        #region Field

        public Region2dInstance selectedRegionInstance;

        #endregion

        #region Property

        /// <summary>
        /// Reads the public field, so both always give the same reference.
        /// </summary>
        public Region2dInstance SelectedRegionInstance
        {
            get { return selectedRegionInstance; }
        }

        #endregion
    }
}
