/*
 * Wraps a COM-creatable dialog object whose single forwarded call, ReCorrelate, takes a parent
 * window handle as a 32-bit int and a data set as a raw IUnknown pointer. Because of that pointer,
 * the compiler cannot check the data set's type.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("155B64E0-BA56-4DB6-84C0-E1E2CC9CD395")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AimFcsDisplayReCorrelateDialogClass : AimFcsDisplay40.IAimFcsDisplayReCorrelateDialog, AimFcsDisplay40.AimFcsDisplayReCorrelateDialog {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void ReCorrelate([System.Runtime.InteropServices.In] int ParentWindowHandle, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pDataSet);
    }
}
