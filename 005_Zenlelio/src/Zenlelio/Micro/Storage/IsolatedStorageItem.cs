/*
 * Wraps an arbitrary stream as a storage item that has no real location. Its identity is a Guid
 * generated for each instance, so two items over the same stream and name are still unequal, and
 * the URI built from that Guid cannot be resolved. The private container holds exactly this one
 * item and refuses deletion, subcontainers and lookups of any other name by throwing
 * UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro.Storage
{
    public class IsolatedStorageItem : StreamWrappingStorageItemBase
    {
        /// <summary>
        /// Generated per instance; Equals, GetHashCode and both URI strings are derived from it.
        /// </summary>
        internal readonly Guid Id = Guid.NewGuid();

        public IsolatedStorageItem(string name, Stream source)
        {
            this.Source = source;
            this.Name = name;
            this.Extension = Path.GetExtension(name);
            // The container is built once here, so every read of Container returns the same
            // object.
            this.Container = new DummyContainer(this);
        }

        public override string UriString => "unresolvable://" + this.Id + "/" + this.Name;

        public override IStorageContainer Container { get; }

        /// <summary>
        /// For null or any other type the cast yields a null Id, and Guid.Equals on null returns
        /// false.
        /// </summary>
        public override bool Equals(object other) => this.Id.Equals((other as IsolatedStorageItem)?.Id);

        public override int GetHashCode() => this.Id.GetHashCode();

        /// <summary>
        /// Provides an <see cref="IStorageContainer"/> implementation linking back to the
        /// corresponding item.
        /// </summary>
        private class DummyContainer : IStorageContainer
        {
            private readonly IsolatedStorageItem item;

            public DummyContainer(IsolatedStorageItem item)
            {
                this.item = item;
            }

            public string UriString => "unresolvable://" + this.item.Id;

            public string UserFriendlyUriString => this.UriString;

            public bool IsReadOnly => this.item.IsReadOnly;

            public string Name => string.Empty;

            public IStorageContainer? Container => null;

            public bool Exists() => true;

            public void Delete() => throw new UnauthorizedAccessException();

            public IEnumerable<IStorageContainer> GetContainers() => Enumerable.Empty<IStorageContainer>();

            /// <summary>
            /// The owning item is the only child.
            /// </summary>
            public IEnumerable<IStorageItem> GetItems() => new[] { this.item };

            public IStorageContainer GetContainer(string name) => throw new UnauthorizedAccessException();

            public IStorageItem GetItem(string name)
            {
                // The comparison ignores case, so "Photo.JPG" finds an item named "photo.jpg"; any
                // other name throws rather than returning a new item.
                if (!string.Equals(name, this.item.Name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException();
                }

                return this.item;
            }

            public override bool Equals(object other) => this.item.Equals((other as DummyContainer)?.item);

            /// <summary>
            /// Combining with a fixed string's hash keeps the container's hash apart from its
            /// item's hash while still agreeing with Equals, which compares the items.
            /// </summary>
            public override int GetHashCode() => this.item.Id.GetHashCode() ^ "container".GetHashCode();
        }
    }
}
