using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro
{
    /// <summary>
    /// StorageItem related extension methods
    /// </summary>
    public static class StorageItemExtensions
    {
        private static string GenericStorageNotSupportedLocalizedMessage
            => ResourceStrings.Storage_GenericStorageNotSupported;

        private static string ParameterEmptyLocalizedMessage
            => ResourceStrings.Storage_ArgumentException_ParameterEmpty;

        /// <summary>
        /// Returns the of the item if it can be addressed as a file
        /// </summary>
        /// <param name="storageItem"> The <see cref="IStorageItem"/> that is valided if it can be interpreted as a <see cref="FileStorageItem"/> </param>
        /// <param name="context">Name of the caller to show in the NotSupportedException</param>
        /// <returns>The name of the file itself</returns>
        public static string GetLocalFileNameOrThrowNotSupported(this IStorageItem storageItem, object context)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }

            // Only FileStorageItem is accepted; its UriString is the full file system path.
            if (storageItem is FileStorageItem)
            {
                return storageItem.UriString;
            }

            // context may be a Type itself or any instance: a Type uses its own name, anything
            // else uses its runtime type name.
            String name = (context is Type contextType ? contextType : context.GetType()).Name;
            throw new NotSupportedException(String.Format(GenericStorageNotSupportedLocalizedMessage, name, storageItem.GetType()));
        }

        /// <summary>
        /// Renames a <see cref="IStorageItem"/> to a new name without changing the extension
        /// </summary>
        /// <param name="newNameWithoutExtension">The new name without the <see cref="IStorageItem.Extension"/></param>
        /// <param name="overrideIfExists"> If <c>true</c>, existing data will be overriden else no rename happens </param>
        /// <returns>Returns the <see cref="IStorageItem"/> if it was renamed, null if it was not.</returns>
        /// <remarks>The <see cref="IStorageItem"/> will be moved to a <see cref="IStorageContainer"/> (like GetItem(&lt;newName&gt;)) to rename it. If the parameter <paramref name="overrideIfExists"/> is true and there exists an item with that name the existing item will be overridden and the item will be returned. If no existing item exists, the item will be renamed and the new item will be returned.</remarks>
        public static IStorageItem Rename([DisallowNull] this IStorageItem storageItem, [DisallowNull] String newNameWithoutExtension, Boolean overrideIfExists = false)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }

            if (newNameWithoutExtension == null)
            {
                throw new ArgumentNullException(nameof(newNameWithoutExtension));
            }
            if (newNameWithoutExtension == string.Empty)
            {
                throw new ArgumentException(ParameterEmptyLocalizedMessage, nameof(newNameWithoutExtension));
            }

            // Target stays in the same container and keeps the extension, so renaming "report.txt"
            // with "final" targets "final.txt".
            IStorageItem targetStorageItem = storageItem.Container.GetItem(newNameWithoutExtension + storageItem.Extension);
            // An existing target is overwritten only when asked; otherwise null is returned and
            // nothing changes.
            if (overrideIfExists || !targetStorageItem.Exists())
            {
                // A missing source is not an error here: nothing is moved, but the target is still
                // returned.
                if (storageItem.Exists())
                {
                    // Move throws StorageComponentNotFoundException for a missing source, so the
                    // check above avoids that.
                    storageItem.Move(targetStorageItem);
                }
                return targetStorageItem;
            }

            return null;
        }

        /// <summary>
        /// Moves a <see cref="IStorageItem"/> to a new <paramref name="destination"/>
        /// </summary>
        /// <param name="storageItem">The item move to new position</param>
        /// <param name="destination">New position for the <paramref name="storageItem"/></param>
        public static void Move([DisallowNull] this IStorageItem storageItem, [DisallowNull] IStorageItem destination)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // Existence is checked before equality, so a missing source reports not found even
            // when it equals destination.
            if (!storageItem.Exists())
            {
                throw new StorageComponentNotFoundException(storageItem);
            }

            if (Object.Equals(storageItem, destination))
            {
                throw new StorageException(StorageException.Messages.SourceAndDestinationMustNotBeEqual);
            }

            // A native move is preferred when both sides support it and the source accepts this
            // destination.
            if (storageItem is IStorageItemWithNativeMove nativeMoveSource
                && destination is IStorageItemWithNativeMove nativeMoveDestination
                && nativeMoveSource.CanMoveNatively(nativeMoveDestination))
            {
                nativeMoveSource.MoveNatively(nativeMoveDestination);
                return;
            }

            // generic move
            using (var source = storageItem.OpenStream(StreamOpenMode.ReadOnly))
            using (var destinationStream = destination.OpenStream(StreamOpenMode.CreateOrOverwrite))
            {
                // Fallback copies and then deletes. The destination is created or overwritten.
                // Delete runs only after both streams are closed, so if the copy throws, the
                // source is kept and the destination may be partly written.
                source.CopyTo(destinationStream);
            }
            storageItem.Delete();
        }

        /// <summary>
        /// Checks if the <paramref name="storageItem"/> has an extension that matches the <paramref name="extensions"/>
        /// </summary>
        /// <param name="storageItem">The <see cref="IStorageItem"/> that shoul be tested for <paramref name="extensions"/></param>
        /// <param name="extensions"> The extensions to check </param>
        /// <returns>Returns if the <paramref name="storageItem"/> has an extension that matches one of the <paramref name="extensions"/> (case insensitive).</returns>
        public static Boolean HasExtension(this IStorageItem storageItem, params String[] extensions)
        {
            // The whole Extension string is compared without regard to case, so the forms must
            // match, including any leading dot. An empty extensions array returns false.
            return extensions.Any(ex => String.Equals(storageItem.Extension, ex, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the file-name without extension. Equivalent to <see cref="System.IO.Path.GetFileNameWithoutExtension(string)"/>(<see cref="IStorageItem.Name"/>).
        /// </summary>
        /// <param name="storageItem">The item one would like to strip of it's extension in the name</param>
        /// <returns>Returns a string with the path the name of excluding the <see cref="IStorageItem.Extension"/>.</returns>
        public static String GetNameWithoutExtension(this IStorageItem storageItem) 
            => System.IO.Path.GetFileNameWithoutExtension(storageItem.Name);
    }
}
