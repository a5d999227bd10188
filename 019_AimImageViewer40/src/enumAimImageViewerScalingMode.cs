/*
 * Chooses between Automatic (0) and TimeRange (1) scaling.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerScalingMode {
        
        eAimImageViewerScalingModeAutomatic = 0,
        
        eAimImageViewerScalingModeTimeRange = 1,
    }
}
