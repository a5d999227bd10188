using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// A block of managed memory (a byte array) with unsafe access: the array is pinned while a
    /// pointer is held, and released with the last <see cref="ReleasePointer"/>.
    /// </summary>
    public sealed unsafe class ArrayAccessor : ISupportsUnsafeAccess, IDisposable
    {
        private readonly object syncObject = new object();
        private byte[] array;
        private GCHandle handle;
        private int pointerCount;

        /// <summary>
        /// Allocates <paramref name="size"/> bytes, set to zero.
        /// </summary>
        public ArrayAccessor(int size)
        {
            this.array = new byte[size];
        }

        /// <inheritdoc />
        public ulong ByteLength => this.array == null ? 0UL : (ulong)this.array.LongLength;

        /// <summary>
        /// Pins the array (on the first call) and gives its address.
        /// </summary>
        public void AcquirePointer(ref byte* ptr)
        {
            lock (this.syncObject)
            {
                if (this.array == null)
                {
                    throw new ObjectDisposedException(nameof(ArrayAccessor));
                }

                if (this.pointerCount++ == 0)
                {
                    this.handle = GCHandle.Alloc(this.array, GCHandleType.Pinned);
                }

                ptr = (byte*)this.handle.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// Releases one pointer; the array is unpinned when none is held any more.
        /// </summary>
        public void ReleasePointer()
        {
            lock (this.syncObject)
            {
                if (this.pointerCount > 0 && --this.pointerCount == 0 && this.handle.IsAllocated)
                {
                    this.handle.Free();
                }
            }
        }

        /// <summary>
        /// Unpins the array and drops it.
        /// </summary>
        public void Dispose()
        {
            lock (this.syncObject)
            {
                if (this.handle.IsAllocated)
                {
                    this.handle.Free();
                }

                this.pointerCount = 0;
                this.array = null;
            }
        }
    }
}
