using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class HistogramEqualization2d
	{
		/// <summary>
		/// Equalizes the image in place: each component (gray, or blue, green and red each on its
		/// own) is mapped through its cumulative histogram onto the whole range of the type, so
		/// that the values spread evenly from 0 to 255 (8 bit) or 65535 (16 bit).
		/// </summary>
		private unsafe void ExecuteOnData(Image2d image)
		{
			PixelType pixelType = image.PixelType;
			bool isWord = pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
			int components = pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 ? 3 : 1;
			int levels = isWord ? 65536 : 256;
			int width = image.Width;
			int height = image.Height;
			int stride = image.Stride;
			byte* data = (byte*)image.GetDataBufferAtOffset();
			long pixelCount = (long)width * height;
			if (pixelCount == 0)
			{
				return;
			}

			for (int c = 0; c < components; c++)
			{
				var histogram = new long[levels];
				for (int y = 0; y < height; y++)
				{
					byte* line = data + (long)y * stride;
					for (int x = 0; x < width; x++)
					{
						int index = x * components + c;
						histogram[isWord ? ((ushort*)line)[index] : line[index]]++;
					}
				}

				// The lowest value present maps to 0, the highest to the top of the range.
				long firstCount = 0;
				for (int v = 0; v < levels && firstCount == 0; v++)
				{
					firstCount = histogram[v];
				}

				var map = new int[levels];
				long sum = 0;
				double range = pixelCount - firstCount;
				for (int v = 0; v < levels; v++)
				{
					sum += histogram[v];
					map[v] = range > 0 ? (int)Math.Round(Math.Max(0, sum - firstCount) * (levels - 1) / range) : v;
				}

				for (int y = 0; y < height; y++)
				{
					byte* line = data + (long)y * stride;
					for (int x = 0; x < width; x++)
					{
						int index = x * components + c;
						if (isWord)
						{
							((ushort*)line)[index] = (ushort)map[((ushort*)line)[index]];
						}
						else
						{
							line[index] = (byte)map[line[index]];
						}
					}
				}
			}
		}
	}
}
