/*
 * Reads and writes one sub block segment: a 16-byte index of three sizes, a directory entry padded
 * so the fixed part is at least 256 bytes, then metadata, pixel data and attachment bytes in that
 * order. ReadInfoFromStream parses the index and entry and derives segmentBaseSize, the distance
 * from the index start to the metadata. The metadata, pixel, mapping and attachment readers all
 * seek to FilePosition + 32 + segmentBaseSize plus the sizes of the sections before theirs. They
 * call EnsureValidInfo first, so the info is read lazily from FilePosition when needed. The two
 * writers build a fresh DV directory entry, keep the sizes in fields, reserve UsedSize and lay out
 * the same sections.
 */
#region Imports

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro;

#endregion Imports

namespace CyriTix.Codecs
{
	public class SubBlockSegment : ZisRawSegment
	{
		/// <summary>
		/// Minimum byte count of index plus directory entry plus zero padding; shorter entries are
		/// padded up to it on write and accounted for on read.
		/// </summary>
		private const int MinFixedSize = 256;
		/// <summary>
		/// Index layout: metadata size as Int32 at offset 0, attachment size as Int32 at 4, data
		/// size as Int64 at 8, and the directory entry starts at offset 16.
		/// </summary>
		private const int IndexMetadataSize = 0;
		private const int IndexAttachmentSize = 4;
		private const int IndexDataSize = 8;
		private const int IndexDirectoryEntry = 16;
		private SubBlockDirectoryEntryBase directoryEntry;
		/// <summary>
		/// Set once the index has been parsed; EnsureValidInfo checks it so the index is read at
		/// most once per instance.
		/// </summary>
		private bool isInfoValid = false;
		private int metadataSize = 0;
		private int attachmentSize = 0;
		private long dataSize = 0;
		/// <summary>
		/// Bytes from the start of the index to the start of the metadata, set only by
		/// ReadInfoFromStream; every reader's seek offset depends on it, so it must be set before
		/// any section is read.
		/// </summary>
		private int segmentBaseSize;
		private string metadataXml;

		public SubBlockSegment() : base(SegmentType.SubBlock)
		{
		}

		public SubBlockDirectoryEntryBase DirectoryEntry
		{
			get
			{
				// Created on first access as an empty DV entry, so Compression and Initialize
				// never work on a null entry.
				if (this.directoryEntry == null)
				{
					this.directoryEntry = new SubBlockDirectoryEntryDV();
				}

				return this.directoryEntry;
			}
			set => this.directoryEntry = value;
		}

		public ZisRawCompression Compression
		{
			get { return this.DirectoryEntry.Compression; }
			set { this.DirectoryEntry.Compression = value; }
		}

		public int MetadataSize => this.metadataSize;

		public string MetadataXml => this.metadataXml;

		public string FormattedMetadataXml
		{
			// Formats metadataXml, which only ReadSubBlockMetadataFromStream sets.
			get { return XmlDomHelper.GetFormattedXml(this.metadataXml); }
		}

		public int AttachmentSize => this.attachmentSize;

		public long DataSize => this.dataSize;

		public void Initialize(ImageSubBlock subBlock)
		{
			this.DirectoryEntry.Initialize(subBlock);
		}

		public void ReadInfoFromStream(Stream stream)
		{
			ReadHeader(stream);
			// Reads 512 bytes after the header; the three sizes come from its first 16 bytes and
			// the directory entry is parsed from offset 16 onward.
			byte[] indexBuffer = new byte[512];
			ReadFully(stream, indexBuffer);
			this.metadataSize = BitConverter.ToInt32(indexBuffer, IndexMetadataSize);
			this.attachmentSize = BitConverter.ToInt32(indexBuffer, IndexAttachmentSize);
			this.dataSize = BitConverter.ToInt64(indexBuffer, IndexDataSize);
			// Negative sizes are rejected here, before any of them is used to seek or to allocate
			// a buffer.
			if (this.metadataSize < 0 || this.attachmentSize < 0 || this.dataSize < 0)
			{
				throw new InvalidDataException("Sub block contains invalid size information.");
			}

			// Kept so the entry held before this read can be restored in the DV size case below.
			SubBlockDirectoryEntryBase existingDirectoryEntry = this.directoryEntry;
			this.directoryEntry = SubBlockDirectoryEntryBase.Create(indexBuffer, IndexDirectoryEntry);
			// When the bytes don't yield a recognized entry, an empty DV entry takes its place.
			if (this.directoryEntry == null)
			{
				this.directoryEntry = new SubBlockDirectoryEntryDV();
			}

			// The binary size differs from the stream size, because the data offset is only stored in the stream.
			int directoryEntryBinarySize = this.directoryEntry.GetBinarySize();

			// Reduce the binary size to get exactly 256 bytes after Header, Index and DirectoryEntry
			// but ONLY if we have more than 256 bytes size (otherwise (old) SubBlocks will be corrupted).
			if (directoryEntryBinarySize + IndexDirectoryEntry > MinFixedSize && this.directoryEntry is SubBlockDirectoryEntryDV)
			{
				var subBlockDe = this.directoryEntry as SubBlockDirectoryEntryDV;

				// HACK: Handle buggy DV entries which lie about the size of the DirectoryEntry
				// Check for existence of the 12th DimensionEntry and its .Dimension being 0;
				// if this is the case the binary size is taken as 240 and the previous directory entry is kept.
				// NOTE: The element at the 12th index cannot be contained, because the number of contained dimensions 
				// should be the same as the 11 default dimensions (equivalent to a shared (==0) Dimension).
				if (subBlockDe.DimensionEntries.Count() > 11 && subBlockDe.DimensionEntries.ElementAt(11).Dimension == 0)
				{
					// Subtracting (size - 240) from size leaves exactly 240, so 16 index bytes
					// plus the entry make exactly 256 and no padding is added.
					directoryEntryBinarySize -= directoryEntryBinarySize - 240;
					if (existingDirectoryEntry != null)
					{
						this.directoryEntry = existingDirectoryEntry;
					}
				}
			}

			// Calculate margin for later aligning stream to the next 256 byte boundary
			int extraPadding = Math.Max(MinFixedSize - directoryEntryBinarySize - IndexDirectoryEntry, 0);
			// Example: an 80-byte entry gives padding 256 - 80 - 16 = 160 and base 16 + 80 + 160 =
			// 256; a 300-byte entry gives padding 0 and base 316.
			this.segmentBaseSize = IndexDirectoryEntry + directoryEntryBinarySize + extraPadding;

			if (this.dataSize == 0)
			{
				//
				// Empty tile - remove bonus info in dimension coordinates X,Y, since
				// this might confuse external codecs, which are not aware of tile without image data.
				//
				var subBlockDE = this.directoryEntry as SubBlockDirectoryEntryDE;
				// Only DE entries have stored sizes to clear; other entry types are left
				// unchanged.
				if (subBlockDE != null)
				{
					subBlockDE.SizeXStored = 0;
					subBlockDE.SizeYStored = 0;
				}
			}

			this.isInfoValid = true;
		}

		/// <summary>
		/// Writes a sub block whose sizes are already known. Metadata may not grow past an earlier
		/// nonzero metadataSize, and data and attachment bytes go at caller offsets inside the
		/// areas reserved by the DataSize and AttachmentSize fields, which this method leaves as
		/// they are. A negative dataSize or attachmentSize means the whole reserved area.
		/// </summary>
		public void WriteSubBlockDataToStream(Stream stream, SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, ZisRawCompression compression,
		                                      string metadata, long dataFileOffset, IntPtr data, long dataSize, long attachmentFileOffset, IntPtr attachments, int attachmentSize)
		{
			byte[] metadataBytes = null;
			// When no metadata text is given, mds stays the stored size and metadataBytes stays
			// null, so nothing is written into the metadata area.
			int mds = this.metadataSize;
			if (!string.IsNullOrEmpty(metadata))
			{
				metadataBytes = Encoding.UTF8.GetBytes(metadata);
				mds = metadataBytes.Length;
				// Example: stored size 100 and new text of 120 bytes throws; with stored size 0
				// the new length becomes the stored size.
				if (this.metadataSize > 0 && mds > this.metadataSize)
				{
					throw new ArgumentException("MetadataSize exceeds previously used area");
				}
				
				if (this.metadataSize == 0)
				{
					this.metadataSize = mds;
				}
			}

			long dataLength = dataSize;
			int attachmentLength = attachmentSize;
			if (dataLength < 0)
			{
				dataLength = this.DataSize;
			}

			if (attachmentLength < 0)
			{
				attachmentLength = this.AttachmentSize;
			}

			SubBlockDirectoryEntryDV de = new SubBlockDirectoryEntryDV();
			de.Initialize(bounds, pixelBounds, pixelType, pyramidType: PyramidType.None, pyramidLayerNo: 0);
			de.Compression = compression;
			this.directoryEntry = de;
			int directoryEntrySize = de.GetBinarySize();
			// The entry counts as at least 240 bytes, the size it takes once it is padded to 256
			// together with the index.
			directoryEntrySize = Math.Max(directoryEntrySize, MinFixedSize - IndexDirectoryEntry);
			// UsedSize is reserved from the field sizes rather than the parameters, so the segment
			// keeps its existing layout.
			this.UsedSize = IndexDirectoryEntry + directoryEntrySize + this.MetadataSize + this.AttachmentSize + this.DataSize;
			EnsureStreamStorage(stream, this.UsedSize);
			WriteHeader(stream);
			// Index zum schreiben der Sizes
			var index = new byte[IndexDirectoryEntry];

			// The index is built in a 16-byte buffer and then written to the stream in one call.
			var binaryWriter = new BinaryWriter(new MemoryStream(index));
			binaryWriter.Seek(IndexMetadataSize, SeekOrigin.Begin);
			binaryWriter.Write(this.metadataSize);
			binaryWriter.Seek(IndexAttachmentSize, SeekOrigin.Begin);
			binaryWriter.Write(this.attachmentSize);
			binaryWriter.Seek(IndexDataSize, SeekOrigin.Begin);
			binaryWriter.Write(this.dataSize);

			stream.Write(index, 0, index.Length);

			// The entry records this segment's position and part 0 before it is serialized.
			de.FilePosition = this.FilePosition;
			de.FilePart = 0;
			byte[] dirEntryData = this.directoryEntry.ToByteArray();
			stream.Write(dirEntryData, 0, dirEntryData.Length);

			//
			// Pad stream to 256 bytes boundary
			//
			int extraPadding = MinFixedSize - (IndexDirectoryEntry + dirEntryData.Length);
			if (extraPadding > 0)
			{
				byte[] result = new byte[extraPadding];
				stream.Write(result, 0, extraPadding);
			}

			//
			// Write Metadata section
			//
			long segmentDataStart = stream.Position;
			if (mds > 0 && metadataBytes != null)
			{
				stream.Write(metadataBytes, 0, mds);
			}

			// Example: DataSize 1000, offset 600 and length 500 give 1100 > 1000 and throw; offset
			// 600 with length 400 fits exactly.
			if (dataFileOffset + dataLength > this.DataSize)
			{
				throw new ArgumentException("Exceeding pre-allocated data size");
			}

			if (attachmentFileOffset + attachmentLength > this.AttachmentSize)
			{
				throw new ArgumentException("Exceeding pre-allocated attachment size");
			}

			if (dataLength > 0)
			{
				// Data sits after the metadata area, so its position is the metadata start plus
				// MetadataSize plus the caller's offset.
				stream.Seek(segmentDataStart + dataFileOffset + this.MetadataSize, SeekOrigin.Begin);
				unsafe
				{
					using (UnmanagedMemoryStream inputStream = new UnmanagedMemoryStream((byte*) (void*) data, (int) dataLength))
					{
						inputStream.CopyTo(stream);
					}
				}
			}

			if (attachmentLength > 0)
			{
				// Attachments follow the full reserved data area, however many data bytes this
				// call wrote.
				stream.Seek(segmentDataStart + attachmentFileOffset + this.MetadataSize + this.DataSize, SeekOrigin.Begin);
				unsafe
				{
					using (UnmanagedMemoryStream inputStream = new UnmanagedMemoryStream((byte*) (void*) attachments, attachmentLength))
					{
						inputStream.CopyTo(stream);
					}
				}
			}

			EnsureStreamAlignment(stream);
		}

		/// <summary>
		/// Writes a complete sub block from an ImageSubBlock and recomputes all three sizes; when
		/// compression is requested and the data isn't already encoded, the pixels are encoded
		/// first and the data size becomes the encoded length.
		/// </summary>
		public void WriteSubBlockToStream(Stream stream, ImageSubBlock subBlock, ZisRawCompression compression, bool alreadyEncoded, int quality)
		{
			string metadata = subBlock.Metadata.GetUnformattedXmlString("METADATA");
			byte[] metadataBytes = Encoding.UTF8.GetBytes(metadata);
			this.metadataSize = metadataBytes.Length;
			this.dataSize = subBlock.DataSize;
			// The reserved data area is at least RequiredMemoryCapacity, even when DataSize is
			// smaller.
			this.dataSize = Math.Max(this.dataSize, subBlock.RequiredMemoryCapacity);
			this.attachmentSize = subBlock.AttachmentSize;

			Stream encodedStream = null;
			if (!alreadyEncoded && compression != ZisRawCompression.Uncompressed)
			{
				encodedStream = PixelStreamEncoder.GetEncodedStream(subBlock, compression, quality);
				this.dataSize = encodedStream.Length;
			}

			SubBlockDirectoryEntryDV de = new SubBlockDirectoryEntryDV();
			de.Initialize(subBlock);
			de.Compression = compression;
			this.directoryEntry = de;
			int directoryEntrySize = de.GetBinarySize();
			directoryEntrySize = Math.Max(directoryEntrySize, MinFixedSize - IndexDirectoryEntry);
			this.UsedSize = IndexDirectoryEntry + directoryEntrySize + this.MetadataSize + this.AttachmentSize + this.DataSize;
			EnsureStreamStorage(stream, this.UsedSize);
			
			// reset stream seek position in case an exception occurred
			long streamInitialPos = stream.Position;
			try
			{
				WriteHeader(stream);

				// Index zum schreiben der Sizes
				var index = new byte[IndexDirectoryEntry];

				var binaryWriter = new BinaryWriter(new MemoryStream(index));
				binaryWriter.Seek(IndexMetadataSize, SeekOrigin.Begin);
				binaryWriter.Write(metadataSize);
				binaryWriter.Seek(IndexAttachmentSize, SeekOrigin.Begin);
				binaryWriter.Write(attachmentSize);
				binaryWriter.Seek(IndexDataSize, SeekOrigin.Begin);
				binaryWriter.Write(dataSize);

				stream.Write(index, 0, index.Length);

				de.FilePosition = this.FilePosition;
				de.FilePart = 0;
				byte[] dirEntryData = this.directoryEntry.ToByteArray();
				stream.Write(dirEntryData, 0, dirEntryData.Length);

				//
				// Pad stream to 256 bytes boundary
				//
				int extraPadding = MinFixedSize - (IndexDirectoryEntry + dirEntryData.Length);
				if (extraPadding > 0)
				{
					byte[] result = new byte[extraPadding];
					stream.Write(result, 0, extraPadding);
				}

				//
				// Write Metadata section
				//
				if (this.metadataSize > 0)
				{
					stream.Write(metadataBytes, 0, this.metadataSize);
				}

				long segmentDataStart = stream.Position;
				if (this.dataSize > 0L)
				{
					if (encodedStream != null)
					{
						encodedStream.CopyTo(stream);
						encodedStream.Close();
					}
					else
					{
						subBlock.WritePixelsToStream(stream);
					}
				}

				// If the pixel writer stopped short of or past dataSize, the stream moves to the
				// end of the reserved data, so attachments start where
				// ReadSubBlockAttachmentsFromStream seeks for them.
				if (segmentDataStart + this.DataSize != stream.Position)
				{
					stream.Seek(segmentDataStart + this.dataSize, SeekOrigin.Begin);
				}

				if (attachmentSize > 0)
				{
					subBlock.Attachment.WriteToStream(stream);
				}

				EnsureStreamAlignment(stream);
			}
			catch (Exception)
			{
				stream.Seek(streamInitialPos, SeekOrigin.Begin);
				// We readd the exception after stream position is reset
				throw;
			}
			finally
			{
				encodedStream?.Dispose();
				// Consider here the final stream position (including potentially incremented alignment space)
				if (ZisRawHelpers.BytesWrittenCounter != null)
				{
					ZisRawHelpers.BytesWrittenCounter.IncrementBy(stream.Position - streamInitialPos);
				}
			}
		}

		/// <summary>
		/// Reads metadata text only when MetadataSize &gt; 0; with 0, metadataXml keeps its earlier
		/// value and subBlock is left untouched.
		/// </summary>
		public void ReadSubBlockMetadataFromStream(Stream stream, ImageSubBlock subBlock)
		{
			EnsureValidInfo(stream);
			if (this.MetadataSize > 0)
			{
				// Metadata begins right after the fixed part, 32 bytes past FilePosition plus
				// segmentBaseSize.
				stream.Seek(FilePosition + 32L + this.segmentBaseSize, SeekOrigin.Begin);
				EnsureWithinStream(stream, stream.Position, MetadataSize);
				byte[] rawMetadata = new byte[MetadataSize];
				long metadataFileOffset = stream.Position;
				ReadFully(stream, rawMetadata);
				if (ZisRawHelpers.BytesReadCounter != null)
				{
					ZisRawHelpers.BytesReadCounter.IncrementBy(stream.Position - metadataFileOffset);
				}

				this.metadataXml = ZisRawHelpers.StringFromUTF8Bytes(rawMetadata);
				// Text of five characters or fewer, or text not starting with '<', is not loaded;
				// metadataXml is then replaced by an empty METADATA element.
				if (this.metadataXml.Length > 5 && this.metadataXml.StartsWith("<"))
				{
					subBlock.Metadata.LoadFromXmlString(this.metadataXml);
				}
				else
				{
					this.metadataXml = "<METADATA/>";
				}
			}
		}

		public void ReadSubBlockPixelsFromStream(Stream stream, ImageSubBlock subBlock)
		{
			ReadSubBlockPixelsFromStream(stream, subBlock, keepEncoded: false);
		}

		/// <summary>
		/// Uncompressed data is wrapped as a section of the mapped file instead of being copied.
		/// Returns false for compressed data and true otherwise, including when DataSize is 0 and
		/// nothing is attached.
		/// </summary>
		public bool MapSubBlockPixelsInStream(Stream stream, MemoryMappedFile mappedFile, ImageSubBlock subBlock)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			if (mappedFile == null)
			{
				throw new ArgumentNullException("mappedFile");
			}

			// Reading missing metadata first also loads the segment info, so the EnsureValidInfo
			// call below is then a no-op.
			if (!subBlock.IsMetadataLoaded)
			{
				ReadSubBlockMetadataFromStream(stream, subBlock);
			}

			EnsureValidInfo(stream);

			if (this.Compression != ZisRawCompression.Uncompressed)
			{
				return false;
			}

			if (DataSize > 0)
			{
				long dataOffset = FilePosition + 32L + this.segmentBaseSize + this.metadataSize;
				EnsureWithinStream(stream, dataOffset, DataSize);
				MemoryMappedFileSection section = new MemoryMappedFileSection(mappedFile, dataOffset, DataSize);
				subBlock.SetData(new BinaryData(section));
			}

			return true;
		}

		/// <summary>
		/// Same as the overload above but for the System.IO mapped file type; compressed data
		/// throws NotSupportedException instead of returning false.
		/// </summary>
		public void MapSubBlockPixelsInStream(Stream stream, System.IO.MemoryMappedFiles.MemoryMappedFile mappedFile, ImageSubBlock subBlock)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			if (mappedFile == null)
			{
				throw new ArgumentNullException(nameof(mappedFile));
			}

			if (!subBlock.IsMetadataLoaded)
			{
				ReadSubBlockMetadataFromStream(stream, subBlock);
			}

			EnsureValidInfo(stream);

			if (this.Compression != ZisRawCompression.Uncompressed)
			{
				throw new NotSupportedException("FileMapping requires uncompressed data");
			}

			if (this.DataSize > 0)
			{
				long dataOffset = FilePosition + 32L + this.segmentBaseSize + this.metadataSize;
				EnsureWithinStream(stream, dataOffset, this.DataSize);
				FileMappingMemoryUnit section = new FileMappingMemoryUnit(mappedFile, dataOffset, this.DataSize);
				subBlock.SetData(new BinaryData(section));
			}
		}

		/// <summary>
		/// A null stream returns without reading. With keepEncoded false and a decodable
		/// compression, the encoded bytes are read into memory and decoded, and
		/// ActualCompressionMethod becomes null; otherwise the raw DataSize bytes are read and both
		/// compression methods keep the stored one.
		/// </summary>
		public void ReadSubBlockPixelsFromStream(Stream stream, ImageSubBlock subBlock, bool keepEncoded)
		{
			if (stream == null)
			{
				return;
			}

			if (!subBlock.IsMetadataLoaded)
			{
				ReadSubBlockMetadataFromStream(stream, subBlock);
			}

			EnsureValidInfo(stream);
			if (this.DataSize > 0)
			{
				stream.Seek(this.FilePosition + 32L + this.segmentBaseSize + this.metadataSize, SeekOrigin.Begin);
				long pixelDataFileOffset = stream.Position;
				EnsureWithinStream(stream, pixelDataFileOffset, this.DataSize);
				TimingSection t1 = TraceSettings.LoadPixelData ? new TimingSection(this, 1, "ReadSubBlockPixels") : null;
				subBlock.OriginalCompressionMethod = ZisRawHelpers.CompressionMethodFromRawCompression(this.Compression);
				subBlock.ActualCompressionMethod = subBlock.OriginalCompressionMethod;
				if (!keepEncoded && PixelStreamDecoder.CanDecode(this.Compression))
				{
					// The decode path buffers the whole segment in one MemoryStream, whose length
					// is given as an int.
					if (this.DataSize > int.MaxValue)
					{
						throw new InvalidDataException("Encoded sub block data is too large.");
					}

					using (MemoryStream ms = ZisRawHelpers.CreateMemoryStream(stream, (int) this.DataSize))
					{
						PixelStreamDecoder.DecodeStream(ms, subBlock, this.Compression);
						subBlock.ActualCompressionMethod = null;
					}
				}
				else
				{
					subBlock.ReadPixelsFromStream(stream, this.DataSize, false);
				}

				if (t1 != null)
				{
					t1.Stop();
				}

				if (ZisRawHelpers.BytesReadCounter != null)
				{
					var sw = Stopwatch.StartNew();
					ZisRawHelpers.BytesReadCounter.IncrementBy(stream.Position - pixelDataFileOffset);
					sw.Stop();
				}
			}
		}

		/// <summary>
		/// Seeks past the metadata and the full data area even when AttachmentSize is 0; bytes are
		/// read only when it is positive.
		/// </summary>
		public void ReadSubBlockAttachmentsFromStream(Stream stream, ImageSubBlock subBlock)
		{
			EnsureValidInfo(stream);
			stream.Seek(FilePosition + 32L + this.segmentBaseSize + this.metadataSize + this.dataSize, SeekOrigin.Begin);
			if (this.AttachmentSize > 0)
			{
				long attachmentFileOffset = stream.Position;
				EnsureWithinStream(stream, attachmentFileOffset, this.AttachmentSize);
				subBlock.Attachment.ReadFromStream(stream, this.AttachmentSize);
				if (ZisRawHelpers.BytesReadCounter != null)
				{
					ZisRawHelpers.BytesReadCounter.IncrementBy(stream.Position - attachmentFileOffset);
				}
			}
		}

		/// <summary>
		/// Ensures that a section of the given size at the given offset lies within the stream.
		/// </summary>
		private static void EnsureWithinStream(Stream stream, long offset, long size)
		{
			// Written as size > Length - offset, so offset + size is never computed and cannot
			// overflow. Example: offset 100, size 50 and length 120 give 50 > 20 and throw.
			if (offset < 0 || size < 0 || size > stream.Length - offset)
			{
				throw new InvalidDataException("Sub block section exceeds the end of the stream.");
			}
		}

		/// <summary>
		/// Ensures that the directory entry has valid information.
		/// </summary>
		private void EnsureValidInfo(Stream stream)
		{
			// Reads the info at most once per instance, starting from FilePosition; the flag is
			// also set when stream is null, and then nothing is read.
			if (!this.isInfoValid)
			{
				if (stream != null)
				{
					stream.Seek(this.FilePosition, SeekOrigin.Begin);
					ReadInfoFromStream(stream);
				}

				this.isInfoValid = true;
			}
		}
	}
}
