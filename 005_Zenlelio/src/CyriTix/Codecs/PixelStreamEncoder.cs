/*
 * Encodes the whole bounds of a sub-block, at its own scale, as JPEG XR or JPEG into a new
 * MemoryStream. The stream is rewound to the start for the caller to read and dispose. Any other
 * compression throws NotImplementedException.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CyriTix.Codecs
{
	internal static class PixelStreamEncoder
	{
		public static Stream GetEncodedStream(ImageSubBlock subBlock, 
			ZisRawCompression compression, int quality)
		{
			switch (compression)
			{
				case ZisRawCompression.JpegXrFile:
					var wmp = new WmpBitmapEncoder();
					quality = System.Math.Max(1, quality);
					quality = System.Math.Min(100, quality);
					// Quality 75, for example, gives level 0.75; input is first clamped to 1..100,
					// so 0 gives 0.01 and only 100 or more turns on lossless mode.
					wmp.ImageQualityLevel = (float)(quality / 100.0);
					wmp.Lossless = (quality > 99);

					double scale = subBlock.Scale;
					var bi = subBlock.GetBitmapSource(subBlock.Bounds, null, scale, true, true);
					wmp.Frames.Add(BitmapFrame.Create(bi));
					var msWmp = new MemoryStream();
					wmp.Save(msWmp);
					msWmp.Seek(0, SeekOrigin.Begin);
					return msWmp;

				case ZisRawCompression.JpgFile:
					var jpg = new JpegBitmapEncoder();
					// At 100 the encoder's own default quality is kept. Other values are clamped
					// to 1..100.
					if (quality != 100)
						jpg.QualityLevel = System.Math.Max(1, System.Math.Min(100, quality));

					double scaleJpg = subBlock.Scale;
					var biJpg = subBlock.GetBitmapSource(subBlock.Bounds, null, scaleJpg, false, false);
					jpg.Frames.Add(BitmapFrame.Create(biJpg));
					var msJpg = new MemoryStream();
					jpg.Save(msJpg);
					msJpg.Seek(0, SeekOrigin.Begin);
					return msJpg;
			}
			throw new System.NotImplementedException(string.Format("{0} not yet implemented", compression));
		}
	}
}
