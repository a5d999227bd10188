/*
 * Declares a COM interface with four calls: Create takes a parent window, GetWindowHandle returns
 * one, Move takes a rectangle and Show takes a flag. With no InterfaceType attribute, a ComImport
 * interface defaults to dual. Declaration order therefore fixes the vtable slots after
 * IDispatch's, and reordering members breaks early-bound calls. The DispIds serve late-bound
 * callers.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.Guid("112697D5-23E3-45BF-80CF-9EA104BB57A4")]
    public interface IAimFcsDisplayCoincidenceDiagram {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        void Create([System.Runtime.InteropServices.In] int ParentWindowHandle);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        int GetWindowHandle();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        void Move([System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        void Show([System.Runtime.InteropServices.In] bool Show);
    }
}
