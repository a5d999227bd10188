/*
 * Writes a unit header to a stream and reads it back, checking that a known tag yields its segment
 * type and sizes. It also checks that an unrecognised tag yields Unknown. Probe subclasses the
 * segment only to reach the protected EnsureStreamStorage.
 */
using System.IO;
using CyriTix.Codecs;
using Xunit;

namespace Tests.Codecs
{
    /// <summary>
    /// Every CZI reader starts by telling the file's units apart from their 32-byte headers.
    /// </summary>
    public class ZisRawSegmentTests
    {
        private sealed class Probe : ZisRawSegment
        {
            public Probe(SegmentType type) : base(type) { }
            /// <summary>
            /// Exposes the protected EnsureStreamStorage so the test can reserve storage before
            /// writing the header.
            /// </summary>
            public void Reserve(Stream stream, long used) { EnsureStreamStorage(stream, used); }
        }

        [Fact]
        public void HeaderWrittenForASubBlockIsReadBackAsASubBlockWithItsSizes()
        {
            var stream = new MemoryStream();
            var written = new Probe(SegmentType.SubBlock) { MinAllocationSize = 64 };
            // A minimum allocation of 64 and 100 used bytes are expected to read back as 128
            // allocated and 100 used.
            written.Reserve(stream, 100);
            written.WriteHeader(stream);

            stream.Position = 0;
            var read = new ZisRawSegment();
            read.ReadHeader(stream);

            Assert.Equal(SegmentType.SubBlock, read.SegmentType);
            Assert.Equal(128, read.AllocatedSize);
            Assert.Equal(100, read.UsedSize);
        }

        [Fact]
        public void UnknownTagGivesAnUnknownUnitWhoseUsedSizeFallsBackToTheReservedSize()
        {
            var header = new byte[ZisRawSegment.HeaderSize];
            // The first tag byte is 'X', which no segment type matches.
            header[0] = (byte)'X';
            // Byte 16 gets 64; the rest of the header stays zero, and the asserts expect the used
            // size to come back as that 64.
            header[16] = 64;
            var read = new ZisRawSegment();
            read.ReadHeader(new MemoryStream(header));

            Assert.Equal(SegmentType.Unknown, read.SegmentType);
            Assert.Equal(64, read.UsedSize);
        }
    }
}
