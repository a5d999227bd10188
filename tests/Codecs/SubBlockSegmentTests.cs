/*
 * Writes a 4x2 Gray8 sub block into a stream with a default segment, then rewrites its pixels and
 * metadata through the pointer overload of the same segment object. It reads the unit back with a
 * fresh segment and checks that the rewritten bytes, not the first write's zeros, come out of the
 * data section.
 */
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Codecs
{
    /// <summary>
    /// A CZI sub block rewritten in place (acquisition updates a block it appended) keeps its data
    /// section where a reader looks for it: after the header, the directory entry and the metadata.
    /// </summary>
    public class SubBlockSegmentTests
    {
        [Fact]
        public void PixelsRewrittenWithTheirMetadataAreReadBackFromTheDataSection()
        {
            var stream = new MemoryStream();
            // The unit starts after 32 zero bytes, so it sits at a nonzero offset; the read below
            // seeks back to exactly that offset.
            stream.Write(new byte[32], 0, 32);
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 4, 2));
            // Eight zero bytes fill the 4x2 Gray8 block at one byte per pixel, so the first write
            // stores zeros that the rewrite must replace.
            block.ReadPixelsFromStream(new MemoryStream(new byte[8]));
            var segment = new SubBlockSegment();
            segment.WriteSubBlockToStream(stream, block, ZisRawCompression.Uncompressed, false, 100);

            byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8 };
            string metadata = block.Metadata.GetUnformattedXmlString("METADATA");
            // Pinning keeps the array at a fixed address while the write reads it through a raw
            // pointer; the finally block frees the handle even when the write throws.
            GCHandle pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                segment.WriteSubBlockDataToStream(stream, block.Bounds, block.PixelBounds, PixelType.Gray8, ZisRawCompression.Uncompressed,
                    metadata, 0, pinned.AddrOfPinnedObject(), pixels.Length, 0, System.IntPtr.Zero, 0);
            }
            finally
            {
                pinned.Free();
            }

            // Reading starts at the unit's first byte, position 32, because the segment reads its
            // header before locating its data.
            stream.Position = 32;
            var read = new SubBlockSegment();
            read.ReadInfoFromStream(stream);
            var readBlock = new ImageSubBlock();
            readBlock.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 4, 2));
            read.ReadSubBlockPixelsFromStream(stream, readBlock);

            var readPixels = new byte[8];
            // The pointer from BeginImageDataAccess addresses the block's pixel buffer, so eight
            // bytes copied from it are the 4x2 Gray8 image.
            Marshal.Copy(readBlock.BeginImageDataAccess().GetPtr(), readPixels, 0, readPixels.Length);
            Assert.Equal(pixels, readPixels);
        }
    }
}
