/*
 * The exporter singleton is reached through reflection, and heights are handed to it in unmanaged
 * memory wrapped as a SafeBuffer. Each written X3P file is a zip archive, which the tests open
 * with ZipFile and parse with XDocument. In the binary case the heights go to bindata/data.bin,
 * main.xml carries their MD5, and md5checksum.hex starts with the MD5 of main.xml. In the listed
 * case each point becomes a Datum element in main.xml and no binary entry exists.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Linq;
using Xunit;
using Zenlelio.Micro.Interfaces;

namespace Tests.Native
{
    /// <summary>
    /// The OpenGPS exporter wrapper (029) writes surfaces as ISO 5436-2 (X3P) files.
    /// </summary>
    public class OpenGpsExporterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public OpenGpsExporterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The exporter that Zenlelio.Native.ClassFactory.CreateOpenGpsExporter hands out.
        private static IOpenGpsExporter Exporter()
        {
            Type type = typeof(IOpenGpsExporter).Assembly.GetType("COpenGpsExporter", true);
            return (IOpenGpsExporter)type.GetMethod("GetInstance").Invoke(null, null);
        }

        /// <summary>
        /// Copies the bytes into memory from AllocHGlobal; Initialize records the byte length so
        /// that reads through the buffer are bounds-checked against it.
        /// </summary>
        private sealed class Heights : SafeBuffer
        {
            public Heights(byte[] bytes) : base(true)
            {
                SetHandle(Marshal.AllocHGlobal(bytes.Length));
                Marshal.Copy(bytes, 0, handle, bytes.Length);
                Initialize((ulong)bytes.Length);
            }

            protected override bool ReleaseHandle()
            {
                // Runs when the buffer is disposed at the end of each using block, after Write has
                // returned.
                Marshal.FreeHGlobal(handle);
                return true;
            }
        }

        /// <summary>
        /// Four bytes a float, in the machine's byte order, so six values give 24 bytes.
        /// </summary>
        private static byte[] Floats(params float[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// Used only for entries the test expects to exist; GetEntry gives null for a missing one.
        /// </summary>
        private static byte[] Entry(ZipArchive zip, string name)
        {
            using (Stream stream = zip.GetEntry(name).Open())
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// Lower-case hex without dashes, 32 characters, the form compared against the file's
        /// checksums.
        /// </summary>
        private static string Md5(byte[] content)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty).ToLowerInvariant();
        }

        [Fact]
        public void ASurfaceIsWrittenWithItsSizeIncrementsAndBinaryHeights()
        {
            string name = Path.Combine(folder, "surface.x3p");
            byte[] heights = Floats(1.5f, 2.5f, 3.5f, 4f, 5f, 6f);
            using (Heights buffer = new Heights(heights))
            {
                // Stride 12 is three floats of four bytes, so the two rows are contiguous and fill
                // all 24 bytes.
                OpenGpsExportInfo info = new OpenGpsExportInfo { Width = 3, Height = 2, Stride = 12, XIncrement = 2e-7, YIncrement = 3e-7, ZIncrement = 1, DataBuffer = buffer };
                info.RecordType2.Creator = "tester";
                Exporter().Write(name, info, new OpenGpsExportOptions { UseBinary = true });
            }

            using (ZipArchive zip = ZipFile.OpenRead(name))
            {
                byte[] mainXml = Entry(zip, "main.xml");
                XDocument main = XDocument.Load(new MemoryStream(mainXml));
                Assert.Equal("3", main.Descendants("SizeX").Single().Value);
                Assert.Equal("2", main.Descendants("SizeY").Single().Value);
                Assert.Equal(2e-7, double.Parse(main.Descendants("CX").Single().Element("Increment").Value, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("F", main.Descendants("CZ").Single().Element("DataType").Value);
                Assert.Equal("tester", main.Descendants("Creator").Single().Value);
                Assert.Equal(heights, Entry(zip, "bindata/data.bin"));
                Assert.Equal(Md5(heights), main.Descendants("MD5ChecksumPointData").Single().Value);
                // StartsWith, since the hex file may hold more text after the checksum.
                Assert.StartsWith(Md5(mainXml), System.Text.Encoding.ASCII.GetString(Entry(zip, "md5checksum.hex")));
            }
        }

        [Fact]
        public void ListedHeightsFollowTheStrideAndLeaveMissingPointsEmpty()
        {
            string name = Path.Combine(folder, "listed.x3p");
            // Rows of two heights, 12 bytes apart: the third float of each row is padding.
            using (Heights buffer = new Heights(Floats(1f, float.NaN, 99f, 3f, 4f, 99f)))
            {
                // With width 2 and stride 12, each row's data ends at byte 8, so the 99f at bytes
                // 8 and 20 is never read. Only the X offset is set.
                OpenGpsExportInfo info = new OpenGpsExportInfo { Width = 2, Height = 2, Stride = 12, XIncrement = 1, YIncrement = 1, ZIncrement = 1, XOffset = 5, DataBuffer = buffer };
                Exporter().Write(name, info, new OpenGpsExportOptions());
            }

            using (ZipArchive zip = ZipFile.OpenRead(name))
            {
                XDocument main = XDocument.Load(new MemoryStream(Entry(zip, "main.xml")));
                // The NaN point is written as an empty Datum.
                Assert.Equal(new[] { "1", "", "3", "4" }, main.Descendants("Datum").Select(d => d.Value).ToArray());
                Assert.Equal("5", main.Descendants("CX").Single().Element("Offset").Value);
                // The Y offset was left unset, and no Offset element is written for CY.
                Assert.Null(main.Descendants("CY").Single().Element("Offset"));
                // Without UseBinary the heights are listed in main.xml only.
                Assert.Null(zip.GetEntry("bindata/data.bin"));
            }
        }
    }
}
