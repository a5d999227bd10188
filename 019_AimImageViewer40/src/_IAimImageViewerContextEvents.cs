/*
 * The event methods of a COM object, declared as a dispatch-only interface (InterfaceType 2,
 * TypeLibType 4096). Calls reach it only through IDispatch::Invoke with DispIds 1 to 6, so
 * declaration order does not matter here but the DispIds must not change. Each method takes no
 * arguments and returns nothing, the same shape as the delegate with the matching name in
 * EventHandlers.cs.
 */
namespace AimImageViewer40 {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [TypeLibTypeAttribute(((short)(4096)))]
    [InterfaceTypeAttribute(((short)(2)))]
    [GuidAttribute("BBF4674C-1873-4D93-80C6-8BF8A2D7DDDC")]
    [ComImportAttribute()]
    public interface _IAimImageViewerContextEvents {
        
        [DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AcquisitionLineChanged();
        
        [DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AcquisitionPointChanged();
        
        [DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RangeSelectChanged();
        
        [DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Crop();
        
        [DispIdAttribute(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Reuse();
        
        [DispIdAttribute(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OverlayDelete();
    }
}
