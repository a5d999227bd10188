using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    internal partial class MmfStorageArenaPersistentMapping
    {
        // The whole file is mapped once (CreateFileAndMapping): a handle's data lies at its offset
        // from the mapping's base address, so locking creates nothing and unlocking frees nothing.
        private object CreateStoreHandlePrivateDataObject(ulong offset, ulong size)
        {
            return DummyPrivateObject;
        }

        private IntPtr StoreHandlePrivateDataGetPointer(object o, ulong offset)
        {
            return new IntPtr(baseAddress.ToInt64() + (long)MmfStoreUtilities.RemoveArenaIdFromOffset(offset));
        }

        private void StoreHandleDestroy(object o, ulong offset, ulong size)
        {
        }
    }
}
