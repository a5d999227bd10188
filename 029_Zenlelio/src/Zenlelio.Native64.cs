/*
 * Gathers the unmanaged entry points and glue that a C++ module loaded into .NET uses:
 * fixed-address statics, P/Invoke declarations for C runtime, Win32, COM and JPEG routines, and
 * small helpers behind libjpeg and libtiff hooks, DirectShow-style output-pin methods,
 * pixel-format tables and module start-up and shutdown. Most helpers read or write only the first
 * field of a native struct through a cast pointer, and pass everything else to other routines of
 * the class. Loading keeps a GCHandle-based message slot in a language-support struct. The message
 * is stored before each stage so that a failure reports that stage, and the counter def is raised
 * on load and lowered on unload or failure, with the thread that drops it to zero calling exv.
 * Loader-lock helpers nest through LoaderLockDepth and must be entered and left in pairs. Each
 * allocation goes back to its own release routine: malloc to free, @new to delete, CoTaskMemAlloc
 * to CoTaskMemFree.
 */
using Zenlelio.Native;

internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType keeps each of these static value-type fields at one address for its
    /// whole lifetime, so unmanaged code may hold pointers to them. In this class
    /// ModuleProgressState is only written by ResetModuleProgressState, which puts it back to
    /// Uninitialized.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static f.Progress.State ModuleProgressState;
    /// <summary>
    /// Set back to false by ClearLoadInProgress; nothing here sets it to true.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool IsLoadInProgress;
    /// <summary>
    /// Put back to Uninitialized by ResetRegistrationProgressState; no other write to it appears in
    /// this class.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static f.Progress.State RegistrationProgressState;
    /// <summary>
    /// Put back to Uninitialized by ResetUnloadProgressState; no other write to it appears in this
    /// class.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static f.Progress.State UnloadProgressState;
    /// <summary>
    /// One-shot latch for OnAppDomainUnload: 0 lets the first caller through, because
    /// Interlocked.Exchange swaps in 1 and returns the old 0. Every later or concurrent caller then
    /// sees 1 and skips. ClearUnloadHandlerFlag sets it back to 0, which lets the unload work run
    /// again.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int UnloadHandlerFlag;
    /// <summary>
    /// Gate for OnAppDomainUnload: while this is 0 the handler does nothing at all, even if it is
    /// raised. ClearUnloadHandlersRegistered sets it to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int UnloadHandlersRegistered;
    /// <summary>
    /// Put back to Uninitialized by ResetShutdownProgressState.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static f.Progress.State ShutdownProgressState;
    /// <summary>
    /// Capacity of the app-domain exit table, counted in entries rather than bytes.
    /// _initatexit_app_domain sets it to 32 for a 256-byte block, because in a 64-bit process a
    /// function pointer takes 8 bytes and 256 / 8 = 32.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    /// <summary>
    /// Start of the app-domain exit table, stored in the form returned by EncodePointer. It has to
    /// go through DecodePointer before it is dereferenced.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    /// <summary>
    /// End of the filled part of the exit table, in the same encoded form. _initatexit_app_domain
    /// sets it equal to the start pointer, which marks the table as empty.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Nesting depth of EnterLoaderLock calls. It goes up on each enter and down on each exit, and
    /// ExitLoaderLock calls eyk when it reaches 0, so unbalanced calls shift the point where that
    /// happens.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int LoaderLockDepth;
    /// <summary>
    /// Raw GCHandle value for the managed state. Null means no handle; GetManagedState turns a
    /// non-null value back into a GCHandle, and SetManagedState nulls it before calling eyi.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* ManagedStateHandle;
    /// <summary>
    /// Reverses EncodePointer, which is needed to read the encoded exit-table pointers. The
    /// ReliabilityContract promises no state corruption, so the call may be used inside constrained
    /// execution regions.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* DecodePointer(void* Ptr);
    /// <summary>
    /// Encodes a pointer for storage. _initatexit_m and _initatexit_app_domain store their freshly
    /// allocated tables only in this encoded form.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);
    /// <summary>
    /// Every import from Zenlelio.Native64.dll uses the Cdecl convention and SetLastError = true,
    /// so the marshaller saves the thread's last Win32 error after each call for
    /// Marshal.GetLastWin32Error. SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code
    /// permission check on each call. As with C memmove, the source and destination ranges may
    /// overlap.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ReleaseNarrowBuffer", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseNarrowBuffer(sbyte* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "RaiseBadAllocation", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void RaiseBadAllocation();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ReleaseNarrowString", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseNarrowString(sbyte* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "iswdigit", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int iswdigit(ushort p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "lstrlenW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int lstrlenW(char* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ReleaseMemoryBlock", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseMemoryBlock(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SysFreeString", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SysFreeString(char* p0);
    /// <summary>
    /// The @ prefix only escapes the C# keyword; the entry point is named new. Blocks from it go
    /// back through delete: AllocateNodes requests 40 bytes per node and GetOrCreateZenFactory
    /// requests 176 bytes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "new", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "delete", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);
    /// <summary>
    /// Unlike the entries around it, this declaration has no DllImport attribute, so it names no
    /// library or entry point here. The same holds for __HrLoadAllImportsForDll, AllocateRawBlock,
    /// the JPEG group, PreSortArray, _getFiberPtrId and __security_init_cookie.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int Cracks2PolygonWithScaleSkip(ushort* p0, int p1, _POINTL* p2, uint* p3, int p4, int p5, ScaleInfo* p6);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CoCreateInstance", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SetRectEmpty", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetRectEmpty(tagRECT* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "FindClose", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindClose(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "FindFirstFileW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FindFirstFileW(char* p0, _WIN32_FIND_DATAW* p1);
    /// <summary>
    /// Release routine for blocks from malloc and realloc. _TIFFfree and the jpeg_free_* hooks end
    /// up here.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "free", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "_wcsdup", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* _wcsdup(char* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "MulDiv", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int MulDiv(int p0, int p1, int p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "WMCreateProfileManager", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WMCreateProfileManager(IWMProfileManager** p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __HrLoadAllImportsForDll(sbyte* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "DestroyContainerBase", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyContainerBase(std._Container_base0* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SysAllocString", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocString(char* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "wcscpy_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(char* p0, ulong p1, char* p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CoGetMalloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoGetMalloc(uint p0, IMalloc** p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "towupper", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern ushort towupper(ushort p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "VariantClear", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantClear(tagVARIANT* p0);
    /// <summary>
    /// Backs _TIFFmalloc and both jpeg_get_* hooks; the matching release is free, never delete.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(ulong p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CreateEventW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SetEvent", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetEvent(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);
    /// <summary>
    /// Used by My_CreateMediaType; those blocks must be released with CoTaskMemFree, as
    /// My_DeleteMediaType does.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CoTaskMemAlloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CoTaskMemAlloc(ulong p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "wcsncpy_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncpy_s(char* p0, ulong p1, char* p2, ulong p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__iob_func", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* __iob_func();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "fread", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, ulong p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exit", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void exit(int p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "tmpfile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* tmpfile();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fclose(_iobuf* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "fseek", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fseek(_iobuf* p0, int p1, int p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "getenv", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* getenv(sbyte* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* AllocateRawBlock(ulong p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strncmp(sbyte* p0, sbyte* p1, ulong p2);
    /// <summary>
    /// This declaration and the others down to AllocJpegSampleArray have no DllImport attribute,
    /// and each takes the JPEGState pointer as its first argument.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StartJpegCompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FinishJpegCompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AbortJpegCompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetJpegColorSpace(JPEGState* p0, J_COLOR_SPACE p1);
    /// <summary>
    /// MarshalAs U1 passes the bool as a single byte, 1 for true and 0 for false, instead of the
    /// default four-byte Win32 BOOL. The same applies to the other JPEG flag setters.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetJpegComponentFlag(JPEGState* p0, int p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetJpegOptimizeFlag(JPEGState* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetJpegProgressiveFlag(JPEGState* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WriteJpegScanlines(JPEGState* p0, byte** p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReadJpegScanlines(JPEGState* p0, byte*** p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetJpegState(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ResetJpegState(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetJpegSmoothingFlag(JPEGState* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StartJpegDecompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WriteJpegRawScanlines(JPEGState* p0, byte** p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReadJpegRawScanlines(JPEGState* p0, byte*** p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FinishJpegDecompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AbortJpegDecompression(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DestroyJpegState(JPEGState* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe byte** AllocJpegSampleArray(JPEGState* p0, int p1, uint p2, uint p3);
    /// <summary>
    /// Source of the dither added by LogL16fromY and LogL10fromY when their em argument is
    /// non-zero.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "rand", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int rand();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "AllocateNarrowBuffer", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* AllocateNarrowBuffer(int p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetFocus", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* GetFocus();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "MessageBoxA", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "vsprintf_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int vsprintf_s(sbyte* p0, ulong p1, sbyte* p2, sbyte* p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "LocalAlloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalAlloc(uint p0, ulong p1);
    /// <summary>
    /// Backs _TIFFrealloc; the resulting block is still released with free.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "realloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* realloc(void* p0, ulong p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CreateFileW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int UnmapViewOfFile(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "MapViewOfFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* MapViewOfFile(void* p0, uint p1, uint p2, uint p3, ulong p4);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CreateFileMappingW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileMappingW(void* p0, _SECURITY_ATTRIBUTES* p1, uint p2, uint p3, uint p4, char* p5);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetFileSize", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetFileSize(void* p0, uint* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SetFilePointer", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SetFilePointer(void* p0, int p1, int* p2, uint p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "WriteFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ReadFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetDC", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDC__* GetDC(HWND__* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetDIBits", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetDIBits(HDC__* p0, HBITMAP__* p1, uint p2, uint p3, void* p4, tagBITMAPINFO* p5, uint p6);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetObjectW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetObjectW(void* p0, int p1, void* p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "wcsstr", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsstr(char* p0, char* p1);
    /// <summary>
    /// Releases blocks from CoTaskMemAlloc; My_DeleteMediaType uses it for the media-type struct
    /// itself.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "CoTaskMemFree", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CoTaskMemFree(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "LoadLibraryW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* LoadLibraryW(char* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "WaitForMultipleObjects", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForMultipleObjects(uint p0, void** p1, int p2, uint p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "_endthreadex", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _endthreadex(uint p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SignalObjectAndWait", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SignalObjectAndWait(void* p0, void* p1, uint p2, int p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForSingleObject(void* p0, uint p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ResumeThread", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint ResumeThread(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "SetThreadPriority", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetThreadPriority(void* p0, int p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "ResetEvent", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ResetEvent(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "InitLocaleId", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale.id* InitLocaleId(std.locale.id* p0, ulong p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "TranslateNativePointer", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* TranslateNativePointer(void* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "GetNarrowEnvironmentValue", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* GetNarrowEnvironmentValue(int p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void PreSortArray(char* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "OleTranslateColor", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int OleTranslateColor(uint p0, HPALETTE__* p1, uint* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    /// <summary>
    /// Writes 7e-07 into the first double of the parameter block and leaves the rest of the struct
    /// untouched. The same pointer is returned so the call can be chained.
    /// </summary>
    internal static unsafe CAimImagePsfParameters* InitPsfDefaults(CAimImagePsfParameters* parameters) {
        *(double*)parameters = 7e-07;
        return parameters;
    }
    /// <summary>
    /// This two-argument overload releases nothing and reads neither argument, unlike the
    /// one-argument delete.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place) {
    }
    /// <summary>
    /// Stores only _Parg in the first pointer-sized slot of the iterator; _Pstring is not recorded
    /// anywhere.
    /// </summary>
    internal static unsafe std.ax* InitFromCString(std.ax* iterator, char* _Parg, std._Container_base0* _Pstring) {
        *(char**)iterator = _Parg;
        return iterator;
    }
    /// <summary>
    /// Passes true and 0 to dgr. ResetComModuleInfo and MoveAssignBuffer use the same call.
    /// </summary>
    internal static unsafe void ResetWithDealloc(std.bf* buffer) {
        dgr(buffer, true, 0ul);
    }
    /// <summary>
    /// Writes nothing; target and _Ptr are both ignored.
    /// </summary>
    internal static unsafe void NoOpSetPointer(std.ci* target, char** _Ptr) {
    }
    /// <summary>
    /// Frees the BSTR held in the first field of bstr with SysFreeString. The field keeps its old
    /// pointer value afterwards.
    /// </summary>
    internal static unsafe void FreeBstr(ATL.CComBSTR* bstr) {
        SysFreeString(*(char**)bstr);
    }
    /// <summary>
    /// Zeroes the first 8 bytes of the holder and returns the same pointer.
    /// </summary>
    internal static unsafe ATL.eo* ResetPointerToNull(ATL.eo* holder) {
        *(long*)holder = 0L;
        return holder;
    }
    internal static int ReturnZero() {
        return 0;
    }
    internal static unsafe void DisposeIteratorState(std.fa* state) {
        don(state);
    }
    /// <summary>
    /// Returns allocator unchanged; source is not read.
    /// </summary>
    internal static unsafe std.fc* PassThroughAllocator(std.fb* source, std.fc* allocator) {
        return allocator;
    }
    /// <summary>
    /// Supplies a default _Nonscalar_ptr_iterator_tag value, which selects the dov overload that
    /// takes that tag type, and returns whatever pointer dov returns.
    /// </summary>
    internal static unsafe Int_AVIWriterInfo* CopyAviWriterInfoRange(Int_AVIWriterInfo* _First, Int_AVIWriterInfo* _Last, Int_AVIWriterInfo* _Dest, std.fc* _Al) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return dov(_First, _Last, _Dest, _Al, tag);
    }
    /// <summary>
    /// The identity check turns self-assignment into a no-op, so dgk is never called with the same
    /// buffer as both target and source.
    /// </summary>
    internal static unsafe std.bf* AssignBuffer(std.bf* buffer, std.bf* _Right) {
        if (buffer != _Right) {
            dgk(buffer, _Right, 0ul, ulong.MaxValue);
        }
        return buffer;
    }
    /// <summary>
    /// Runs dpc only when two conditions hold. The builder's first int field must equal 1, and
    /// p_buildgraphopts must be non-null with a non-zero first 8-byte field. In every other case it
    /// returns false and does no work.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool TryBuildGraph(CGraphBuilder* builder, CGraphBuilder.BuildGraphOptions* p_buildgraphopts) {
        // A first field of 0, 2 or any value other than 1 stops here before the options are read.
        if (*(int*)builder != 1) {
            return false;
        }
        // The null test comes first, so the options field is only read through a valid pointer.
        if (p_buildgraphopts != null && *(long*)p_buildgraphopts != 0L) {
            return dpc(builder, p_buildgraphopts);
        }
        return false;
    }
    internal static unsafe void DisposeFiState(std.fi* state) {
        dpt(state);
    }
    /// <summary>
    /// Copies the first 8 bytes of source into target and returns target; no other bytes are
    /// copied.
    /// </summary>
    internal static unsafe std.fj* CopyFiHandle(std.fi* source, std.fj* target) {
        *(long*)target = *(long*)source;
        return target;
    }
    /// <summary>
    /// Stores only the element pointer in the iterator; _Pvector is not recorded.
    /// </summary>
    internal static unsafe std.fk* InitVectorIterator(std.fk* iterator, IBaseFilter** _Parg, std._Container_base0* _Pvector) {
        *(IBaseFilter***)iterator = _Parg;
        return iterator;
    }
    /// <summary>
    /// Leaves the critical section held in the lock object's first field, then zeroes that field. A
    /// second call therefore finds null and does nothing instead of leaving the section twice.
    /// </summary>
    internal static unsafe void LeaveAutoCriticalSection(CAutoCS* autoLock) {
        _RTL_CRITICAL_SECTION* section = *(_RTL_CRITICAL_SECTION**)autoLock;
        // A null field means the lock is not held, or was already released by an earlier call.
        if (section != null) {
            LeaveCriticalSection(section);
            *(long*)autoLock = 0L;
        }
    }
    /// <summary>
    /// Casts the pin to its pusher base type so that esr can be called with it; the pointer value
    /// itself is not changed.
    /// </summary>
    internal static unsafe void ReleasePusherOutputPin(CGenOutputPin2_Pusher* pin) {
        esr((CGenOutputPin_Pusher_Base*)pin);
    }
    /// <summary>
    /// Passes 0 as the second argument to dqd; the result is not used.
    /// </summary>
    internal static unsafe void ResetInjectorMediaType(CGenInjector2OutputPin.MediaType* mediaType) {
        dqd(mediaType, 0L);
    }
    /// <summary>
    /// A null pPinDir gets a negative (failure) HRESULT and nothing is written. Otherwise
    /// PINDIR_OUTPUT is reported on every call, whatever the pin's state.
    /// </summary>
    internal static unsafe int GetInjectorPinDirection(CGenInjector2OutputPin* pin, _PinDirection* pPinDir) {
        if (pPinDir == null) {
            return -2147467261;
        }
        *pPinDir = _PinDirection.PINDIR_OUTPUT;
        return 0;
    }
    /// <summary>
    /// Reports a pin count of 0 and never writes apPin, so callers must go by the count and not
    /// read the array. A null nPin gets a negative HRESULT.
    /// </summary>
    internal static unsafe int GetInjectorPinByIndex(CGenInjector2OutputPin* pin, IPin** apPin, uint* nPin) {
        if (nPin == null) {
            return -2147467261;
        }
        *nPin = 0u;
        return 0;
    }
    /// <summary>
    /// Returns the same negative HRESULT on every call, whatever the pin's state.
    /// </summary>
    internal static unsafe int NotImplementedInjectorCall(CGenInjector2OutputPin* pin) {
        return -2147418113;
    }
    /// <summary>
    /// Never returns success. Both pointers non-null gives -2147467259, and any null argument gives
    /// -2147467261, so callers can only tell the two failure cases apart.
    /// </summary>
    internal static unsafe int CheckInjectorConnection(CGenInjector2OutputPin* pin, IPin* pConnector, _AMMediaType* pmt) {
        if (pConnector != null && pmt != null) {
            return -2147467259;
        }
        return -2147467261;
    }
    /// <summary>
    /// Accepts every media type, including a null pmt, because the argument is never inspected.
    /// </summary>
    internal static unsafe int AcceptInjectorMediaType(CGenInjector2OutputPin* pin, _AMMediaType* pmt) {
        return 0;
    }
    internal static unsafe int ReturnSuccessCode(CGenInjector2OutputPin* pin) {
        return 0;
    }
    internal static unsafe int ReturnSuccessCode2(CGenInjector2OutputPin* pin) {
        return 0;
    }
    /// <summary>
    /// Returns success without storing tStart, tStop or dRate.
    /// </summary>
    internal static unsafe int SetInjectorSegment(CGenInjector2OutputPin* pin, long tStart, long tStop, double dRate) {
        return 0;
    }
    /// <summary>
    /// Always reports flag value 1 when pFlags is non-null. A null pFlags gets a negative HRESULT
    /// and nothing is written.
    /// </summary>
    internal static unsafe int GetInjectorPinFlags(CGenInjector2OutputPin* pin, uint* pFlags) {
        if (pFlags == null) {
            return -2147467261;
        }
        *pFlags = 1u;
        return 0;
    }
    /// <summary>
    /// This setter and the offset accessors below all return -2147467259 and never touch their
    /// arguments. Out-parameters such as prtOffset are left exactly as the caller passed them.
    /// </summary>
    internal static unsafe int SetInjectorPinFlags(CGenInjector2OutputPin* pin, uint Flags) {
        return -2147467259;
    }
    internal static unsafe int SetInjectorOffset(CGenInjector2OutputPin* pin, long rtOffset) {
        return -2147467259;
    }
    internal static unsafe int GetInjectorOffset(CGenInjector2OutputPin* pin, long* prtOffset) {
        return -2147467259;
    }
    internal static unsafe int GetInjectorMaxOffset(CGenInjector2OutputPin* pin, long* prtMaxOffset) {
        return -2147467259;
    }
    internal static unsafe int SetInjectorMaxOffset(CGenInjector2OutputPin* pin, long rtMaxOffset) {
        return -2147467259;
    }
    /// <summary>
    /// Reports a latency of 0 when prtLatency is non-null; a null pointer gets a negative HRESULT
    /// and nothing is written.
    /// </summary>
    internal static unsafe int GetInjectorLatency(CGenInjector2OutputPin* pin, long* prtLatency) {
        if (prtLatency == null) {
            return -2147467261;
        }
        *prtLatency = 0L;
        return 0;
    }
    /// <summary>
    /// libjpeg destination hook that does nothing. It leaves the writing of bytes to WriteJpegByte
    /// and WriteJpegEoiMarker.
    /// </summary>
    internal static unsafe void TermJpegDestination(jpeg_compress_struct* cinfo) {
    }
    /// <summary>
    /// Forwards a single value to dvz; WriteJpegEoiMarker makes two such calls back to back.
    /// </summary>
    internal static unsafe void WriteJpegByte(jpeg_compress_struct* cinfo, int val) {
        dvz(cinfo, val);
    }
    /// <summary>
    /// The two values go to dvz as 255 and then 217. Swapping the calls would change the byte order
    /// of the marker written.
    /// </summary>
    internal static unsafe void WriteJpegEoiMarker(jpeg_compress_struct* cinfo) {
        dvz(cinfo, 255);
        dvz(cinfo, 217);
    }
    internal static unsafe void InitJpegDestination(jpeg_compress_struct* cinfo) {
    }
    internal static unsafe void TermJpegSource(jpeg_decompress_struct* cinfo) {
    }
    /// <summary>
    /// A libjpeg fill_input_buffer hook that returns 0 (FALSE) tells the library that no more data
    /// is ready yet, and no bytes are added to the source.
    /// </summary>
    internal static unsafe int FillJpegInputBuffer(jpeg_decompress_struct* cinfo) {
        return 0;
    }
    internal static unsafe void InitJpegSource(jpeg_decompress_struct* cinfo) {
    }
    /// <summary>
    /// Hands the input row pointers straight through as the output, with no copy. The output rows
    /// therefore alias input_data and are only valid as long as it is.
    /// </summary>
    internal static unsafe void UseJpegInputBuffer(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr) {
        *output_data_ptr = input_data;
    }
    /// <summary>
    /// Leaves the caller with a null row array; callers must not index it.
    /// </summary>
    internal static unsafe void ClearJpegOutputPointer(jpeg_decompress_struct* cinfo, jpeg_component_info* compptr, byte** input_data, byte*** output_data_ptr) {
        *output_data_ptr = null;
    }
    /// <summary>
    /// Small and large requests both go to malloc; cinfo is ignored and no pool or limit is tracked
    /// here.
    /// </summary>
    internal static unsafe void* jpeg_get_small(jpeg_common_struct* cinfo, ulong sizeofobject) {
        return malloc(sizeofobject);
    }
    /// <summary>
    /// sizeofobject is ignored because free does not need the size. The block must have come from
    /// jpeg_get_small or jpeg_get_large.
    /// </summary>
    internal static unsafe void jpeg_free_small(jpeg_common_struct* cinfo, void* @object, ulong sizeofobject) {
        free(@object);
    }
    internal static unsafe void* jpeg_get_large(jpeg_common_struct* cinfo, ulong sizeofobject) {
        return malloc(sizeofobject);
    }
    internal static unsafe void jpeg_free_large(jpeg_common_struct* cinfo, void* @object, ulong sizeofobject) {
        free(@object);
    }
    /// <summary>
    /// libjpeg's memory manager takes the value returned by jpeg_mem_init as its default limit on
    /// memory use, here a fixed 1000000, independent of cinfo.
    /// </summary>
    internal static unsafe int jpeg_mem_init(jpeg_common_struct* cinfo) {
        return 1000000;
    }
    internal static unsafe void jpeg_mem_term(jpeg_common_struct* cinfo) {
    }
    internal static unsafe void TermJpegMarkerReader(jpeg_decompress_struct* cinfo) {
    }
    internal static unsafe void InitJpegMarkerReader(jpeg_decompress_struct* cinfo) {
    }
    /// <summary>
    /// Integer division rounded up, valid for a &gt;= 0 and b &gt; 0. For a = 7 and b = 4 it
    /// computes (7 + 3) / 4 = 2; for a = 8 it computes 11 / 4 = 2.
    /// </summary>
    internal static int jdiv_round_up(int a, int b) {
        return (a + b - 1) / b;
    }
    /// <summary>
    /// Rounds a up to the next multiple of b. For a = 7 and b = 4: a becomes 10, and 10 - 10 % 4 =
    /// 8. An exact multiple stays put: 8 becomes 11, and 11 - 3 = 8.
    /// </summary>
    internal static int jround_up(int a, int b) {
        a = a + (b - 1);
        return a - a % b;
    }
    /// <summary>
    /// Passes the pointer held in the holder's first field to ReleaseMemoryBlock; the field is not
    /// cleared afterwards.
    /// </summary>
    internal static unsafe void ReleaseInteropHandle(msclr.interop.details.kr* holder) {
        ReleaseMemoryBlock(*(void**)holder);
    }
    /// <summary>
    /// Deletes the block whose pointer is in the holder's first field, without clearing that field.
    /// DeleteKt and DeleteKu do the same for their holder types.
    /// </summary>
    internal static unsafe void DeleteKs(std.ks* holder) {
        delete(*(void**)holder);
    }
    internal static unsafe void DeleteKt(std.kt* holder) {
        delete(*(void**)holder);
    }
    internal static unsafe void DeleteKu(std.ku* holder) {
        delete(*(void**)holder);
    }
    /// <summary>
    /// These libtiff hooks report success (1) without doing any work, so the tag-fixup and
    /// pre-encode steps always pass.
    /// </summary>
    internal static unsafe int _TIFFNoFixupTags(tiff* tif) {
        return 1;
    }
    internal static unsafe int _TIFFNoPreCode(tiff* tif, ushort s) {
        return 1;
    }
    internal static unsafe int ReturnTrueTiff(tiff* tif) {
        return 1;
    }
    internal static unsafe void NoOpTiffSetup(tiff* tif) {
    }
    /// <summary>
    /// Replaces *vpp with a fresh copy of nmemb elements of elem_size bytes taken from vp. The old
    /// array is always freed first. A null vp, a zero elem_size, an overflowing size or a failed
    /// allocation all leave *vpp null.
    /// </summary>
    internal static unsafe void SetTiffArray(void** vpp, void* vp, ulong nmemb, ulong elem_size) {
        // Freeing and nulling before allocating means that any failure below ends with null in
        // *vpp rather than a pointer to freed memory.
        if (*vpp != null) {
            _TIFFfree(*vpp);
            *vpp = null;
        }
        if (vp != null) {
            long bytes = (long)(nmemb * elem_size);
            // Checks the multiplication by dividing back: 10 elements of 4 bytes give 40, and 40 /
            // 4 = 10 passes. A product that wrapped past 64 bits gives a different quotient and
            // skips the allocation. Testing elem_size first also avoids dividing by zero.
            if (elem_size != 0ul && (ulong)bytes / elem_size == nmemb) {
                *vpp = _TIFFmalloc(bytes);
            }
            // The copy runs only after a successful allocation, so a null from _TIFFmalloc simply
            // leaves *vpp null.
            if (*vpp != null) {
                _TIFFmemcpy(*vpp, vp, bytes);
            }
        }
    }
    /// <summary>
    /// Same replace-and-copy pattern with a byte count n. A uint widened to long cannot overflow,
    /// so there is no size check.
    /// </summary>
    internal static unsafe void _TIFFsetByteArray(void** vpp, void* vp, uint n) {
        if (*vpp != null) {
            _TIFFfree(*vpp);
            *vpp = null;
        }
        if (vp != null) {
            long bytes = n;
            *vpp = _TIFFmalloc(bytes);
            if (*vpp != null) {
                _TIFFmemcpy(*vpp, vp, bytes);
            }
        }
    }
    /// <summary>
    /// Copies exactly n bytes from cp. No terminator is added, so n must already include one if the
    /// result is to be read as a C string.
    /// </summary>
    internal static unsafe void _TIFFsetNString(sbyte** cpp, sbyte* cp, uint n) {
        if (*cpp != null) {
            _TIFFfree(*cpp);
            *cpp = null;
        }
        if (cp != null) {
            long bytes = n;
            *cpp = (sbyte*)_TIFFmalloc(bytes);
            if (*cpp != null) {
                _TIFFmemcpy(*cpp, cp, bytes);
            }
        }
    }
    /// <summary>
    /// The size is n * 2 bytes worked out in long arithmetic. With n limited to uint range the
    /// product cannot overflow, so the divide-back check always passes.
    /// </summary>
    internal static unsafe void _TIFFsetShortArray(ushort** wpp, ushort* wp, uint n) {
        if (*wpp != null) {
            _TIFFfree(*wpp);
            *wpp = null;
        }
        if (wp != null) {
            long bytes = n * 2L;
            if (bytes / 2L == n) {
                *wpp = (ushort*)_TIFFmalloc(bytes);
            }
            if (*wpp != null) {
                _TIFFmemcpy(*wpp, wp, bytes);
            }
        }
    }
    /// <summary>
    /// Same pattern with 8-byte elements: n = 3 gives 24 bytes copied.
    /// </summary>
    internal static unsafe void _TIFFsetLong8Array(ulong** lpp, ulong* lp, uint n) {
        if (*lpp != null) {
            _TIFFfree(*lpp);
            *lpp = null;
        }
        if (lp != null) {
            long bytes = n * 8L;
            if (bytes / 8L == n) {
                *lpp = (ulong*)_TIFFmalloc(bytes);
            }
            if (*lpp != null) {
                _TIFFmemcpy(*lpp, lp, bytes);
            }
        }
    }
    /// <summary>
    /// Same pattern with 4-byte float elements: n = 5 gives 20 bytes copied.
    /// </summary>
    internal static unsafe void _TIFFsetFloatArray(float** fpp, float* fp, uint n) {
        if (*fpp != null) {
            _TIFFfree(*fpp);
            *fpp = null;
        }
        if (fp != null) {
            long bytes = n * 4L;
            if (bytes / 4L == n) {
                *fpp = (float*)_TIFFmalloc(bytes);
            }
            if (*fpp != null) {
                _TIFFmemcpy(*fpp, fp, bytes);
            }
        }
    }
    /// <summary>
    /// Same pattern with 8-byte double elements; a null dp leaves *dpp null after the old array is
    /// freed.
    /// </summary>
    internal static unsafe void _TIFFsetDoubleArray(double** dpp, double* dp, uint n) {
        if (*dpp != null) {
            _TIFFfree(*dpp);
            *dpp = null;
        }
        if (dp != null) {
            long bytes = n * 8L;
            if (bytes / 8L == n) {
                *dpp = (double*)_TIFFmalloc(bytes);
            }
            if (*dpp != null) {
                _TIFFmemcpy(*dpp, dp, bytes);
            }
        }
    }
    /// <summary>
    /// Byte width of one value of each TIFF field type. Unknown types give 0, so any size worked
    /// out from that result is also 0.
    /// </summary>
    internal static int TIFFDataWidth(TIFFDataType type) {
        switch (type) {
        // TIFF_NOTYPE counts as 1 byte here but 0 in _TIFFDataSize, so the two tables are not
        // interchangeable.
        case TIFFDataType.TIFF_NOTYPE:
        case TIFFDataType.TIFF_BYTE:
        case TIFFDataType.TIFF_ASCII:
        case TIFFDataType.TIFF_SBYTE:
        case TIFFDataType.TIFF_UNDEFINED:
            return 1;
        case TIFFDataType.TIFF_SHORT:
        case TIFFDataType.TIFF_SSHORT:
            return 2;
        case TIFFDataType.TIFF_LONG:
        case TIFFDataType.TIFF_SLONG:
        case TIFFDataType.TIFF_FLOAT:
        case TIFFDataType.TIFF_IFD:
            return 4;
        // Rationals count as 8 bytes here, whereas _TIFFDataSize puts TIFF_RATIONAL and
        // TIFF_SRATIONAL at 4.
        case TIFFDataType.TIFF_RATIONAL:
        case TIFFDataType.TIFF_SRATIONAL:
        case TIFFDataType.TIFF_DOUBLE:
        case TIFFDataType.TIFF_LONG8:
        case TIFFDataType.TIFF_SLONG8:
        case TIFFDataType.TIFF_IFD8:
            return 8;
        }
        return 0;
    }
    /// <summary>
    /// Second size table, differing from TIFFDataWidth in two ways: TIFF_NOTYPE falls through to 0,
    /// and the rational types give 4 instead of 8.
    /// </summary>
    internal static int _TIFFDataSize(TIFFDataType type) {
        switch (type) {
        case TIFFDataType.TIFF_BYTE:
        case TIFFDataType.TIFF_ASCII:
        case TIFFDataType.TIFF_SBYTE:
        case TIFFDataType.TIFF_UNDEFINED:
            return 1;
        case TIFFDataType.TIFF_SHORT:
        case TIFFDataType.TIFF_SSHORT:
            return 2;
        case TIFFDataType.TIFF_LONG:
        case TIFFDataType.TIFF_RATIONAL:
        case TIFFDataType.TIFF_SLONG:
        case TIFFDataType.TIFF_SRATIONAL:
        case TIFFDataType.TIFF_FLOAT:
        case TIFFDataType.TIFF_IFD:
            return 4;
        case TIFFDataType.TIFF_DOUBLE:
        case TIFFDataType.TIFF_LONG8:
        case TIFFDataType.TIFF_SLONG8:
        case TIFFDataType.TIFF_IFD8:
            return 8;
        }
        return 0;
    }
    internal static unsafe int _TIFFFillStriles(tiff* tif) {
        return 1;
    }
    /// <summary>
    /// Forwards to eft with the fixed arguments 1, 1 and 0 and returns its result.
    /// </summary>
    internal static unsafe int TIFFWriteDirectory(tiff* tif) {
        return eft(tif, 1, 1, 0L);
    }
    internal static unsafe int ReturnTrueTiffHook(tiff* tif) {
        return 1;
    }
    internal static unsafe int ReturnTrueTiffSetup(tiff* tif) {
        return 1;
    }
    internal static unsafe void NoOpJpegFinish(jpeg_decompress_struct* cinfo) {
    }
    /// <summary>
    /// Decodes a 16-bit log-luminance code: bit 15 is the sign and the low 15 bits e give a
    /// magnitude of 2^((e + 0.5) / 256 - 64). For p16 = 16384 this gives 2^0.00195, about 1.0014.
    /// For 16384 | 32768 it gives about -1.0014.
    /// </summary>
    internal static double LogL16toY(int p16) {
        int exponent = p16 & 32767;
        // A zero magnitude decodes to 0 whatever the sign bit, so 0 and 32768 both give 0.
        if (exponent == 0) {
            return 0d;
        }
        // The constants are ln 2 / 256 and 64 * ln 2, so exp() here works out the power of two
        // described above.
        double y = System.Math.Exp((exponent + 0.5) * 0.0027076061740622863 - 44.3614195558365);
        if ((p16 & 32768) == 0) {
            return y;
        }
        return -y;
    }
    /// <summary>
    /// Encodes Y as a 16-bit log-luminance code, the inverse of LogL16toY. The result is 256 *
    /// (log2 |Y| + 64), with the sign carried in bit 15. Values beyond about ±1.84e19 clamp to the
    /// largest code, and values closer to 0 than 5.41e-20 encode as 0.
    /// </summary>
    internal static int LogL16fromY(double Y, int em) {
        if (Y >= 1.8371976e+19) {
            return 32767;
        }
        if (Y <= -1.8371976e+19) {
            return 65535;
        }
        if (Y > 5.4136769e-20) {
            int positive;
            if (em == 0) {
                // 1.4426950408889634 is 1 / ln 2, so this takes log2 Y. Y = 1 gives (0 + 64) * 256
                // = 16384, and Y = 2 gives 16640, which LogL16toY decodes to about 2.003.
                positive = (int)((System.Math.Log(Y) * 1.4426950408889634 + 64d) * 256d);
            } else {
                // With em non-zero, rand() * (1 / 32767) adds a value between 0 and 1, and the -
                // 0.5 centres it. The int cast then truncates, so repeated encodings of the same Y
                // scatter across neighbouring codes.
                positive = (int)(rand() * 3.051850947599719e-05 + (System.Math.Log(Y) * 1.4426950408889634 + 64d) * 256d - 0.5);
            }
            return positive;
        }
        // Negative inputs are encoded on their absolute value, with the sign bit added afterwards.
        if (Y < -5.4136769e-20) {
            int negative;
            if (em == 0) {
                negative = (int)((System.Math.Log(-Y) * 1.4426950408889634 + 64d) * 256d);
            } else {
                negative = (int)(rand() * 3.051850947599719e-05 + (System.Math.Log(-Y) * 1.4426950408889634 + 64d) * 256d - 0.5);
            }
            // ORing with -32768 sets bit 15, along with all higher bits of the int. LogL16toY only
            // looks at bit 15 and the low 15 bits, so the code still decodes to -Y.
            return negative | -32768;
        }
        return 0;
    }
    /// <summary>
    /// Encodes positive Y as a 10-bit code equal to 64 * (log2 Y + 12). Y = 1 gives 768 and Y = 0.5
    /// gives 704. Inputs of 15.742 or more clamp to 1023, and inputs of 0.00024283 or less,
    /// including all negative Y, give 0.
    /// </summary>
    internal static int LogL10fromY(double Y, int em) {
        if (Y >= 15.742) {
            return 1023;
        }
        if (Y <= 0.00024283) {
            return 0;
        }
        int result;
        if (em == 0) {
            result = (int)((System.Math.Log(Y) * 1.4426950408889634 + 12d) * 64d);
        } else {
            result = (int)(rand() * 3.051850947599719e-05 + (System.Math.Log(Y) * 1.4426950408889634 + 12d) * 64d - 0.5);
        }
        return result;
    }
    internal static unsafe void NoOpLogLuvEncode(logLuvState* sp, byte* op, long n) {
    }
    internal static unsafe int ReturnTrueTiffCheck(tiff* tif) {
        return 1;
    }
    internal static unsafe int ReturnTrueTiffInit(tiff* tif) {
        return 1;
    }
    /// <summary>
    /// Reports no mapping by returning 0, without writing *pbase or *psize.
    /// </summary>
    internal static unsafe int MapReadOnlyFile(void* fd, void** pbase, ulong* psize) {
        return 0;
    }
    internal static unsafe void UnmapReadOnlyFile(void* fd, void* @base, ulong size) {
    }
    internal static unsafe void _TIFFNoPostDecode(tiff* tif, byte* buf, long cc) {
    }
    /// <summary>
    /// Byte-swaps cc / 2 16-bit values in place. A trailing odd byte, as with cc = 7, is left
    /// untouched. The 24-, 32- and 64-bit versions below likewise divide by 3, 4 and 8 and leave
    /// any remainder bytes alone.
    /// </summary>
    internal static unsafe void _TIFFSwab16BitData(tiff* tif, byte* buf, long cc) {
        TIFFSwabArrayOfShort((ushort*)buf, cc / 2L);
    }
    internal static unsafe void _TIFFSwab24BitData(tiff* tif, byte* buf, long cc) {
        TIFFSwabArrayOfTriples(buf, cc / 3L);
    }
    internal static unsafe void _TIFFSwab32BitData(tiff* tif, byte* buf, long cc) {
        TIFFSwabArrayOfLong((uint*)buf, cc / 4L);
    }
    internal static unsafe void _TIFFSwab64BitData(tiff* tif, byte* buf, long cc) {
        TIFFSwabArrayOfDouble((double*)buf, cc / 8L);
    }
    internal static unsafe void ResetNbState(std.nb* state) {
        emh(state, true, 0ul);
    }
    /// <summary>
    /// When s is not a usable strip height, picks one that makes a strip about 8192 bytes. For a
    /// scanline of 1000 bytes this gives 8192 / 1000 = 8 rows, while a scanline wider than 8192
    /// bytes gives 0 rows, which is raised to 1. A usable s is returned unchanged.
    /// </summary>
    internal static unsafe uint _TIFFDefaultStripSize(tiff* tif, uint s) {
        // The signed cast treats 0 and every value of 2^31 or more as unset, so only 1 to 2^31 - 1
        // pass through as given.
        if ((int)s < 1) {
            ulong scanlineSize = TIFFScanlineSize64(tif);
            // A zero scanline size becomes 1, so the division below cannot divide by zero.
            if (scanlineSize == 0ul) {
                scanlineSize = 1ul;
            }
            ulong rows = 8192ul / scanlineSize;
            if (rows == 0ul) {
                rows = 1ul;
            } else if (rows > 4294967295ul) {
                rows = 4294967295ul;
            }
            s = (uint)rows;
        }
        return s;
    }
    internal static unsafe long TIFFScanlineSize(tiff* tif) {
        return (long)TIFFScanlineSize64(tif);
    }
    internal static unsafe long TIFFTileRowSize(tiff* tif) {
        return (long)TIFFTileRowSize64(tif);
    }
    /// <summary>
    /// Fills in a width or height below 1, as a signed value, with 256, then rounds each dimension
    /// up to a multiple of 16. A width of 100 becomes ((100 + 15) &gt;&gt; 4) * 16 = 112, and 256
    /// stays 256.
    /// </summary>
    internal static unsafe void _TIFFDefaultTileSize(tiff* tif, uint* tw, uint* th) {
        if ((int)*tw < 1) {
            *tw = 256u;
        }
        if ((int)*th < 1) {
            *th = 256u;
        }
        uint width = *tw;
        // Only sizes that are not already multiples of 16 are changed. Values of 4294967280 or
        // more would wrap when 15 is added, so they become 0 instead.
        if ((width & 15u) != 0u) {
            *tw = (width < 4294967280u ? (width + 15u) >> 4 : 0u) * 16u;
        }
        uint height = *th;
        if ((height & 15u) != 0u) {
            *th = (height < 4294967280u ? (height + 15u) >> 4 : 0u) * 16u;
        }
    }
    /// <summary>
    /// Turns CloseHandle's BOOL result into 0 for success and -1 for failure.
    /// </summary>
    internal static unsafe int CloseFileHandle(void* fd) {
        int result = 0;
        if (CloseHandle(fd) == 0) {
            result = -1;
        }
        return result;
    }
    /// <summary>
    /// Like MapReadOnlyFile, returns 0 and leaves *pbase and *psize unwritten.
    /// </summary>
    internal static unsafe int MapFileForRead(void* fd, void** pbase, ulong* psize) {
        return 0;
    }
    internal static unsafe void NoOpUnmapFile(void* fd, void* @base, ulong size) {
    }
    internal static unsafe void UnmapFileView(void* fd, void* @base, ulong size) {
        UnmapViewOfFile(@base);
    }
    /// <summary>
    /// The long size is cast to ulong for malloc. Blocks from here and from _TIFFrealloc are
    /// released by _TIFFfree.
    /// </summary>
    internal static unsafe void* _TIFFmalloc(long s) {
        return malloc((ulong)s);
    }
    internal static unsafe void _TIFFfree(void* p) {
        free(p);
    }
    internal static unsafe void* _TIFFrealloc(void* p, long s) {
        return realloc(p, (ulong)s);
    }
    /// <summary>
    /// A null buffer returns 0 whatever the starting crc, so a running checksum is reset rather
    /// than carried through. Otherwise enk gets crc, buf and len unchanged.
    /// </summary>
    internal static unsafe uint ComputeCrc32(uint crc, byte* buf, uint len) {
        if (buf == null) {
            return 0u;
        }
        return enk(crc, buf, len);
    }
    internal static unsafe void DisposeNz(std.nz* state) {
        epx(state);
    }
    internal static unsafe void DisposeOa(std.oa* state) {
        epz(state);
    }
    internal static unsafe void DisposeOb(std.ob* state) {
        eqb(state);
    }
    internal static unsafe ATL.ny* ResetAtlNy(ATL.ny* holder) {
        *(long*)holder = 0L;
        return holder;
    }
    /// <summary>
    /// Bits per pixel for the AIM data types, or -1 for any other value. UInt32 and Float32 both
    /// give 32, so this width cannot tell integer from float; IsFloatDataTypeOfAIMPixeltype does
    /// that.
    /// </summary>
    internal static int GetBitsPerPelOfAIMPixeltype(ZENImp.enumAimImageDataType dataType) {
        switch (dataType) {
        case ZENImp.enumAimImageDataType.aimDataTypeUInt8:
            return 8;
        case ZENImp.enumAimImageDataType.aimDataTypeUInt12:
            return 12;
        case ZENImp.enumAimImageDataType.aimDataTypeUInt16:
            return 16;
        case ZENImp.enumAimImageDataType.aimDataTypeUInt32:
            return 32;
        case ZENImp.enumAimImageDataType.aimDataTypeFloat32:
            return 32;
        case ZENImp.enumAimImageDataType.aimDataTypeFloat64:
            return 64;
        default:
            return -1;
        }
    }
    /// <summary>
    /// Bits per pixel for the ZIS pixel types, or -1 for any other value. Bgra32 and Gray32Float
    /// share 32, so the width alone does not identify the type.
    /// </summary>
    internal static int GetBitsPerPelOfZISPixeltype(CyriTix.PixelType zisPixelType) {
        switch (zisPixelType) {
        case CyriTix.PixelType.Gray8:
            return 8;
        case CyriTix.PixelType.Gray16:
            return 16;
        case CyriTix.PixelType.Gray32Float:
            return 32;
        case CyriTix.PixelType.Bgr24:
            return 24;
        case CyriTix.PixelType.Bgr48:
            return 48;
        case CyriTix.PixelType.Bgr96Float:
            return 96;
        case CyriTix.PixelType.Bgra32:
            return 32;
        case CyriTix.PixelType.Gray64ComplexFloat:
            return 64;
        case CyriTix.PixelType.Bgr192ComplexFloat:
            return 192;
        }
        return -1;
    }
    /// <summary>
    /// Only Float32 and Float64 count as float; every integer type and any unknown value give
    /// false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsFloatDataTypeOfAIMPixeltype(ZENImp.enumAimImageDataType dataType) {
        return dataType == ZENImp.enumAimImageDataType.aimDataTypeFloat32 || dataType == ZENImp.enumAimImageDataType.aimDataTypeFloat64;
    }
    /// <summary>
    /// All four float-based types count as float, including the two complex ones.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsFloatDataTypeOfZISPixeltype(CyriTix.PixelType zisPixelType) {
        switch (zisPixelType) {
        case CyriTix.PixelType.Gray32Float:
        case CyriTix.PixelType.Bgr96Float:
        case CyriTix.PixelType.Gray64ComplexFloat:
        case CyriTix.PixelType.Bgr192ComplexFloat:
            return true;
        }
        return false;
    }
    /// <summary>
    /// Copies the first 8 bytes of source into target and returns target.
    /// </summary>
    internal static unsafe std.oq* CopyOoToOq(std.oo* source, std.oq* target) {
        *(long*)target = *(long*)source;
        return target;
    }
    /// <summary>
    /// Equality is judged on the first 8 bytes only; any later fields are not compared.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreOjEqual(std.oj* left, std.oj* _Right) {
        return *(long*)left == *(long*)_Right;
    }
    internal static unsafe void DeleteOt(std.ot* holder) {
        delete(*(void**)holder);
    }
    /// <summary>
    /// Deletes the node; the list argument is not read. DeleteOoNode below does the same.
    /// </summary>
    internal static unsafe void DeleteOwNode(std.ow* list, std.ov* _Pnode) {
        delete(_Pnode);
    }
    /// <summary>
    /// Stores only the node pointer in the iterator; _Plist is not recorded.
    /// </summary>
    internal static unsafe std.oy* InitOyIterator(std.oy* iterator, std.ov* _Pnode, std.ox* _Plist) {
        *(std.ov**)iterator = _Pnode;
        return iterator;
    }
    internal static unsafe std.ov* AllocateNodes(ulong _Count, std.ov* __unnamed001) {
        if (_Count == 0ul) {
            return null;
        }
        // 461168601842738790 * 40 = 18446744073709551600, which still fits in 64 bits, so any
        // count up to this limit cannot overflow the byte size.
        if (_Count <= 461168601842738790ul) {
            void* nodes = @new(_Count * 40ul);
            if (nodes != null) {
                return (std.ov*)nodes;
            }
        }
        // Reached when the count is over the limit or @new returned null. RaiseBadAllocation is
        // called, and null is returned only if that call comes back.
        RaiseBadAllocation();
        return null;
    }
    internal static unsafe void DeleteOoNode(std.oo* list, std.ov* _Newnode) {
        delete(_Newnode);
    }
    /// <summary>
    /// Allocates an 88-byte block with CoTaskMemAlloc and fills it with My_CopyMediaType. A failed
    /// allocation returns null before pSrc is read. The result must be released with
    /// My_DeleteMediaType so that the same allocator frees it.
    /// </summary>
    internal static unsafe _AMMediaType* My_CreateMediaType(_AMMediaType* pSrc) {
        _AMMediaType* mediaType = (_AMMediaType*)CoTaskMemAlloc(88ul);
        if (mediaType == null) {
            return null;
        }
        My_CopyMediaType(mediaType, pSrc);
        return mediaType;
    }
    /// <summary>
    /// Null is accepted and ignored. The contents are freed first, because My_FreeMediaType reads
    /// pmt and would be reading freed memory if CoTaskMemFree ran before it.
    /// </summary>
    internal static unsafe void My_DeleteMediaType(_AMMediaType* pmt) {
        if (pmt != null) {
            My_FreeMediaType(pmt);
            CoTaskMemFree(pmt);
        }
    }
    /// <summary>
    /// Asks esv about CMD_STOP only; no other command is checked here.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsPusherThreadCommandSet(CGenOutputPin_Pusher_Base* pin) {
        return esv(pin, CGenOutputPin_Pusher_Base.enThreadCmds.CMD_STOP);
    }
    /// <summary>
    /// Registers euy through _atexit_m, so euy joins the exit table that _initatexit_m set up.
    /// </summary>
    internal static unsafe void RegisterAtExitHandler() {
        _atexit_m((delegate*<void>)(&euy));
    }
    /// <summary>
    /// CAvailableHelper keeps a three-state byte: 255 means unknown, 1 available, 0 not available.
    /// A fresh unknown helper therefore gives false from both IsAvailableTrue and IsAvailableFalse.
    /// </summary>
    internal static unsafe CAvailableHelper* SetAvailableUnknown(CAvailableHelper* helper) {
        *(byte*)helper = 255;
        return helper;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsAvailableTrue(CAvailableHelper* helper) {
        return *(byte*)helper == 1;
    }
    /// <summary>
    /// True for 0 or 1. Any byte other than 255, even a stray 7, counts as known.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsAvailableKnown(CAvailableHelper* helper) {
        return *(byte*)helper != 255;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsAvailableFalse(CAvailableHelper* helper) {
        return *(byte*)helper == 0;
    }
    /// <summary>
    /// Stores exactly 1 or 0, which moves the helper out of the unknown state for good.
    /// </summary>
    internal static unsafe void SetAvailable(CAvailableHelper* helper, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b_available) {
        *(byte*)helper = b_available ? (byte)1 : (byte)0;
    }
    /// <summary>
    /// Bytes per row, padded to a multiple of 4. Bitmap type 1 counts 3 bytes per pixel and type 2
    /// counts 4, with the width read from the first int of the video info. Any other bitmap type
    /// returns 0, which callers must treat as unsupported.
    /// </summary>
    internal static unsafe uint Calc_Pitch(NS_MovieWrite.BitmapType* p_bmtype, NS_MovieWrite.VideoBasicInfo* p_vid_info) {
        uint bytesPerPixel;
        byte bitmapType = *(byte*)p_bmtype;
        if (bitmapType == 1) {
            bytesPerPixel = 3u;
        } else if (bitmapType == 2) {
            bytesPerPixel = 4u;
        } else {
            return 0u;
        }
        // Shift binds looser than + and *, so this computes ((width * bpp + 3) >> 2) * 4. A width
        // of 10 at 3 bytes gives 33 >> 2 = 8, times 4 = 32.
        return ((uint)(*(int*)p_vid_info) * bytesPerPixel + 3u >> 2) * 4u;
    }
    /// <summary>
    /// Copies the top-left destWidth by destHeight pixels into pDest, declaring a buffer of
    /// destHeight * destPitch bytes. For example, 100 rows at pitch 400 declare 40000 bytes. The
    /// two caught argument exceptions become false; any other exception propagates to the caller.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CopyBitmapPixels(System.Windows.Media.Imaging.BitmapSource bmSource, int destWidth, int destHeight, int destPitch, void* pDest) {
        try {
            System.Windows.Int32Rect sourceRect = new System.Windows.Int32Rect(0, 0, destWidth, destHeight);
            bmSource.CopyPixels(sourceRect, (System.IntPtr)pDest, destHeight * destPitch, destPitch);
            return true;
        } catch (System.ArgumentNullException) {
            return false;
        } catch (System.ArgumentOutOfRangeException) {
            return false;
        }
    }
    /// <summary>
    /// The destination is taken to hold 260 wide characters. The return value is wcscpy_s's error
    /// code, 0 on success.
    /// </summary>
    internal static unsafe int CopyWideStringToBuffer(e.qx* _Dest, char* _Source) {
        return wcscpy_s((char*)_Dest, 260ul, _Source);
    }
    internal static unsafe void NoOpAtlString(ATL.py* text) {
    }
    /// <summary>
    /// Stores psz itself without copying, so the string must outlive the holder.
    /// GetAtlStringPointer returns the same pointer.
    /// </summary>
    internal static unsafe ATL.py* SetAtlStringPointer(ATL.py* text, char* psz) {
        *(char**)text = psz;
        return text;
    }
    internal static unsafe char* GetAtlStringPointer(ATL.py* text) {
        return *(char**)text;
    }
    internal static unsafe CZENFactory* GetOrCreateZenFactory() {
        if (ddj == null) {
            CZENFactory* memory = (CZENFactory*)@new(176ul);
            CZENFactory* factory = null;
            bool constructed = false;
            // If evs throws, constructed is still false, so the finally block deletes the raw
            // memory before the exception leaves and ddj is never set.
            try {
                if (memory != null) {
                    factory = evs(memory);
                }
                constructed = true;
            } finally {
                if (!constructed) {
                    delete(memory);
                }
            }
            ddj = factory;
        }
        return ddj;
    }
    /// <summary>
    /// Treats the start of info as a std.bf and clears it with the same dgr call as
    /// ResetWithDealloc.
    /// </summary>
    internal static unsafe void ResetComModuleInfo(ComModuleInfo* info) {
        dgr((std.bf*)info, true, 0ul);
    }
    /// <summary>
    /// Self-assignment is skipped. Otherwise the target is cleared with dgr first and only then
    /// filled by eso from _Right.
    /// </summary>
    internal static unsafe std.bf* MoveAssignBuffer(std.bf* buffer, std.bf* _Right) {
        if (buffer != _Right) {
            dgr(buffer, true, 0ul);
            eso(buffer, _Right);
        }
        return buffer;
    }
    internal static unsafe ATL.rv* ResetAtlRv(ATL.rv* holder) {
        *(long*)holder = 0L;
        return holder;
    }
    /// <summary>
    /// uint.MaxValue counts as loading. Any value other than 0 and 1 also counts as loading, so
    /// only exactly 0 or 1 return false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsModuleLoading() {
        if (__native_dllmain_reason == uint.MaxValue) {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }
    /// <summary>
    /// Reports two failures together: innerException is the first load failure, and nestedException
    /// is what went wrong while cleaning up after it.
    /// </summary>
    internal static void ThrowNestedLoadFailure(System.Exception innerException, System.Exception nestedException) {
        throw new f.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    internal static void ThrowModuleLoadFailure(string errorMessage) {
        throw new f.ModuleLoadException(errorMessage);
    }
    internal static void ThrowModuleLoadFailureWithInner(string errorMessage, System.Exception innerException) {
        throw new f.ModuleLoadException(errorMessage, innerException);
    }
    /// <summary>
    /// Adds handler to the module uninitializer's handler list; FailUnloadRegistration uses it for
    /// OnAppDomainUnload.
    /// </summary>
    internal static void RegisterUninitializeHandler(System.EventHandler handler) {
        f.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe int KeepCookieAlive(void* cookie) {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||. The result is true when exa() holds and deb is false, or
    /// when exb() holds, dee is false and the native startup state is __uninitialized. The
    /// startup-state test applies only to the second case.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ShouldRunShutdown() {
        return exa() && !deb || exb() && !dee && __native_startup_state == __enative_startup_state.__uninitialized;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsDllInitialized() {
        return ded;
    }
    /// <summary>
    /// This and the reset methods below set one field back to its initial value without touching
    /// the others; OnAppDomainUnload reads the two int flags.
    /// </summary>
    internal static void ClearUnloadHandlersRegistered() {
        UnloadHandlersRegistered = 0;
    }
    internal static void ClearUnloadHandlerFlag() {
        UnloadHandlerFlag = 0;
    }
    internal static void ClearLoadInProgress() {
        IsLoadInProgress = false;
    }
    internal static void ResetModuleProgressState() {
        ModuleProgressState = f.Progress.State.Uninitialized;
    }
    internal static void ResetUnloadProgressState() {
        UnloadProgressState = f.Progress.State.Uninitialized;
    }
    internal static void ResetShutdownProgressState() {
        ShutdownProgressState = f.Progress.State.Uninitialized;
    }
    internal static void ResetRegistrationProgressState() {
        RegistrationProgressState = f.Progress.State.Uninitialized;
    }
    /// <summary>
    /// The message is stored before exe() runs, so a failure inside exe() reports the
    /// default-appdomain stage to any catch that reads GetStateMessage.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void FailDefaultAppDomainInit(f.LanguageSupport* languageSupport) {
        SetStateMessage((SampleArgs*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        exe();
    }
    /// <summary>
    /// Stores the unload-registration message first, so a throw from RegisterUninitializeHandler is
    /// reported with this stage's text.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FailUnloadRegistration(f.LanguageSupport* languageSupport) {
        SetStateMessage((SampleArgs*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializeHandler(new System.EventHandler(OnAppDomainUnload));
    }
    [System.Security.SecurityCritical]
    internal static void RunAppExitCallback() {
        _app_exit_callback();
    }
    /// <summary>
    /// Runs _exit_callback and clears deb. When dei is set it also runs _cexit, returns the native
    /// startup state to __uninitialized and clears dei, so a second call skips _cexit. dee is
    /// cleared in every case, and the cookie is ignored.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int RunExitCleanup(void* cookie) {
        _exit_callback();
        deb = false;
        if (dei) {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            dei = false;
        }
        dee = false;
        return 0;
    }
    /// <summary>
    /// Does its work at most once per arming of UnloadHandlerFlag, and only while
    /// UnloadHandlersRegistered is non-zero. It lowers def, runs the app exit callback, and calls
    /// exv only when this call dropped def to 0.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void OnAppDomainUnload(object source, System.EventArgs arguments) {
        // UnloadHandlersRegistered is tested before the exchange, so an unregistered module does
        // not use up the one-shot flag.
        if (UnloadHandlersRegistered != 0 && System.Threading.Interlocked.Exchange(ref UnloadHandlerFlag, 1) == 0) {
            // The zero test is taken from the decrement itself before the callback runs. Two
            // threads cannot both see 0 here, so exv runs at most once for each time the count
            // reaches zero.
            bool isLastReference = System.Threading.Interlocked.Decrement(ref def) == 0;
            RunAppExitCallback();
            if (isLastReference) {
                exv();
            }
        }
    }
    /// <summary>
    /// Undoes the reference taken by InitializeNativeModule after a load failure, using the same
    /// decrement, exit-callback and exv sequence as OnAppDomainUnload. Any exception raised during
    /// that cleanup is wrapped together with the original one by ThrowNestedLoadFailure.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void HandleLoadException(f.LanguageSupport* languageSupport, System.Exception innerException) {
        try {
            bool isLastReference = System.Threading.Interlocked.Decrement(ref def) == 0;
            RunAppExitCallback();
            if (isLastReference) {
                exv();
            }
        } catch (System.Exception nestedException) {
            ThrowNestedLoadFailure(innerException, nestedException);
        }
    }
    /// <summary>
    /// Gives the language-support struct its message handle by treating its first field as the
    /// SampleArgs slot. This must come before SetStateMessage, and FreeLanguageSupportHandle
    /// releases it.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe f.LanguageSupport* CreateLanguageSupportHandle(f.LanguageSupport* languageSupport) {
        AllocateStateHandle((SampleArgs*)languageSupport);
        return languageSupport;
    }
    [System.Security.SecurityCritical]
    internal static unsafe void FreeLanguageSupportHandle(f.LanguageSupport* languageSupport) {
        FreeStateHandle((SampleArgs*)languageSupport);
    }
    /// <summary>
    /// Stores the generic load-failure message, takes a reference on def, and runs exs. On any
    /// exception it gives the reference back if one was taken, then throws ModuleLoadException
    /// carrying the message last stored in the handle, with the original exception as inner.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void InitializeNativeModule(f.LanguageSupport* languageSupport) {
        bool referenceTaken = false;
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try {
            SetStateMessage((SampleArgs*)languageSupport, "The C++ module failed to load.\n");
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and flag are set inside a finally block, which a thread abort cannot
            // cut short. The count and referenceTaken therefore always agree when the catch block
            // reads the flag.
            try {
            } finally {
                System.Threading.Interlocked.Increment(ref def);
                referenceTaken = true;
            }
            exs(languageSupport);
        } catch (System.Exception exception) {
            // Without this check, an exception thrown before the increment would lower a count
            // this call never raised.
            if (referenceTaken) {
                HandleLoadException(languageSupport, exception);
            }
            // Always throws, so control never falls through after a failure. The message may have
            // been replaced by a later SetStateMessage, such as one from FailUnloadRegistration.
            ThrowModuleLoadFailureWithInner(GetStateMessage((SampleArgs*)languageSupport), exception);
        }
    }
    /// <summary>
    /// Allocates a GCHandle with no target and stores its raw value in the first pointer field of
    /// state; SetStateMessage later fills in the target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe SampleArgs* AllocateStateHandle(SampleArgs* state) {
        System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)state = handle.ToPointer();
        return state;
    }
    /// <summary>
    /// Frees the handle and nulls the field, so the struct no longer refers to a freed handle; any
    /// later Set or Get on it needs a new AllocateStateHandle first.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeStateHandle(SampleArgs* state) {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(void**)state);
        handle.Free();
        *(void**)state = null;
    }
    /// <summary>
    /// Changes only the handle's target, so the same handle can be given a new message before each
    /// load stage.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe SampleArgs* SetStateMessage(SampleArgs* state, string t) {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(void**)state);
        handle.Target = t;
        return state;
    }
    /// <summary>
    /// Returns the current target cast to string; null if no message has been set since the handle
    /// was allocated.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe string GetStateMessage(SampleArgs* state) {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(void**)state);
        return (string)handle.Target;
    }
    /// <summary>
    /// Returns the stored handle boxed as a GCHandle, or null when ManagedStateHandle is null.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe System.ValueType GetManagedState() {
        if (ManagedStateHandle != null) {
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(ManagedStateHandle));
        }
        return null;
    }
    /// <summary>
    /// Nulls ManagedStateHandle before passing value to eyi, so GetManagedState returns null until
    /// something stores a new handle.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void SetManagedState(object value) {
        ManagedStateHandle = null;
        eyi(value);
    }
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool HasManagedState() {
        return eyj() != null;
    }
    /// <summary>
    /// On first entry, with no managed state yet, creates a new object as the state and resets the
    /// depth to 0, then increments. The first call therefore leaves the depth at 1 and a nested
    /// call raises it to 2.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void EnterLoaderLock() {
        if (!HasManagedState()) {
            SetManagedState(new object());
            LoaderLockDepth = 0;
        }
        LoaderLockDepth = LoaderLockDepth + 1;
    }
    /// <summary>
    /// Decrements the depth and calls eyk when it reaches 0. Each call must match an earlier
    /// EnterLoaderLock, or the depth goes negative and eyk is never reached.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ExitLoaderLock() {
        LoaderLockDepth = LoaderLockDepth - 1;
        if (LoaderLockDepth == 0) {
            eyk();
        }
    }
    /// <summary>
    /// Enters the monitor of the object returned by eyj(). The same thread must later call
    /// ReleaseStateMonitor on the same object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void AcquireStateMonitor() {
        System.Threading.Monitor.Enter(eyj());
    }
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ReleaseStateMonitor() {
        System.Threading.Monitor.Exit(eyj());
    }
    /// <summary>
    /// Enters the monitor only if managed state exists. The result tells the caller whether a
    /// matching release is owed.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryAcquireStateMonitor() {
        bool acquired = false;
        if (HasManagedState()) {
            AcquireStateMonitor();
            acquired = true;
        }
        return acquired;
    }
    /// <summary>
    /// Exits the monitor only if managed state exists, returning whether it did.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryReleaseStateMonitor() {
        bool released = false;
        if (HasManagedState()) {
            ReleaseStateMonitor();
            released = true;
        }
        return released;
    }
    /// <summary>
    /// EnterLoaderLock runs unconditionally, so the depth rises even when this returns false; a
    /// matching LeaveLoaderLock is needed either way.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryEnterLoaderLock() {
        EnterLoaderLock();
        return HasManagedState();
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void LeaveLoaderLock() {
        ExitLoaderLock();
    }
    /// <summary>
    /// Allocates a 256-byte exit table of 32 slots, stores its start encoded in deq, marks it empty
    /// by setting der equal to deq, and records capacity 32 in dep. Returns 1 only when managed
    /// state is present after entering the loader lock; otherwise it returns 0 and allocates
    /// nothing.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_m() {
        int result = 0;
        if (TryEnterLoaderLock()) {
            System.IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            // The start pointer is stored only in encoded form and must be passed through
            // DecodePointer before use.
            deq = (delegate*<void>*)EncodePointer(table.ToPointer());
            der = deq;
            dep = 32ul;
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Sets up the app-domain exit table the same way as _initatexit_m, 256 bytes for 32 entries,
    /// with begin equal to end meaning empty. Unlike _initatexit_m it returns 1 even when no
    /// managed state was present and nothing was allocated.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain() {
        if (TryEnterLoaderLock()) {
            System.IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(table.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }
        return 1;
    }
    /// <summary>
    /// Resolves the module through f.ThisModule, so tokens passed to ResolveMethodPointer are
    /// looked up in this assembly's metadata.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle() {
        return typeof(f.ThisModule).Module.ModuleHandle;
    }
    /// <summary>
    /// Treats the pointer value as a metadata method token, cut to 32 bits by the int cast,
    /// resolves it in this module, and returns the runtime's native entry point for that method as
    /// a function pointer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
        System.ModuleHandle module = GetThisModuleHandle();
        System.RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)methodToken);
        System.IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
