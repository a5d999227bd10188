/*
 * The in-place swap of the blue and red samples of 48-bit colour pixels (three 16-bit samples a
 * pixel), which turns BGR48 rows into the RGB48 order bitmap formats expect. Standard definition;
 * the computing half was absent.
 */
using System;

namespace Zenlelio.Micro.Processing
{
	internal static partial class ExportUtilities
	{
		/// <summary>
		/// Swaps the first and third 16-bit sample of every pixel of width x height pixels, rows pitch bytes apart.
		/// </summary>
		internal unsafe static void ConvertBGR48ToRGB48(IntPtr buffer, int width, int height, int pitch)
		{
			for (int y = 0; y < height; y++)
			{
				ushort* pixel = (ushort*)((byte*)buffer + (long)y * pitch);
				for (int x = 0; x < width; x++, pixel += 3)
				{
					ushort blue = pixel[0];
					pixel[0] = pixel[2];
					pixel[2] = blue;
				}
			}
		}
	}
}
