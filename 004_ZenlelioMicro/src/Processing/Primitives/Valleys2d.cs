/*
 * Marks valley pixels in a Gray32f image. For each pixel it takes the largest of four directional
 * second differences from a three-row window, stores it as curvature and writes an orientation
 * code where the slope along that direction is small. The public Execute locks the three images
 * and passes their data on, and the parameterless Execute always throws.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;


namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class Valleys2d : ImageProcessingPrimitive
	{
		public float MaxGradient { get; set; }

		public override void Execute()
		{
			throw new ArgumentException("Use Execute(smoothOrder2, output, curvature) instead!");
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return pixelType == PixelType.Gray32Float;
		}

		public override Image2dBorder GetBorder2d()
		{
			return new Image2dBorder(1, BorderMode.None);
		}

		public void Execute(Image2d smoothOrder2, Image2d output, Image2d curvature)
		{
			using (new ImageDataLock(smoothOrder2, output, curvature))
			{
				ExecuteOnData(smoothOrder2.Data, output.Data, curvature.Data);
			}
		}

		/// <summary>
		/// z1 and z3 are the rows on either side of z2, and indices -1 and size need the one-pixel
		/// border from GetBorder2d; cMax only grows.
		/// </summary>
		private unsafe void Valleys(float* z1, float* z2, float* z3, byte* z, float* zk, int size, ref float cMax, int maxOrient)
		{
			double n1, n2, dir, cn;

			double dfi = 0;
			int o;
			int kDir = 0;

			double r1 = 0.707 / 2, r2 = 0.707 * 2;

			//Valleys
			for (int i = 0; i < size; i++)
			{
				cn = 2 * z2[i];

				n1 = 0.5 * (z2[i + 1] + z2[i - 1] - cn);

				n2 = n1; o = 0;

				n1 = 0.25 * (z1[i + 1] + z3[i - 1] - cn);
				if (n1 > n2) { n2 = n1; o = 1; }

				n1 = 0.5 * (z1[i] + z3[i] - cn);
				if (n1 > n2) { n2 = n1; o = 2; }

				n1 = 0.25 * (z1[i - 1] + z3[i + 1] - cn);
				if (n1 > n2) { n2 = n1; o = 3; }

				if (n2 > cMax) cMax = (float)n2;
				zk[i] = (float)n2;

				if (n2 > 0)
				{
					switch (o)
					{
						case 0: kDir = maxOrient - 3; dfi = 0.5 * (z2[i + 1] - z2[i - 1]); break;
						case 1: kDir = maxOrient - 2; dfi = r1 * (z1[i + 1] - z3[i - 1]); break;
						case 2: kDir = maxOrient - 1; dfi = 0.5 * (z1[i] - z3[i]); break;
						case 3: kDir = maxOrient; dfi = r1 * (z1[i - 1] - z3[i + 1]); break;
					}

					// Example: n2 = 1 allows |dfi| below about 1.41, so dfi = 2 writes 0.
					if (Math.Abs(dfi) < r2 * n2)
						z[i] = (byte)kDir;
					else
						z[i] = 0;
				}
				else
					z[i] = 0;
			}
		}
	}
}
