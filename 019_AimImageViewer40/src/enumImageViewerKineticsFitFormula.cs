/*
 * Selects no fit (0), or a fit with one (1) or two (2) exponential components.
 */
namespace AimImageViewer40 {
    
    
    public enum enumImageViewerKineticsFitFormula {
        
        eImageViewerKineticsFitFormulaNone = 0,
        
        eImageViewerKineticsFitFormulaOneExponentialComponent = 1,
        
        eImageViewerKineticsFitFormulaTwoExponentialComponents = 2,
    }
}
