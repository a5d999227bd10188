/*
 * Offset-based space table: Reserve reports success and an offset, and Free needs that offset and
 * the size back.
 */
namespace Zenlelio.Micro
{
    internal interface IMmfStoreAllocationTable
    {
        ulong TotalSize { get; }
        ulong TotalReserved { get; }

        void Initialize(ulong totalSize);
        bool Reserve(ulong desiredSize, out ulong offset);
        void Free(ulong offset, ulong size);
        ulong DetermineRealAllocationSize(ulong size);
    }
}
