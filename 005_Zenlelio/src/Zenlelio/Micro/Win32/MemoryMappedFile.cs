using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32.SafeHandles;

namespace Zenlelio.Micro.Win32
{
	/// <summary>
	/// Win32 Implementation of Memory Mapped File
	/// </summary>
	public unsafe class MemoryMappedFile : IDiskBasedMemoryUnit, ISupportsUnsafeAccess
	{
		/// <summary>
		/// Just informs you that API call to find out the file size was not made
		/// </summary>
		public const long SectionLengthUnknown = -1;

		/// <summary>
		/// Caps how many bytes one mapped view is asked to cover. A 32-bit process gets a much
		/// smaller cap (30,000,000 against 500,000,000) because its address space must also hold
		/// the views.
		/// </summary>
		private static readonly int MaximumChunkSize = Environment.Is64BitProcess ? 500000000 : 30000000;

		private static readonly int ProcId = Process.GetCurrentProcess().Id;

		/// <summary>
		/// MapViewOfFile needs view offsets that are multiples of this value, so every offset is
		/// rounded down to it before mapping.
		/// </summary>
		private static readonly uint SystemPageAllocationGranularity = GetSystemPageAllocationGranularity();

		private static int uniqueId;

		private SafeFileHandle fileHandle;

		private SafeFileMappingHandle fileMappingHandle;

		private bool isCreator;

		private bool isFileCreator;

		private string name;

		private string fileName;

		private long initialSize;

		private long currentSize;

		private int growthSize;

		private MemoryCreationModes memoryCreationModes;

		private IntPtr unsafePointer;
		private SafeViewOfFileHandle unsafeMappingHandle;

		private int unsafePointerRefCount;

		private readonly object syncObject = new object();

		private bool probeMemoryBeforeOperation = true;

		private bool canGrow = true;

		public MemoryMappedFile()
		{
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public uint AllocationGranularity
		{
			get
			{
				return SystemPageAllocationGranularity;
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public long CurrentSize
		{
			get
			{
				return currentSize;
			}
		}

		///<inheritdoc/>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public long CurrentPhysicalSize => 0;

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool CanGrow
		{
			get
			{
				return canGrow;
			}
		}

		/// <summary>
		/// Gets a value indicating whether memory can be written to
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool CanWrite
		{
			get
			{
				return !MemoryCreationModes.HasFlag(MemoryCreationModes.ReadOnly);
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool IsCreator
		{
			get { return isCreator; }
		}

		public bool IsFileCreator
		{
			get
			{
				return isFileCreator;
			}
		}

		/// <inheritdoc cref="IMemoryUnit.IsAllocated" />
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool IsAllocated
		{
			get { return fileMappingHandle != null; }
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public MemoryCreationModes MemoryCreationModes
		{
			get { return this.memoryCreationModes; }
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public SafeFileHandle FileHandle
		{
			get { return fileHandle; }
		}

		/// <inheritdoc />
		/// <remarks>
		/// Thread safe
		/// </remarks>
		ulong ISupportsUnsafeAccess.ByteLength
		{
			get { return (ulong)CurrentSize; }
		}

		/// <summary>
		/// Flush all changes
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void Flush()
		{
			// Walks the whole mapping one chunk at a time, mapping each chunk read-only and
			// flushing it. This keeps any single view within MaximumChunkSize.
			long offset = 0;
			while (offset < CurrentSize)
			{
				long sectionOffsetInFile = offset;
				int requestedCount = (int)Math.Min(CurrentSize - offset, MaximumChunkSize);
				uint sectionSize;
				using (SafeViewOfFileHandle sectionHandle = InternalMap(sectionOffsetInFile, requestedCount, out sectionSize, MemoryAccessFlags.Read))
				{
					if (sectionHandle != null && !sectionHandle.IsInvalid)
					{
						var fileViewOffset = (IntPtr)(sectionHandle.DangerousGetHandle().ToInt64() + (int)sectionSize);
						NativeMethods.FlushViewOfFile(fileViewOffset, (UIntPtr)requestedCount);
					}
				}

				offset += MaximumChunkSize;
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1:N0}", this.name, this.currentSize);
		}

		/// <summary>
		/// Open a memory map that was created by some other process/thread as "shared"
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public bool TryOpen(bool readOnly)
		{
			uint openAccessMode = readOnly ? NativeMethods.FILE_MAP_READ : NativeMethods.FILE_MAP_READ | NativeMethods.FILE_MAP_WRITE;
			this.fileMappingHandle = NativeMethods.OpenFileMapping(openAccessMode, false, this.name);
			this.isCreator = false;
			return !this.fileMappingHandle.IsInvalid;
		}

		public void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
		{
			this.InternalCreate(name, initialSize, growthSize, fileName, modes);
		}

		/// <summary>
		/// Perform a memory operation e.g. copy, compare, set in chunked memory.
		/// </summary>
		/// <exception cref="Win32Exception"></exception>
		/// <exception cref="MemoryMappedFileMissingException"></exception>
		/// <remarks>
		/// <para>
		/// It's important to extremely reduce the time spend within the lock when this method is executed
		/// to improve performance. The method internally maintains a view of the file that is filled with
		/// a chunk of data. As we can not work on the complete data at once we iterate over the complete
		/// file data. The function call for each chunk "op" is the costly part we can not get a lock on for.
		/// So the map function internally creates a local copy of the view for performing. As the
		/// memory map the complete file data, for reading operations we need to ensure the
		/// file has enough data available to satisfy the read operation by allocating the complete file data
		/// at once instead of incrementally.
		/// </para>
		/// When this method is executing it can throw a Win32 ex to handle if another thread has closed
		/// the memory mapped file.
		/// </remarks>
		[SecurityCritical]
		public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
		{
			// A zero-length request returns false without touching the mapping.
			if (count == 0)
			{
				return false;
			}

			// Apply the global default chunk size only if requested and the value is explicitly not set
			if (chunkSize == 0)
			{
				// Zero means "use the default". For example, count 1,000 gives a chunk size of
				// 1,000, and count 2,000,000,000 gives MaximumChunkSize.
				chunkSize = (int)Math.Min(MaximumChunkSize, count);
			}

			if (accessFlags.HasFlag(MemoryAccessFlags.Write))
			{
				// When writing to the memory mapped file we need to make sure enough memory is allocated to acknowledge writing
				if (!EnsureAllocationSize(Math.Max(this.initialSize, offset + count), growthSize))
				{
					return false;
				}
			}
			else
			{
				// A mapping with a file handle, including the paging-file handle, is created or
				// grown here before reading.
				if (fileHandle != null && !EnsureAllocationSize(Math.Max(this.initialSize, offset + count), growthSize))
				{
					return false;
				}

				// Reads that start past the end fail. When offset equals currentSize, count
				// becomes 0, the loop is skipped and the method returns true.
				if (offset > this.currentSize)
				{
					return false;
				}

				// Reading past the current file size is limited to the available data
				if (offset + count > this.currentSize)
				{
					// For example, currentSize 100, offset 90 and count 50 become a read of 10
					// bytes.
					count = this.currentSize - offset;
				}
			}

			while (count > 0)
			{
				// "offset" is nativeoffset within the memory mapped file that is to be accessed/operated
				int sectionBytesCount = (int)Math.Min(chunkSize, count);
				uint sectionOffsetInFile;
				using (SafeViewOfFileHandle sectionHandle = InternalMap(offset, sectionBytesCount, out sectionOffsetInFile, accessFlags))
				{
					// Null means no valid mapping handle existed when mapping, for example after
					// another thread called Close. That chunk is skipped and op is never called
					// for it.
					if (sectionHandle == null)
					{
						// move to next partial section within the memory mapped file
						offset += chunkSize;
						count -= chunkSize;
						continue;
					}

					if (sectionHandle.IsInvalid)
					{
						throw new Win32Exception(string.Format(CultureInfo.InvariantCulture, "GetLastError is 0x{0:X}", NativeMethods.GetLastError()));
					}

					try
					{
						// The view starts at an offset aligned to the allocation granularity, so
						// the delta is added to reach the requested byte.
						IntPtr scanMemory = sectionHandle.DangerousGetHandle() + (int)sectionOffsetInFile;
						// Only the first 4096 bytes are probed. InternalCreate turns probing off
						// for file-backed mappings, so only paging-file mappings are probed.
						if (probeMemoryBeforeOperation)
						{
							var isWrite = accessFlags.HasFlag(MemoryAccessFlags.Write);
							var probeResult = CopyPrimitives.ProbeMemory (scanMemory, Math.Min(sectionBytesCount, 4096), isWrite);
							if (!probeResult)
							{
								throw new Win32Exception ("Memory access failed during probing");
							}
						}
						op(parameter, scanMemory, sectionBytesCount);
						if (accessFlags.HasFlag(MemoryAccessFlags.Write) && accessFlags.HasFlag(MemoryAccessFlags.FlushBufferAfterWrite))
						{
							NativeMethods.FlushViewOfFile(scanMemory, new UIntPtr((uint)sectionBytesCount));
						}
					}
					catch (SEHException memEx)
					{
						this.Close();

						string message = "Error accessing file path: " + this.FileName;
						string helpLink = memEx.Message + " HResult: 0x" + memEx.HResult.ToString("X8", CultureInfo.InvariantCulture);
						var userInformation = new UserInformation (UserInformationType.Error, message, helpLink);

						var logService = ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>();
						logService?.Add(userInformation);

						throw new Win32Exception (message + " " + helpLink, memEx);
					}
					finally
					{
						// Each chunk's view is unmapped before the next chunk, so this call never
						// holds more than one view at a time.
						sectionHandle.Close();
					}
				}

				// move to next partial section within the memory mapped file
				offset += chunkSize;
				count -= chunkSize;
			}

			return true;
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void Close()
		{
			lock (this.syncObject)
			{
				if (fileMappingHandle != null)
				{
					fileMappingHandle.Close();
					fileMappingHandle = null;
				}

				if (fileHandle != null)
				{
					fileHandle.Close();
					fileHandle = null;
				}
			}
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void SetLength(long length)
		{
			// Shrinking is rejected. An equal length only makes sure the mapping exists.
			if (length < currentSize)
			{
				throw new ArgumentException("Cannot use SetLength to reduce the size of an existing file", "length");
			}
			EnsureAllocationSize(length, 0);
		}

		/// <remarks>
		/// Thread safe
		/// </remarks>
		public Stream CreateStream()
		{
			// -1 is SectionLengthUnknown, so the stream follows the size of the whole file.
			return CreateStream(0, -1);
		}

		/// <summary>
		/// Creates a stream and possibly extends the file to the KNOWN length.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public Stream CreateStream(long sectionOffset, long sectionLength)
		{
			return new MemoryMappedStream(this, sectionOffset, sectionLength);
		}

		/// <summary>
		/// Creates a stream with AN UNKNOWN LENGTH.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public Stream CreateReadStreamOfUnknownLength(long sectionOffset, long assumedSectionLength)
		{
			// A read-only file gets a stream whose Length is long.MaxValue. Reads then continue
			// until DoMemoryOperation clamps them to currentSize.
			if (CanWrite)
			{
				return this.CreateStream(sectionOffset, assumedSectionLength);
			}
			var stream = new MemoryMappedStream(this, sectionOffset, assumedSectionLength);
			stream.DoNotLimitReadCount = true;
			return stream;
		}

		/// <summary>
		/// Closes the file and the file mapping handles.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unloads and reloads the file mapping. When the asynchronous writer is running and is trying to
		/// flush to memory via buffers this can lead to a lock/lock failure as the file mapping is disposed here.
		/// After this function is executed new buffers must be allocated after calling <see cref="DoMemoryOperation"/> which might not be the case now.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		public void Adjust()
		{
			// We can only adjust the size of readonly files.
			if (this.fileHandle != null && this.fileName != null && !this.memoryCreationModes.HasFlag(MemoryCreationModes.UseSystemPagingFile) && File.Exists(this.FileName) && this.memoryCreationModes.HasFlag(MemoryCreationModes.ReadOnly))
			{
				// The size is re-read from disk and the mapping is rebuilt at that length.
				// currentSize is set first, so EnsureAllocationSize takes the path that recreates
				// the missing mapping and does not grow the file.
				FileInfo fi = new FileInfo(this.fileName);
				this.initialSize = fi.Length;
				this.currentSize = this.initialSize;
				lock (this.syncObject)
				{
					this.fileMappingHandle.Close();
					this.fileMappingHandle = null;
					this.EnsureAllocationSize(this.initialSize, 0);
				}
			}
		}

		/// <summary>
		/// Lock the access on memory mapped file when one thread and pointer is acquired.
		/// This can lead to protential deadlock
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		void ISupportsUnsafeAccess.AcquirePointer(ref byte* ptr)
		{
			lock (this.syncObject)
			{
				// The first acquirer maps the whole file, read/write when writing is allowed, and
				// later acquirers share the same pointer until the count returns to zero.
				if (unsafePointer == IntPtr.Zero)
				{
					SafeViewOfFileHandle unsafeMapping = InternalMap(0, 0, out uint offsetInFirstView, CanWrite ? MemoryAccessFlags.Read | MemoryAccessFlags.Write : MemoryAccessFlags.Read);
					unsafeMappingHandle = unsafeMapping;
					if (unsafeMapping != null)
					{
						unsafePointer = unsafeMapping.DangerousGetHandle() + (int)offsetInFirstView;
						unsafePointerRefCount = 0;
					}
				}
				// reference counter is only incremented, even if the
				// temporary object has already been eliminated.
				unsafePointerRefCount++;
				ptr = (byte*)unsafePointer.ToPointer();
			}
		}

		/// <summary>
		/// Releases pointer for external code to get memory mapped file deadlock.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		void ISupportsUnsafeAccess.ReleasePointer()
		{
			lock (this.syncObject)
			{
				// The last release unmaps the view. Extra releases keep the count clamped at zero.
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

		/// <summary>
		/// Gets the file section begining at the FILE offset representing the given offset in memory unit.
		/// </summary>
		/// <returns>The file section pointer + <paramref name="deltaBytesInFile"/> returns the pinter belonging to the given offset within memory unit.</returns>
		internal SafeViewOfFileHandle MapFileSection(long offsetInFile, int count, out uint deltaBytesInFile, MemoryAccessFlags accessFlags)
		{
			return InternalMap(offsetInFile, count, out deltaBytesInFile, accessFlags);
		}

		/// <summary>
		/// Closes the file and the file mapping handles.
		/// </summary>
		/// <remarks>
		/// Thread safe
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			lock (this.syncObject)
			{
				if (disposing)
				{
					this.Close();
				}
			}
		}

		private static string GetUniqueName()
		{
			// Interlocked keeps ids unique across threads, and the process id keeps names unique
			// across processes. For example, the third call in process 4120 yields "SHM41203".
			int id = Interlocked.Increment(ref uniqueId);
			return string.Format(CultureInfo.InvariantCulture, "SHM{0}{1}", ProcId, id);
		}

		private static string MakeFileName(string referenceFileName, string name)
		{
			string result = referenceFileName;
			if (string.IsNullOrEmpty(result))
			{
				if (string.IsNullOrEmpty(name))
				{
					name = GetUniqueName();
				}

				result = Path.Combine(MemoryManager.GetSwapFolder(uniqueId), name);
				result = Path.ChangeExtension(result, "zisshm");
			}
			else if (!Path.IsPathRooted(referenceFileName))
			{
				// Relative names are placed under the swap folder. Rooted names are used as given.
				result = Path.Combine(MemoryManager.GetSwapFolder(), referenceFileName);
			}
			return result;
		}

		private static uint GetSystemPageAllocationGranularity()
		{
			NativeMethods.SYSTEM_INFO systemInfo;
			NativeMethods.GetSystemInfo(out systemInfo);
			return (uint)systemInfo.dwAllocationGranularity;
		}

		private void InternalCreate(string name, long size, int growthSize, string referenceFilename, MemoryCreationModes modes)
		{
			this.memoryCreationModes = modes;
			this.growthSize = growthSize;

			lock (this.syncObject)
			{
				this.name = name;

				// Without a reference file name, the mapping gets a generated unique name and the
				// given name is replaced.
				if (string.IsNullOrEmpty(referenceFilename))
				{
					// Create a named MMF file for others to use
					this.name = GetUniqueName();
				}
				isFileCreator = false;
				this.initialSize = size;
				this.isCreator = true;

				NativeMethods.File_Flags fileFlags = 0;

				// If this instance is created again, the previous file handle is closed first.
				if (fileHandle != null && !fileHandle.IsInvalid)
				{
					fileHandle.Close();
					fileHandle.SetHandleAsInvalid();
				}

				// The invalid file handle makes CreateFileMapping use the system paging file. That
				// mapping's size is fixed at creation, so growing is turned off.
				if (modes.HasFlag(MemoryCreationModes.UseSystemPagingFile))
				{
					fileHandle = SafeFileHandle.InvalidHandle;
					EnsureAllocationSize(size, 0);
					canGrow = false;
				}
				else
				{
					probeMemoryBeforeOperation = false;
					FileMode fileMode;
					FileAccess fileAccess;
					if (modes.HasFlag(MemoryCreationModes.ReadOnly))
					{
						fileMode = FileMode.Open;
						fileAccess = FileAccess.Read;
					}
					else
					{
						fileMode = FileMode.OpenOrCreate;
						fileAccess = FileAccess.ReadWrite;
					}

					this.fileName = MakeFileName(referenceFilename, this.name);
					// An existing file is always opened rather than created. Its size comes from
					// disk unless Truncate is set.
					if (File.Exists(this.fileName))
					{
						this.isFileCreator = false;
						fileMode = FileMode.Open;
						if (modes.HasFlag(MemoryCreationModes.Truncate))
						{
							this.initialSize = 0L;
							this.currentSize = 0;
							if (modes.HasFlag(MemoryCreationModes.ReadOnly))
							{
								throw new InvalidOperationException("Truncate requires Read/Write access");
							}
						}
						else
						{
							var fi = new FileInfo(this.fileName);
							this.initialSize = fi.Length;
							this.currentSize = this.initialSize;
						}
					}
					else
					{
						// A newly created file is temporary and is deleted when its handle closes,
						// unless KeepFileOnClose is given.
						if (!modes.HasFlag(MemoryCreationModes.KeepFileOnClose))
						{
							fileFlags |= NativeMethods.File_Flags.File_Flag_Delete_On_Close;
							fileFlags |= NativeMethods.File_Flags.File_Attribute_Temporary;
							fileFlags |= NativeMethods.File_Flags.File_Attribute_Not_Content_Indexed;
						}
						this.isFileCreator = true;
					}
					this.OpenOrCreateFile(true, ref fileFlags, ref fileMode, ref fileAccess);

					// A freshly opened handle sits at position 0, so this cuts the file to zero
					// length. No mapping is created here; the first write creates it.
					if (modes.HasFlag(MemoryCreationModes.Truncate))
					{
						NativeMethods.SetEndOfFile(this.fileHandle.DangerousGetHandle());
					}
					else
					{
						this.EnsureAllocationSize(this.initialSize, 0);
					}
				}
			}
		}

		private bool CreateDirectory()
		{
			string directory = Path.GetDirectoryName(this.fileName);
			if (directory == null || Directory.Exists(directory))
			{
				return false;
			}

			Directory.CreateDirectory(directory);
			return true;
		}

		private bool EnsureAllocationSize(long requiredSize, int optionalGrowthSize)
		{
			lock (this.syncObject)
			{
				// A mapping's size is fixed when it is created, so growing closes the old mapping
				// and creates a larger one below. Growth rounds up to a multiple: required 1,000
				// with growth 4,096 gives 4,096. A read-only unit keeps its currentSize.
				if (this.fileMappingHandle == null || !this.fileMappingHandle.IsInvalid)
				{
					if (requiredSize > currentSize)
					{
						if (this.fileMappingHandle != null)
						{
							this.fileMappingHandle.Close();
							this.fileMappingHandle = null;
						}

						if (CanWrite)
						{
							if (optionalGrowthSize > 0)
							{
								currentSize = ((requiredSize + optionalGrowthSize - 1) / optionalGrowthSize) * optionalGrowthSize;
							}
							else
							{
								currentSize = requiredSize;
							}
						}
					}
					else if (this.fileMappingHandle != null)
					{
						// The existing mapping is already large enough and is reused.
						return true;
					}
				}

				uint pageProtection = (uint)(this.MemoryCreationModes.HasFlag(MemoryCreationModes.ReadOnly) ? NativeMethods.PageProtection.ReadOnly : NativeMethods.PageProtection.ReadWrite);
				// CreateFileMapping takes the size as two 32-bit halves. For example,
				// 0x1_0000_0010 splits into high 1 and low 0x10.
				var currentSizeHighLong = (uint)(currentSize >> 32);
				var currentSizeLowLong = (uint)(currentSize & 0xffffffffL);

				// named MMF, do we have a suitable view
				if (this.fileHandle == null || this.fileHandle.IsInvalid)
				{
					if (!string.IsNullOrEmpty(this.name))
					{
						this.fileMappingHandle = NativeMethods.OpenFileMapping(NativeMethods.FILE_MAP_READ | NativeMethods.FILE_MAP_WRITE, false, this.name);
						if (!this.fileMappingHandle.IsInvalid)
						{
							this.currentSize = requiredSize;
						}
						else
						{
							if (this.fileHandle != null)
							{
								if (currentSize == 0)
								{
									// This should be checked only if attempting to modify existing file mapping.
									int error = NativeMethods.GetLastError();
									throw new MemoryMappedFileMissingException($"Memory mapped file not found (error code {error})", this.name, null);
								}
							}
						}
					}
				}

				if (this.fileMappingHandle == null || this.fileMappingHandle.IsInvalid)
				{
					if (fileHandle == null)
					{
						// There is no file handle and no mapping, so nothing can be created.
						return false;
					}
					this.fileMappingHandle = NativeMethods.CreateFileMapping(this.fileHandle, IntPtr.Zero, pageProtection, currentSizeHighLong, (uint)currentSizeLowLong, this.name);
				}
			}
			if (this.fileMappingHandle == null || this.fileMappingHandle.IsInvalid)
			{
				int error = NativeMethods.GetLastError();
				string additionalInfo = string.Empty;
				// Error 112 is reported as "Disk Full".
				if (error == 112)
				{
					additionalInfo = "Disk Full";
				}
				throw new Win32Exception(string.Format(CultureInfo.InvariantCulture, "fileMappingHandle for file '{0}' is null or invalid, GetLastError is 0x{1:X} {2}", this.name, error, additionalInfo));
			}

			return true;
		}

		private SafeViewOfFileHandle InternalMap(long offsetInFile, int count, out uint deltaBytesInFile, MemoryAccessFlags accessFlags)
		{
			SafeViewOfFileHandle sectionHandle = null;
			lock (syncObject)
			{
				// With granularity 65,536 and offset 70,000, the view starts at 65,536 and the
				// delta is 4,464. The view length is count + delta so that it still reaches the
				// last requested byte.
				long sectionOffsetInFile = offsetInFile / AllocationGranularity * AllocationGranularity;

				deltaBytesInFile = (uint)(offsetInFile - sectionOffsetInFile);

				uint offsetFileHighLong = (uint)(sectionOffsetInFile >> 32);
				uint offsetFileLowLong = (uint)(sectionOffsetInFile & 0xffffffffL);

				SafeFileMappingHandle fmh = this.fileMappingHandle;
				if (fmh != null && !fmh.IsInvalid)
				{
					sectionHandle = NativeMethods.MapViewOfFile(
						fmh,
						(uint)(NativeMethods.FILE_MAP_READ | (((accessFlags & MemoryAccessFlags.Write) != 0) ? NativeMethods.FILE_MAP_WRITE : 0)),
						offsetFileHighLong,
						offsetFileLowLong,
						new UIntPtr((uint)count + deltaBytesInFile));
					if (sectionHandle.IsInvalid)
					{
						throw new Win32Exception(string.Format(CultureInfo.InvariantCulture, "GetLastError is 0x{0:X}", NativeMethods.GetLastError()));
					}
				}
			}
			return sectionHandle;
		}

		private void OpenOrCreateFile(bool allowRetry,ref NativeMethods.File_Flags fileFlags, ref FileMode fileMode, ref FileAccess fileAccess)
		{
			this.fileHandle = NativeMethods.CreateFile(
				this.fileName,
				(int)fileAccess,
				FileShare.Read | FileShare.Write | FileShare.Delete,
				null,
				fileMode,
				(int)fileFlags,
				IntPtr.Zero);

			if (fileHandle == null || fileHandle.IsInvalid)
			{
				int error = NativeMethods.GetLastError();
				// Error 3 means the path was not found. The directory is created once and the open
				// is retried with allowRetry false, so it cannot recurse again.
				if (allowRetry && error == 3)
				{
					// Directory not found, attempt to create it.
					bool createdDirectory = CreateDirectory();
					if (createdDirectory)
					{
						this.OpenOrCreateFile(false, ref fileFlags, ref fileMode, ref fileAccess);
						return;
					}
				}
				string message = $"Failed to create file at {fileName}: GetLastError is 0x{error:X} ({new Win32Exception (error).Message}).";
				throw new Win32Exception(error, message);
			}
		}

		private class MemoryMappedStream : Stream
		{
			private readonly long sectionOffset;
			private readonly long sectionLength;
			private MemoryMappedFile owner;

			private long position;
			private long validLength;

			public MemoryMappedStream(MemoryMappedFile owner, long sectionOffset, long sectionLength)
			{
				this.owner = owner;
				this.sectionOffset = sectionOffset;
				this.sectionLength = sectionLength;
				// A Truncate stream starts with no valid data.
				this.validLength = owner.MemoryCreationModes.HasFlag(MemoryCreationModes.Truncate) ? 0 : this.sectionLength;
			}

			public override long Length
			{
				get
				{
					// See MemoryMappedFile.CreateReadStreamOfUnknownLength
					if (!this.CanWrite && this.DoNotLimitReadCount)
					{
						return long.MaxValue;
					}

					if (sectionLength == MemoryMappedFile.SectionLengthUnknown)
					{
						return owner.CurrentSize - this.sectionOffset;
					}

					return this.validLength;
				}
			}

			public override bool CanRead
			{
				get
				{
					return this.owner != null;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return this.owner != null;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return this.owner != null && this.owner.CanWrite;
				}
			}

			public override long Position
			{
				get
				{
					return this.position;
				}

				set
				{
					this.position = value;
				}
			}

			internal bool DoNotLimitReadCount { get; set; }

			public override void Flush()
			{
				// We honor the FlushBufferAterWrite flag, Flush is a no-op for us
			}

			public override unsafe int Read(byte[] buffer, int offset, int count)
			{
				int bytesRead = 0;
				fixed (byte* outputBuffer = buffer)
				{
					var localOutputBuffer = outputBuffer + offset;
					// Locking the stream serializes Read calls that share position.
					lock (this)
					{
						if (count == 0)
						{
							return 0;
						}

						if (count + offset > buffer.Length)
						{
							throw new ArgumentException("Count + offset exceeds buffer length");
						}

						int chunkSize = Math.Min(count, MemoryMappedFile.MaximumChunkSize);
						// Reads never run past Length.
						count = (int)Math.Min(count, this.Length - this.position);
						var op = new MemoryOperation(delegate (object parameter, IntPtr data, int byteCount)
						{
							CopyPrimitives.SafeCopy(data, (IntPtr)localOutputBuffer, byteCount);
							bytesRead += byteCount;
							localOutputBuffer += byteCount;
						});

						this.owner.DoMemoryOperation(op, 0, this.position + this.sectionOffset, count, chunkSize, MemoryAccessFlags.Read);
						this.position += bytesRead;
					}
				}
				return bytesRead;
			}

			public override unsafe void Write(byte[] buffer, int offset, int count)
			{
				if (count == 0)
				{
					return;
				}

				if (!CanWrite)
				{
					throw new NotSupportedException("Cannot write to this stream");
				}

				if (count + offset > buffer.Length)
				{
					throw new ArgumentException("Count + offset exceeds buffer length");
				}

				// A section with a fixed length cannot be written past its end.
				if (this.sectionLength != -1 && this.position + count > this.sectionLength)
				{
					throw new ArgumentException("Cannot extent a fixed memory section");
				}

				int bytesWritten = 0;

				int chunkSize = Math.Min(count, MemoryMappedFile.MaximumChunkSize);

				fixed (byte* inputBuffer = buffer)
				{
					var localInputBuffer = inputBuffer + offset;
					var op = new MemoryOperation(delegate (object parameter, IntPtr data, int byteCount)
					{
						CopyPrimitives.SafeCopy((IntPtr)localInputBuffer, data, byteCount);
						bytesWritten += byteCount;
						localInputBuffer += byteCount;
					});
					if (!this.owner.DoMemoryOperation(op, 0, this.position + this.sectionOffset, count, chunkSize, MemoryAccessFlags.Write))
					{
						throw new IOException("Cannot write to the memory mapped file");
					}
				}

				this.position += bytesWritten;
				this.validLength = Math.Max(this.validLength, this.position);
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				switch (origin)
				{
					case SeekOrigin.Begin:
						this.position = offset;
						break;
					case SeekOrigin.End:
						this.position = this.Length + offset;
						break;
					case SeekOrigin.Current:
						this.position += offset;
						break;
				}
				return this.position;
			}

			public override void SetLength(long value)
			{
				if (!this.owner.CanWrite)
				{
					throw new NotSupportedException("Set Length is only available for writeable sections.");
				}
				if (this.sectionLength != -1 && value > this.sectionLength)
				{
					throw new ArgumentException("Cannot set length beyond limit as this section has a fixed length");
				}

				if (this.sectionOffset + value > this.owner.CurrentSize)
				{
					this.owner.SetLength(this.sectionOffset + value);
				}

				if (value < this.position)
				{
					this.position = value;
				}
				this.validLength = value;
			}

			protected override void Dispose(bool disposing)
			{
				lock (this)
				{
					base.Dispose(disposing);
					if (disposing)
					{
						// Once owner is null, CanRead, CanSeek and CanWrite all report false.
						owner = null;
					}
				}
			}
		}
	}
}
