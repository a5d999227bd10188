/*
 * Writes one 4x3 gray block through the file sink into a temporary CZI file, reads the file back,
 * and checks that the stored block sits at the channel the mapping delegate gives while the block
 * passed in keeps channel 0. The sink runs PrepareStart and Start before the block is added, and
 * PrepareStop and Stop before the file set is closed and opened again for reading.
 */
using System;
using System.IO;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using Zenlelio.Micro.Acquisition.Processing;

namespace Tests.Acquisition
{
    /// <summary>
    /// The file sink of the acquisition's processing graph writes each acquired block into the
    /// experiment's CZI file set, at the channel index the storage maps it to.
    /// </summary>
    public class CziFileSinkFilterTests
    {
        [Fact]
        public void AnAcquiredBlockIsWrittenIntoTheFileAtItsMappedChannel()
        {
            // A unique name per run; the finally block deletes the file.
            string path = Path.Combine(Path.GetTempPath(), "sink-" + Guid.NewGuid().ToString("N") + ".czi");
            try
            {
                var file = new ZisRawFileSet();
                file.Create(path, 1024 * 125, 1000 * 10, 1000 * 100, ZisRawFileCreationFlags.OptimizeForSequentialAccess | ZisRawFileCreationFlags.AllowAttachmentStream);

                var sink = new CziFileSinkFilter("FileSink") { IsActive = true };
                sink.SetFileAndDocument(file, null, null);
                // Maps channel 0 to 2, so the stored block is expected at StartC 2.
                sink.MapChannelIndexDelegate = channel => channel + 2;
                sink.PrepareStart();
                sink.Start();

                var block = new ImageSubBlock();
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 4, 3) { StartC = 0, SizeC = 1 });
                // 4 x 3 Gray8 pixels take 12 bytes, here all zero.
                block.ReadPixelsFromStream(new MemoryStream(new byte[12]));
                sink.AddProcessingItem(new ProcessingItem { DataBlock = block });

                sink.PrepareStop();
                sink.Stop(false);
                file.Close();

                var read = new ZisRawFileSet();
                read.Open(path);
                // The file must hold exactly one sub block.
                object handle = Assert.Single(read.GetSubBlockHandles());
                var readBlock = new ImageSubBlock();
                read.InitializeSubBlock(handle, readBlock);
                read.Close();

                Assert.Equal(2, readBlock.Bounds.StartC);
                Assert.Equal(4, readBlock.Bounds.SizeX);
                // The mapping changes only what is written: the source block still starts at
                // channel 0.
                Assert.Equal(0, block.Bounds.StartC);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
