/*
 * Declares a COM interface with four window calls taking or returning a 32-bit handle, a rectangle
 * and a flag. As a ComImport interface without InterfaceType it defaults to dual. Its declaration
 * order fixes the vtable slots after IDispatch's, so reordering breaks early-bound callers.
 */
namespace AimFcsDisplay40 {
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	[System.Runtime.InteropServices.Guid("3ADA8D30-37C6-455F-821F-1E12A28DB45E")]
	public interface IAimFcsDisplayCountrateDisplay {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(10)]
		void Create([System.Runtime.InteropServices.In] int ParentWindowHandle);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(11)]
		int GetWindowHandle();
		
		/// <summary>
		/// The four ints go in by value; Show's bool below marshals as VARIANT_BOOL.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(12)]
		void Move([System.Runtime.InteropServices.In] int Left, [System.Runtime.InteropServices.In] int Top, [System.Runtime.InteropServices.In] int Width, [System.Runtime.InteropServices.In] int Height);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(13)]
		void Show([System.Runtime.InteropServices.In] bool Show);
	}
}
