/*
 * Declares the COM structured storage interface, through which OleStorage opens and creates child
 * streams and storages, and OleCompoundFile receives the root storage. The methods must stay in
 * vtable order, because calls go by slot and not by name. No method has PreserveSig, so a failing
 * HRESULT is thrown as an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>
    /// The OLE/COM structured storage interface (a storage of a compound file), wrapped by
    /// <see cref="OleStorage"/>.
    /// </summary>
    [ComImport]
    [Guid("0000000b-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        /// <summary>
        /// grfMode takes STGM flags; the reserved arguments must be 0.
        /// </summary>
        void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2, out IStream ppstm);

        void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, int grfMode, int reserved2, out IStream ppstm);

        void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2, out IStorage ppstg);

        /// <summary>
        /// OleStorage passes null for pstgPriority and IntPtr.Zero for snbExclude, so no elements
        /// are excluded.
        /// </summary>
        void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, int grfMode, IntPtr snbExclude, int reserved, out IStorage ppstg);

        void CopyTo(int ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);

        void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);

        /// <summary>
        /// Changes to a storage opened for writing are kept only after Commit; OleStorage.Close
        /// commits before releasing.
        /// </summary>
        void Commit(int grfCommitFlags);

        void Revert();

        void EnumElements(int reserved1, IntPtr reserved2, int reserved3, out IEnumSTATSTG ppenum);

        void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

        void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

        void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, ref System.Runtime.InteropServices.ComTypes.FILETIME pctime, ref System.Runtime.InteropServices.ComTypes.FILETIME patime, ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

        void SetClass(ref Guid clsid);

        void SetStateBits(int grfStateBits, int grfMask);

        /// <summary>
        /// grfStatFlag takes the STATFLAG values of NativeMethods.ULBehavior.
        /// </summary>
        void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
    }
}
