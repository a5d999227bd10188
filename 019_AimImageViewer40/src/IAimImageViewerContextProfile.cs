/*
 * A one-method COM interface: GetCutLineLength, DispId 11, returns a double from the COM object
 * that the runtime wrapper forwards the call to.
 */
namespace AimImageViewer40 {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImportAttribute()]
    [GuidAttribute("E577BF47-B6AA-4806-B0F1-4F5680BDE9DF")]
    [TypeLibTypeAttribute(((short)(4160)))]
    public interface IAimImageViewerContextProfile {
        
        [DispIdAttribute(11)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        double GetCutLineLength();
    }
}
