/*
 * Storage arena contract: Initialize sets it up, Allocate returns a handle, Lock yields a raw
 * pointer until Unlock, Free releases it, and Shutdown ends use.
 */
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    internal interface IMmfStorageArena
    {
        void Initialize(MmfStorageArenaInitializeOptions options);

        void Shutdown();

        MmfStoreHandle Allocate(ulong size);

        void Free(MmfStoreHandle mmfStoreHandle);

        System.IntPtr Lock(ref MmfStoreHandle handle);

        void Unlock(ref MmfStoreHandle handle);

        void Flush(MmfStoreHandle mmfStoreHandle);

        ulong DetermineRealAllocationSize(ulong size);
    }
}
