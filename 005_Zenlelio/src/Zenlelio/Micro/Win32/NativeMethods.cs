/*
 * Declares the kernel32 imports, constants, structures and COM interface layouts behind file
 * mapping, shortcut resolution and disk queries, plus a few managed helpers. For a mapping,
 * CreateFile yields a SafeFileHandle, CreateFileMapping turns it into a mapping handle with a
 * PageProtection value, and MapViewOfFile maps a view with FILE_MAP_READ or FILE_MAP_WRITE.
 * FlushViewOfFile, UnmapViewOfFile and CloseHandle end that path. Imports marked SetLastError keep
 * the Win32 error code, which GetLastError reads back on the same thread. LoadLibrary and
 * GetDiskFreeSpaceEx wrap private imports so that they fail softly, or use DriveInfo, where
 * kernel32 is absent.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Zenlelio.Micro.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// The Win32 functions, constants and COM interfaces that the memory mapped files, safe
    /// handles, OLE streams and pixel helpers call.
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>
        /// Access rights for MapViewOfFile and OpenFileMapping; write access includes read, so a
        /// writable view only needs this flag.
        /// </summary>
        public const uint FILE_MAP_WRITE = 0x0002;

        public const uint FILE_MAP_READ = 0x0004;

        /// <summary>
        /// Bits that are OR-ed into the dwFlagsAndAttributes of CreateFile; with Temporary and
        /// Delete_On_Close together, the file is removed once its last handle closes.
        /// </summary>
        [Flags]
        public enum File_Flags
        {
            File_Attribute_Temporary = 0x00000100,
            File_Attribute_Not_Content_Indexed = 0x00002000,
            File_Flag_Delete_On_Close = 0x04000000,
        }

        /// <summary>
        /// The flProtect of CreateFileMapping; ReadWrite needs a file handle opened for writing, or
        /// the mapping fails.
        /// </summary>
        public enum PageProtection : uint
        {
            ReadOnly = 0x02,
            ReadWrite = 0x04,
        }

        /// <summary>
        /// STATFLAG values of IStream.Stat.
        /// </summary>
        public enum ULBehavior
        {
            /// <summary>
            /// STATFLAG_NONAME skips returning the element name, so no name string has to be freed.
            /// </summary>
            STATFLAG_DEFAULT = 0,
            STATFLAG_NONAME = 1,
        }

        /// <summary>
        /// Seek origins of IStream.Seek: from the start, from the current position, or from the
        /// end.
        /// </summary>
        public enum STREAM_SEEK
        {
            STREAM_SEEK_SET = 0,
            STREAM_SEEK_CUR = 1,
            STREAM_SEEK_END = 2,
        }

        /// <summary>
        /// Field order and types must match the native struct, because GetSystemInfo fills it by
        /// layout; the IntPtr fields change its size between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            /// <summary>
            /// View offsets passed to MapViewOfFile must be multiples of this granularity.
            /// </summary>
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        /// <summary>
        /// A class rather than a struct, so null can be passed for default security; nLength must
        /// hold the marshalled size of the structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [ComImport]
        [Guid("00000109-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPersistStream
        {
            void GetClassID(out Guid pClassID);

            /// <summary>
            /// Returns the HRESULT itself: 0 (S_OK) when the object has changed and 1 (S_FALSE)
            /// when it has not, so callers test the number rather than catch exceptions.
            /// </summary>
            [PreserveSig]
            int IsDirty();

            void Load(IStream pStm);

            void Save(IStream pStm, [MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

            void GetSizeMax(out long pcbSize);
        }

        /// <summary>
        /// The error code of the last failed call of this class (on the calling thread).
        /// </summary>
        public static int GetLastError()
        {
            // Reads the code stored after the most recent SetLastError import, so call it right
            // after the failing call, before another such import replaces the code.
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// On failure the returned handle is invalid, and GetLastError gives the reason; FileMode
        /// values 1 to 5 line up with the Win32 creation dispositions.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        public static extern SafeFileHandle CreateFile(string lpFileName, int dwDesiredAccess, FileShare dwShareMode, SECURITY_ATTRIBUTES lpSecurityAttributes, FileMode dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// The maximum size is split into two 32-bit halves: 5 GiB (0x140000000) is high 1 and low
        /// 0x40000000, while 0 and 0 size the mapping to the file; a null name makes the mapping
        /// unnamed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileMappingW")]
        public static extern SafeFileMappingHandle CreateFileMapping(SafeFileHandle hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        /// <summary>
        /// Opens a mapping that another caller created under the same name.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenFileMappingW")]
        public static extern SafeFileMappingHandle OpenFileMapping(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, string lpName);

        /// <summary>
        /// The offset is split into halves like the size of CreateFileMapping, and it must be a
        /// multiple of dwAllocationGranularity; a byte count of 0 maps to the end of the mapping.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeViewOfFileHandle MapViewOfFile(SafeFileMappingHandle hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        /// <summary>
        /// A byte count of 0 flushes from the base address to the end of the view.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlushViewOfFile(IntPtr lpBaseAddress, UIntPtr dwNumberOfBytesToFlush);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Moves the end of the file to its current file pointer, which can shorten or lengthen the
        /// file.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetEndOfFile(IntPtr hFile);

        /// <summary>
        /// Has no SetLastError, since this call reports no error.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void GetSystemInfo(out SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Loads a library; IntPtr.Zero when it can't be loaded, also where the system has no
        /// kernel32 loader (Mono on Linux throws EntryPointNotFoundException for it).
        /// </summary>
        public static IntPtr LoadLibrary(string lpFileName)
        {
            try
            {
                // A null or unloadable name gives IntPtr.Zero from the native call itself, with
                // the reason left for GetLastError.
                return LoadLibraryW(lpFileName);
            }
            catch (EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryW")]
        private static extern IntPtr LoadLibraryW(string lpFileName);

        /// <summary>
        /// The shell's link object (CLSID_ShellLink), which resolves .lnk files.
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        public class CShellLink
        {
        }

        /// <summary>
        /// The shell link interface, in vtable order up to Resolve.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        public interface IShellLinkW
        {
            /// <summary>
            /// The caller gives a StringBuilder whose capacity is at least cchMaxPath characters,
            /// and fFlags choose which form of the path is returned.
            /// </summary>
            [PreserveSig]
            int GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, ref _WIN32_FIND_DATAW pfd, uint fFlags);

            [PreserveSig]
            int GetIDList(out IntPtr ppidl);

            [PreserveSig]
            int SetIDList(IntPtr pidl);

            [PreserveSig]
            int GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);

            [PreserveSig]
            int SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            [PreserveSig]
            int GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);

            [PreserveSig]
            int SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);

            [PreserveSig]
            int GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);

            [PreserveSig]
            int SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);

            [PreserveSig]
            int GetHotkey(out short pwHotkey);

            [PreserveSig]
            int SetHotkey(short wHotkey);

            [PreserveSig]
            int GetShowCmd(out int piShowCmd);

            [PreserveSig]
            int SetShowCmd(int iShowCmd);

            [PreserveSig]
            int GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);

            [PreserveSig]
            int SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);

            [PreserveSig]
            int SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);

            /// <summary>
            /// Call only after the link has been loaded through IPersistFile; a nonzero HRESULT
            /// comes back as the return value and does not throw.
            /// </summary>
            [PreserveSig]
            int Resolve(IntPtr hwnd, uint fFlags);
        }

        /// <summary>
        /// IPersistFile of the shell link object, through which a .lnk file is loaded.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("0000010b-0000-0000-C000-000000000046")]
        public interface IPersistFile
        {
            /// <summary>
            /// These methods lack PreserveSig, so a failing HRESULT is thrown as an exception; only
            /// IsDirty returns S_OK or S_FALSE as a number.
            /// </summary>
            void GetClassID(out Guid pClassID);

            [PreserveSig]
            int IsDirty();

            /// <summary>
            /// dwMode takes STGM access flags for opening the .lnk file.
            /// </summary>
            void Load([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, uint dwMode);

            void Save([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [MarshalAs(UnmanagedType.Bool)] bool fRemember);

            void SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string pszFileName);

            void GetCurFile([MarshalAs(UnmanagedType.LPWStr)] out string ppszFileName);
        }

        /// <summary>
        /// The file data that IShellLinkW.GetPath fills (WIN32_FIND_DATAW).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _WIN32_FIND_DATAW
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// With CharSet.Unicode these are inline buffers of 260 and 14 UTF-16 characters, that
            /// is 520 and 28 bytes, so the native layout is kept.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// A null module handle: GetModuleFileName then names the executable of the process.
        /// </summary>
        public static readonly HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

        /// <summary>
        /// Returns the number of characters copied; a result equal to nSize means the name was cut
        /// short, so the StringBuilder needs at least nSize capacity.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetModuleFileNameW")]
        public static extern int GetModuleFileName(HandleRef hModule, StringBuilder lpFilename, int nSize);

        /// <summary>
        /// The bytes free to the calling user, the size of the disk and the bytes free on it, for
        /// the disk that holds the given folder; false where the folder can't be queried. Off Windows
        /// (Mono), where kernel32 is absent, they come from the mounted drive that holds the folder.
        /// </summary>
        public static bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes)
        {
            // Any platform other than Unix goes straight to kernel32.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return GetDiskFreeSpaceExW(lpDirectoryName, out lpFreeBytesAvailable, out lpTotalNumberOfBytes, out lpTotalNumberOfFreeBytes);
            }

            // Every false return after this line leaves all three values at zero.
            lpFreeBytesAvailable = lpTotalNumberOfBytes = lpTotalNumberOfFreeBytes = 0;
            if (string.IsNullOrEmpty(lpDirectoryName) || !Directory.Exists(lpDirectoryName))
            {
                return false;
            }

            // The drive is the mount point that is the longest leading part of the folder's path.
            string path = Path.GetFullPath(lpDirectoryName).TrimEnd('/') + "/";
            DriveInfo drive = null;
            foreach (DriveInfo candidate in DriveInfo.GetDrives())
            {
                string root = candidate.RootDirectory.FullName.TrimEnd('/') + "/";
                // Roots and path both end in '/', so "/homeX/" doesn't match "/home/", and the
                // longer matching root wins: for "/home/user/data/", "/" matches first, then
                // "/home/" has length 6 > 0 + 1 and replaces it.
                if (path.StartsWith(root, StringComparison.Ordinal) && (drive == null || root.Length > drive.RootDirectory.FullName.TrimEnd('/').Length + 1))
                {
                    drive = candidate;
                }
            }

            // A drive that isn't ready, such as an empty removable one, would throw on its size
            // properties.
            if (drive == null || !drive.IsReady)
            {
                return false;
            }

            // AvailableFreeSpace can be lower than TotalFreeSpace when quotas or reserved blocks
            // limit the calling user.
            lpFreeBytesAvailable = (ulong)drive.AvailableFreeSpace;
            lpTotalNumberOfBytes = (ulong)drive.TotalSize;
            lpTotalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
            return true;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceExW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceExW(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Sets count bytes at dest to value.
        /// </summary>
        public static unsafe void memset(IntPtr dest, byte value, int count)
        {
            // dest must point to at least count writable bytes; a count of zero or less writes
            // nothing.
            byte* p = (byte*)dest;
            for (int i = 0; i < count; i++)
            {
                p[i] = value;
            }
        }
    }
}
