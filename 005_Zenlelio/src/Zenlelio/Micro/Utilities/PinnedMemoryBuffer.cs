using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Utilities
{
    using System.Security;
    using Microsoft.Win32.SafeHandles;

    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// Allocates memory, which is guaranteed not to moved by the GC.
    /// </summary>
    public partial class PinnedMemoryBuffer
        : SafeBuffer, ISupportsUnsafeAccess
    {
        /// <summary>A reference to the underlying memory block.</summary>
        private readonly byte[] buffer;

        /// <summary>A handle that ensures that the underlying memory block is not moved.</summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Needed to manage the allocation of the image data.")]
        private GCHandle managedHandle;

        /// <summary>Initializes a new instance of the <see cref="PinnedMemoryBuffer"/> class.</summary>
        /// <param name="buffer">A reference to the underlying memory block.</param>
        public PinnedMemoryBuffer(byte[] buffer)
                : base(true)
        {
            // Initialize must run before SetHandle or AcquirePointer can be used; it fixes
            // ByteLength to the array length, and a null array throws here.
            this.Initialize((ulong)buffer.LongLength);
            this.buffer = buffer;

            // Pinning keeps the array at one address so the raw pointer stays valid until
            // ReleaseHandle frees the pin.
            this.managedHandle = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);

            this.SetHandle(this.managedHandle.AddrOfPinnedObject());
        }

        /// <summary>Initializes a new instance of the <see cref="PinnedMemoryBuffer"/> class.</summary>
        /// <param name="size">The size of the underlying memory block.</param>
        public PinnedMemoryBuffer(int size)
                : base(true)
        {
            // A negative size becomes a huge ulong through the cast, so the allocation below
            // fails.
            this.Initialize((ulong)size);
            // ByteLength is the value set by Initialize just above, so the array matches the
            // reported size.
            this.buffer = new byte[this.ByteLength];
            this.managedHandle = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);
            this.SetHandle(this.managedHandle.AddrOfPinnedObject());
        }

        /// <summary>Gets a reference to the underlying byte buffer.</summary>
        /// <remarks>Direct access via this property can cause the effects described in <see cref="ISupportsUnsafeAccess.AcquirePointer"/>.</remarks>
        public byte[] Buffer => this.buffer;

        /// <summary>Gets the size of the buffer.</summary>
        public int BufferSize => (int)this.ByteLength;

        /// <summary>Fills the buffer with the specified value.</summary>
        /// <param name="value">The value for the filling bytes.</param>
        public void Fill(byte value)
        {
            // Runs the native memset over the whole buffer, from offset zero to ByteLength, with
            // write access requested.
            this.DoMemoryOperation((parameter, buffer, bufferSize) => NativeMethods.memset(buffer, value, bufferSize), 0, 0, (long)this.ByteLength, 10000, MemoryAccessFlags.Write);
        }

        /// <summary>Returns the string representation of this instance.</summary>
        /// <returns>The string representation of this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "MH{0}{1:N0}", this.GetHashCode(), this.ByteLength);
        }

        /// <summary>
        /// Releases the native handle.
        /// </summary>
        /// <returns>true, if the handle was released.</returns>
        protected override bool ReleaseHandle()
        {
            // Exchange clears the handle atomically, so the pin is freed at most once even if
            // release runs twice.
            IntPtr oldValue = Interlocked.Exchange(ref this.handle, IntPtr.Zero);
            if (oldValue != IntPtr.Zero)
            {
                this.managedHandle.Free();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Explicit implementations forward to the SafeBuffer acquire/release reference counting,
        /// which keeps the handle alive while a pointer is out.
        /// </summary>
        unsafe void ISupportsUnsafeAccess.AcquirePointer(ref byte* a)
        {
            this.AcquirePointer(ref a);
        }

        void ISupportsUnsafeAccess.ReleasePointer()
        {
            this.ReleasePointer();
        }

        ulong ISupportsUnsafeAccess.ByteLength => this.ByteLength;
    }
}
