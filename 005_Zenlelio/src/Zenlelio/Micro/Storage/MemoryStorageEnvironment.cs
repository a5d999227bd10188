/*
 * Keeps an in-memory tree of storage containers and items in one dictionary keyed by lower-cased,
 * normalized path, and hands out objects addressed by memstorage URIs whose host is the
 * environment's name. Environments come from OpenNew, which goes through the registered memory URI
 * resolver so that their URIs can be resolved later. Container and item objects can exist before
 * they are registered: an entry is added only when a container's Create runs or an item receives a
 * stream, and that step also creates any missing parent containers; deleting removes the entry
 * again. Dispose deletes entries until none remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro.Storage
{
    public class MemoryStorageEnvironment : IDisposable
    {
        /// <summary>
        /// Keys look like "/a/b.txt/"; each value's ContainerPath is its parent's key, which is how
        /// containers find their children.
        /// </summary>
        private readonly Dictionary<string, IMemoryStorageComponent> entries = new();

        public readonly string HostName;

        private MemoryStorageEnvironment(string name)
        {
            this.HostName = name;
        }

        public static MemoryStorageEnvironment OpenNew(string? name = null)
        {
            // OpenNew succeeds only if the application's resolver service holds a
            // MemoryStorageUriResolver under the memstorage scheme; in every other case it throws
            // StorageException.
            var resolverService = ApplicationServiceProvider.Instance.TryGetService<IUriResolverService>();
            if (resolverService?.TryGetResolver(MemoryStorageUriResolver.UriScheme, out var resolver) == true)
            {
                if (resolver is MemoryStorageUriResolver memStorageResolver)
                {
                    return memStorageResolver.CreateNew(name, n => new MemoryStorageEnvironment(n));
                }
            }

            throw new StorageException(string.Format(StorageException.Messages.UriResolverNotFoundFormat, MemoryStorageUriResolver.UriScheme));
        }

        public IStorageItem CreateNewItem(string path, Stream? source = null)
        {
            // Normalizing turns "a\\b.txt" into "/a/b.txt/", the form used for keys and URIs.
            path = StoragePath.Normalize(path);
            EnsurePathIsNotAssigned(path);
            // Both checks throw when any entry already takes the path or when an ancestor such as
            // "/a/" is registered as an item.
            EnsureParentContainersAreNotItems(path);

            var uriString = BuildUri(path);
            var newItem = new MemoryStorageItem(this, path, uriString);
            // Without a source the item is only an object; it enters the dictionary when a stream
            // is first opened on it and CreateNewSource runs.
            if (source != null)
            {
                newItem.Create(source);
            }

            return newItem;
        }

        public IStorageContainer CreateNewContainer(string path)
        {
            path = StoragePath.Normalize(path);
            EnsurePathIsNotAssigned(path);

            var uriString = BuildUri(path);
            var container = new MemoryStorageContainer(this, path, uriString);
            // Unlike a source-less item, a new container is registered at once, together with any
            // missing parents.
            container.Create();

            return container;
        }

        public IStorageContainer GetContainer(string path)
        {
            path = StoragePath.Normalize(path);
            // An item at this path throws; when no entry is found, an unregistered container
            // object is returned.
            if (TryGetEntryOrEnsurePathIsNotAssigned(path, out MemoryStorageContainer container))
            {
                return container;
            }

            container = new MemoryStorageContainer(this, path, BuildUri(path));
            return container;
        }

        public IStorageItem GetItem(string path)
        {
            path = StoragePath.Normalize(path);
            if (TryGetEntryOrEnsurePathIsNotAssigned(path, out MemoryStorageItem? item))
            {
                return item;
            }

            // Only builds the object, which stays unregistered; CreateNewItem additionally rejects
            // a path that lies below an existing item.
            return this.CreateNewItem(path);
        }

        public void Dispose()
        {
            IMemoryStorageComponent? item;
            // Deleting removes entries, and for containers their children too, so the first value
            // is fetched again on each pass instead of enumerating a dictionary that is changing.
            while ((item = this.entries.Values.FirstOrDefault()) != null)
            {
                item.Delete();
            }
        }

        private bool TryGetEntryOrEnsurePathIsNotAssigned<T>(string path, out T? entry)
            where T : IMemoryStorageComponent
        {
            // Lookups lower-case the path, so paths match regardless of case: an entry of type T
            // is returned, an entry of the other kind throws, and no entry gives false.
            if (this.entries.TryGetValue(path.ToLowerInvariant(), out var foundEntry))
            {
                if (foundEntry is T typedEntry)
                {
                    entry = typedEntry;
                    return true;
                }

                this.ThrowStorageExceptionLocationAlreadyOccupied(path, foundEntry);
            }

            entry = default;
            return false;
        }

        private void EnsurePathIsNotAssigned(string path)
        {
            if (this.entries.TryGetValue(path.ToLowerInvariant(), out var foundEntry))
            {
                this.ThrowStorageExceptionLocationAlreadyOccupied(path, foundEntry);
            }
        }

        private void ThrowStorageExceptionLocationAlreadyOccupied(string path, IStorageComponent component)
        {
            var messageFormat = component is MemoryStorageItem
                ? StorageException.Messages.LocationAlreadyOccupiedByItemFormat
                : StorageException.Messages.LocationAlreadyOccupiedByContainerFormat;
            throw new StorageException(string.Format(messageFormat, path));
        }

        private void EnsureParentContainersExist(string path)
        {
            // For "/a/b/c.txt/" the parent is "/a/b/"; its Create runs OnStorageContainerCreated,
            // which comes back here, so every missing ancestor up to the root gets registered.
            var (parent, _) = StoragePath.SplitLastElement(path);
            if (parent != null)
            {
                var parentContainer = this.GetContainer(parent) as MemoryStorageContainer;
                parentContainer?.Create();
            }
        }

        private void EnsureParentContainersAreNotItems(string path)
        {
            // For "/a/b/c.txt/" the partial paths are "/a/" and "/a/b/"; each one must be absent
            // or a container, and an item there throws.
            foreach (var partialPath in StoragePath.GetPartialPaths(path))
            {
                this.TryGetEntryOrEnsurePathIsNotAssigned(partialPath, out MemoryStorageContainer _);
            }
        }

        private string BuildUri(string path)
            => new UriBuilder(MemoryStorageUriResolver.UriScheme, this.HostName, -1, path).Uri.AbsoluteUri;

        private void OnStorageItemSourceCreated(MemoryStorageItem item)
        {
            // The check runs before Add, so a path already taken raises StorageException rather
            // than the dictionary's ArgumentException; item.Path is already lower-cased by the
            // item's constructor.
            this.EnsurePathIsNotAssigned(item.Path);
            this.EnsureParentContainersExist(item.Path);
            this.entries.Add(item.Path, item);
        }

        private void OnStorageItemSourceDeleted(MemoryStorageItem item)
        {
            this.entries.Remove(item.Path);
        }

        private void OnStorageContainerDeleted(string containerPath)
        {
            this.entries.Remove(containerPath.ToLowerInvariant());
        }

        private void OnStorageContainerCreated(string containerPath, MemoryStorageContainer container)
        {
            this.EnsurePathIsNotAssigned(containerPath);
            this.EnsureParentContainersExist(containerPath);
            this.entries.Add(containerPath.ToLowerInvariant(), container);
        }

        /// <summary>
        /// Container whose existence is its dictionary entry; children are found by scanning every
        /// entry for a matching ContainerPath, so listing is a pass over the whole environment.
        /// </summary>
        private class MemoryStorageContainer : IStorageContainer, IMemoryStorageComponent
        {
            private readonly MemoryStorageEnvironment environment;
            private readonly string path;

            public MemoryStorageContainer(MemoryStorageEnvironment env, string path, string uriString)
            {
                this.environment = env;
                this.UriString = StoragePath.Normalize(uriString);
                this.path = path.ToLowerInvariant();

                var (parentPath, separated) = StoragePath.SplitLastElement(path);
                this.ContainerPath = parentPath?.ToLowerInvariant();
                this.Name = separated ?? this.environment.HostName;
            }

            public string? ContainerPath { get; }

            public string Name { get; }

            /// <summary>
            /// The parent is looked up, or built anew, on every read and is not cached.
            /// </summary>
            public IStorageContainer? Container => this.ContainerPath != null ? this.environment.GetContainer(this.ContainerPath) : null;

            public string UriString { get; }

            public string UserFriendlyUriString => this.UriString;

            public bool IsReadOnly => false;

            public void Create()
            {
                if (!this.Exists())
                {
                    this.environment.OnStorageContainerCreated(this.path, this);
                }
            }

            /// <summary>
            /// When an item occupies the container's path this throws instead of returning false.
            /// </summary>
            public bool Exists() =>
                this.environment.TryGetEntryOrEnsurePathIsNotAssigned(this.path, out MemoryStorageContainer _);

            public void Delete()
            {
                // Children are copied to arrays first because each Delete removes entries from the
                // dictionary being enumerated; subcontainers then delete their own contents
                // recursively.
                foreach (var item in this.GetItems().ToArray())
                {
                    item.Delete();
                }

                foreach (var container in this.GetContainers().ToArray())
                {
                    container.Delete();
                }

                this.environment.OnStorageContainerDeleted(this.path);
            }

            public IEnumerable<IStorageContainer> GetContainers() => this.GetEntries().OfType<IStorageContainer>();

            public IEnumerable<IStorageItem> GetItems() => this.GetEntries().OfType<IStorageItem>();

            public IStorageContainer GetContainer(string name) => this.environment.GetContainer(StoragePath.Combine(this.path, name));

            public IStorageItem GetItem(string name) => this.environment.GetItem(StoragePath.Combine(this.path, name));

            /// <summary>
            /// Equality compares normalized URIs without regard to case, so two objects obtained
            /// separately for the same path are equal; GetHashCode lower-cases to stay consistent
            /// with that.
            /// </summary>
            public override bool Equals(object other) => other is IStorageContainer storageContainer
                && StoragePath.AreEqual(this.UriString, storageContainer.UriString);

            public override int GetHashCode() => this.UriString.ToLowerInvariant().GetHashCode();

            private IEnumerable<IMemoryStorageComponent> GetEntries() =>
                this.environment.entries.Values.Where(c => c.ContainerPath == this.path);
        }

        /// <summary>
        /// Item whose content is an in-memory stream; it is registered when Create gives it a
        /// source or when opening a stream creates one, and deregistered in BeforeDelete.
        /// </summary>
        private class MemoryStorageItem : StreamWrappingStorageItemBase, IMemoryStorageComponent
        {
            public readonly string Path;
            private readonly MemoryStorageEnvironment environment;

            public MemoryStorageItem(MemoryStorageEnvironment env, string path, string uriString)
            {
                this.environment = env;

                this.Path = path.ToLowerInvariant();
                this.UriString = uriString;
                var (container, name) = StoragePath.SplitLastElement(path);
                // ContainerPath is the lower-cased parent key, for example "/a/" for "/a/b.txt/",
                // which GetEntries on that container matches.
                this.ContainerPath = container!.ToLowerInvariant();
                this.Name = StoragePath.IsRoot(path) ? this.environment.HostName : name!;
                this.Extension = System.IO.Path.GetExtension(this.Name);
            }

            public string? ContainerPath { get; }

            public override IStorageContainer? Container => this.environment.GetContainer(this.ContainerPath);

            public override string UriString { get; }

            public void Create(Stream? source = null)
            {
                this.Source = source ?? new MemoryStream();
                this.environment.OnStorageItemSourceCreated(this);
            }

            /// <summary>
            /// Both an equal registered entry and a stream are required, so an object built by
            /// GetItem but never filled, or one whose entry was removed, reports false.
            /// </summary>
            public override bool Exists() =>
                this.environment.entries.TryGetValue(this.Path.ToLowerInvariant(), out var containedItem)
                && this.Equals(containedItem)
                && base.Exists();

            public override bool Equals(object other) => other is IStorageItem storageItem
                && StoragePath.AreEqual(this.UriString, storageItem.UriString);

            public override int GetHashCode() => this.UriString.ToLowerInvariant().GetHashCode();

            protected override void BeforeDelete()
            {
                this.environment.OnStorageItemSourceDeleted(this);
            }

            /// <summary>
            /// The base creates the stream and switches on disposal at delete; registering
            /// afterwards throws if another entry has taken the path in the meantime.
            /// </summary>
            protected override Stream CreateNewSource()
            {
                var newStream = base.CreateNewSource();
                this.environment.OnStorageItemSourceCreated(this);

                return newStream;
            }
        }

        private interface IMemoryStorageComponent : IStorageComponent
        {
            public string? ContainerPath { get; }
        }
    }
}
