/*
 * The Z conjugate expansion of Spectrum3d (computing half, standard definition): the mirror of
 * (k, l, m) is (-k, -l, -m). The slices were expanded in X and Y (and block-shifted in X) as planes,
 * so the conjugate-mirrored columns of slice z are taken from slice (depth - z) mod depth.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public unsafe partial class Spectrum3d
    {
        private void ConjugateExpandZ(byte*** input, byte*** output, int bytesPerPixel, int height, int depth)
        {
            // Width of this block and its place in the full width, from the block context.
            int width = BlockContext.OutputBox.Width;
            int fullWidth = BlockContext.OutputBoundingBox.Width > 0 ? BlockContext.OutputBoundingBox.Width : width;
            int x0 = BlockContext.OutputBoundingBox.Width > 0 ? BlockContext.OutputBox.X - BlockContext.OutputBoundingBox.X : 0;
            bool flip = (ProcessingDimension & ProcessingDimensions.XZ) == ProcessingDimensions.XZ;
            // The columns are block-shifted in X by now (by the planar step or the X pass).
            int shiftX = fullWidth / 2;
            int rowBytes = width * bytesPerPixel;

            byte[][] rows = new byte[depth * height][];
            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; y++)
                {
                    byte[] row = rows[(z * height) + y] = new byte[rowBytes];
                    fixed (byte* temp = row)
                    {
                        Buffer.MemoryCopy(input[z][y], temp, rowBytes, rowBytes);
                    }
                }
            }

            for (int z = 0; z < depth; z++)
            {
                int mirrorZ = (depth - z) % depth;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int column = (x0 + x - shiftX + fullWidth) % fullWidth;
                        bool mirrored = flip && column >= (fullWidth / 2) + 1;
                        byte[] source = rows[((mirrored ? mirrorZ : z) * height) + y];
                        fixed (byte* src = &source[x * bytesPerPixel])
                        {
                            Buffer.MemoryCopy(src, output[z][y] + (x * bytesPerPixel), bytesPerPixel, bytesPerPixel);
                        }
                    }
                }
            }
        }
    }
}
