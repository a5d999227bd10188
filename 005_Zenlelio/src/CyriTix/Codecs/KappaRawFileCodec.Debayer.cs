namespace CyriTix.Codecs
{
	internal partial class KappaRawFileCodec
	{
		/// <summary>
		/// Demosaics the 16-bit raw samples (a Bayer mosaic, red at the top left: R G / G B) into
		/// 48-bit BGR pixels. The samples start one row into the source (the row holding the file
		/// header, as in the monochrome path); each missing colour is the mean of the nearest samples
		/// of that colour (bilinear demosaic: the standard definition, written here).
		/// </summary>
		private static void Debayer(byte[] destination, byte[] source, int sourceStride, int width, int height)
		{
			int destinationStride = width * 3 * 2;
			int[] sum = new int[3];
			int[] count = new int[3];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int own = BayerColor(x, y);
					sum[0] = sum[1] = sum[2] = 0;
					count[0] = count[1] = count[2] = 0;

					for (int dy = -1; dy <= 1; dy++)
					{
						int sy = y + dy;
						if (sy < 0 || sy >= height)
						{
							continue;
						}

						for (int dx = -1; dx <= 1; dx++)
						{
							int sx = x + dx;
							if (sx < 0 || sx >= width)
							{
								continue;
							}

							int color = BayerColor(sx, sy);
							if (color == own && (dx != 0 || dy != 0))
							{
								continue;
							}

							int index = (sy + 1) * sourceStride + sx * 2;
							sum[color] += source[index] | (source[index + 1] << 8);
							count[color]++;
						}
					}

					int target = y * destinationStride + x * 6;
					for (int color = 0; color < 3; color++)
					{
						int value = count[color] == 0 ? 0 : sum[color] / count[color];

						// BGR order: blue first, red last.
						int offset = target + (2 - color) * 2;
						destination[offset] = (byte)value;
						destination[offset + 1] = (byte)(value >> 8);
					}
				}
			}
		}

		/// <summary>0 = red, 1 = green, 2 = blue at the given position of the mosaic.</summary>
		private static int BayerColor(int x, int y)
		{
			return (y & 1) == 0 ? ((x & 1) == 0 ? 0 : 1) : ((x & 1) == 0 ? 1 : 2);
		}
	}
}
