/*
 * Exposes a read-only section of a memory mapped file as a fixed-size memory unit. The constructor
 * opens a view over the section. AcquirePointer pins the view's handle and counts each
 * acquisition, and ReleasePointer undoes one. DoMemoryOperation holds a pointer while it feeds
 * consecutive chunks to the callback. Dispose drops any acquisitions still counted before it
 * disposes the view, after which AcquirePointer throws. A single lock guards the view and the
 * count.
 */
using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// Read-only memory unit over a section of a memory mapped file: the pixels of a sub block
    /// that stay in the file until they are read.
    /// </summary>
    public sealed unsafe class FileMappingMemoryUnit : IMemoryUnit, ISupportsUnsafeAccess, IDisposable
    {
        private readonly long size;
        private System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view;
        /// <summary>
        /// Number of AcquirePointer calls not yet matched by ReleasePointer; Dispose uses it to
        /// release the handle exactly that many times.
        /// </summary>
        private int pointerCount;
        private readonly object syncObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileMappingMemoryUnit"/> class.
        /// </summary>
        /// <param name="mappedFile">The mapped file.</param>
        /// <param name="offset">The offset of the section in the file.</param>
        /// <param name="size">The size of the section in bytes.</param>
        public FileMappingMemoryUnit(System.IO.MemoryMappedFiles.MemoryMappedFile mappedFile, long offset, long size)
        {
            if (mappedFile == null)
            {
                throw new ArgumentNullException(nameof(mappedFile));
            }

            this.size = size;
            // The view starts at offset, so the pointers handed out address byte 0 of the section,
            // not of the file.
            this.view = mappedFile.CreateViewAccessor(offset, size, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read);
        }

        public long CurrentSize => size;

        public long CurrentPhysicalSize => size;

        public bool CanGrow => false;

        public ulong ByteLength => (ulong)size;

        /// <summary>
        /// The unit is fixed to the section given at construction.
        /// </summary>
        public void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            throw new NotSupportedException("A mapped file section cannot be recreated.");
        }

        public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
        {
            byte* start = null;
            AcquirePointer(ref start);
            try
            {
                bool performed = false;
                // The count is clipped to the end of the section. For example, with size 1000,
                // offset 900, count 500 and chunkSize 64, it becomes 100 and runs as chunks of 64
                // and 36. It returns false if nothing lies in range.
                count = Math.Min(count, size - offset);
                while (count > 0)
                {
                    int chunk = (int)Math.Min(chunkSize, count);
                    op(parameter, new IntPtr(start + offset), chunk);
                    performed = true;
                    offset += chunk;
                    count -= chunk;
                }

                return performed;
            }
            finally
            {
                ReleasePointer();
            }
        }

        public void Flush()
        {
        }

        public void AcquirePointer(ref byte* ptr)
        {
            lock (syncObject)
            {
                if (view == null)
                {
                    throw new ObjectDisposedException(nameof(FileMappingMemoryUnit));
                }

                byte* basePointer = null;
                view.SafeMemoryMappedViewHandle.AcquirePointer(ref basePointer);
                pointerCount++;
                // The mapped view can begin before the requested offset at an allocation boundary;
                // PointerOffset skips that slack.
                ptr = basePointer + view.PointerOffset;
            }
        }

        public void ReleasePointer()
        {
            lock (syncObject)
            {
                // Extra releases, or releases after Dispose, do nothing instead of unbalancing the
                // handle.
                if (view != null && pointerCount > 0)
                {
                    pointerCount--;
                    view.SafeMemoryMappedViewHandle.ReleasePointer();
                }
            }
        }

        public void Dispose()
        {
            lock (syncObject)
            {
                while (view != null && pointerCount > 0)
                {
                    pointerCount--;
                    view.SafeMemoryMappedViewHandle.ReleasePointer();
                }

                view?.Dispose();
                view = null;
            }
        }
    }
}
