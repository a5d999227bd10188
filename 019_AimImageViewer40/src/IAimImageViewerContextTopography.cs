/*
 * A COM interface whose calls the runtime forwards to a COM object. It has one command,
 * SetHeightThresholdsToDataRange, and five getters, DispIds 32 to 36, that each return an
 * interface pointer as a plain object. With no InterfaceType attribute a ComImport interface is
 * dual, so early-bound calls use vtable slots in declaration order and late-bound ones use the
 * DispIds. TypeLibType 4160 is FDispatchable (4096) plus FDual (64).
 */
namespace AimImageViewer40 {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImportAttribute()]
    [GuidAttribute("C26E1FBD-3007-4E82-8A1A-03F28B147213")]
    [TypeLibTypeAttribute(((short)(4160)))]
    public interface IAimImageViewerContextTopography {
        
        [DispIdAttribute(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetHeightThresholdsToDataRange();
        
        /// <summary>
        /// The result arrives as an IUnknown-based runtime wrapper. Casting it to the needed
        /// interface does a QueryInterface, and the cast throws InvalidCastException if the object
        /// lacks that interface.
        /// </summary>
        [DispIdAttribute(32)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Stack();
        
        [DispIdAttribute(33)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object HeightMap();
        
        [DispIdAttribute(34)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Intensity();
        
        [DispIdAttribute(35)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object ProfileOverlay();
        
        [DispIdAttribute(36)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object MeasureOverlay();
    }
}
