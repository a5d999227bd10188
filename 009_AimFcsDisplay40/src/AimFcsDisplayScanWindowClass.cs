/*
 * Wraps a COM-creatable scan window with one forwarded call. It takes a controller as IUnknown, a
 * parent window, start and end coordinates on three axes as doubles, and a position count per axis
 * as ints.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("8D46CF41-F3F8-4C08-8513-0CFCA55A87D7")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AimFcsDisplayScanWindowClass : AimFcsDisplay40.IAimFcsDisplayScanWindow, AimFcsDisplay40.AimFcsDisplayScanWindow {
        /// <summary>
        /// All eleven arguments go in by value in the order listed, so swapping two doubles or two
        /// counts still compiles but sends different values. The controller crosses as an untyped
        /// IUnknown pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void Scan([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object FcsController, [System.Runtime.InteropServices.In] int ParentWindowHandle, [System.Runtime.InteropServices.In] double StartX, [System.Runtime.InteropServices.In] double StartY, [System.Runtime.InteropServices.In] double StartZ, [System.Runtime.InteropServices.In] double EndX, [System.Runtime.InteropServices.In] double EndY, [System.Runtime.InteropServices.In] double EndZ, [System.Runtime.InteropServices.In] int PositionsX, [System.Runtime.InteropServices.In] int PositionsY, [System.Runtime.InteropServices.In] int PositionsZ);
    }
}
