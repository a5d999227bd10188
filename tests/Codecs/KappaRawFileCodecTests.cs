using System;
using System.IO;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Codecs
{
    /// <summary>
    /// A KAPPA RAW file (".raw": a header row, then a 16-bit Bayer mosaic) opens as a 48-bit colour
    /// image through the codec that the file type pool registers for it.
    /// </summary>
    public class KappaRawFileCodecTests
    {
        [Fact]
        public void RawFileOpensAsDemosaicedColourImage()
        {
            const int width = 12, height = 6;
            var bytes = new byte[2 * width * (height + 1)];
            bytes[16] = width;
            bytes[20] = height;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // red sites 1000, green 2000, blue 3000 (red at the top left)
                    int value = (y % 2 == 0) ? (x % 2 == 0 ? 1000 : 2000) : (x % 2 == 0 ? 2000 : 3000);
                    int i = (y + 1) * 2 * width + 2 * x;
                    bytes[i] = (byte)value;
                    bytes[i + 1] = (byte)(value >> 8);
                }

            string path = Path.Combine(Path.GetTempPath(), "kappa-" + Guid.NewGuid().ToString("N") + ".raw");
            File.WriteAllBytes(path, bytes);
            OmeTiffImageCodecTests.SetTheServiceContainer();
            try
            {
                // The codec that the file type pool registers for ".raw".
                var document = new ImageDocument();
                document.Open(path);

                Assert.Equal(PixelType.Bgr48, document.PixelType);
                Assert.Single(document.SubBlocks);
                var subBlock = document.SubBlocks[0];
                var samples = new short[subBlock.Stride / 2 * height];
                Marshal.Copy(subBlock.BeginImageDataAccess().GetPtr(), samples, 0, samples.Length);

                // every inner pixel, whatever its own colour, gets blue 3000, green 2000, red 1000
                foreach (var (x, y) in new[] { (4, 2), (5, 2), (4, 3), (5, 3) })
                {
                    int i = y * subBlock.Stride / 2 + 3 * x;
                    Assert.Equal(new short[] { 3000, 2000, 1000 }, new[] { samples[i], samples[i + 1], samples[i + 2] });
                }
            }
            finally
            {
                ApplicationServiceProvider.ClearServiceProvider();
                File.Delete(path);
            }
        }
    }
}
