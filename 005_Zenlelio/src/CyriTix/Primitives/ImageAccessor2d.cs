using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;
using Interfaces = Zenlelio.Micro.Interfaces;

namespace CyriTix.Primitives
{
	/// <summary>
	/// ImageAccessor2d
	/// </summary>
	public partial class ImageAccessor2d
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageAccessor2d"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		internal ImageAccessor2d(IImage2d owner, Interfaces.ISupportsUnsafeAccess ownerUnsafe)
		{
			this.owner = owner;
            this.ownerUnsafe = ownerUnsafe;
		}

		/// <summary>
		/// Gets the owner.
		/// </summary>
		/// <value></value>
		public IImage2d Owner
		{
			get
			{
				return owner;
			}
		}

        /// <summary>
        /// Fill passes this as its chunk argument, whereas ReadPixels and WritePixels pass the full
        /// length.
        /// </summary>
        private const int MaxChunkSize = 10000;
		IImage2d owner;
        Interfaces.ISupportsUnsafeAccess ownerUnsafe;

        /// <summary>
		/// Fills the specified red.
		/// </summary>
		/// <param name="red">The red.</param>
		/// <param name="green">The green.</param>
		/// <param name="blue">The blue.</param>
		public void Fill(float red, float green, float blue)
		{
            // Fill keeps the full 64-bit length without clamping.
            long length = (long)ownerUnsafe.ByteLength;
            ownerUnsafe.DoMemoryOperation(
                (parameter, buffer, bufferSize) =>
                {
                    PixelConverter.Fill(buffer, bufferSize, owner.PixelType, red, green, blue);
                },
                0, 0, length, MaxChunkSize, MemoryAccessFlags.Write);
		}

        /// <summary>
        /// Copies the image data to the specified pixel array.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
		public void ReadPixels(Array pixels)
		{
            // Lengths above int.MaxValue are limited to int.MaxValue, so at most 2,147,483,647
            // bytes move. For example, a ByteLength of 3,000,000,000 becomes 2,147,483,647.
            int length = (int)ownerUnsafe.ByteLength;
            if (ownerUnsafe.ByteLength > int.MaxValue)
                length = int.MaxValue;
            ownerUnsafe.DoMemoryOperation(
                (parameter, buffer, bufferSize) =>
                {
                    // The array is pinned only while the copy runs. The copy goes from image
                    // memory to the array.
                    ArrayHelper.DoPinnedOperation(pixels, 0, (unused, arrayBuffer, arrayBufferSize) =>
                    {
                        CopyPrimitives.Copy(buffer, arrayBuffer, arrayBufferSize);
                    }, null, bufferSize);
                },
                0, 0, length, length, MemoryAccessFlags.Read);
        }

        /// <summary>
        /// Copies the data from the specifie array to the image data.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
        public void WritePixels(Array pixels)
        {
            int length = (int)ownerUnsafe.ByteLength;
            if (ownerUnsafe.ByteLength > int.MaxValue)
                length = int.MaxValue;
            ownerUnsafe.DoMemoryOperation(
                (parameter, buffer, bufferSize) =>
                {
                    ArrayHelper.DoPinnedOperation(pixels, 0, (unused, arrayBuffer, arrayBufferSize) =>
                    {
                        // The reverse direction: the array is copied into image memory.
                        CopyPrimitives.Copy(arrayBuffer, buffer, arrayBufferSize);
                    }, null, bufferSize);
                },
                0, 0, length, length, MemoryAccessFlags.Write);
        }
	}
}
