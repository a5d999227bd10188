/*
 * Converts the list of subblock segments to and from a binary directory block: a 128-byte fixed
 * part whose first four bytes hold the entry count, followed by variable-size entries packed back
 * to back. Entries come from Initialize, which builds them from image subblocks, or from
 * ReadFromStream, which parses the block after the segment header. WriteToStream writes the whole
 * block and records how many entries and bytes are now on the stream. IncrementalWriteToStream
 * reads that record to append only later entries; before any write it starts from zero, so its
 * first call covers every entry.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace CyriTix.Codecs
{
    /// <summary>
    /// A Collection for subblocks.
    /// </summary>
    public class SubBlockDirectorySegment : ZisRawSegment
    {
        /// <summary>
        /// The count is the only value written into the fixed part; its other 124 bytes stay zero
        /// on write and are skipped on read.
        /// </summary>
        private const int FixedPartSize = 128;
        private const int IndexEntryCount = 0;
        private const int IndexDirectoryEntry = 128;

        /// <summary>
        /// Stays null until Entries, Initialize or ReadFromStream sets it; the write methods read
        /// the field directly, so a null field writes an empty directory.
        /// </summary>
        private SubBlockSegmentCollection entries;
        /// <summary>
        /// Index of the first entry not yet written, and the byte size of the entries already
        /// written (fixed part excluded); three 64-byte entries written in full leave 3 and 192
        /// here.
        /// </summary>
        private int nextSubBlockIndexToWrite = 0;
        private int lastUsedSizeForEntries = 0;

        /// <summary>
        /// Initializes a new instance of the SubBlockDirectorySegment class.
        /// </summary>
        public SubBlockDirectorySegment() :
            base(SegmentType.SubBlockDirectory)
        {
        }

        /// <summary>
        /// Gets the collection of subblocks.
        /// </summary>
        public SubBlockSegmentCollection Entries
        {
            get
            {
                if (entries == null)
                {
                    entries = new SubBlockSegmentCollection();
                }

                return entries;
            }
        }

        /// <summary>
        /// Initializes the subblocks.
        /// </summary>
        /// <param name="subBlocks">Subblocks to be written.</param>
        public void Initialize(ImageSubBlockCollection subBlocks)
        {
            int count = subBlocks.Count;
            SubBlockSegmentCollection collection = new SubBlockSegmentCollection();
            for (int i = 0; i < count; ++i)
            {
                ImageSubBlock item = subBlocks[i];
                SubBlockSegment segment = new SubBlockSegment();
                segment.Initialize(item);
                collection.AddNew(segment);
            }

            entries = collection;
        }

        /// <summary>
        /// Reads the binary content of the sub block directory section from a stream
        /// at the current stream position.
        /// </summary>
        public void ReadFromStream(Stream stream)
        {
            // The block is read from wherever ReadHeader leaves the stream; a UsedSize of zero
            // returns early and keeps the current entries.
            this.ReadHeader(stream);
            if (this.UsedSize == 0)
            {
                return;
            }

            // Rejects a negative size, one too large for an array, or one longer than what is left
            // of a seekable stream before allocating the buffer.
            if (this.UsedSize < 0 || this.UsedSize > int.MaxValue ||
                (stream.CanSeek && this.UsedSize > stream.Length - stream.Position))
            {
                throw new InvalidDataException("Invalid Format");
            }

            byte[] data = new byte[this.UsedSize];
            ReadFully(stream, data);

            if (data.Length < sizeof(int))
            {
                throw new InvalidDataException("Invalid Format");
            }

            int entryCount = BitConverter.ToInt32(data, 0);

            SubBlockSegmentCollection collection = new SubBlockSegmentCollection();

            // Parsing starts after the fixed part; a UsedSize from 4 to 128 stops the loop at
            // once, so the directory reads as empty.
            int index = 128;
            for (int i = 0; i < entryCount; ++i)
            {
                if (index < 0 || index >= data.Length)
                {
                    break;
                }

                SubBlockSegment sbSeg = new SubBlockSegment();
                // Create decodes one entry at this offset; null means it could not, and parsing
                // ends with the entries found so far.
                sbSeg.DirectoryEntry = SubBlockDirectoryEntryBase.Create(data, index);

                if (sbSeg.DirectoryEntry == null)
                {
                    break;
                }

                // Entries differ in size, so each one's own binary size gives the next offset:
                // entries of 40 and 56 bytes sit at 128 and 168, and the next one at 224.
                index += sbSeg.DirectoryEntry.GetBinarySize();

                //// Redundant information (in the ZenlelioImageDataCodec)
                sbSeg.FilePosition = sbSeg.DirectoryEntry.FilePosition;
                sbSeg.FilePart = sbSeg.DirectoryEntry.FilePart;

                collection.AddNew(sbSeg);
            }

            // Assigned only after the whole block is parsed, so an exception above leaves the
            // previous entries in place.
            entries = collection;
        }

        /// <summary>
        /// Writes the binary content of the sub block directory section to a stream
        /// at the current stream position.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            // Block size is the fixed part plus each entry's binary size, e.g. 128 + 3 × 64 = 320.
            long usedSize = SubBlockDirectorySegment.FixedPartSize;
            int numberOfEntries = 0;
            if (this.entries != null)
            {
                numberOfEntries = this.entries.Count;
                foreach (SubBlockSegment entry in this.entries)
                {
                    SubBlockSegment sbSeg = entry;
                    usedSize += sbSeg.DirectoryEntry.GetBinarySize();
                }
            }

            byte[] dirData = new byte[usedSize];

            BinaryWriter memoryWriter = new BinaryWriter(new MemoryStream(dirData));
            memoryWriter.Seek(0, SeekOrigin.Begin);

            memoryWriter.Write(numberOfEntries);
            memoryWriter.Seek(SubBlockDirectorySegment.FixedPartSize, SeekOrigin.Begin);

            if (this.entries != null && this.entries.Count > 0)
            {
                foreach (SubBlockSegment seg in this.entries)
                {
                    SubBlockSegment sbSeg = seg;
                    byte[] entryData = sbSeg.DirectoryEntry.ToByteArray();
                    memoryWriter.Write(entryData);
                }

                // Records the progress for IncrementalWriteToStream, e.g. index 3 and 320 − 128 =
                // 192 bytes; with no entries both fields keep their earlier values.
                this.nextSubBlockIndexToWrite = this.entries.Count;
                this.lastUsedSizeForEntries = (int)usedSize - SubBlockDirectorySegment.FixedPartSize;
            }

            // Space is reserved before anything is written, and the start position is read after
            // this call, so the counted bytes run from the header through the alignment step.
            EnsureStreamStorage(stream, usedSize);
            long currentPosition = stream.Position;

            this.WriteHeader(stream);
            stream.Write(dirData, 0, (int)usedSize);

            this.EnsureStreamAlignment(stream);

            if (ZisRawHelpers.BytesWrittenCounter != null)
            {
                ZisRawHelpers.BytesWrittenCounter.IncrementBy(stream.Position - currentPosition);
            }
        }

        /// <summary>
        /// Writes sub block directory section in data acquisition, if some subblocks need be updated.
        /// Increment writes the binary content of the sub block directory section to a stream
        /// at the current stream position.
        /// </summary>
        public void IncrementalWriteToStream(Stream stream)
        {
            int nextSubBlockIndexToWrite = this.nextSubBlockIndexToWrite;
            int currentLastUsedSize = this.lastUsedSizeForEntries;

            int usedSizeToAdd = 0;
            int numberOfTotalEntries = 0;

            if (this.entries != null)
            {
                numberOfTotalEntries = this.entries.Count;

                // Only entries added since the last write are sized: with three on the stream and
                // two new 64-byte ones, usedSizeToAdd is 128 and the grown block is 128 + 192 +
                // 128 = 448.
                for (int n = nextSubBlockIndexToWrite; n < numberOfTotalEntries; ++n)
                {
                    SubBlockSegment seg = this.entries[n];
                    usedSizeToAdd += seg.DirectoryEntry.GetBinarySize();
                }
            }

            var currentPosition = FilePosition;

            int usedSize = SubBlockDirectorySegment.FixedPartSize + currentLastUsedSize + usedSizeToAdd;

            EnsureStreamStorage(stream, usedSize);

            // If reserving the larger size moved the segment, nothing already written can be
            // reused at the new place, so the whole directory is written with WriteToStream.
            if (FilePosition != currentPosition)
            {
                WriteToStream(stream);
                return;
            }

            byte[] segmentInfoData = new byte[SubBlockDirectorySegment.FixedPartSize];

            BinaryWriter memoryWriter = new BinaryWriter(new MemoryStream(segmentInfoData));

            memoryWriter.Seek(0, SeekOrigin.Begin);
            memoryWriter.Write(numberOfTotalEntries);

            // Holds only the new entries; with none added it is empty and just the header and
            // count are rewritten.
            byte[] data = new byte[usedSizeToAdd];

            memoryWriter = new BinaryWriter(new MemoryStream(data));

            if (this.entries != null && this.entries.Count > 0)
            {
                for (int n = nextSubBlockIndexToWrite; n < numberOfTotalEntries; ++n)
                {
                    SubBlockSegment seg = this.entries[n];
                    byte[] entryData = seg.DirectoryEntry.ToByteArray();
                    memoryWriter.Write(entryData);
                }
            }

            long startPosition = stream.Position;

            this.WriteHeader(stream);

            stream.Write(segmentInfoData, 0, SubBlockDirectorySegment.FixedPartSize);
            // Steps over the entries already on the stream, leaving them as they are, so the new
            // ones land right after them.
            stream.Seek(currentLastUsedSize, SeekOrigin.Current);

            stream.Write(data, 0, usedSizeToAdd);

            EnsureStreamAlignment(stream);

            // With the example above, the byte total goes from 192 to 320 and the next index from
            // 3 to 5.
            lastUsedSizeForEntries += usedSizeToAdd;
            this.nextSubBlockIndexToWrite = numberOfTotalEntries;

            if (ZisRawHelpers.BytesWrittenCounter != null)
            {
                // Measured by stream position, so the count spans the header, fixed part, the
                // existing entries stepped over, the new entries and the alignment bytes.
                ZisRawHelpers.BytesWrittenCounter.IncrementBy(stream.Position - startPosition);
            }
        }

        /// <summary>
        /// Provides a mechanism for a collection to be organized as a dictionary indexed both by the key of a stored element and by the original collection position (integer index).
        /// </summary>
        public class SubBlockSegmentCollection : KeyedCollection<SubBlockSegment, SubBlockSegment>
        {
            internal void AddNew(SubBlockSegment segment)
            {
                this.Add(segment);
            }

            internal void AddIfNecessary(SubBlockSegment segment)
            {
                if (!this.Contains(segment))
                {
                    this.Add(segment);
                }
            }

            /// <summary>
            /// Each segment is its own key, so Add, Contains and AddIfNecessary compare segments
            /// with the segment type's default equality, and Add throws ArgumentException for a key
            /// already stored.
            /// </summary>
            protected override SubBlockSegment GetKeyForItem(SubBlockSegment item)
            {
                return item;
            }
        }
    }
}
