/*
 * Binds managed code to a COM coclass identified by the Guid. `new` creates the native object
 * through COM, and every method, the property and all six events are externs that the runtime
 * forwards instead of running a C# body. Any failing HRESULT comes back as an exception, because
 * no member is marked PreserveSig. Button states come back by overwriting a caller's bool rather
 * than as return values. Events raised by the native object reach managed handlers through the
 * outgoing interface named in ComSourceInterfaces.
 */
namespace AimFcsDisplay40 {
    /// <summary>
    /// The Guid is the class ID that creation looks up, so it must match the native registration.
    /// ClassInterfaceType.None means no class interface is built, so calls go through the
    /// implemented interfaces. The ComSourceInterfaces string is a null-separated list of outgoing
    /// interface names ended by a double null. Naming the events interface there is what lets the
    /// events below be subscribed.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("BACBDA5D-4564-41F2-AF96-4C185BB7EB2B")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces("AimFcsDisplay40._IAimFcsDisplayFitParametersEvents\0\0")]
    public class AimFcsDisplayFitParametersClass : AimFcsDisplay40.IAimFcsDisplayFitParameters, AimFcsDisplay40.AimFcsDisplayFitParameters, AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_Event {
        /// <summary>
        /// The parent window handle travels as a 32-bit int, so a caller holding an IntPtr must
        /// convert it first. The DispId is the number late-bound IDispatch callers use, so changing
        /// it breaks them even if early-bound code still compiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void Create([System.Runtime.InteropServices.In] int ParentWindowHandle);
        
        /// <summary>
        /// The handle comes back as an int; a caller that needs an IntPtr builds one from this
        /// value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern int GetWindowHandle();
        
        /// <summary>
        /// All four ints go in by value, and In marks them as not copied back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void Move([System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height);
        
        /// <summary>
        /// The bool marshals as a COM VARIANT_BOOL by default.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void Show([System.Runtime.InteropServices.In] bool Show);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        public virtual extern int GetModelListCount();
        
        /// <summary>
        /// The entry comes back as a BSTR, which the marshaler copies into a managed string and
        /// then frees. lIndex goes in by value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetModelListEntry([System.Runtime.InteropServices.In] int lIndex);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        public virtual extern void ExecuteFit();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        public virtual extern void ExecuteFitAll();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        public virtual extern void ExecuteUndo();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void ExecuteRedo();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void ExecuteWriteToMethod();
        
        /// <summary>
        /// The answer arrives by overwriting the caller's bool through ref, so C# requires that
        /// variable to be assigned before the call. The four Is...Enabled queries below work the
        /// same way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        public virtual extern void IsFitButtonEnabled(ref bool pbValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void IsFitAllButtonEnabled(ref bool pbValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        public virtual extern void IsUndoButtonEnabled(ref bool pbValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(26)]
        public virtual extern void IsRedoButtonEnabled(ref bool pbValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(27)]
        public virtual extern void IsWriteToMethodButtonEnabled(ref bool pbValue);

        /// <summary>
        /// The get and set accessors are each marked InternalCall, so a read and a write are two
        /// separate native calls.
        /// </summary>
        [System.Runtime.InteropServices.DispId(28)]
        public virtual extern uint BackgroundColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Adding or removing a handler goes through the _Event interface that the class
        /// implements. A handler attached here runs when the native object fires the matching
        /// member of the outgoing interface. The six events are declared in the same order as the
        /// IDs 1 to 6 in AimFcsDisplayFitParametersEventDispids.
        /// </summary>
        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_FitStartedEventHandler FitStarted;

        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_WriteToMethodEventHandler WriteToMethod;

        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_ShowLimitsChangedEventHandler ShowLimitsChanged;

        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_ButtonStateChangedEventHandler ButtonStateChanged;

        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_ModelListChangedEventHandler ModelListChanged;

        public virtual extern event AimFcsDisplay40._IAimFcsDisplayFitParametersEvents_SelectedModelChangedEventHandler SelectedModelChanged;
    }
}
