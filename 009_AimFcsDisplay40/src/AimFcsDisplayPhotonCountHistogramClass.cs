/*
 * Binds a COM-creatable histogram object to managed code. `new` creates the native object from the
 * Guid, and every method and property accessor is an extern the runtime forwards across the
 * interop boundary. Failing HRESULTs are raised as exceptions. A caller hands it a parent window,
 * sizes and shows it, exports its text, renders it with DrawToDevice, and reads or sets two uint
 * colors. It declares no events and names no source interface.
 */
namespace AimFcsDisplay40 {
    /// <summary>
    /// The Guid is the class ID that creation passes to COM, so it must stay in step with the
    /// native registration. ClassInterfaceType.None routes calls through the two implemented
    /// interfaces.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("9A8D8C05-F42B-4963-903A-4D74B7730710")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AimFcsDisplayPhotonCountHistogramClass : AimFcsDisplay40.IAimFcsDisplayPhotonCountHistogram, AimFcsDisplay40.AimFcsDisplayPhotonCountHistogram {
        /// <summary>
        /// The parent handle is a 32-bit int, so an IntPtr must be converted before the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void Create([System.Runtime.InteropServices.In] int ParentWindowHandle);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern int GetWindowHandle();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void Move([System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void Show([System.Runtime.InteropServices.In] bool Show);
        
        /// <summary>
        /// TextToClipboard and TextToFile take no arguments and return nothing, so a caller learns
        /// of a failure through the exception the marshaler raises.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        public virtual extern void TextToClipboard();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        public virtual extern void TextToFile();
        
        /// <summary>
        /// All nine arguments go in by value: the int Destination, the four-int rectangle, three
        /// double factors, and Fill marshaled as VARIANT_BOOL. Swapping two neighbours of the same
        /// type still compiles but sends different values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        public virtual extern void DrawToDevice([System.Runtime.InteropServices.In] int Destination, [System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height, [System.Runtime.InteropServices.In] double TextFactor, [System.Runtime.InteropServices.In] double LineFactor, [System.Runtime.InteropServices.In] double MarkerTextFactor, [System.Runtime.InteropServices.In] bool Fill);

        /// <summary>
        /// Each color accessor is forwarded on its own, so a get after a set reads whatever value
        /// the native object stored.
        /// </summary>
        [System.Runtime.InteropServices.DispId(17)]
        public virtual extern uint BackgroundColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        [System.Runtime.InteropServices.DispId(18)]
        public virtual extern uint ScaleAxisColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }
    }
}
