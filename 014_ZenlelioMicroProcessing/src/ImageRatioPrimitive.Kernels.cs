/*
 * The pixel loops of ImageRatioPrimitive (absent; written from the terms its two paths compute).
 * Dual wavelength: R = mul (I1 - off) / (I2 - off2) + off1, that is
 * Factor (Factor1 I1 - Offset1) / (Factor2 I2 - Offset2) + Offset; with thresholds, pixels where
 * I1 or I2 is below its scaled threshold, and pixels with a zero denominator, get 0.
 * Single wavelength (change against the reference image 2): R = mul (I1 - off) / I2 + off1, that
 * is Factor ((Factor1 I1 - Offset1) / (Factor2 I2) - 1) + Offset (off2 = -Factor2/Factor1 is the
 * same reference term in input-1 units, not needed in this form); pixels below the threshold or
 * with a zero reference get Offset, no change. Integer outputs are clipped above; below 0 they are
 * clipped when ClipNegativeToZero is set and wrap around otherwise; float outputs keep negative
 * values unless ClipNegativeToZero is set.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	public partial class ImageRatioPrimitive
	{
		private void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outpData, float mul, float off1, float off, float off2)
		{
			this.ExecuteOnData(inpData1, inpData2, outpData, mul, off1, off, off2, float.MinValue, float.MinValue);
		}

		private void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outpData, float mul, float off1, float off, float off2, float mthreshold1, float mthreshold2)
		{
			for (int y = 0; y < outpData.height; y++)
			{
				for (int x = 0; x < outpData.width; x++)
				{
					double i1 = Image2dDataPixels.Get(inpData1, x, y, 0);
					double i2 = Image2dDataPixels.Get(inpData2, x, y, 0);
					double denominator = i2 - off2;
					double value = (i1 < mthreshold1 || i2 < mthreshold2 || denominator == 0) ? 0 : mul * (i1 - off) / denominator + off1;
					this.Store(outpData, x, y, value);
				}
			}
		}

		private void ExecuteOnDataWithSingleWavelength(Image2dData inpData1, Image2dData inpData2, Image2dData outpData, float offset, float mul, float off1, float off, float off2, float mthreshold)
		{
			for (int y = 0; y < outpData.height; y++)
			{
				for (int x = 0; x < outpData.width; x++)
				{
					double i1 = Image2dDataPixels.Get(inpData1, x, y, 0);
					double i2 = Image2dDataPixels.Get(inpData2, x, y, 0);
					double value = (i1 < mthreshold || i2 == 0) ? offset : mul * (i1 - off) / i2 + off1;
					this.Store(outpData, x, y, value);
				}
			}
		}

		private unsafe void Store(Image2dData data, int x, int y, double value)
		{
			if (value < 0 && this.ClipNegativeToZero)
			{
				value = 0;
			}

			if (value < 0 && data.PixelType == PixelType.Gray8)
			{
				((byte**)data.dataLines)[y][x] = unchecked((byte)(long)Math.Round(value));
			}
			else if (value < 0 && data.PixelType == PixelType.Gray16)
			{
				((ushort**)data.dataLines)[y][x] = unchecked((ushort)(long)Math.Round(value));
			}
			else
			{
				Image2dDataPixels.Set(data, x, y, 0, data.PixelType == PixelType.Gray32Float ? value : Math.Round(value));
			}
		}
	}
}
