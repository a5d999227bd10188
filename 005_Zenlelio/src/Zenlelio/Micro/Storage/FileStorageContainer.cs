/*
 * Wraps a directory on the local file system as a storage container. Children are enumerated
 * lazily and wrapped as new container or item objects, and names are resolved by combining them
 * with the directory's full path without checking that anything exists there. Moving is split in
 * two: CanMoveNatively lets a caller test a destination first, and MoveNatively repeats the type
 * and equality checks, creates the destination's parent directory and then has the file system
 * move the whole directory tree in one step.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;

namespace Zenlelio.Micro.Storage
{
    public class FileStorageContainer : FileStorageComponent, IStorageContainer, IStorageContainerWithNativeMove
    {
        private readonly DirectoryInfo info;

        public FileStorageContainer(string path)
        {
            this.info = new DirectoryInfo(path);
        }

        public FileStorageContainer(DirectoryInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Parent is null for a file system root, so a root directory reports no container.
        /// </summary>
        public override IStorageContainer? Container
        {
            get
            {
                var parentContainer = this.info.Parent;
                return parentContainer != null ? new FileStorageContainer(parentContainer) : null;
            }
        }

        protected override FileSystemInfo FileSystemInfo => this.info;

        public IEnumerable<IStorageContainer> GetContainers() =>
            this.info.EnumerateDirectories().Select(di => new FileStorageContainer(di));

        public IEnumerable<IStorageItem> GetItems() =>
            this.info.EnumerateFiles().Select(fi => new FileStorageItem(fi));

        /// <summary>
        /// The child need not exist; the returned object only holds the combined path, and nothing
        /// is created on disk here.
        /// </summary>
        public IStorageContainer GetContainer(string name) =>
            new FileStorageContainer(Path.Combine(this.info.FullName, name));

        public IStorageItem GetItem(string name) =>
            new FileStorageItem(Path.Combine(this.info.FullName, name));

        /// <summary>
        /// Only another file-system container qualifies, and moving a directory onto itself is
        /// refused; other container kinds must be moved some other way.
        /// </summary>
        public bool CanMoveNatively(IStorageContainerWithNativeMove destination) =>
            destination is FileStorageContainer
            && !Equals(destination)
            && !this.Contains(destination);

        public void MoveNatively(IStorageContainerWithNativeMove destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (destination is not FileStorageContainer destinationContainer)
            {
                throw new StorageException(string.Format(StorageException.Messages.MovingOperationNotSupportedFoundFormat,
                    this.GetType(), destination.GetType()));
            }

            if (this.Equals(destination))
            {
                throw new StorageException(StorageException.Messages.SourceAndDestinationMustNotBeEqual);
            }

            // DirectoryInfo.MoveTo needs the destination's parent directory to exist, so it is
            // created first; a destination without a parent (a root) cannot be a target and raises
            // InvalidOperationException.
            var destinationDirectoryParent = destinationContainer.info.Parent?.FullName ?? throw new InvalidOperationException();
            Directory.CreateDirectory(destinationDirectoryParent);

            try
            {
                // An IOException, for example when the destination directory already exists, is
                // rethrown as StorageException so callers deal with a single exception type.
                new DirectoryInfo(this.info.FullName).MoveTo(destinationContainer.info.FullName);
            }
            catch (IOException ex)
            {
                throw new StorageException(ex.Message, ex);
            }
        }
    }
}
