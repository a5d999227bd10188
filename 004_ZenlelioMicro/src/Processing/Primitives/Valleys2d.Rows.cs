/*
 * The row loop of Valleys2d: each line of the smoothed image goes through Valleys with the lines
 * above and below (edge lines and pixels repeated, so no border has to be allocated). Output gets
 * the orientation code (1..4: horizontal, diagonal, vertical, anti-diagonal second difference) of
 * every valley pixel and 0 elsewhere, curvature the largest second difference; MaxGradient keeps
 * the largest curvature seen.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Valleys2d
    {
        private const int MaxOrientation = 4;

        private unsafe void ExecuteOnData(Image2dData smoothOrder2, Image2dData output, Image2dData curvature)
        {
            int width = smoothOrder2.Width;
            int height = smoothOrder2.Height;
            var rows = new float[3][];
            for (int k = 0; k < 3; k++)
            {
                rows[k] = new float[width + 2];
            }

            var z = new byte[width];
            var zk = new float[width];
            float cMax = MaxGradient;
            for (int y = 0; y < height; y++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int yy = Math.Max(0, Math.Min(height - 1, y + k - 1));
                    for (int x = -1; x <= width; x++)
                    {
                        rows[k][x + 1] = (float)Image2dDataPixels.Get(smoothOrder2, Math.Max(0, Math.Min(width - 1, x)), yy, 0);
                    }
                }

                fixed (float* z1 = rows[0], z2 = rows[1], z3 = rows[2], pk = zk)
                fixed (byte* pz = z)
                {
                    Valleys(z1 + 1, z2 + 1, z3 + 1, pz, pk, width, ref cMax, MaxOrientation);
                }

                for (int x = 0; x < width; x++)
                {
                    if (x < output.Width && y < output.Height)
                    {
                        Image2dDataPixels.Set(output, x, y, 0, z[x]);
                    }

                    if (!curvature.IsEmpty && x < curvature.Width && y < curvature.Height)
                    {
                        Image2dDataPixels.Set(curvature, x, y, 0, zk[x]);
                    }
                }
            }

            MaxGradient = cMax;
        }
    }
}
