/*
 * Reads and writes the fixed 32-byte header in front of each segment: a 16-byte id, then the
 * allocated size and the used size as 64-bit integers. ReadHeader maps an id read from the stream
 * back to a SegmentType, and the typed constructor maps a type to its id. EnsureStreamStorage
 * picks where a header goes: the old slot if it fits, the stream end if nothing is allocated yet,
 * or the stream end after the old slot is marked deleted. After data is written,
 * EnsureStreamAlignment pads up to the end of the allocation. A FilePosition of zero counts as not
 * yet placed.
 */
using System;
using System.Linq;

namespace CyriTix.Codecs
{
    public class ZisRawSegment
    {
        /// <summary>
        /// Header layout: id at bytes 0 to 15, allocated size at 16, used size at 24.
        /// </summary>
        public const int HeaderSize = 32;


        /// <summary>
        /// Id given to Unknown segments by both constructors.
        /// </summary>
        public static readonly byte[] SegmentIdEmpty = new byte[16];
        public static readonly byte[] SegmentDeletedId                = { 0x44, 0x45, 0x4c, 0x45, 0x54, 0x45, 0x44, 0,    0,    0,    0,    0,    0,    0,    0,    0 };
        public static readonly byte[] FileHeaderSegmentId             = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x46, 0x49, 0x4C, 0x45, 0,    0,    0,    0,    0,    0 };
        public static readonly byte[] SubBlockSegmentId               = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x53, 0x55, 0x42, 0x42, 0x4C, 0x4F, 0x43, 0x4B, 0,    0 };
        /// <summary>
        /// A second sub-block id: ReadHeader accepts it as SubBlock, but the typed constructor
        /// gives SubBlock segments SubBlockSegmentId.
        /// </summary>
        public static readonly byte[] SubBlockSegmentId1              = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x53, 0x55, 0x42, 0x4C, 0x4F, 0x43, 0x4B, 0,    0,    0 };
        public static readonly byte[] MetadataStoreSegmentId          = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x4D, 0x45, 0x54, 0x41, 0x44, 0x41, 0x54, 0x41, 0,    0 };
        public static readonly byte[] SubBlockDirectorySegmentId      = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x44, 0x49, 0x52, 0x45, 0x43, 0x54, 0x4F, 0x52, 0x59, 0 };
        public static readonly byte[] AttachmentDirectorySegmentId    = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x41, 0x54, 0x54, 0x44, 0x49, 0x52, 0,    0,    0,    0 };
        public static readonly byte[] AttachmentSegmentId             = { 0x5A, 0x49, 0x53, 0x52, 0x41, 0x57, 0x41, 0x54, 0x54, 0x41, 0x43, 0x48, 0,    0,    0,    0 };

        private byte[] segmentId;
        private long allocatedSize;
        private long minAllocationSize;
        private long usedSize;
        private SegmentType segmentType;
        private long filePosition;
        private int filePart;

        /// <summary>
        /// The 16-byte id ends where this field begins, so this value doubles as the id length.
        /// </summary>
        private const int IndexAllocatedSize = 16;
        private const int IndexUsedSize = 24;

        public ZisRawSegment()
        {
            segmentId = SegmentIdEmpty;
            segmentType = SegmentType.Unknown;
        }

        public ZisRawSegment(SegmentType segmentType)
        {
            this.segmentType = segmentType;
            // Unknown, and any type not listed, gets the empty id.
            switch (segmentType)
            {
                case SegmentType.FileHeader:
                    segmentId = FileHeaderSegmentId;
                    break;
                case SegmentType.SubBlockDirectory:
                    segmentId = SubBlockDirectorySegmentId;
                    break;
                case SegmentType.Metadata:
                    segmentId = MetadataStoreSegmentId;
                    break;
                case SegmentType.SubBlock:
                    segmentId = SubBlockSegmentId;
                    break;
                case SegmentType.AttachmentDirectory:
                    segmentId = AttachmentDirectorySegmentId;
                    break;
                case SegmentType.Attachment:
                    segmentId = AttachmentSegmentId;
                    break;
                case SegmentType.Deleted:
                    segmentId = SegmentDeletedId;
                    break;
                default:
                    segmentId = SegmentIdEmpty;
                    break;
            }
        }

        public long AllocatedSize
        {
            get { return allocatedSize; }
            protected set { allocatedSize = value; }
        }

        public long MinAllocationSize
        {
            get { return minAllocationSize; }
            set { minAllocationSize = value; }
        }

        public long UsedSize
        {
            // A stored used size of zero reads as the allocated size, so the whole allocation
            // counts as used; WriteHeader still writes the raw field.
            get { return usedSize == 0 ? allocatedSize : usedSize; }
            protected set { usedSize = value; }
        }

        public byte[] Id
        {
            get { return segmentId; }
        }

        public SegmentType SegmentType
        {
            get { return segmentType; }
        }
        
        public long FilePosition
        {
            get { return filePosition; }
            set { filePosition = value; }
        }

        public int FilePart
        {
            get { return filePart; }
            set { filePart = value; }
        }

        public void ReadHeader(System.IO.Stream stream)
        {
            // Records where the header starts, so that WriteHeader and EnsureStreamStorage can
            // seek back to it.
            filePosition = stream.Position;
            var headerData = new byte[HeaderSize];
            // On a short read the missing bytes stay zero, so a truncated header gives zero sizes
            // or an Unknown type instead of an exception from this method.
            ReadFully(stream, headerData);

            segmentId = new byte[IndexAllocatedSize];
            Array.Copy(headerData, 0, segmentId, 0, IndexAllocatedSize);

            SegmentType st;

            if (ArrayEquals(segmentId, FileHeaderSegmentId))
            {
                st = SegmentType.FileHeader;
            }
            else if (ArrayEquals(segmentId, SubBlockSegmentId))
            {
                st = SegmentType.SubBlock;
            }
            else if (ArrayEquals(segmentId, SubBlockSegmentId1))
            {
                st = SegmentType.SubBlock;
            }
            else if (ArrayEquals(segmentId, AttachmentDirectorySegmentId))
            {
                st = SegmentType.AttachmentDirectory;
            }
            else if (ArrayEquals(segmentId, AttachmentSegmentId))
            {
                st = SegmentType.Attachment;
            }
            else if (ArrayEquals(segmentId, MetadataStoreSegmentId))
            {
                st = SegmentType.Metadata;
            }
            else if (ArrayEquals(segmentId, SegmentDeletedId))
            {
                st = SegmentType.Deleted;
            }
            else if (ArrayEquals(segmentId, SubBlockDirectorySegmentId))
            {
                st = SegmentType.SubBlockDirectory;
            }
            else
            {
                // Any id not listed, including SegmentIdEmpty, becomes Unknown, and the sizes are
                // still read.
                st = SegmentType.Unknown;
            }

            allocatedSize = BitConverter.ToInt64(headerData, IndexAllocatedSize);
            usedSize = BitConverter.ToInt64(headerData, IndexUsedSize);

            segmentType = st;
        }

        public void WriteHeader(System.IO.Stream stream)
        {
            // A FilePosition of zero is taken as not placed: the header goes at the current
            // position, which becomes FilePosition.
            if (filePosition != 0)
            {
                stream.Seek(filePosition, System.IO.SeekOrigin.Begin);
            }
            else
            {
                filePosition = stream.Position;
            }

            var headerData = new byte[HeaderSize];
            // The header is built in a buffer so the stream gets one 32-byte write; BinaryWriter
            // writes each long in little-endian order.
            var writer = new System.IO.BinaryWriter(new System.IO.MemoryStream(headerData));
            writer.Seek(0, System.IO.SeekOrigin.Begin);
            writer.Write(Id);
            writer.Seek(IndexAllocatedSize, System.IO.SeekOrigin.Begin);
            writer.Write(allocatedSize);
            writer.Seek(IndexUsedSize, System.IO.SeekOrigin.Begin);
            // Writes the raw field, so a used size of zero stays zero in the stream.
            writer.Write(usedSize);

            stream.Write(headerData, 0, HeaderSize);
        }

        protected void EnsureStreamStorage(System.IO.Stream stream, long usedSize)
        {
            if (FilePosition != 0)
            {
                stream.Seek(FilePosition, System.IO.SeekOrigin.Begin);

                // A placed segment with no known allocation reloads its header when more than a
                // header's length of data follows it, then seeks back, so the size of the existing
                // slot is used.
                if (AllocatedSize == 0 && stream.Length - FilePosition > HeaderSize)
                {
                    ReadHeader(stream);
                    stream.Seek(FilePosition, System.IO.SeekOrigin.Begin);
                }
            }

            // Rounds up to a multiple of 32: with MinAllocationSize 0 and usedSize 100, allocate
            // becomes 128, and with both at 0 it stays 0.
            var allocate = Math.Max(MinAllocationSize, usedSize);
            allocate = (allocate + 31) / 32 * 32;

            // Nothing is allocated yet, so the segment is appended at the end of the stream.
            if (AllocatedSize == 0)
            {
                stream.Seek(0, System.IO.SeekOrigin.End);

                AllocatedSize = allocate;
            }
            else if (Math.Max(allocate, usedSize) > AllocatedSize)
            {
                // The new DeletedSegment has FilePosition 0, so its header goes at the current
                // position. After the seek above, that is the old slot's header. It keeps the old
                // allocated size, so the freed slot keeps its length.
                new DeletedSegment() { AllocatedSize = AllocatedSize }.WriteToStream(stream);

                // Adds half again, capped at 50000 bytes: 128 becomes 192, and 160 becomes 240,
                // which rounds to 256.
                allocate = Math.Min(50000, allocate / 2) + allocate;
                allocate = (allocate + 31) / 32 * 32;

                stream.Seek(0, System.IO.SeekOrigin.End);
                AllocatedSize = allocate;
            }
            // In each branch the stream now stands where the header is to go. When a placed slot
            // still fits, that is the slot itself.
            FilePosition = stream.Position;
            UsedSize = usedSize;
        }

        protected void EnsureStreamAlignment(System.IO.Stream stream)
        {
            // Bytes left before the allocation ends: header start plus header size plus allocated
            // size, minus the position. For example, FilePosition 1000, AllocatedSize 128 and
            // position 1132 give 28.
            var filler = HeaderSize + FilePosition + AllocatedSize - stream.Position;
            if (filler <= 0)
            {
                // At or past the end of the allocation, nothing is written.
                return;
            }
            // A gap shorter than a header is written as zeros, leaving the position exactly at the
            // end of the allocation.
            if (filler < HeaderSize)
            {
                var filldata = new byte[filler];
                stream.Write(filldata, 0, filldata.Length);
            }
            else
            {
                // A larger gap is not written; the stream length is extended to cover it if
                // needed, and the position stays put.
                if (stream.Position + filler > stream.Length)
                {
                    stream.SetLength(stream.Position + filler);
                }
            }
        }

        /// <summary>
        /// Reads until the buffer is full, since a stream may return fewer bytes per call than
        /// asked for; at the end of the stream the rest of the buffer stays zero. Returns the
        /// number of bytes read.
        /// </summary>
        internal static int ReadFully(System.IO.Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                    break;
                offset += read;
            }

            return offset;
        }

        private static bool ArrayEquals(byte[] array1, byte[] array2)
        {
            // Compares over the length of array1 only; every id defined here is 16 bytes.
            for (var i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
