/*
 * Names the axes X, Y, Z, T and C as 1 to 5, keeping 0 for None, which is also what an unassigned
 * value holds.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerCoordinate {
        
        eAimImageViewerCoordinateNone = 0,
        
        eAimImageViewerCoordinateX = 1,
        
        eAimImageViewerCoordinateY = 2,
        
        eAimImageViewerCoordinateZ = 3,
        
        eAimImageViewerCoordinateT = 4,
        
        eAimImageViewerCoordinateC = 5,
    }
}
