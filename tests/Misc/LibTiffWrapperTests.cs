/*
 * Round-trips small 8-bit images through the native TIFF wrappers. The helpers write tags and
 * strips through ILibTiffWrite, then read the whole image into a pinned byte buffer through
 * ILibTiffRead. Each test instance gets its own temporary folder, created in the constructor and
 * deleted with its files in Dispose, so tests never see each other's files. The wrapper factory is
 * reached by reflection on the interface's assembly.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Interfaces;

namespace Tests.Misc
{
    /// <summary>
    /// The native TIFF wrappers (015) write and read real TIFF files.
    /// </summary>
    public class LibTiffWrapperTests : IDisposable
    {
        /// <summary>
        /// Standard TIFF tag numbers for the fields the tests set and read.
        /// </summary>
        private const int ImageWidth = 256, ImageLength = 257, BitsPerSample = 258, Photometric = 262,
            SamplesPerPixel = 277, RowsPerStrip = 278, PlanarConfig = 284;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LibTiffWrapperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The factory that Zenlelio.Native.ClassFactory.CreateLibTIFF hands out.
        private static IOpenLibTiff OpenLibTiff()
        {
            Type type = typeof(IOpenLibTiff).Assembly.GetType("COpenLibTiff", true);
            return (IOpenLibTiff)type.GetMethod("GetLibTiffOpen").Invoke(null, null);
        }

        /// <summary>
        /// Writes one directory with 8 bits per sample and the whole image height in each strip.
        /// Photometric is 1 for one sample and 2 otherwise, and each strip write must report its
        /// full length. The file is closed here, so the handle is used only once.
        /// </summary>
        private static void Write(ILibTiffWrite file, int width, int height, int samples, int planar, params byte[][] strips)
        {
            file.SetField(ImageWidth, width);
            file.SetField(ImageLength, height);
            file.SetField(BitsPerSample, 8);
            file.SetField(SamplesPerPixel, samples);
            file.SetField(Photometric, samples == 1 ? 1 : 2);
            file.SetField(PlanarConfig, planar);
            file.SetField(RowsPerStrip, height);
            for (int i = 0; i < strips.Length; i++)
                Assert.Equal(strips[i].Length, file.WriteEncodedStrip(i, strips[i], strips[i].Length));
            file.WriteDirectory();
            file.Close();
        }

        private static byte[] Read(ILibTiffRead file, PixelType pixelType, int width, int height, int stride)
        {
            // The buffer holds stride times height bytes and stays pinned only while ReadImage
            // fills it; the file is closed even if reading throws.
            byte[] pixels = new byte[stride * height];
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                file.ReadImage(new LibTiffReadImageInfo { PtrBuffer = pin.AddrOfPinnedObject(), SizeBuffer = pixels.Length, Width = width, Height = height, LineStride = stride, PixelType = pixelType });
            }
            finally
            {
                pin.Free();
                file.Close();
            }
            return pixels;
        }

        [Fact]
        public void AGrayImageWrittenThroughTheWrapperIsReadBackWithItsSizeAndPixels()
        {
            string name = Path.Combine(folder, "gray.tif");
            byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // A 4 by 2 gray image with one sample and contiguous planes, written as a single strip
            // of 8 bytes.
            Write(OpenLibTiff().TIFFOpen(name, "w", true), 4, 2, 1, 1, pixels);

            ILibTiffRead read = OpenLibTiff().TiffOpenRead(name);
            Assert.Equal(PixelType.Gray8, read.GetPixelType());
            Assert.Equal(4, read.GetFieldAsInt(ImageWidth));
            // A tag the writer never set reads back as null.
            Assert.Null(read.GetFieldAsInt(305));
            Assert.Equal(pixels, Read(read, PixelType.Gray8, 4, 2, 4));
        }

        [Fact]
        public void SeparateColourPlanesAreReadAsInterleavedBgr()
        {
            string name = Path.Combine(folder, "planar.tif");
            // Planar configuration 2 stores one strip for each sample: 10,11 then 20,21 then
            // 30,31.
            Write(OpenLibTiff().TIFFOpen(name, "w", true), 2, 1, 3, 2, new byte[] { 10, 11 }, new byte[] { 20, 21 }, new byte[] { 30, 31 });

            ILibTiffRead read = OpenLibTiff().TiffOpenRead(name);
            Assert.Equal(PixelType.Bgr24, read.GetPixelType());
            // Reading as Bgr24 interleaves the planes for each pixel with the third plane first:
            // pixel 0 becomes 30, 20, 10 and pixel 1 becomes 31, 21, 11.
            Assert.Equal(new byte[] { 30, 20, 10, 31, 21, 11 }, Read(read, PixelType.Bgr24, 2, 1, 6));
        }

        [Fact]
        public void AnExistingFileIsNotOpenedForWritingUnlessItMayBeOverwritten()
        {
            string name = Path.Combine(folder, "existing.tif");
            File.WriteAllText(name, "keep");

            // With overwrite false, an existing file gives null and its text stays unchanged; a
            // missing file opened for reading also gives null.
            Assert.Null(OpenLibTiff().TIFFOpen(name, "w", false));
            Assert.Equal("keep", File.ReadAllText(name));
            Assert.Null(OpenLibTiff().TiffOpenRead(Path.Combine(folder, "missing.tif")));
        }
    }
}
