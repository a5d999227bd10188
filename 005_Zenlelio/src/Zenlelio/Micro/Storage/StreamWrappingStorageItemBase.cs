/*
 * Base for items whose content is a single Stream held in Source. Opening returns a StreamWrapper
 * around that same stream, rewound to position 0, and a use counter tracks how many wrappers or
 * deletes currently hold it. Unless AllowUnsafeStreamAccess is set, only one use may be active at
 * a time. The counter goes up in OpenStream and Delete, and comes back down when a wrapper raises
 * Disposing, when opening fails, or at the end of Delete. Subclasses supply the URI and the
 * container and may hook into BeforeDelete and CreateNewSource.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Utilities;
using System.IO;

namespace Zenlelio.Micro.Storage
{
    public abstract class StreamWrappingStorageItemBase : IStorageItem
    {
        private bool allowUnsafeStreamAccess;

        public abstract string UriString { get; }
        public abstract IStorageContainer? Container { get; }

        public string UserFriendlyUriString => this.UriString;

        /// <summary>
        /// A missing source throws instead of reporting a value.
        /// </summary>
        public bool IsReadOnly =>
            this.Source is not null ? !this.Source.CanWrite : throw new StorageComponentNotFoundException(this);

        public long Length => (this.Source ?? throw new StorageComponentNotFoundException(this)).Length;

        /// <summary>
        /// Indicates whether to allow multiple retrieved streams to be used at the same time
        /// to access the item in an uncontrolled way.
        /// </summary>
        public bool AllowUnsafeStreamAccess
        {
            get => this.allowUnsafeStreamAccess;

            set
            {
                // Switching the check back on is refused while two or more uses are active,
                // because that state could not arise under the one-use rule.
                if (!value && this.SourceInUse > 1)
                {
                    throw new StorageException(StorageException.Messages.UnsafeStreamAccessNotSupported);
                }

                this.allowUnsafeStreamAccess = value;
            }
        }

        protected Stream? Source { get; set; }

        /// <summary>
        /// Indicates the amount of times <see cref="Source"/> is in use.
        /// </summary>
        protected int SourceInUse { get; set; }

        public string Name { get; protected set; } = string.Empty;
        public string Extension { get; protected set; }

        /// <summary>
        /// Gets/sets whether the source stream should be disposed when <see cref="Delete"/> is called.
        /// </summary>
        /// <remarks>
        /// By default Source is not disposed on delete.
        /// </remarks>
        protected bool DisposeSourceOnDelete { get; set; }

        public virtual bool Exists()
        {
            return this.Source is not null;
        }

        public void Delete()
        {
            // Delete counts as a use, so it throws StreamAlreadyOpened while a wrapper is still
            // open, unless unsafe access is allowed.
            this.EnsureAccessToSource();
            this.BeforeDelete();
            if (this.DisposeSourceOnDelete)
            {
                this.Source?.Dispose();
            }
            // Source is detached even when it is not disposed, so a stream supplied from outside
            // is left open for its owner.
            this.Source = null;
            this.ReleaseAccessToSource();
        }

        public Stream OpenStream(StreamOpenMode mode)
        {
            this.EnsureAccessToSource();

            try
            {
                // On success the use stays counted until the wrapper is disposed; only a failure
                // releases it here.
                return this.OpenStreamImpl(mode);
            }
            catch
            {
                this.ReleaseAccessToSource();
                throw;
            }
        }

        protected virtual void BeforeDelete()
        {
        }

        protected virtual Stream CreateNewSource()
        {
            // Streams the item created itself are disposed on Delete, while externally supplied
            // ones are not, by default.
            this.DisposeSourceOnDelete = true;
            return new MemoryStream();
        }

        protected void OnStreamWrapperDisposing(object? sender, HandledEventArgs e)
        {
            if (sender is StreamWrapper s)
            {
                // The handler unsubscribes itself, so each wrapper releases its use only once.
                s.Disposing -= this.OnStreamWrapperDisposing;
            }

            e.Handled = true;
            this.ReleaseAccessToSource();
        }

        protected void EnsureAccessToSource()
        {
            // For example, with one wrapper open SourceInUse is 1, so a second OpenStream throws;
            // with unsafe access allowed it becomes 2 instead.
            if (this.SourceInUse > 0 && !this.AllowUnsafeStreamAccess)
            {
                throw new StorageException(StorageException.Messages.StreamAlreadyOpened);
            }

            this.SourceInUse++;
        }

        protected void ReleaseAccessToSource()
        {
            this.SourceInUse--;
        }

        private Stream OpenStreamImpl(StreamOpenMode mode)
        {
            // The cases fall through to OpenOrCreate with these flags set: ReadOnly on a missing
            // source throws not-found, while on an existing one it returns a wrapper that does not
            // allow writing.
            var canWrite = true;
            var createSourceIfMissing = true;

            switch (mode)
            {
                case StreamOpenMode.ReadOnly:
                    createSourceIfMissing = false;
                    canWrite = false;
                    goto case StreamOpenMode.OpenOrCreate;

                case StreamOpenMode.CreateNew:
                    if (this.Exists())
                    {
                        throw new StorageException(string.Format(StorageException.Messages.ElementAlreadyExistsFormat, this.UriString));
                    }

                    goto case StreamOpenMode.OpenOrCreate;

                case StreamOpenMode.CreateOrOverwrite:
                    if (this.Exists())
                    {
                        // The existing stream object is emptied in place rather than replaced.
                        this.Source!.Position = 0;
                        this.Source.SetLength(0);
                    }

                    goto case StreamOpenMode.OpenOrCreate;

                case StreamOpenMode.OpenExisting:
                    createSourceIfMissing = false;
                    goto case StreamOpenMode.OpenOrCreate;

                case StreamOpenMode.OpenOrCreate:
                    if (!this.Exists())
                    {
                        if (createSourceIfMissing)
                        {
                            this.Source = this.CreateNewSource();
                        }
                        else
                        {
                            throw new StorageComponentNotFoundException(this);
                        }
                    }

                    // Each opened wrapper starts at the beginning of the content.
                    this.Source!.Position = 0;
                    var wrapper = new StreamWrapper(this.Source) { AllowWrite = canWrite };
                    wrapper.Disposing += this.OnStreamWrapperDisposing;

                    return wrapper;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }
    }
}
