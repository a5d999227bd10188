/*
 * Six parameterless void delegates, each matching one method of _IAimImageViewerContextEvents by
 * name and signature. ComVisible(false) keeps them out of what COM sees when the assembly is
 * exposed to COM.
 */
namespace AimImageViewer40 {
    using System.Runtime.InteropServices;
    
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_AcquisitionLineChangedEventHandler();
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_AcquisitionPointChangedEventHandler();
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_RangeSelectChangedEventHandler();
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_CropEventHandler();
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_ReuseEventHandler();
    
    [ComVisible(false)]
    public delegate void _IAimImageViewerContextEvents_OverlayDeleteEventHandler();
}
