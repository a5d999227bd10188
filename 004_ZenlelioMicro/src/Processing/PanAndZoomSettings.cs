/*
 * Value type holding zoom, an optional region of interest and a per-image size limit for an
 * export; callers copy it out, change the copy and assign it back. A default struct has Zoom 0, so
 * SetDefault must run to get Zoom 1 and no size limit.
 */
using System.Windows;
using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Pan and zoom settings (in case of zoom, pan rgns are missing and get computed by export)
    /// </summary>
    public struct PanAndZoomSettings
    {
        /// <summary>
        /// zoom >1 zooms in , zoom < 1 zooms out, zoom=1 no scaling
        /// </summary>
        public Double Zoom;
        /// <summary>
        /// full image (ROI=null)
        /// or rectangle given in reference coordinates of image
        /// </summary>

        public System.Nullable<Int32Rect> ROI;
        /// <summary>
        /// positive: when width or height of region to write > dimLimit then zoom image to fit that limit.
        /// In RGB case > use long side
        /// negative: no zoom
        /// </summary>
        public Int32 MaxWidthOrHeightPerImage;


        public void SetDefault()
        {
            Zoom = 1.0;
            MaxWidthOrHeightPerImage = -1;
        }

        public bool IsROIValid()
        {
            return ROI.HasValue;
        }

        public bool IsMaxWidthOrHeightValid()
        {
            // Only limits above 1 count here; 0, 1 and the -1 set by SetDefault all read as no
            // limit.
            return (MaxWidthOrHeightPerImage > 1);
        }

    }
}
