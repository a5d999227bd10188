using System;
using System.IO.MemoryMappedFiles;

namespace Zenlelio.Micro
{
    internal partial class MmfStorageArenaOnDemandMapping
    {
        private partial class StoreHandlePrivateDataObject
        {
            /// <summary>
            /// Takes the view mapped for one handle and keeps its pointer (released in Destroy); the
            /// handle's data starts alignSize bytes into the view, which begins at a granularity boundary.
            /// </summary>
            public unsafe StoreHandlePrivateDataObject(MemoryMappedViewAccessor viewAccessor, uint alignSize)
            {
                this.viewAccessor = viewAccessor;
                byte* p = null;
                viewAccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                ptr = new IntPtr(p + viewAccessor.PointerOffset + alignSize);
            }
        }
    }
}
