/*
 * A COM interface bound as IUnknown-only (InterfaceType 1), so it has no DispIds and each call
 * goes through the vtable slot given by declaration order. Swapping CopyToClipboard and
 * WriteToFile would call the wrong method. DefaultMember names CopyToClipboard as the default
 * member for reflection-based callers.
 */
namespace AimImageViewer40 {
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImportAttribute()]
    [GuidAttribute("68199907-4060-4EE4-B40D-6680EE29D4C3")]
    [InterfaceTypeAttribute(((short)(1)))]
    [DefaultMemberAttribute("CopyToClipboard")]
    public interface IAimImageViewerText {
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CopyToClipboard();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void WriteToFile();
    }
}
