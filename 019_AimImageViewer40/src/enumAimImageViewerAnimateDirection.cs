/*
 * Lists animation directions 0 to 3. Numerically, Both (3) equals Foreward (1) | Backward (2),
 * though the type has no Flags attribute.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerAnimateDirection {
        
        enumAimImageViewerAnimateDirectionNone = 0,
        
        enumAimImageViewerAnimateDirectionForeward = 1,
        
        enumAimImageViewerAnimateDirectionBackward = 2,
        
        enumAimImageViewerAnimateDirectionBoth = 3,
    }
}
