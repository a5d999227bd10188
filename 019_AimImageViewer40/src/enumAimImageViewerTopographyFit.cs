/*
 * Fit shapes: none at 0, then sphere, cylinder and plane at 1 to 3.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerTopographyFit {
        
        eAimImageViewerTopographyNoFit = 0,
        
        eAimImageViewerTopographySphereFit = 1,
        
        eAimImageViewerTopographyCylinderFit = 2,
        
        eAimImageViewerTopographyPlaneFit = 3,
    }
}
