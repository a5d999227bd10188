/*
 * Binds a COM-creatable pulse-distance histogram to managed code with the same member set and
 * DispIds 10 to 18 as the photon count histogram class. `new` creates the native object from the
 * Guid. Each method and property accessor is an extern the runtime forwards, and a failing HRESULT
 * surfaces as an exception. The object has no events, so any change on the native side is seen
 * only by reading its members again.
 */
namespace AimFcsDisplay40 {
    /// <summary>
    /// The Guid must match the native class registration, because creation looks the class up by
    /// it.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("00DF8240-089B-4384-834E-9EA4BD5CCBCC")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AimFcsDisplayPulseDistanceHistogramClass : AimFcsDisplay40.IAimFcsDisplayPulseDistanceHistogram, AimFcsDisplay40.AimFcsDisplayPulseDistanceHistogram {
        /// <summary>
        /// The parent handle is passed as a 32-bit int, so an IntPtr must be converted first.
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
        /// TextToClipboard and TextToFile return nothing, so success shows as the absence of an
        /// exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        public virtual extern void TextToClipboard();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        public virtual extern void TextToFile();
        
        /// <summary>
        /// All nine arguments are passed by value in order: the int Destination, a four-int
        /// rectangle, three double factors, and a Fill flag marshaled as VARIANT_BOOL. Same-typed
        /// neighbours can be swapped without a compile error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        public virtual extern void DrawToDevice([System.Runtime.InteropServices.In] int Destination, [System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height, [System.Runtime.InteropServices.In] double TextFactor, [System.Runtime.InteropServices.In] double LineFactor, [System.Runtime.InteropServices.In] double MarkerTextFactor, [System.Runtime.InteropServices.In] bool Fill);

        /// <summary>
        /// BackgroundColor and ScaleAxisColor are uint properties whose get and set are separate
        /// forwarded calls.
        /// </summary>
        [System.Runtime.InteropServices.DispId(17)]
        public virtual extern uint BackgroundColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        [System.Runtime.InteropServices.DispId(18)]
        public virtual extern uint ScaleAxisColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }
    }
}
