/*
 * Wraps a single local file as a storage item. It reports a lower-cased extension and a length
 * read fresh from disk, opens FileStreams by translating the library's open modes into FileMode
 * and FileAccess, and moves files natively onto other file items. Opening creates the parent
 * directory first, so writing to a path in a folder that does not exist yet works, and a missing
 * file or any other I/O error is rethrown as a storage exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.IO;

namespace Zenlelio.Micro.Storage
{
    public class FileStorageItem : FileStorageComponent, IStorageItemWithNativeMove
    {
        [NotNull]
        private readonly FileInfo info;

        public FileStorageItem(string filename)
        {
            this.info = new FileInfo(filename);
        }

        public FileStorageItem([DisallowNull]FileInfo fileInfo)
        {
            this.info = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
        }

        /// <summary>
        /// Lower-cased so that ".JPG" and ".jpg" compare equal; the value includes the leading dot
        /// and is empty when the name has no extension.
        /// </summary>
        public string Extension => this.info.Extension.ToLowerInvariant();

        public long Length
        {
            get
            {
                // FileInfo caches its state, so Refresh makes Exists and Length reflect the disk
                // at the time of the call rather than when the object was built.
                this.info.Refresh();
                if (!this.info.Exists)
                {
                    throw new StorageComponentNotFoundException(this);
                }

                return this.info.Length;
            }
        }

        public override IStorageContainer? Container => new FileStorageContainer(this.info.Directory!);

        protected override FileSystemInfo FileSystemInfo => this.info;

        public Stream OpenStream(StreamOpenMode mode)
        {
            // Every mode except ReadOnly keeps ReadWrite access, and ReadOnly keeps FileMode.Open,
            // so reading a missing file fails instead of creating it.
            var access = FileAccess.ReadWrite;
            var fileMode = FileMode.Open;
            switch (mode)
            {
                case StreamOpenMode.ReadOnly:
                    access = FileAccess.Read;
                    break;
                case StreamOpenMode.CreateNew:
                    fileMode = FileMode.CreateNew;
                    break;
                case StreamOpenMode.CreateOrOverwrite:
                    fileMode = FileMode.Create;
                    break;
                case StreamOpenMode.OpenExisting:
                    fileMode = FileMode.Open;
                    break;
                case StreamOpenMode.OpenOrCreate:
                    fileMode = FileMode.OpenOrCreate;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            try
            {
                // The folder is created for every mode, ReadOnly included, before the FileStream
                // is opened.
                this.info.Directory?.Create();
                Stream s = new FileStream(this.info.FullName, fileMode, access);
                s.Seek(0, SeekOrigin.Begin);

                return s;
            }
            catch (FileNotFoundException)
            {
                throw new StorageComponentNotFoundException(this);
            }
            catch (IOException ex)
            {
                throw new StorageException(ex.Message, ex);
            }
        }

        public bool CanMoveNatively(IStorageItemWithNativeMove destination) =>
            destination is FileStorageItem && !Equals(destination);

        public void MoveNatively(IStorageItemWithNativeMove destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (destination is not FileStorageItem destinationItem)
            {
                throw new StorageException(string.Format(StorageException.Messages.MovingOperationNotSupportedFoundFormat,
                    this.GetType(), destination.GetType()));
            }

            if (this.Equals(destination))
            {
                throw new StorageException(StorageException.Messages.SourceAndDestinationMustNotBeEqual);
            }

            // The creation time is read before the move and written back to the destination
            // afterwards, so the moved file keeps its original creation time.
            var creationTime = this.info.CreationTime;
            // FileInfo.MoveTo without an overwrite flag fails when the target exists, so an
            // existing destination is deleted first, which makes the move replace it.
            if (destination.Exists())
            {
                destination.Delete();
            }

            // The destination folder is created so that files can be moved into paths that do not
            // exist yet.
            Directory.CreateDirectory(destinationItem.info.DirectoryName ?? throw new InvalidOperationException());
            new FileInfo(this.info.FullName).MoveTo(destinationItem.info.FullName);
            destinationItem.info.CreationTime = creationTime;
        }
    }
}
