using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>
    /// An OLE compound file (structured storage file, e.g. ZVI) and its root storage.
    /// </summary>
    public class OleCompoundFile : OleStorage
    {
        /// <summary>
        /// Gets the name of the open file.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Opens an existing compound file.
        /// </summary>
        public void Open(string fileName, bool readOnly)
        {
            int mode = (readOnly ? (int)ComStorageModes.AccessRead | (int)ComStorageModes.ShareDenyWrite : (int)(ComStorageModes.AccessReadWrite | ComStorageModes.ShareExclusive));
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("The compound file does not exist.", fileName);
            }

            IStorage storage;
            int hr = NativeMethods.StgOpenStorage(fileName, IntPtr.Zero, mode, IntPtr.Zero, 0, out storage);
            Marshal.ThrowExceptionForHR(hr);
            this.Attach(storage, Path.GetFileName(fileName), mode);
            this.FileName = fileName;
        }

        /// <summary>
        /// Creates a new compound file, replacing an existing one.
        /// </summary>
        public void CreateNew(string fileName)
        {
            int mode = (int)(ComStorageModes.AccessReadWrite | ComStorageModes.ShareExclusive | ComStorageModes.Create);
            IStorage storage;
            int hr = NativeMethods.StgCreateDocfile(fileName, mode, 0, out storage);
            Marshal.ThrowExceptionForHR(hr);
            this.Attach(storage, Path.GetFileName(fileName), mode);
            this.FileName = fileName;
        }

        private static class NativeMethods
        {
            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int StgOpenStorage(string pwcsName, IntPtr pstgPriority, int grfMode, IntPtr snbExclude, int reserved, out IStorage ppstgOpen);

            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int StgCreateDocfile(string pwcsName, int grfMode, int reserved, out IStorage ppstgOpen);
        }
    }
}
