/*
 * Chooses Maximum (0, the unassigned value) or Fixed (1) scaling.
 */
namespace AimImageViewer40 {
    
    
    public enum enumHistogramScalingMode {
        
        eHistogramScalingModeMaximum = 0,
        
        eHistogramScalingModeFixed = 1,
    }
}
