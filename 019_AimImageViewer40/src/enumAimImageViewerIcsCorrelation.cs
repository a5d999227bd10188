/*
 * Seven correlation choices. Auto-correlation takes 0 to 2 and cross-correlation takes 3 to 5,
 * each as spatial, temporal or both. A cross-correlation between two locations is at 6.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerIcsCorrelation {
        
        eAimImageViewerIcsAutoCorrelationSpatial = 0,
        
        eAimImageViewerIcsAutoCorrelationTemporal = 1,
        
        eAimImageViewerIcsAutoCorrelationSpatialAndTemporal = 2,
        
        eAimImageViewerIcsCrossCorrelationSpatial = 3,
        
        eAimImageViewerIcsCrossCorrelationTemporal = 4,
        
        eAimImageViewerIcsCrossCorrelationSpatialAndTemporal = 5,
        
        eAimImageViewerIcsCrossCorrelationBetweenTwoLocations = 6,
    }
}
