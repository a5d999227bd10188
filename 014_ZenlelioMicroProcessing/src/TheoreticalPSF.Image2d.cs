/*
 * The image forms of the theoretical PSF that PSFGenerator2d fills: the intensity over radial
 * (columns) and axial (rows) coordinates, and its Hankel image, each row Hankel transformed over
 * the radius as the polar PSF -> polar slice OTF step of PSFConverterPrimitive (N = 2 * width - 1).
 * An empty target image is created as Gray32Float of rCoords.Length x zCoords.Length; a target of
 * another pixel type than float or complex takes the values through PixelConverter.
 */
namespace Zenlelio.Micro.Processing
{
	using CyriTix;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Processing.Primitives;

	public partial class TheoreticalPSF
	{
		/// <summary>
		/// Writes the PSF intensity at rCoords[x] and zCoords[y] into pixel (x, y) of the image.
		/// </summary>
		public void GetIntensityImage2d(Image2d img, double[] rCoords, double[] zCoords, int channelIndex, bool useThreading)
		{
			double[][] table = this.GetIntensityArray(rCoords, zCoords, channelIndex, useThreading);
			if (img.IsEmpty)
			{
				img.Initialize(rCoords.Length, zCoords.Length, PixelType.Gray32Float);
			}

			if (img.PixelType == PixelType.Gray32Float || img.PixelType == PixelType.Gray64ComplexFloat)
			{
				using (new ImageDataLock(img))
				{
					WriteTable(img.Data, table);
				}

				return;
			}

			// Other pixel types take the values through the pixel converter.
			using (Image2d values = new Image2d(img.Width, img.Height, PixelType.Gray32Float))
			using (new ImageDataLock(values, img))
			{
				WriteTable(values.Data, table);
				var rect = new System.Windows.Int32Rect(0, 0, img.Width, img.Height);
				PixelConverter.CopyPixels(values.GetDataBuffer(), values.Stride, rect, PixelType.Gray32Float, System.Windows.Int32Rect.Empty,
					img.GetDataBuffer(), img.Stride, rect, img.PixelType, System.Windows.Int32Rect.Empty);
			}
		}

		/// <summary>
		/// Writes the intensity as GetIntensityImage2d, then Hankel transforms every row in place.
		/// </summary>
		public void GetIntensityHankelImage2d(Image2d img, double[] rCoords, double[] zCoords, int channelIndex, bool useThreading)
		{
			this.GetIntensityImage2d(img, rCoords, zCoords, channelIndex, useThreading);
			using (new ImageDataLock(img))
			{
				PSFConverterPrimitive.HankelRows(img.Data, false);
			}
		}

		private static void WriteTable(Image2dData data, double[][] table)
		{
			int rows = System.Math.Min(data.height, table.Length);
			for (int y = 0; y < rows; ++y)
			{
				int columns = System.Math.Min(data.width, table[y].Length);
				for (int x = 0; x < columns; ++x)
				{
					PSFConverterPrimitive.SetValue(data, x, y, table[y][x], 0);
				}
			}
		}
	}
}
