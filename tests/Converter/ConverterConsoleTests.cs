/*
 * Runs the converter console as a separate process on CZI files that WriteCzi puts in a
 * per-instance temp folder, then reads the TIFFs with LibTiff and compares pixels with the Pixel
 * formula. The constructor creates the folder and Dispose deletes it recursively; xUnit makes a
 * new instance for each test, so each test works in its own folder. Each test file holds two
 * scenes of two Gray16 channels at fixed origins, so whole-image, per-scene and downscaled outputs
 * can all be predicted.
 */
using System;
using System.Diagnostics;
using System.IO;
using BitMiracle.LibTiff.Classic;
using CyriTix;
using CyriTix.Codecs;
using Xunit;

namespace Tests.Converter
{
    /// <summary>
    /// The CZI-to-TIFF console, run as a program on CZI files written here through the codec:
    /// two scenes of two Gray16 channels, uncompressed.
    /// </summary>
    public class ConverterConsoleTests : IDisposable
    {
        /// <summary>
        /// Each scene block is 24 by 16 pixels in every channel.
        /// </summary>
        private const int Width = 24;
        private const int Height = 16;

        /// <summary>
        /// Scene 1 starts right of and below scene 0, so the whole image has a gap of zeros.
        /// </summary>
        private static readonly int[,] SceneOrigins = { { 0, 0 }, { 40, 8 } };

        private readonly string folder;

        public ConverterConsoleTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so folder names do not collide
            // between instances.
            this.folder = Path.Combine(Path.GetTempPath(), "converter-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void CommandLineJobWritesOneTiffPerChannelWithTheSourcePixels()
        {
            string czi = WriteCzi(this.folder, "sample.czi");
            string output = this.CreateFolder("out");

            var run = RunConsole(string.Format("CL -i \"{0}\" -t \"{1}\" -o -l", czi, output));

            // The console's standard output is the assert message, so a failed run shows what the
            // program printed.
            Assert.True(run.ExitCode == 0, run.Output);
            for (int channel = 0; channel < 2; channel++)
            {
                ushort[,] image = ReadTiff(Path.Combine(output, "sample_c" + channel + ".tif"), out Compression compression);
                Assert.Equal(Compression.LZW, compression);
                // The whole image spans scene 0 at (0,0) through scene 1's far corner at (40+24,
                // 8+16) = (64, 24).
                Assert.Equal(64, image.GetLength(1));
                Assert.Equal(24, image.GetLength(0));
                for (int y = 0; y < 24; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        Assert.Equal(ExpectedInWholeImage(channel, x, y), image[y, x]);
                    }
                }
            }
        }

        [Fact]
        public void XmlJobFileRunsTheValidJobAndSkipsTheInvalidOneWithItsMessage()
        {
            string czi = WriteCzi(this.folder, "sample.czi");
            string output = this.CreateFolder("xml-out");
            string jobs = Path.Combine(this.folder, "jobs.xml");
            // Job one names the written file; job two names a file never created. The asserts
            // expect job two's skip on standard error, the missing-file text on standard output,
            // and job one's files still written.
            File.WriteAllText(jobs, string.Format(
                "<JobList><ConverterJobs>" +
                "<Job><InputFile>{0}</InputFile><OutputFolder>{1}</OutputFolder><OriginalFL>true</OriginalFL><NoJPEG>true</NoJPEG><SplitScenes>true</SplitScenes></Job>" +
                "<Job><InputFile>{2}</InputFile><OutputFolder>{1}</OutputFolder></Job>" +
                "</ConverterJobs></JobList>",
                czi, output, Path.Combine(this.folder, "missing.czi")));

            var run = RunConsole(string.Format("XML -x \"{0}\"", jobs));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Ignoring converter job #1", run.Error);
            Assert.Contains("missing.czi does not exist", run.Output);
            // Splitting scenes gives 2 scenes times 2 channels = 4 files, named by scene and
            // channel.
            Assert.Equal(4, Directory.GetFiles(output).Length);
            for (int scene = 0; scene < 2; scene++)
            {
                for (int channel = 0; channel < 2; channel++)
                {
                    ushort[,] image = ReadTiff(Path.Combine(output, string.Format("sample_s{0}_c{1}.tif", scene, channel)), out Compression compression);
                    // This job's files are expected uncompressed, while the command-line run above
                    // expects LZW.
                    Assert.Equal(Compression.NONE, compression);
                    Assert.Equal(Width, image.GetLength(1));
                    Assert.Equal(Height, image.GetLength(0));
                    for (int y = 0; y < Height; y++)
                    {
                        for (int x = 0; x < Width; x++)
                        {
                            Assert.Equal(Pixel(scene, channel, x, y), image[y, x]);
                        }
                    }
                }
            }
        }

        [Fact]
        public void ZoomDivisorWritesTheMeanOfEachBlockOfPixels()
        {
            string czi = WriteCzi(this.folder, "sample.czi");
            string output = this.CreateFolder("zoom-out");

            var run = RunConsole(string.Format("CL -i \"{0}\" -t \"{1}\" -o -n -s -z d2", czi, output));

            Assert.True(run.ExitCode == 0, run.Output);
            ushort[,] image = ReadTiff(Path.Combine(output, "sample_s1_c1.tif"), out Compression compression);
            // Halving both sides gives 12 by 8 pixels for a 24 by 16 scene.
            Assert.Equal(Width / 2, image.GetLength(1));
            Assert.Equal(Height / 2, image.GetLength(0));
            for (int y = 0; y < Height / 2; y++)
            {
                for (int x = 0; x < Width / 2; x++)
                {
                    // For top-left value p, the four values are p, p+1, p+24 and p+25, a sum of
                    // 4p+50, so every mean ends in .5. For p = 3001, the mean is 3013.5, and
                    // Math.Round's default round-to-even gives 3014.
                    double mean = (Pixel(1, 1, 2 * x, 2 * y) + Pixel(1, 1, 2 * x + 1, 2 * y) + Pixel(1, 1, 2 * x, 2 * y + 1) + Pixel(1, 1, 2 * x + 1, 2 * y + 1)) / 4.0;
                    Assert.Equal((ushort)Math.Round(mean), image[y, x]);
                }
            }
        }

        [Fact]
        public void SceneNamesFromTheMetadataNameTheSceneFiles()
        {
            // The metadata names scene 0 "Well A1" and scene 1 "B/2". Scene 0 also carries a
            // category element.
            string czi = WriteCzi(this.folder, "named.czi",
                "<ImageDocument><Metadata><Information><Image><Dimensions><S><Scenes>" +
                "<Scene Index=\"0\" Name=\"Well A1\"><Category><Name>Wells</Name><Color>#FF00FF00</Color></Category></Scene><Scene Index=\"1\" Name=\"B/2\" />" +
                "</Scenes></S></Dimensions></Image></Information></Metadata></ImageDocument>");
            string output = this.CreateFolder("named-out");

            var run = RunConsole(string.Format("CL -i \"{0}\" -t \"{1}\" -o -n -s -S", czi, output));

            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            Assert.Equal(4, Directory.GetFiles(output).Length);
            // The "/" in "B/2" is expected as "_" in the file name, while the space in "Well A1"
            // stays.
            string[] names = { "Well A1", "B_2" };
            for (int scene = 0; scene < 2; scene++)
            {
                for (int channel = 0; channel < 2; channel++)
                {
                    ushort[,] image = ReadTiff(Path.Combine(output, string.Format("named_{0}_c{1}.tif", names[scene], channel)), out _);
                    // Only two corners are checked per file, which is enough to tell the scenes
                    // and channels apart because every Pixel value is distinct.
                    Assert.Equal(Pixel(scene, channel, Width - 1, Height - 1), image[Height - 1, Width - 1]);
                    Assert.Equal(Pixel(scene, channel, 0, 0), image[0, 0]);
                }
            }
        }

        [Fact]
        public void EmptyInputFileGivesTheUsageTextAndExitCodeOne()
        {
            string output = this.CreateFolder("out");

            // An empty input path is expected to end with exit code 1, usage text naming --input,
            // and no files in the output folder.
            var run = RunConsole(string.Format("CL -i \"\" -t \"{0}\"", output));

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("--input", run.Output + run.Error);
            Assert.Empty(Directory.GetFiles(output));
        }

        #region Helpers

        private sealed class ConsoleRun
        {
            public int ExitCode;
            public string Output;
            public string Error;
        }

        /// <summary>
        /// Encodes scene, channel and position into one distinct value. For scene 1, channel 0, x=2
        /// and y=1, it gives 2*1000 + 24 + 2 + 1 = 2027. The largest value, 3000 + 15*24 + 23 + 1 =
        /// 3384, fits a ushort, and the +1 keeps every written pixel nonzero so the zero gap stands
        /// out.
        /// </summary>
        internal static ushort Pixel(int scene, int channel, int x, int y)
        {
            return (ushort)((scene * 2 + channel) * 1000 + y * Width + x + 1);
        }

        private static ushort ExpectedInWholeImage(int channel, int x, int y)
        {
            // The scenes do not overlap, since scene 1 starts at x=40, past scene 0's width of 24.
            // A point such as (30,2) falls outside both scenes and returns 0.
            for (int scene = 0; scene < 2; scene++)
            {
                int sx = x - SceneOrigins[scene, 0];
                int sy = y - SceneOrigins[scene, 1];
                if (sx >= 0 && sx < Width && sy >= 0 && sy < Height)
                {
                    return Pixel(scene, channel, sx, sy);
                }
            }

            return 0;
        }

        private string CreateFolder(string name)
        {
            string path = Path.Combine(this.folder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Writes a CZI file through the codec: one uncompressed sub block per scene and channel.
        /// </summary>
        internal static string WriteCzi(string folder, string name, string metadataXml = null)
        {
            string path = Path.Combine(folder, name);
            using (var file = new ZisRawFile())
            {
                // Truncate replaces a file left at the path. Every test writes into a fresh
                // folder.
                file.Create(path, 0, 0, 0, ZisRawFileCreationFlags.Truncate);
                for (int scene = 0; scene < 2; scene++)
                {
                    for (int channel = 0; channel < 2; channel++)
                    {
                        // Gray16 takes 2 bytes per pixel. BitConverter writes them in the
                        // machine's byte order, and ReadTiff decodes them with BitConverter too.
                        var pixels = new byte[Width * Height * 2];
                        for (int y = 0; y < Height; y++)
                        {
                            for (int x = 0; x < Width; x++)
                            {
                                BitConverter.GetBytes(Pixel(scene, channel, x, y)).CopyTo(pixels, (y * Width + x) * 2);
                            }
                        }

                        // Each block sits at its scene's origin and carries a single channel index
                        // and a single scene index, so the four blocks cover distinct C and S
                        // positions.
                        var bounds = new SubsetBounds(SceneOrigins[scene, 0], SceneOrigins[scene, 1], Width, Height) { StartC = channel, SizeC = 1, StartS = scene, SizeS = 1 };
                        var subBlock = new ImageSubBlock();
                        subBlock.Initialize(PixelType.Gray16, bounds);
                        subBlock.ReadPixelsFromStream(new MemoryStream(pixels));
                        file.AppendSubBlock(subBlock, 0, ZisRawCompression.Uncompressed);
                    }
                }

                // Metadata is written only when given, so the other tests' files carry only the
                // sub blocks.
                if (metadataXml != null)
                {
                    file.WriteMetadata(metadataXml);
                }

                // Flush runs inside the using block, before the file is disposed.
                file.Flush();
            }

            return path;
        }

        private static ushort[,] ReadTiff(string path, out Compression compression)
        {
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                Assert.NotNull(tiff);
                int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                // Every expected image is Gray16, so any other bit depth fails here, before the
                // pixel decoding relies on 2 bytes per sample.
                Assert.Equal(16, tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                compression = (Compression)tiff.GetField(TiffTag.COMPRESSION)[0].ToInt();
                var image = new ushort[height, width];
                var row = new byte[tiff.ScanlineSize()];
                for (int y = 0; y < height; y++)
                {
                    Assert.True(tiff.ReadScanline(row, y));
                    for (int x = 0; x < width; x++)
                    {
                        // The decoding assumes one 16-bit sample per pixel, packed along the
                        // scanline.
                        image[y, x] = BitConverter.ToUInt16(row, x * 2);
                    }
                }

                return image;
            }
        }

        /// <summary>
        /// Runs the console program, under Mono where the tests run on Mono.
        /// </summary>
        private static ConsoleRun RunConsole(string arguments)
        {
            // The console executable is expected in the test assembly's base directory.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CZItoTIFFConverterConsole.exe");
            // The Mono.Runtime type exists only under Mono, where the .exe is started through the
            // mono host with its path as the first argument.
            bool onMono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using (Process process = Process.Start(startInfo))
            {
                // Standard error drains in a background read while standard output is read to the
                // end, so neither pipe can fill and stall the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // WaitForExit comes before ExitCode, which is only available once the process has
                // ended.
                process.WaitForExit();
                return new ConsoleRun { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }

        #endregion
    }
}
