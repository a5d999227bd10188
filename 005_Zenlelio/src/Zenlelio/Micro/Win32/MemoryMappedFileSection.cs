using System;
using System.IO;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32
{
	/// <summary>
	/// Implementation of sharedmemory based on Memory Mapped File sections
	/// </summary>
	public sealed unsafe class MemoryMappedFileSection : IDiskBasedMemoryUnit, ISupportsUnsafeAccess
	{
		private long sectionOffset;
		private long sectionLength;
		private MemoryMappedFile mappedFile;
		private IntPtr unsafePointer;
		private SafeViewOfFileHandle unsafeMappingHandle;

		private int unsafePointerRefCount;
		private object syncObject = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryMappedFileSection"/> class.
		/// </summary>
		public MemoryMappedFileSection(MemoryMappedFile mappedFile, long offset)
		{
			this.mappedFile = mappedFile;
			this.sectionOffset = offset;
			// A length of -1 means the section is open-ended and follows the parent's size, so
			// CanGrow is true.
			this.sectionLength = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryMappedFileSection"/> class.
		/// </summary>
		public MemoryMappedFileSection(MemoryMappedFile mappedFile, long offset, long size)
		{
			this.mappedFile = mappedFile;
			this.sectionOffset = offset;
			this.sectionLength = size;
		}

		/// <inheritdoc />
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public long CurrentSize
		{
			get
			{
				return sectionLength >= 0 ? sectionLength : mappedFile.CurrentSize - sectionOffset;
			}
		}

		/// <inheritdoc />
		/// <remarks>
		/// This returns the section size.
		/// Thread safe
		/// </remarks>
		public long CurrentPhysicalSize => sectionLength;

		/// <inheritdoc />
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool CanGrow
		{
			get
			{
				return sectionLength < 0;
			}
		}

		/// <summary>
		/// Gets the file name
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public string FileName
		{
			get
			{
				return mappedFile.FileName;
			}
		}

		public ulong ByteLength
		{
			get { return (ulong)CurrentSize; }
		}

		/// <inheritdoc/>
		public Stream CreateStream()
		{
			return mappedFile.CreateStream(sectionOffset, sectionLength);
		}

		/// <summary>
		/// Creates a new underlying memory mapped file if none is attached.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
		{
			if (mappedFile != null)
			{
				throw new InvalidOperationException("Cannot create memory twice");
			}
			mappedFile = new MemoryMappedFile();
			mappedFile.Create(name, initialSize, growthSize, fileName, modes);
			// A unit created here covers the whole new file from offset 0 and is open-ended.
			sectionLength = -1;
			sectionOffset = 0;
		}

		/// <summary>
		/// Perform memory operation in the allocated section.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
		{
			if (sectionLength >= 0)
			{
				// Offsets are relative to the section start. For example, section length 100,
				// offset 40 and count 100 become a count of 60.
				count = Math.Min(count, sectionLength - offset);
			}
			return mappedFile.DoMemoryOperation(op, parameter, offset + sectionOffset, count, chunkSize, accessFlags);
		}

		/// <remarks>
		/// Thread safe, but has no effect, it's forwarded to parent.
		/// </remarks>
		public void Flush()
		{
			// No op
		}

		/// <remarks>
		/// Thread Safe
		/// </remarks>
		public void Dispose()
		{
			// A noop because the MemoryMappedFile holds the handle locally
			mappedFile = null;
		}

		public void AcquirePointer(ref byte* ptr)
		{
			var flags = MemoryAccessFlags.Read;
			if (mappedFile.CanWrite)
			{
				flags |= MemoryAccessFlags.Write;
			}
			lock (syncObject)
			{
				if (unsafePointer == IntPtr.Zero)
				{
					// Only this section is mapped, read/write when the parent allows writing. The
					// view is shared until the reference count drops to zero.
					SafeViewOfFileHandle _unsafeMapping = mappedFile.MapFileSection(sectionOffset,
						(int)CurrentSize, out uint offsetInFirstView, flags);

					unsafeMappingHandle = _unsafeMapping;
					if (_unsafeMapping != null)
					{
						unsafePointer = _unsafeMapping.DangerousGetHandle() + (int)offsetInFirstView;

						unsafePointerRefCount = 0;
					}
				}
				// reference counter is only incremented, even if the
				// temporary object has already been eliminated.
				unsafePointerRefCount++;
				ptr = (byte*)unsafePointer.ToPointer();
			}
		}

		public void ReleasePointer()
		{
			lock (syncObject)
			{
				// The last release unmaps the section view. Extra releases keep the count clamped
				// at zero.
				unsafePointerRefCount--;
				if (unsafePointerRefCount <= 0)
				{
					unsafePointerRefCount = 0;
					if (unsafeMappingHandle != null && !unsafeMappingHandle.IsInvalid)
					{
						unsafeMappingHandle.Close();
						unsafeMappingHandle = null;
					}
					unsafePointer = IntPtr.Zero;
				}
			}
		}
	}
}
