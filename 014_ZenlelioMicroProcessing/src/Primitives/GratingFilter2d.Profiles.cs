/*
 * The grating filter's mean padding values and its cross-axis filter profile.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class GratingFilter2d
	{
		/// <summary>
		/// The mean grey value of the image (inside its border), the fill value of the GrayMean
		/// padding.
		/// </summary>
		private static unsafe double[] GetMeans(Image2d image)
		{
			using (new ImageDataLock(image))
			{
				Image2dData data = image.Data;
				double sum = 0;
				for (int y = 0; y < data.Height; y++)
				{
					byte* line = ((byte**)data.dataLines)[y];
					for (int x = 0; x < data.Width; x++)
					{
						switch (data.PixelType)
						{
							case PixelType.Gray8:
								sum += line[x];
								break;
							case PixelType.Gray16:
								sum += ((ushort*)line)[x];
								break;
							case PixelType.Gray32Float:
								sum += ((float*)line)[x];
								break;
							default:
								throw new NotSupportedException(data.PixelType.ToString());
						}
					}
				}

				long count = (long)data.Width * data.Height;
				return new[] { count > 0 ? sum / count : 0d };
			}
		}

		/// <summary>
		/// The profile across the grating's main axis: one raised-cosine bump (the form FilterA puts
		/// at both signs) at the harmonic's signed frequency on this axis, which falls to 0.5 at
		/// FWHM / 2 samples from its centre; the larger of it and the stored value is kept.
		/// </summary>
		private static unsafe void FilterB(float* filterArray, int size, double fullWidthHalfMaximum, double shift)
		{
			double middlePoint = size * 0.5f + 0.5f;
			double sigma = Math.PI / fullWidthHalfMaximum;
			double centre = shift + middlePoint;

			for (int i = 0; i < size; i++)
			{
				filterArray[i] = (float)Math.Max(filterArray[i], CosineBurst(sigma * (i - centre) + Math.PI));
			}
		}
	}
}
