using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// A block of unmanaged memory from the process heap (<see cref="Marshal.AllocHGlobal(IntPtr)"/>),
    /// freed on <see cref="Dispose"/> or by the finalizer.
    /// </summary>
    public sealed unsafe class GlobalUnmanagedMemory : IMemoryUnit, ISupportsUnsafeAccess, IDisposable
    {
        private IntPtr pointer;
        private long size;

        /// <summary>
        /// Creates an empty instance; <see cref="Create"/> allocates the memory.
        /// </summary>
        public GlobalUnmanagedMemory()
        {
        }

        /// <summary>
        /// Allocates <paramref name="size"/> bytes.
        /// </summary>
        /// <param name="size">Size in bytes.</param>
        public GlobalUnmanagedMemory(long size)
        {
            Allocate(size, false);
        }

        /// <summary>
        /// Frees the memory if it has not been disposed.
        /// </summary>
        ~GlobalUnmanagedMemory()
        {
            Free();
        }

        /// <summary>
        /// Gets the size of the memory in bytes.
        /// </summary>
        public long Size => size;

        /// <inheritdoc />
        public long CurrentSize => size;

        /// <inheritdoc />
        public long CurrentPhysicalSize => size;

        /// <inheritdoc />
        public bool CanGrow => false;

        /// <inheritdoc />
        public ulong ByteLength => (ulong)size;

        /// <summary>
        /// Gets the address of the memory (<see cref="IntPtr.Zero"/> if none is allocated).
        /// </summary>
        public IntPtr GetPtr() => pointer;

        /// <summary>
        /// Sets every byte of the memory to <paramref name="value"/>.
        /// </summary>
        public void Fill(byte value)
        {
            byte* p = (byte*)pointer;
            for (long i = 0; i < size; i++)
            {
                p[i] = value;
            }
        }

        /// <inheritdoc />
        public void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            Free();
            Allocate(initialSize, (modes & MemoryCreationModes.ZeroInit) != 0);
        }

        /// <inheritdoc />
        public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
        {
            if (op == null)
            {
                throw new ArgumentNullException(nameof(op));
            }

            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSize));
            }

            bool performed = false;
            count = Math.Min(count, size - offset);
            while (count > 0)
            {
                int chunk = (int)Math.Min(chunkSize, count);
                op(parameter, new IntPtr(pointer.ToInt64() + offset), chunk);
                performed = true;
                offset += chunk;
                count -= chunk;
            }

            return performed;
        }

        /// <inheritdoc />
        public void Flush()
        {
        }

        /// <inheritdoc />
        public void AcquirePointer(ref byte* ptr)
        {
            ptr = (byte*)pointer;
        }

        /// <inheritdoc />
        public void ReleasePointer()
        {
        }

        /// <summary>
        /// Frees the memory.
        /// </summary>
        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        private void Allocate(long bytes, bool zeroInit)
        {
            if (bytes < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes));
            }

            pointer = Marshal.AllocHGlobal(new IntPtr(Math.Max(bytes, 1)));
            size = bytes;
            if (bytes > 0)
            {
                GC.AddMemoryPressure(bytes);
            }

            if (zeroInit)
            {
                Fill(0);
            }
        }

        private void Free()
        {
            if (pointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pointer);
                pointer = IntPtr.Zero;
                if (size > 0)
                {
                    GC.RemoveMemoryPressure(size);
                }

                size = 0;
            }
        }
    }
}
