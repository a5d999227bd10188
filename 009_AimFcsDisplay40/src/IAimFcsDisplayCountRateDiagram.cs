/*
 * Declares a dual COM count-rate diagram interface with the same seven methods and DispIds 10 to
 * 16 as the correlation diagram interface. Its vtable is built from the members written here, in
 * order after IDispatch's, not from the inherited IAimFcsDisplayDiagram. Reordering or inserting a
 * member therefore shifts the slots that early-bound callers rely on. Late-bound callers use the
 * DispIds, and failing HRESULTs come back as exceptions.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.Guid("ED07C20C-9B09-4C59-8DAB-3A38D9F27DB7")]
    public interface IAimFcsDisplayCountRateDiagram : AimFcsDisplay40.IAimFcsDisplayDiagram {
        /// <summary>
        /// The parent window handle is passed as a 32-bit int, so an IntPtr must be converted
        /// first.
        /// </summary>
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
        
        /// <summary>
        /// Both text exports return nothing, so success shows as the absence of an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        void TextToClipboard();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        void TextToFile();
        
        /// <summary>
        /// All nine arguments go in by value: an int Destination, a four-int rectangle, three
        /// double factors and a Fill flag marshaled as VARIANT_BOOL. Swapping same-typed neighbours
        /// compiles but sends different values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        void DrawToDevice([System.Runtime.InteropServices.In] int Destination, [System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height, [System.Runtime.InteropServices.In] double TextFactor, [System.Runtime.InteropServices.In] double LineFactor, [System.Runtime.InteropServices.In] double MarkerTextFactor, [System.Runtime.InteropServices.In] bool Fill);
    }
}
