using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Storage;

using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// StorageContainer related extension methods
    /// </summary>
    public static class StorageContainerExtensions
    {
        private static string ContainerMoveOperationNotSupportedLocalizedMessage
            => ResourceStrings.Storage_ContainerMoveOperationNotSupported;

        /// <summary>
        /// Checks if a <see cref="IStorageContainer"/> contains an sub <paramref name="container"/>
        /// </summary>
        public static Boolean Contains([DisallowNull]this IStorageContainer thisContainer, [NotNull]IStorageContainer container)
        {
            // Walks up from the parent of container until a root with no parent. The start
            // container itself is never compared, so a container does not contain itself.
            while ((container = container.Container) != null)
            {
                if (Object.Equals(container, thisContainer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a <see cref="IStorageContainer"/> contains an <paramref name="item"/>
        /// </summary>
        public static Boolean Contains([DisallowNull]this IStorageContainer thisContainer, [NotNull]IStorageItem item)
        {
            // Checks the direct parent first, then every ancestor of that parent.
            return Object.Equals(item.Container, thisContainer) || Contains(thisContainer, item.Container);
        }

        /// <summary>
        /// Moves a <see cref="IStorageContainer"/> to a new location.
        /// </summary>
        /// <param name="storageContainer"> The <see cref="IStorageContainer"/> that should be moved to a new <paramref name="destination"/></param>
        /// <param name="destination"> The new location as <see cref="IStorageContainer"/> for the <paramref name="storageContainer"/></param>
        public static void Move([DisallowNull]this IStorageContainer storageContainer, [DisallowNull]IStorageContainer destination)
        {
            if (storageContainer == null)
            {
                throw new ArgumentNullException(nameof(storageContainer));
            }
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // Needed separately, because Contains skips the start container and would not catch a
            // move onto itself.
            if (Object.Equals(storageContainer, destination))
            {
                throw new StorageException(StorageException.Messages.SourceAndDestinationMustNotBeEqual);
            }

            // True when destination lies below storageContainer; moving there would put the
            // container inside itself.
            if (Contains(storageContainer, destination))
            {
                throw new StorageException(StorageException.Messages.CannotMoveContainerIntoOwnSubcontainer);
            }

            // Containers move only natively: both sides must support it and the source must accept
            // this destination.
            if (storageContainer is IStorageContainerWithNativeMove nativeMovableStorageContainer
                && destination is IStorageContainerWithNativeMove nativeMovableDestination
                && nativeMovableStorageContainer.CanMoveNatively(nativeMovableDestination))
            {
                nativeMovableStorageContainer.MoveNatively(nativeMovableDestination);
                return;
            }

            // Unlike items, containers have no copy-and-delete fallback; the message names both
            // runtime types.
            throw new NotSupportedException(
                String.Format(
                    ContainerMoveOperationNotSupportedLocalizedMessage,
                    storageContainer.GetType().Name,
                    destination.GetType().Name));
        }
    }
}
