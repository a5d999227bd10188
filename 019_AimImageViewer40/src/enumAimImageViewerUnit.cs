/*
 * Chooses Automatic (0) or a fixed unit of seconds, minutes or hours (1 to 3).
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerUnit {
        
        eAimImageViewerUnitAutomatic = 0,
        
        eAimImageViewerUnitSeconds = 1,
        
        eAimImageViewerUnitMinutes = 2,
        
        eAimImageViewerUnitHours = 3,
    }
}
