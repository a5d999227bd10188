/*
 * Map types: None at 0, Diffusion at 1 and NumberParticles at 2.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerIcsMapType {
        
        eAimImageViewerIcsMapTypeNone = 0,
        
        eAimImageViewerIcsMapTypeDiffusion = 1,
        
        eAimImageViewerIcsMapTypeNumberParticles = 2,
    }
}
