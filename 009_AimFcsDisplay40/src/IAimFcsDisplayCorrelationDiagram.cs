/*
 * Declares a dual COM diagram interface with seven methods holding DispIds 10 to 16: the four
 * window calls, two text exports and DrawToDevice. The runtime builds its vtable from the members
 * written here, in order after IDispatch's, and not from IAimFcsDisplayDiagram. So the listed
 * order alone fixes the slots early-bound callers use, and moving a member breaks them. Failing
 * HRESULTs surface as exceptions.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.Guid("D11AD139-89EA-4069-B3F9-2434ED871098")]
    public interface IAimFcsDisplayCorrelationDiagram : AimFcsDisplay40.IAimFcsDisplayDiagram {
        /// <summary>
        /// The parent handle is a 32-bit int, so an IntPtr must be converted before the call.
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
        /// TextToClipboard and TextToFile take nothing and return nothing; a caller sees a failure
        /// only as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        void TextToClipboard();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        void TextToFile();
        
        /// <summary>
        /// Nine by-value arguments: an int Destination, a four-int rectangle, three double factors
        /// and Fill marshaled as VARIANT_BOOL. Same-typed neighbours can be swapped without a
        /// compile error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        void DrawToDevice([System.Runtime.InteropServices.In] int Destination, [System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height, [System.Runtime.InteropServices.In] double TextFactor, [System.Runtime.InteropServices.In] double LineFactor, [System.Runtime.InteropServices.In] double MarkerTextFactor, [System.Runtime.InteropServices.In] bool Fill);
    }
}
