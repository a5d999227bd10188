/*
 * Binds a COM-creatable table object to managed code. Every method and property is forwarded to
 * the native object, and one Changed event is relayed through the outgoing interface named in
 * ComSourceInterfaces. Besides the four window calls, it exports text, opens a properties dialog,
 * reads and sets scrollbar state per enumAimFcsDisplayScrollBar value, and holds two colors and
 * three sizes. Results with more than one value, such as the scrollbar's four numbers or the text,
 * come back through out parameters. Failing HRESULTs are raised as exceptions.
 */
namespace AimFcsDisplay40 {
    /// <summary>
    /// The ComSourceInterfaces string lists outgoing interface names separated by nulls and ended
    /// by a double null. Naming the table events interface there is what lets Changed be
    /// subscribed. The Guid must match the native registration.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("A2698835-9B5A-402C-8580-C9025B0611FB")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces("AimFcsDisplay40._IAimFcsDisplayTableEvents\0\0")]
    public class AimFcsDisplayTableClass : AimFcsDisplay40.IAimFcsDisplayTable, AimFcsDisplay40.AimFcsDisplayTable, AimFcsDisplay40._IAimFcsDisplayTableEvents_Event {
        /// <summary>
        /// The parent window handle is a 32-bit int, so convert an IntPtr before passing it.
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
        /// CopyToClipboard and WriteToFile take no arguments and return nothing, so a failure
        /// reaches the caller only as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        public virtual extern void CopyToClipboard();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        public virtual extern void WriteToFile();
        
        /// <summary>
        /// Rows selects a value of enumAimFcsDisplayTableTextRows. The text returns as a BSTR out
        /// parameter, which the marshaler copies into a managed string and frees.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        public virtual extern void GetText([System.Runtime.InteropServices.In] AimFcsDisplay40.enumAimFcsDisplayTableTextRows Rows, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string Text);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        public virtual extern void PropertiesDialog();
        
        /// <summary>
        /// One call fills all four out ints for the chosen scrollbar, so they are read together
        /// rather than one at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        public virtual extern void GetScrollbarProperties([System.Runtime.InteropServices.In] AimFcsDisplay40.enumAimFcsDisplayScrollBar ScrollBar, out int Minimum, out int lMaximum, out int PageSize, out int Position);
        
        /// <summary>
        /// Position goes in by value. Calling GetScrollbarProperties afterwards shows the position
        /// the native object kept.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void SetScrollbarPosition([System.Runtime.InteropServices.In] AimFcsDisplay40.enumAimFcsDisplayScrollBar ScrollBar, [System.Runtime.InteropServices.In] int Position);

        /// <summary>
        /// Both colors are uint properties; each get and set is its own forwarded call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(25)]
        public virtual extern uint BackgroundColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        [System.Runtime.InteropServices.DispId(26)]
        public virtual extern uint TextColor { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// The three External sizes are plain int properties with forwarded accessors. Nothing on
        /// the managed side validates them or ties them together.
        /// </summary>
        [System.Runtime.InteropServices.DispId(27)]
        public virtual extern int ExternalScrollbarSize { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        [System.Runtime.InteropServices.DispId(28)]
        public virtual extern int ExternalDisplayWidth { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        [System.Runtime.InteropServices.DispId(29)]
        public virtual extern int ExternalDisplayHeight { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Adding a handler goes through the _Event interface the class implements.
        /// AimFcsDisplayTableEventDispids names 1 for Changed.
        /// </summary>
        public virtual extern event AimFcsDisplay40._IAimFcsDisplayTableEvents_ChangedEventHandler Changed;
    }
}
