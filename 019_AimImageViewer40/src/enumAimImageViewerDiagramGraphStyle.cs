/*
 * Eleven graph styles, 0 to 10: two automatic modes at 0 and 1, Line at 2, and named shapes from
 * Box at 3 to BeamH at 10.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerDiagramGraphStyle {
        
        /// <summary>
        /// Zero is Automatic, so an unassigned field of this type reads as the automatic style.
        /// </summary>
        eAimImageViewerDiagramGraphStyleAutomatic = 0,
        
        eAimImageViewerDiagramGraphStyleAutomaticBlack = 1,
        
        eAimImageViewerDiagramGraphStyleLine = 2,
        
        eAimImageViewerDiagramGraphStyleBox = 3,
        
        eAimImageViewerDiagramGraphStyleStar = 4,
        
        eAimImageViewerDiagramGraphStyleDiagonalCross = 5,
        
        eAimImageViewerDiagramGraphStyleOrthogonalCross = 6,
        
        eAimImageViewerDiagramGraphStyleTriangleUp = 7,
        
        eAimImageViewerDiagramGraphStyleTriangleDown = 8,
        
        eAimImageViewerDiagramGraphStyleBeamI = 9,
        
        eAimImageViewerDiagramGraphStyleBeamH = 10,
    }
}
