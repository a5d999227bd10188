/*
 * Names four scroll bars. Value 2 is skipped, so casting 2 to this type gives an unnamed value and
 * Enum.IsDefined returns false for it.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerScrollBar {
        
        eAimImageViewerScrollBarHorizontalInner = 0,
        
        eAimImageViewerScrollBarHorizontalOuter = 1,
        
        eAimImageViewerScrollBarVerticalInner = 3,
        
        eAimImageViewerScrollBarVerticalOuter = 4,
    }
}
