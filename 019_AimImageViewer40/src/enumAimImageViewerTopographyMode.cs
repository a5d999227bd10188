/*
 * Six modes numbered 0 to 5. CenterOfGravity comes first and is what an unassigned field holds,
 * followed by Maximum, FirstMaximum, LastMaximum, FirstIntensity and LastIntensity.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerTopographyMode {
        
        eAimImageViewerTopographyModeCenterOfGravity = 0,
        
        eAimImageViewerTopographyModeMaximum = 1,
        
        eAimImageViewerTopographyModeFirstMaximum = 2,
        
        eAimImageViewerTopographyModeLastMaximum = 3,
        
        eAimImageViewerTopographyModeFirstIntensity = 4,
        
        eAimImageViewerTopographyModeLastIntensity = 5,
    }
}
