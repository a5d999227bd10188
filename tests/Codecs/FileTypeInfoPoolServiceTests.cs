/*
 * Checks documents against the file type pool service in the injected container: which extensions
 * can be saved, which codec each extension maps to, and that a CZI written by the converter tests
 * opens with its pixels intact. Each test gets its own temporary folder and a fresh container in
 * the constructor. Dispose clears the provider and deletes the folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using Tests.Converter;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;

namespace Tests.Codecs
{
    /// <summary>
    /// Documents open and save through the file type pool's service, in the service container that the programs inject.
    /// </summary>
    public class FileTypeInfoPoolServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes to a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FileTypeInfoPoolServiceTests()
        {
            Directory.CreateDirectory(folder);
            OmeTiffImageCodecTests.SetTheServiceContainer();
        }

        public void Dispose()
        {
            ApplicationServiceProvider.ClearServiceProvider();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DocumentsCanSaveAsTheTypesRegisteredForSaving()
        {
            Assert.True(new ImageDocument().CanSaveAs("x.czi"));
            Assert.True(new TableDocument().CanSaveAs("x.csv"));
            Assert.False(new ImageDocument().CanSaveAs("x.unknown"));
        }

        [Fact]
        public void PlainImagesZviAndKappaRawHaveTheirCodecsAndOmeTiffKeepsItsOwn()
        {
            var pool = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
            foreach (var name in new[] { "a.tif", "a.png", "a.jpg" })
                Assert.Equal("StandardFileCodec", pool.GetInfo(name).CodecType.Name);
            Assert.Equal("ZviImageCodec", pool.GetInfo("a.zvi").CodecType.Name);
            Assert.Equal("KappaRawFileCodec", pool.GetInfo("a.raw").CodecType.Name);
            // The compound ".ome.tif" maps to the OME-TIFF codec, while a plain ".tif" maps to
            // StandardFileCodec.
            Assert.Equal("OmeTiffImageCodec", pool.GetInfo("a.ome.tif").CodecType.Name);
        }

        [Fact]
        public void OpenDocumentFromFileOpensACziAsAnImageDocumentWithItsPixels()
        {
            string path = ConverterConsoleTests.WriteCzi(folder, "sample.czi");

            using (var document = Assert.IsType<ImageDocument>(DocumentBase.OpenDocumentFromFile(path)))
            {
                Assert.Equal(PixelType.Gray16, document.PixelType);
                Assert.Equal(4, document.SubBlocks.Count);
                var subBlock = document.SubBlocks[0];
                // Gray16 takes 2 bytes per sample, so a row holds Stride / 2 shorts; this buffer
                // covers all rows of the block.
                var samples = new short[subBlock.Stride / 2 * subBlock.Bounds.SizeY];
                Marshal.Copy(subBlock.BeginImageDataAccess().GetPtr(), samples, 0, samples.Length);
                // The sample at x 5, y 3 lies at 3 rows of Stride / 2 shorts plus 5. The cast to
                // ushort reads the 16-bit value without sign.
                Assert.Equal(ConverterConsoleTests.Pixel(0, 0, 5, 3), (ushort)samples[3 * subBlock.Stride / 2 + 5]);
            }
        }
    }
}
