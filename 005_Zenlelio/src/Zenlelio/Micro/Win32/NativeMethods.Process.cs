/*
 * Declares kernel32 and secur32 calls for process heap handles, unlocking and prefetching virtual
 * memory, and the user name. PrefetchVirtualMemory wraps the native call for one range of the
 * current process. It turns the BOOL result into 0 or the last Win32 error, which SetLastError on
 * the import makes readable.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// The kernel32/secur32 functions for the process heaps (HeapInfoProvider), the virtual memory
    /// of the memory mapped stores (MmfStoreUtilities) and the user name (SystemInfo).
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>
        /// Passed as int to GetUserNameEx's nameFormat.
        /// </summary>
        public enum EXTENDED_NAME_FORMAT
        {
            NameUnknown = 0,
            NameFullyQualifiedDN = 1,
            NameSamCompatible = 2,
            NameDisplay = 3,
            NameUniqueId = 6,
            NameCanonical = 7,
            NameUserPrincipal = 8,
            NameCanonicalEx = 9,
            NameServicePrincipal = 10,
            NameDnsDomain = 12
        }

        /// <summary>
        /// Matches the native layout: a start address and a pointer-sized byte count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WIN32_MEMORY_RANGE_ENTRY
        {
            public IntPtr VirtualAddress;
            public UIntPtr NumberOfBytes;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcessHeap();

        /// <summary>
        /// Returns the total number of heaps. If that exceeds numberOfHeaps, the buffer was too
        /// small and only numberOfHeaps handles were written.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetProcessHeaps(uint numberOfHeaps, IntPtr processHeaps);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool VirtualUnlock(IntPtr lpAddress, UIntPtr dwSize);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "PrefetchVirtualMemory")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PrefetchVirtualMemoryNative(IntPtr hProcess, UIntPtr numberOfEntries, [In] WIN32_MEMORY_RANGE_ENTRY[] virtualAddresses, uint flags);

        /// <summary>
        /// Returns a pseudo-handle that needs no closing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Returns int (nonzero on success) and sets the last error, unlike the bool declaration in
        /// API.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetUserNameEx(int nameFormat, StringBuilder userName, ref int userNameSize);

        /// <summary>
        /// Prefetches one range of this process's virtual memory; 0 on success, else the Win32 error.
        /// </summary>
        public static int PrefetchVirtualMemory(IntPtr address, ulong size)
        {
            // new UIntPtr(ulong) throws OverflowException in a 32-bit process if size exceeds 32
            // bits.
            var entries = new[] { new WIN32_MEMORY_RANGE_ENTRY { VirtualAddress = address, NumberOfBytes = new UIntPtr(size) } };
            // One entry is passed; the flags argument must be 0.
            return PrefetchVirtualMemoryNative(GetCurrentProcess(), new UIntPtr(1), entries, 0) ? 0 : Marshal.GetLastWin32Error();
        }
    }
}
