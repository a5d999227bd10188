/*
 * Six filters: none at 0, median at 1, lowpass and highpass at 2 and 3, and their Butterworth
 * forms at 4 and 5.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerTopographyFilter {
        
        eAimImageViewerTopographyNoFilter = 0,
        
        eAimImageViewerTopographyMedianFilter = 1,
        
        eAimImageViewerTopographyLowpassFilter = 2,
        
        eAimImageViewerTopographyHighpassFilter = 3,
        
        eAimImageViewerTopographyLowpassButterworthFilter = 4,
        
        eAimImageViewerTopographyHighpassButterworthFilter = 5,
    }
}
