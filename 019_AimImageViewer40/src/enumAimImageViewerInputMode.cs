/*
 * Eight input modes numbered consecutively 0 to 7. None at 0 is also what an unassigned field of
 * this type holds.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerInputMode {
        
        eAimImageViewerInputModeNone = 0,
        
        eAimImageViewerInputModeOverlay = 1,
        
        eAimImageViewerInputModeInnerZoom = 2,
        
        eAimImageViewerInputModeOuterZoom = 3,
        
        eAimImageViewerInputModeHotSpot = 4,
        
        eAimImageViewerInputModeCrop = 5,
        
        eAimImageViewerInputModeRoi = 6,
        
        eAimImageViewerInputModeFcs = 7,
    }
}
