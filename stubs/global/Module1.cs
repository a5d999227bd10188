// Stand-in for the native half of the C++/CLI module of 029 (Zenlelio.Native64.cs, class Module1): the module's global state,
// the C runtime's exit lists and the libtiff helpers are done here in C#; the module's other native functions are declared as
// imports of Zenlelio.Native64.dll, as the module declares its others.
using System;
using System.Runtime.InteropServices;
using Zenlelio.Native;

internal partial class Module1
{
    /// <summary>
    /// The shared native factory; null until GetOrCreateZenFactory made it.
    /// </summary>
    internal static unsafe CZENFactory* ddj;

    /// <summary>
    /// The number of references to the module that the start-up code took.
    /// </summary>
    internal static int def;

    /// <summary>
    /// Whether the module's C++ start-up ran (deb), its app-domain part ran (dee), this module started the C
    /// runtime (dei) and the module is initialised (ded).
    /// </summary>
    internal static bool deb, dee, dei, ded;

    /// <summary>
    /// The process exit list: begin and end pointers (encoded with EncodePointer) and its size in slots.
    /// </summary>
    internal static unsafe delegate*<void>* deq, der;
    internal static ulong dep;

    /// <summary>
    /// The reason that DllMain was last called with; uint.MaxValue before any call.
    /// </summary>
    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static __enative_startup_state __native_startup_state;

    /// <summary>
    /// Stores the module's state object in a GCHandle whose value ManagedStateHandle keeps.
    /// </summary>
    internal static unsafe void eyi(object value)
    {
        ManagedStateHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    /// <summary>
    /// The module's state object; null when none is stored.
    /// </summary>
    internal static unsafe object eyj()
    {
        return ManagedStateHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Target;
    }

    /// <summary>
    /// Frees the state object's handle.
    /// </summary>
    internal static unsafe void eyk()
    {
        if (ManagedStateHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(ManagedStateHandle)).Free();
            ManagedStateHandle = null;
        }
    }

    /// <summary>
    /// Adds a function to the process exit list, growing the table by its size when it is full. Returns 0, or -1
    /// when there is no table.
    /// </summary>
    internal static unsafe int _atexit_m(delegate*<void> function)
    {
        return AddExitFunction(ref deq, ref der, ref dep, function);
    }

    private static unsafe int AddExitFunction(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd, ref ulong size, delegate*<void> function)
    {
        delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
        delegate*<void>* end = (delegate*<void>*)DecodePointer(encodedEnd);
        if (begin == null)
            return -1;
        ulong count = (ulong)(end - begin);
        if (count == size)
        {
            begin = (delegate*<void>*)Marshal.ReAllocHGlobal((IntPtr)begin, (IntPtr)(long)(size * 2 * (ulong)sizeof(delegate*<void>)));
            end = begin + count;
            size *= 2;
            encodedBegin = (delegate*<void>*)EncodePointer(begin);
        }
        *end = function;
        encodedEnd = (delegate*<void>*)EncodePointer(end + 1);
        return 0;
    }

    /// <summary>
    /// Runs the process exit list, last added first, and frees it.
    /// </summary>
    internal static unsafe void _exit_callback()
    {
        RunExitFunctions(ref deq, ref der);
    }

    /// <summary>
    /// Runs the app domain's exit list, last added first, and frees it.
    /// </summary>
    internal static unsafe void _app_exit_callback()
    {
        RunExitFunctions(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    private static unsafe void RunExitFunctions(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd)
    {
        delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
        delegate*<void>* end = (delegate*<void>*)DecodePointer(encodedEnd);
        if (begin == null)
            return;
        while (--end >= begin)
            (*end)();
        Marshal.FreeHGlobal((IntPtr)begin);
        encodedBegin = encodedEnd = null;
    }

    internal static unsafe void _TIFFmemcpy(void* destination, void* source, long size)
    {
        Buffer.MemoryCopy(source, destination, size, size);
    }

    internal static unsafe ulong TIFFScanlineSize64(tiff* tif)
    {
        return (ulong)NativeMethods.TIFFScanlineSize(tif);
    }

    internal static unsafe ulong TIFFTileRowSize64(tiff* tif)
    {
        return (ulong)NativeMethods.TIFFTileRowSize(tif);
    }

    /// <summary>
    /// Writes the current directory; the last three arguments (image, image done, directory offset) are those of
    /// libtiff's TIFFWriteDirectorySec, whose plain write this is.
    /// </summary>
    internal static unsafe int eft(tiff* tif, int isImage, int imageDone, long directoryOffset)
    {
        return NativeMethods.TIFFWriteDirectory(tif);
    }

    /// <summary>
    /// The byte swaps of libtiff: each element of the array has its bytes reversed.
    /// </summary>
    internal static unsafe void TIFFSwabArrayOfShort(ushort* values, long count)
    {
        for (long i = 0; i < count; i++)
            values[i] = (ushort)((values[i] >> 8) | (values[i] << 8));
    }

    internal static unsafe void TIFFSwabArrayOfTriples(byte* values, long count)
    {
        for (long i = 0; i < count; i++, values += 3)
        {
            byte first = values[0];
            values[0] = values[2];
            values[2] = first;
        }
    }

    internal static unsafe void TIFFSwabArrayOfLong(uint* values, long count)
    {
        for (long i = 0; i < count; i++)
        {
            uint v = values[i];
            values[i] = (v >> 24) | ((v >> 8) & 0xFF00u) | ((v << 8) & 0xFF0000u) | (v << 24);
        }
    }

    internal static unsafe void TIFFSwabArrayOfDouble(double* values, long count)
    {
        byte* bytes = (byte*)values;
        for (long i = 0; i < count; i++, bytes += 8)
        {
            for (int j = 0; j < 4; j++)
            {
                byte b = bytes[j];
                bytes[j] = bytes[7 - j];
                bytes[7 - j] = b;
            }
        }
    }

    /// <summary>
    /// The CRC-32 of zlib (polynomial 0xEDB88320), continued from crc over len bytes.
    /// </summary>
    internal static unsafe uint enk(uint crc, byte* buf, uint len)
    {
        crc = ~crc;
        for (uint i = 0; i < len; i++)
        {
            crc ^= buf[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }

    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dgr", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dgr(std.bf* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1, ulong p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dgk", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dgk(std.bf* p0, std.bf* p1, ulong p2, ulong p3);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "eso", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eso(std.bf* p0, std.bf* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "don", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void don(std.fa* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dpt", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dpt(std.fi* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "epx", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void epx(std.nz* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "epz", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void epz(std.oa* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "eqb", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eqb(std.ob* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "emh", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void emh(std.nb* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1, ulong p2);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dov", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Int_AVIWriterInfo* dov(Int_AVIWriterInfo* p0, Int_AVIWriterInfo* p1, Int_AVIWriterInfo* p2, std.fc* p3, std._Nonscalar_ptr_iterator_tag p4);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dpc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool dpc(CGraphBuilder* p0, CGraphBuilder.BuildGraphOptions* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "esr", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void esr(CGenOutputPin_Pusher_Base* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "esv", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool esv(CGenOutputPin_Pusher_Base* p0, CGenOutputPin_Pusher_Base.enThreadCmds p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dqd", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dqd(CGenInjector2OutputPin.MediaType* p0, long p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "evs", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CZENFactory* evs(CZENFactory* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "dvz", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dvz(jpeg_compress_struct* p0, int p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "My_CopyMediaType", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void My_CopyMediaType(_AMMediaType* p0, _AMMediaType* p1);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "My_FreeMediaType", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void My_FreeMediaType(_AMMediaType* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exa", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern bool exa();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exb", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern bool exb();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exe", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void exe();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exs", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exs(f.LanguageSupport* p0);
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "exv", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void exv();
    [System.Runtime.InteropServices.DllImport("Zenlelio.Native64.dll", EntryPoint = "euy", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void euy();
}
