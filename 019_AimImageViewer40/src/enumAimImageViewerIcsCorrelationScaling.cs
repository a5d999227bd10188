/*
 * Picks one of three scalings: Pixels (0, also the value of an unassigned field), Distance (1) or
 * Time (2).
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerIcsCorrelationScaling {
        
        eAimImageViewerIcsCorrelationScalingPixels = 0,
        
        eAimImageViewerIcsCorrelationScalingDistance = 1,
        
        eAimImageViewerIcsCorrelationScalingTime = 2,
    }
}
