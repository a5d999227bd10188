/*
 * Wraps a COM-creatable dialog object with two forwarded calls. PinholeAdjustment receives a
 * controller object, a parent window, a detector number, a coordinate from
 * enumAimFcsDisplayPinholeCoordinate and a fine-adjustment flag. SaveAdjustment takes no
 * arguments.
 */
namespace AimFcsDisplay40 {
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("7E3FC847-574F-4E80-B0C3-8DF18C6DAD90")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AimFcsDisplayPinholeAdjustmentDialogClass : AimFcsDisplay40.IAimFcsDisplayPinholeAdjustmentDialog, AimFcsDisplay40.AimFcsDisplayPinholeAdjustmentDialog {
        /// <summary>
        /// FcsController marshals as a raw IUnknown pointer rather than a typed interface, so the
        /// compiler cannot check which object is passed. The bool goes across as VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void PinholeAdjustment([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object FcsController, [System.Runtime.InteropServices.In] int ParentWindowHandle, [System.Runtime.InteropServices.In] int Detector, [System.Runtime.InteropServices.In] AimFcsDisplay40.enumAimFcsDisplayPinholeCoordinate Coordinate, [System.Runtime.InteropServices.In] bool FineAdjustment);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern void SaveAdjustment();
    }
}
