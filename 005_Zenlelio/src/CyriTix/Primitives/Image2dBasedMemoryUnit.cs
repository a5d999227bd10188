using Zenlelio.Micro;

namespace CyriTix.Primitives
{
	/// <summary>
	/// Memory unit that reads its content from a CyriTix.Primitives.Image2d instance.
	/// </summary>
	public class Image2dBasedMemoryUnit : IMemoryUnit, System.ICloneable, System.IDisposable
	{
		/// <summary>
		/// The image owns the buffer. This unit only accesses it and never frees it.
		/// </summary>
		private Image2d image2d;

		/// <summary>
		/// Creates a new instance, that is based on the given CyriTix.Primitives.Image2d objekt
		/// </summary>
		/// <param name="image2d">The image to base the instance on.</param>
		public Image2dBasedMemoryUnit(Image2d image2d)
		{
			this.image2d = image2d;
		}

		/// <summary>
		/// Gets the image that this memory unit is based on.
		/// </summary>
		public Image2d Image2d
		{
			get { return image2d; }
		}

		/// <summary>
		/// Gets the current size of the memory unit in bytes. The value includes the size of the meta header.
		/// </summary>
		/// <value> This value is often not identical to Length. For example, if you create a memory
		/// unit with an initial size of 4096, but then only access the first 8192 bits of it, CurrentSize will
		/// most probably still return a value of 4096, while Length will return 8192.</value>
		public long CurrentSize
		{
			// The unit's size is always exactly the image buffer size, because the unit cannot
			// grow.
			get { return this.image2d.BufferSize; }
		}

		/// <summary>
		/// Gets the current size of the memory unit in bytes. The value includes the size of the meta header.
		/// </summary>
		/// <value>This value is often not identical to Length. For example, if you create a memory
		/// unit with an initial size of 4096, but then only access the first 8192 bits of it, CurrentSize will
		/// most probably still return a value of 4096, while Length will return 8192.</value>
		public long CurrentPhysicalSize
		{
			get { return image2d.BufferSize; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can grow.  You cannot grow a memoery unit that has already been created. So this method will always
		/// return false.
		/// </summary>
		/// <value> You cannot grow a memoery unit that has already been created. So this method will always
		/// return false.</value>
		public bool CanGrow
		{
			get { return false; }
		}

		/// <summary>
		/// Always throws a NotImplementedException. Use the other constructor and/or the AttachTo methods.
		/// </summary>
		public void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
		{
			throw new System.NotImplementedException(@"Cannot create instance via standard Create method. Use the constructor overload or AttachTo method");
		}

		/// <summary>
		/// Performs an operation on the unmanaged memory.
		/// </summary>
		/// <param name="op">Pointer to a function-like entity, which performs the actual operation.</param>
		/// <param name="parameter">Parameter passed to the "function".</param>
		/// <param name="offset">The byte offset within the buffer where the operation starts.</param>
		/// <param name="count">The number of bytes to be operated.</param>
		/// <param name="chunkSize">The maximum size of a chunk. The memory buffer will be partioned into chunks of this size. For each chunk, a callback method is invoked. (Hint: Pass MemoryConstant.InfiniteChunkSize to force the entire buffer into a single block.)</param>
		/// <param name="accessFlags">Access flags, one or more of <see cref="MemoryAccessFlags"/> (currently only used internally by the structured storage).</param>
		/// <returns>True for success, false for an error.</returns>
		public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
		{
			bool operationPerformed = false;
			try {
				// BeginAccess and the EndAccess in finally must stay paired, even when the
				// callback or the offset check throws.
				this.image2d.BeginAccess();
				System.IntPtr buffer = this.image2d.GetDataBuffer();

				// chunkSize must be positive, or count never shrinks. For example, count 10000
				// with chunkSize 4096 calls op with 4096, 4096 and 1808 bytes.
				for ( ; count > 0; count -= chunkSize)
				{
					int currentChunkSize = System.Math.Min(chunkSize, (int)count);
					// The chunk is also clipped to the bytes left in the image after offset. Once
					// offset reaches or passes the end, no further callbacks happen.
					currentChunkSize = System.Math.Min(currentChunkSize, (int)(image2d.BufferSize - offset));

					if (currentChunkSize > 0)
					{
						// In a 32-bit process, an offset beyond Int32 range cannot be added to the
						// pointer.
						if (!System.Environment.Is64BitProcess && offset > System.Int32.MaxValue)
						{
							throw new System.ArgumentException(@"offset is expected to be in theInt32 range");
						}

						op(parameter, buffer + (int)offset, currentChunkSize);
						operationPerformed = true;
					}

					// offset advances by the full chunkSize even when the chunk was clipped. This
					// only matters on the last pass.
					offset += chunkSize;
				}
			}
			finally {
				this.image2d.EndAccess();
			}

			// True only if op was called at least once. A zero count, or an offset past the buffer
			// end, returns false.
			return operationPerformed;
		}

		/// <summary>
		/// Discards all buffers (such as memory mapped file views) held by this instance.
		/// </summary>
		public void Flush()
		{
		}

		/// <summary>
		/// Releases unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Creates a Image2dBasedMemoryUnit instance from an existing Image2d instance.
		/// </summary>
		/// <returns>The new Image2dBasedMemoryUnit instance.</returns>
		public object Clone()
		{
			// The image is cloned too, so the copy does not share the buffer with this instance.
			Image2d clonedImage2d = Image2d.Clone();
			return new Image2dBasedMemoryUnit(clonedImage2d);
		}

		/// <summary>
		/// Releases unmanaged resources.
		/// </summary>
		/// <param name="disposing">If true, managed resources should be released (in addition to unmanaged resources).</param>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
