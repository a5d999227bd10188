using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>
    /// A storage of an OLE compound file: opens and creates its child storages and streams
    /// (as <see cref="OleStream"/>). Disposing releases the COM storage.
    /// </summary>
    public class OleStorage : IDisposable
    {
        /// <summary>
        /// The access mode of child storages and streams: they are opened exclusively, read-only
        /// or read-write as the storage itself.
        /// </summary>
        private int childMode;

        protected OleStorage()
        {
        }

        private OleStorage(IStorage storage, string name, int childMode)
        {
            this.ComStorage = storage;
            this.Name = name;
            this.childMode = childMode;
        }

        /// <summary>
        /// Gets the name of the storage.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets whether the storage was opened read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (this.childMode & (int)(ComStorageModes.AccessReadWrite | ComStorageModes.AccessWrite)) == 0; }
        }

        protected IStorage ComStorage { get; private set; }

        /// <summary>
        /// Opens the child storage of the given name.
        /// </summary>
        public OleStorage OpenChildStorage(string name)
        {
            IStorage child;
            this.GetStorage().OpenStorage(name, null, this.childMode, IntPtr.Zero, 0, out child);
            return new OleStorage(child, name, this.childMode);
        }

        /// <summary>
        /// Creates (or replaces) the child storage of the given name.
        /// </summary>
        public OleStorage CreateChildStorage(string name)
        {
            IStorage child;
            this.GetStorage().CreateStorage(name, this.childMode | (int)ComStorageModes.Create, 0, 0, out child);
            return new OleStorage(child, name, this.childMode);
        }

        /// <summary>
        /// Opens the child stream of the given name.
        /// </summary>
        public OleStream OpenChildStream(string name)
        {
            IStream stream;
            this.GetStorage().OpenStream(name, IntPtr.Zero, this.childMode, 0, out stream);
            var oleStream = new OleStream();
            oleStream.AttachTo(stream);
            return oleStream;
        }

        /// <summary>
        /// Creates (or replaces) the child stream of the given name.
        /// </summary>
        public OleStream CreateChildStream(string name)
        {
            IStream stream;
            this.GetStorage().CreateStream(name, this.childMode | (int)ComStorageModes.Create, 0, 0, out stream);
            var oleStream = new OleStream();
            oleStream.AttachTo(stream);
            return oleStream;
        }

        /// <summary>
        /// Writes the class id of the object stored in this storage.
        /// </summary>
        public void WriteClassStg(Guid classId)
        {
            this.GetStorage().SetClass(ref classId);
        }

        /// <summary>
        /// Commits the changes of a storage opened for writing and releases it.
        /// </summary>
        public void Close()
        {
            if (this.ComStorage != null)
            {
                if (!this.IsReadOnly)
                {
                    this.ComStorage.Commit((int)CommitFlags.Default);
                }

                Marshal.ReleaseComObject(this.ComStorage);
                this.ComStorage = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Close();
        }

        /// <summary>
        /// Sets the root storage of a compound file, opened or created with the given mode.
        /// </summary>
        protected void Attach(IStorage storage, string name, int mode)
        {
            this.Close();
            this.ComStorage = storage;
            this.Name = name;
            // Child elements of a compound file are always opened exclusively.
            this.childMode = (mode & (int)(ComStorageModes.AccessReadWrite | ComStorageModes.AccessWrite)) | (int)ComStorageModes.ShareExclusive;
        }

        private IStorage GetStorage()
        {
            if (this.ComStorage == null)
            {
                throw new ObjectDisposedException(this.Name ?? "OleStorage");
            }

            return this.ComStorage;
        }
    }
}
