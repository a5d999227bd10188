/*
 * Chooses between the Mean (0) and Area (1) modes.
 */
namespace AimImageViewer40 {
    
    
    public enum enumMeanRoiMode {
        
        eMeanRoiModeMean = 0,
        
        eMeanRoiModeArea = 1,
    }
}
