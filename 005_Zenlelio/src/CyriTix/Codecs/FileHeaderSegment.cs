using System;
using System.IO;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Represents a ZIS file header of a segment.
    /// </summary>
    public class FileHeaderSegment : ZisRawSegment
    {
        /// <summary>
        /// The header body is a fixed 512 bytes. The Index constants are byte offsets inside it,
        /// and the GUIDs take 16 bytes each.
        /// </summary>
        private const int FixedSize = 512;
        private const int IndexMajorVersion = 0;
        private const int IndexMinorVersion = 4;
        private const int IndexPrimaryFileGuid = 16;
        private const int IndexFileGuid = 32;
        private const int IndexFilePart = 48;
        private const int IndexDirectoryPosition = 52;
        private const int IndexMetadataPosition = 60;
        private const int IndexUpdatePending = 68;
        private const int IndexAttachmentDirectory = 72;

        private int majorVersion;
        private int minorVersion;
        private Guid primaryFileGuid;
        private Guid fileGuid;
        private long metadataPosition;
        private long subBlockDirectoryPosition;
        private long attachmentDirectoryPosition;
        private bool updatePending;

        /// <summary>
        /// Initializes a new instance of the FileHeaderSegment class.
        /// </summary>
        public FileHeaderSegment() :
            base(SegmentType.FileHeader)
        {
            this.majorVersion = 1;
            this.minorVersion = 0;
            // A new file is its own primary file, so both GUIDs start equal.
            this.fileGuid = Guid.NewGuid();
            this.primaryFileGuid = this.fileGuid;
            this.FilePart = 0;
            this.metadataPosition = 0;
            this.subBlockDirectoryPosition = 0;
            this.attachmentDirectoryPosition = 0;
            this.UsedSize = FileHeaderSegment.FixedSize;
            this.AllocatedSize = FileHeaderSegment.FixedSize;
        }

        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        public int MajorVersion
        {
            get { return majorVersion; }
            set { majorVersion = value; }
        }

        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        public int MinorVersion
        {
            get { return minorVersion; }
            set { minorVersion = value; }
        }

        /// <summary>
        /// Gets or sets the primary file GUID.
        /// </summary>
        public Guid PrimaryFileGuid
        {
            get { return primaryFileGuid; }
            set { primaryFileGuid = value; }
        }

        /// <summary>
        /// Gets the file GUID.
        /// </summary>
        public Guid FileGuid
        {
            get { return fileGuid; }
        }

        /// <summary>
        /// Gets or sets the position of sub block directory.
        /// </summary>
        public long SubBlockDirectoryPosition
        {
            get { return subBlockDirectoryPosition; }
            set { subBlockDirectoryPosition = value; }
        }

        /// <summary>
        /// Gets or sets the metadata position.
        /// </summary>
        public long MetadataPosition
        {
            get { return metadataPosition; }
            set { metadataPosition = value; }
        }

        /// <summary>
        /// Gets or sets the attachment directory position.
        /// </summary>
        public long AttachmentDirectoryPosition
        {
            get { return attachmentDirectoryPosition; }
            set { attachmentDirectoryPosition = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an (incremental) update is pending
        /// (a value of (-1) indicates that an incremental update is pending).
        /// </summary>
        public bool UpdatePending
        {
            get { return updatePending; }
            set { updatePending = value; }
        }

        /// <summary>
        /// Reads the binary content of the file header section from a stream
        /// at current stream position.
        /// </summary>
        public void ReadFromStream(Stream stream)
        {
            // The header always sits at offset 0, whatever the stream position was.
            stream.Seek(0, SeekOrigin.Begin);
            this.FilePosition = 0;
            this.ReadHeader(stream);
            if (this.SegmentType != SegmentType.FileHeader)
            {
                throw new InvalidDataException("Invalid Format");
            }

            // Read may return fewer bytes than requested, so keep reading until the header is full;
            // a stream that ends early is not a valid header.
            byte[] headerData = new byte[FileHeaderSegment.FixedSize];
            if (ReadFully(stream, headerData) < FileHeaderSegment.FixedSize)
            {
                throw new InvalidDataException("Invalid Format");
            }
            this.majorVersion = BitConverter.ToInt32(headerData, FileHeaderSegment.IndexMajorVersion);
            this.minorVersion = BitConverter.ToInt32(headerData, FileHeaderSegment.IndexMinorVersion);
            Byte[] guid = new Byte[16];
            // The file GUID is at offset 32 and the primary GUID at offset 16, the same offsets
            // WriteToStream uses.
            Array.Copy(headerData, 32, guid, 0, 16);
            this.fileGuid = new Guid(guid);
            Array.Copy(headerData, 16, guid, 0, 16);
            this.primaryFileGuid = new Guid(guid);
            this.FilePart = BitConverter.ToInt32(headerData, FileHeaderSegment.IndexFilePart);
            this.subBlockDirectoryPosition = BitConverter.ToInt64(headerData, FileHeaderSegment.IndexDirectoryPosition);
            this.metadataPosition = BitConverter.ToInt64(headerData, FileHeaderSegment.IndexMetadataPosition);
            this.attachmentDirectoryPosition = BitConverter.ToInt64(headerData, FileHeaderSegment.IndexAttachmentDirectory);
            // Any nonzero value reads as pending, while WriteToStream writes -1.
            this.updatePending = BitConverter.ToInt32(headerData, FileHeaderSegment.IndexUpdatePending) != 0 ? true : false;
        }

        /// <summary>
        /// Writes the binary content of the file header section to a stream
        /// at the current stream position.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            this.FilePosition = 0;
            this.WriteHeader(stream);

            byte[] headerData = new byte[FileHeaderSegment.FixedSize];

            // The buffer starts zeroed, so any gaps between fields are written as zeros.
            BinaryWriter headerWriter = new BinaryWriter(new MemoryStream(headerData));
            headerWriter.Seek(0, SeekOrigin.Begin);
            headerWriter.Write(this.majorVersion);

            headerWriter.Seek(FileHeaderSegment.IndexMinorVersion, SeekOrigin.Begin);

            headerWriter.Write(this.minorVersion);
            headerWriter.Seek(16, SeekOrigin.Begin);

            headerWriter.Write(this.primaryFileGuid.ToByteArray());
            headerWriter.Seek(32, SeekOrigin.Begin);

            headerWriter.Write(this.fileGuid.ToByteArray());
            headerWriter.Seek(48, SeekOrigin.Begin);

            headerWriter.Write(this.FilePart);
            // Fields are written by explicit offset, not in order: metadata at 60 comes before the
            // directory position at 52, and the two eight-byte fields do not overlap.
            headerWriter.Seek(FileHeaderSegment.IndexMetadataPosition, SeekOrigin.Begin);

            headerWriter.Write(this.metadataPosition);
            headerWriter.Seek(52, SeekOrigin.Begin);

            headerWriter.Write(this.subBlockDirectoryPosition);
            headerWriter.Seek(68, SeekOrigin.Begin);

            headerWriter.Write(this.updatePending ? -1 : 0);
            headerWriter.Seek(72, SeekOrigin.Begin);

            headerWriter.Write(this.attachmentDirectoryPosition);

            stream.Write(headerData, 0, headerData.Length);
        }
    }
}
