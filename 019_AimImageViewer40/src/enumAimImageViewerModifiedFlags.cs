/*
 * Twenty change flags, each a distinct power of two from 1 (2^0) to 524288 (2^19), so several can
 * be ORed into one int and tested with a mask. For example, HotSpot | Zoom = 3, and (3 &
 * eAimImageViewerModifiedZoom) != 0 is true.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerModifiedFlags {
        
        /// <summary>
        /// There is no zero member and no Flags attribute, so ToString on a combined value such as
        /// 3 prints "3" rather than member names.
        /// </summary>
        eAimImageViewerModifiedHotSpot = 1,
        
        eAimImageViewerModifiedZoom = 2,
        
        eAimImageViewerModifiedColors = 4,
        
        eAimImageViewerModifiedInputMode = 8,
        
        eAimImageViewerModifiedImageList = 16,
        
        eAimImageViewerModifiedAnimate = 32,
        
        eAimImageViewerModifiedCoLocalization = 64,
        
        eAimImageViewerModifiedHistogram = 128,
        
        eAimImageViewerModifiedMeanRoi = 256,
        
        eAimImageViewerModifiedProfile = 512,
        
        eAimImageViewerModifiedUnmixing = 1024,
        
        eAimImageViewerModifiedOverlayMode = 2048,
        
        eAimImageViewerModifiedLineScan = 4096,
        
        eAimImageViewerModifiedRangeSelect = 8192,
        
        eAimImageViewerModifiedPointScan = 16384,
        
        eAimImageViewerModifiedDirectory = 32768,
        
        eAimImageViewerModifiedDirectoryEntry = 65536,
        
        eAimImageViewerModifiedTopography = 131072,
        
        eAimImageViewerModifiedIcs = 262144,
        
        eAimImageViewerModifiedScrollBar = 524288,
    }
}
