/*
 * Five fit modes, 0 to 4: all data, a horizontal line, a vertical line, both lines, or reduced
 * data.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerIcsDataFitMode {
        
        eAimImageViewerIcsDataFitModeAllData = 0,
        
        eAimImageViewerIcsDataFitModeHorizontalLine = 1,
        
        eAimImageViewerIcsDataFitModeVerticalLine = 2,
        
        eAimImageViewerIcsDataFitModeHorizontalAndVerticalLine = 3,
        
        eAimImageViewerIcsDataFitModeReducedData = 4,
    }
}
