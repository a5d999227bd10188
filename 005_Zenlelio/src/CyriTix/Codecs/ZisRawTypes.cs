using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Flags for creating a ZISRAW file set.
    /// </summary>
    [Flags]
    public enum ZisRawFileCreationFlags
    {
        /// <summary>
        /// Bit values are passed on to the file set; Truncate, ReadOnly and
        /// CrossProcessSynchronized use the same bits as ZisRawTypes.CreationFlags.
        /// </summary>
        None = 0,
        Truncate = 1 << 0,
        ReadOnly = 1 << 1,
        CrossProcessSynchronized = 1 << 2,
        UseFileMapping = 1 << 3,
        UseMasterFileOnly = 1 << 4,
        UseWriteThroughFileMode = 1 << 5,
        /// <summary>
        /// The bits from 5 to 7 have no counterpart in ZisRawTypes.CreationFlags.
        /// </summary>
        MemoryMapSubBlockDataAfterAppend = 1 << 6,
        IsReopenMode = 1 << 7,
        /// <summary>
        /// Layout choices of a file that the acquisition writes (StorageHelper): attachments allowed, an index
        /// of stream offsets and sizes, a stream of logical positions, or a layout for sequential reading.
        /// </summary>
        AllowAttachmentStream = 1 << 8,
        IndexStreamOffsetSizes = 1 << 9,
        UseLogicalPositionStream = 1 << 10,
        OptimizeForSequentialAccess = 1 << 11
    }

    public static class ZisRawTypes
    {
        [Flags]
        public enum CreationFlags
        {
            /// <summary>
            /// Bit 3 is named UseSharedMemory here and UseFileMapping in ZisRawFileCreationFlags.
            /// </summary>
            None = 0,
            Truncate = 1 << 0,
            ReadOnly = 1 << 1,
            CrossProcessSynchronized = 1 << 2, // use ZisRawIpc mechanism to synchronize file access between multiple process. Use special care when flushing
            UseSharedMemory = 1 << 3, // use memory mapping when creating files
            UseMasterFileOnly = 1 << 4, // multi-file/file-set scenario: external apps only see the master file (i.e. all subblock directories are unloaded, also not used for UI)
        }

        public enum CZiPixelType
        {
            // see TCZiPixelType<> in CZiPixelType.h and CSubBlockInfo in CSubBlockDirectory.h
            Gray8 = 0,
            /// <summary>
            /// Values match PixelType member for member, including the gap between 4 and 8, so a
            /// cast between the two keeps its meaning.
            /// </summary>
            Gray16 = 1,
            Gray32Float = 2,
            Bgr24 = 3,
            Bgr48 = 4,
            Bgr96Float = 8,
            Bgra32 = 9,
            Gray64ComplexFloat = 10,
            Bgr192ComplexFloat = 11
        }

        #region Interop Marshaling Structures

        /// <summary>
        /// Structure for retrieving subblock info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct SubBlockInfo
        {
            // see CSubBlockInfo in CSubBlockDirectory.h

            public long AllocatedSize;
            /// <summary>
            /// With Pack = 2 the fields follow each other without the usual alignment padding, so
            /// this layout must match the native struct byte for byte.
            /// </summary>
            public int MetadataSize;
            public long DataSize;
            public int AttachmentSize;
            public int DimensionCount;
            /// <summary>
            /// Points to DimensionCount DimensionEntry records held in native memory.
            /// </summary>
            public IntPtr DimensionEntries;
            public int PixelType;
            public int FilePart;
            /// <summary>
            /// Raw integer that holds a ZisRawCompression value.
            /// </summary>
            public int Compression;
            public IntPtr FileHandle;
            public long FilePosition;
            public int ModificationCount;

            /// <summary>
            /// Reserved bytes keep the struct the same size as its native counterpart.
            /// </summary>
            public unsafe fixed byte spare[116];
        }

        /// <summary>
        /// Structure for retrieving dimension entries
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct DimensionEntry
        {
            // see DimensionEntryDv4 in CSubBlockDirectory.h

            public unsafe fixed byte Dimension[4];
            /// <summary>
            /// Dimension holds a 4-byte tag; Start and Size give the index range in this dimension.
            /// </summary>
            public int Start;
            public int Size;
            public float StartCoordinate;
            public int StoredSize;
        }

        /// <summary>
        /// Structure for retrieving directory info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct SubBlockDirectoryInfo
        {
            // see CSubBlockInfo in CSubBlockDirectory.h

            public int EntryCount;

            /// <summary>
            /// The SubBlockHandles array holds EntryCount native handles.
            /// </summary>
            [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Not necessary with 91e387b USNCON2017")]
            #pragma warning disable 0649
            public unsafe IntPtr* SubBlockHandles;
            #pragma warning restore 0649
        }

        [Flags]
        public enum GetInfoFlags
        {
            None = 0,
            /// <summary>
            /// Set GetSizes to have the size fields filled in.
            /// </summary>
            GetSizes = 1 << 0
        }

        /// <summary>
        /// Structure for retrieving metadata info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct MetadataInfo
        {
            // see CZiFileSegmentInfo in CZiFileSegmentHeaders.h

            public long AllocatedSize;
            /// <summary>
            /// XmlSize and AttachmentsSize are byte counts inside the AllocatedSize of the segment.
            /// </summary>
            public int XmlSize;
            public int AttachmentsSize;
        }

        /// <summary>
        /// Structure for retrieving attachment info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct AttachmentInfo
        {
            // See CAttachmentInfo in CAttachmentDirectory.h

            public long AllocatedSize;
            /// <summary>
            /// DataSize is the used length; AllocatedSize can be larger.
            /// </summary>
            public long DataSize;
            public int FilePart;
            public Guid ContentGuid;

            /// <summary>
            /// The fixed byte buffers hold the file type and name at a size the native layout
            /// defines; longer text cannot fit.
            /// </summary>
            public unsafe fixed byte ContentFileType[8];

            public unsafe fixed byte Name[80];

            public IntPtr fileHandle;

            public unsafe fixed byte spare[128];
        }

        /// <summary>
        /// Structure for retrieving directory info
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct AttachmentDirectoryInfo
        {
            // see CAttachmentDirectoryInfoDv4 in CAttachmentDirectory.h

            public int EntryCount;

            /// <summary>
            /// The AttachmentHandles array holds EntryCount native handles.
            /// </summary>
            [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Not necessary with 91e387b USNCON2017")]
            #pragma warning disable 0649
            public unsafe IntPtr* AttachmentHandles;
            #pragma warning restore 0649
        }

        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "Has zero Value")]
        public enum ZisRawError
        {
            // May be not in sync with native enum ZisRawError
            None = 0,                   // No Error
            /// <summary>
            /// Comments on each member give the meaning of the native code.
            /// </summary>
            BadHeader = 1,              // No valid header
            DiskFull = 2,               // No free disk space left to save subblock and/or metadata
            UnexpectedEof = 3,          // File is broken / is not a zenlelio image format / is not finalized
            FileIsReadOnly = 4,         // Cannot write to file because file is read only
            FileNotFound = 5,           // Cannot find such a file
            /// <summary>
            /// SystemError and UnspecificError share the value 100, so a value of 100 cannot tell
            /// the two apart and its name lookup may return either one.
            /// </summary>
            SystemError = 100,
            UnspecificError = 100       // All other errors
        }

        #endregion Interop Marshaling Structures
    }
}
