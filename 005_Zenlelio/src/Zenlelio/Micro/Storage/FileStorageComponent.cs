/*
 * Implements a file-system storage component on top of a FileSystemInfo that derived classes
 * supply, along with the owning container. Each query refreshes the FileSystemInfo before reading
 * it, so results reflect the disk at call time rather than an earlier snapshot. Delete removes the
 * entry permanently and wraps IOException in a StorageException. DeleteRestorable runs a shell
 * file operation that allows undo. Both return quietly when the entry no longer exists. Equality
 * and hashing compare the full path without regard to case.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;

using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Storage
{
    /// <summary>
    /// Basic implementation of <see cref="IStorageComponent"/> that is backed by <see cref="System.IO"/>.
    /// </summary>
    public abstract class FileStorageComponent : IStorageComponentWithRestorableDelete
    {
        /// <inheritDoc/>
        public abstract IStorageContainer Container { get; }

        /// <inheritDoc/>
        protected abstract FileSystemInfo FileSystemInfo { get; }

        /// <inheritDoc/>
        public String Name => FileSystemInfo.Name;

        /// <inheritDoc/>
        public String UriString => FileSystemInfo.FullName;

        /// <inheritDoc/>
        public String UserFriendlyUriString => FileSystemInfo.FullName;

        /// <inheritDoc/>
        public Boolean IsReadOnly
        {
            get
            {
                // FileSystemInfo holds its state from an earlier read, so without Refresh, Exists
                // and Attributes could describe an older state of the disk.
                FileSystemInfo.Refresh();

                if (!FileSystemInfo.Exists)
                {
                    // Unlike Exists, a missing entry here throws instead of yielding false.
                    throw new StorageComponentNotFoundException(this);
                }

                return FileSystemInfo.Attributes.HasFlag(FileAttributes.ReadOnly);
            }
        }

        /// <inheritDoc/>
        public Boolean Exists()
        {
            FileSystemInfo.Refresh();
            return FileSystemInfo.Exists;
        }

        /// <inheritDoc/>
        public void Delete()
        {
            // A missing entry is a no-op, so deleting twice does not throw.
            if (!Exists())
            {
                return;
            }
            try
            {
                FileSystemInfo.Delete();
            }
            catch (IOException ex)
            {
                // Only IOException is wrapped, with the entry name in the localized message; other
                // exception types pass through unchanged.
                throw new StorageException(
                        string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            StorageException.Messages.CannotDeleteFile,
                            FileSystemInfo.Name),
                        ex);
            }
        }

        /// <inheritDoc/>
        public void DeleteRestorable()
        {
            if (!Exists())
            {
                return;
            }

            // Deletes by full path through the shell rather than FileSystemInfo, so the entry goes
            // to the recycle bin without a confirmation prompt.
            var fileOperation = new ShellFileOperation
                                    {
                                        From = FileSystemInfo.FullName,
                                        FileOperation = FileOperation.Delete,

                                        // This parameter allows the deleted object to be restored from the recycle bin.
                                        FileOperationFlags = FileOperationFlags.NoConfirmation | FileOperationFlags.AllowUndo
                                    };
            fileOperation.Execute();
        }

        /// <inheritDoc/>
        public Boolean Equals([MaybeNull] FileStorageComponent other) 
            => string.Equals(FileSystemInfo.FullName, other?.FileSystemInfo.FullName, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritDoc/>
        public override Boolean Equals(Object other) 
            => Equals(other as FileStorageComponent);

        /// <inheritDoc/>
        public override int GetHashCode() 
            => FileSystemInfo.FullName.ToLowerInvariant().GetHashCode();
    }
}
