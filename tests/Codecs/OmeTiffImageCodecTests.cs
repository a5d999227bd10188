using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Tests.Codecs
{
    /// <summary>
    /// OME-TIFF files open through the codec their file type registers, in the service container that the
    /// programs inject (it hands out the class factory with the TIFF wrappers and the URI resolver).
    /// </summary>
    public class OmeTiffImageCodecTests : IDisposable
    {
        private const int ImageWidth = 256, ImageLength = 257, BitsPerSample = 258, Photometric = 262,
            ImageDescription = 270, SamplesPerPixel = 277, RowsPerStrip = 278, PlanarConfig = 284;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public OmeTiffImageCodecTests()
        {
            Directory.CreateDirectory(folder);
            SetTheServiceContainer();
        }

        /// <summary>
        /// Sets the service container as the programs inject it, over the library's plug-ins; ClearServiceProvider
        /// undoes it.
        /// </summary>
        internal static void SetTheServiceContainer()
        {
            try
            {
                // As the ZEN service does before its container is used: the test host has no entry assembly to name it.
                ApplicationEnvironment.ProgramName = "ZEN";
            }
            catch (InvalidOperationException)
            {
                // named already
            }
            ApplicationServiceProvider.InjectApplicationServiceProvider(new ApplicationServiceContainer());
            ScanTheLibraryFolder();
        }

        /// <summary>
        /// The library's attribute scan runs once a process, over the program folder of the environment service of the
        /// time. Where an earlier test ran it under the fallback environment (its folders are all the user's data folder,
        /// which holds no library), it is run again over the library's folder, as in the programs.
        /// </summary>
        private static void ScanTheLibraryFolder()
        {
            if (AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(RegisterServiceAttribute)).Count == 0)
                ScanTheLibraryFolderAgain();
        }

        /// <summary>
        /// Makes the library's attribute scan run again, over the library's folder, at its next lookup.
        /// </summary>
        internal static void ScanTheLibraryFolderAgain()
        {
            var reflector = AssemblyAttributeReflector.Instance;
            Action<string, object> set = (name, value) => typeof(AssemblyAttributeReflector).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reflector, value);
            set("searchPath", Path.GetDirectoryName(typeof(ImageDocument).Assembly.Location));
            set("initializeDone", false);
            set("plugInsCache", null);
            ((IDictionary)typeof(AssemblyAttributeReflector).GetField("existingTypesCollections", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(reflector)).Clear();
        }

        public void Dispose()
        {
            ApplicationServiceProvider.ClearServiceProvider();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 3×2 image of one channel with the given samples per pixel, its OME-XML in the first directory as the
        /// project's writer puts it; the strips are the planes (separate) or the pixels (contiguous).
        /// </summary>
        private string Write(string name, int samples, int planar, params byte[][] strips)
        {
            string path = Path.Combine(folder, name);
            string xml = "<OME xmlns=\"http://www.openmicroscopy.org/Schemas/OME/2011-06\"><Image ID=\"Image:0\">" +
                "<Pixels ID=\"Pixels:0\" DimensionOrder=\"XYCZT\" Type=\"uint8\" SizeX=\"3\" SizeY=\"2\" SizeZ=\"1\" SizeC=\"" + samples +
                "\" SizeT=\"1\"><Channel ID=\"Channel:0:0\" SamplesPerPixel=\"" + samples + "\"/></Pixels></Image></OME>";
            var factory = ApplicationServiceProvider.Instance.GetService<IClassFactoryService>();
            ILibTiffWrite file = factory.CreateLibTiff().TIFFOpen(path, "w", true);
            file.SetField(ImageDescription, new object[] { Encoding.UTF8.GetBytes(xml) });
            file.SetField(ImageWidth, 3);
            file.SetField(ImageLength, 2);
            file.SetField(SamplesPerPixel, samples);
            file.SetField(BitsPerSample, 8);
            file.SetField(Photometric, samples == 1 ? 1 : 2);
            file.SetField(PlanarConfig, planar);
            file.SetField(RowsPerStrip, 2);
            for (int i = 0; i < strips.Length; i++)
                file.WriteEncodedStrip(i, strips[i], strips[i].Length);
            file.WriteDirectory();
            file.Close();
            return path;
        }

        private static byte[] Pixels(ImageDocument document)
        {
            Assert.Single(document.SubBlocks);
            var subBlock = document.SubBlocks[0];
            var bytes = new byte[subBlock.Stride * 2];
            Marshal.Copy(subBlock.BeginImageDataAccess().GetPtr(), bytes, 0, bytes.Length);
            return bytes;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AnRgbOmeTiffOpensThroughItsFileTypeWithBlueGreenRedPixels(int planar)
        {
            // red 10..15, green 20..25, blue 30..35 over the six pixels
            byte[] red = { 10, 11, 12, 13, 14, 15 }, green = { 20, 21, 22, 23, 24, 25 }, blue = { 30, 31, 32, 33, 34, 35 };
            var interleaved = new byte[18];
            for (int i = 0; i < 6; i++)
            {
                interleaved[3 * i] = red[i];
                interleaved[3 * i + 1] = green[i];
                interleaved[3 * i + 2] = blue[i];
            }
            string path = planar == 1 ? Write("rgb.ome.tiff", 3, 1, interleaved) : Write("rgb.ome.tif", 3, 2, red, green, blue);

            using (var document = new ImageDocument())
            {
                document.Open(path, new ImageOpeningOptions());

                Assert.Equal(PixelType.Bgr24, document.PixelType);
                byte[] pixels = Pixels(document);
                int stride = document.SubBlocks[0].Stride;
                for (int i = 0; i < 6; i++)
                {
                    int at = (i / 3) * stride + 3 * (i % 3);
                    Assert.Equal(new[] { blue[i], green[i], red[i] }, new[] { pixels[at], pixels[at + 1], pixels[at + 2] });
                }
            }
        }

        [Fact]
        public void EachPlaneOfAnRgbZStackIsReadFromItsOwnDirectory()
        {
            // two Z planes of one RGB channel, one directory each: SizeC counts the 3 samples
            string path = Path.Combine(folder, "stack.ome.tif");
            string xml = "<OME xmlns=\"http://www.openmicroscopy.org/Schemas/OME/2011-06\"><Image ID=\"Image:0\">" +
                "<Pixels ID=\"Pixels:0\" DimensionOrder=\"XYCZT\" Type=\"uint8\" SizeX=\"3\" SizeY=\"2\" SizeZ=\"2\" SizeC=\"3\" SizeT=\"1\">" +
                "<Channel ID=\"Channel:0:0\" SamplesPerPixel=\"3\"/></Pixels></Image></OME>";
            var factory = ApplicationServiceProvider.Instance.GetService<IClassFactoryService>();
            ILibTiffWrite file = factory.CreateLibTiff().TIFFOpen(path, "w", true);
            for (byte z = 0; z < 2; z++)
            {
                if (z == 0)
                    file.SetField(ImageDescription, new object[] { Encoding.UTF8.GetBytes(xml) });
                file.SetField(ImageWidth, 3);
                file.SetField(ImageLength, 2);
                file.SetField(SamplesPerPixel, 3);
                file.SetField(BitsPerSample, 8);
                file.SetField(Photometric, 2);
                file.SetField(PlanarConfig, 1);
                file.SetField(RowsPerStrip, 2);
                var strip = new byte[18];
                for (int i = 0; i < strip.Length; i++)
                    strip[i] = (byte)(100 * z + i);
                file.WriteEncodedStrip(0, strip, strip.Length);
                file.WriteDirectory();
            }
            file.Close();

            using (var document = new ImageDocument())
            {
                document.Open(path, new ImageOpeningOptions());

                Assert.Equal(2, document.SubBlocks.Count);
                foreach (ImageSubBlock subBlock in document.SubBlocks)
                {
                    // the first pixel's blue is the strip's third byte: 2 in plane 0, 102 in plane 1
                    byte blue = Marshal.ReadByte(subBlock.BeginImageDataAccess().GetPtr());
                    Assert.Equal(100 * subBlock.Bounds.StartZ + 2, blue);
                }
            }
        }

        [Fact]
        public void DocumentOpenResolvesThePathThroughTheContainersUriResolver()
        {
            string path = Write("gray.ome.tif", 1, 1, new byte[] { 1, 2, 3, 4, 5, 6 });

            using (var document = new ImageDocument())
            {
                document.Open(path);

                Assert.Equal(PixelType.Gray8, document.PixelType);
                byte[] pixels = Pixels(document);
                int stride = document.SubBlocks[0].Stride;
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, new[] { pixels[0], pixels[1], pixels[2], pixels[stride], pixels[stride + 1], pixels[stride + 2] });
            }
        }

        [Fact]
        public void PixelsWrittenIntoADecodedBlockOutliveMakeSpace()
        {
            string path = Write("gray.ome.tif", 1, 1, new byte[] { 1, 2, 3, 4, 5, 6 });

            using (var document = new ImageDocument())
            {
                document.Open(path);
                var subBlock = document.SubBlocks[0];
                long size = subBlock.BeginImageDataAccess().Length;
                subBlock.ReadPixelsFromStream(new MemoryStream(Enumerable.Repeat((byte)9, (int)size).ToArray()), size);
                subBlock.MakeSpace();

                Assert.Equal(9, Marshal.ReadByte(subBlock.BeginImageDataAccess().GetPtr()));
            }
        }

        [Fact]
        public void AnLsmFileThatCantBeReadFailsInItsCodec()
        {
            string path = Path.Combine(folder, "unreadable.lsm");
            File.WriteAllText(path, "no image");

            using (var document = new ImageDocument())
            {
                var failure = Assert.Throws<ApplicationException>(() => document.Open(path));
                Assert.Equal("LSMImporter cannot be created.", failure.Message);
            }
        }
    }
}
