using System.Linq;

using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Extension methods for <see cref="IStorageComponent"/>
    /// </summary>
    public static class StorageComponentExtensions
    {
        /// <summary>
        /// Deletes the storage item and do not set it permanently deleted on the underlying system.<br/>
        /// Typically the item goes to a shredder folder and has to be restored from this folder manually.
        /// </summary>
        public static bool TryDeleteRestorable(this IStorageComponent storageItem)
        {
            // Only components with restorable delete are handled. Others are left untouched, and
            // false tells the caller to pick another way, such as a permanent Delete.
            if (storageItem is IStorageComponentWithRestorableDelete restorable)
            {
                restorable.DeleteRestorable();
                return true;
            }
            return false;
        }
    }
}
