/*
 * The z swap of BlockShift3d (the FFT quadrant shift along z, as fftshift / ifftshift): every
 * slice moves by half the depth (cyclically), floor(n / 2) forward and n - floor(n / 2) for the
 * inverse (IsInvers). Source and target may be the same buffer.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;

    public partial class BlockShift3d
    {
        private unsafe void SwapZ(byte*** input, byte*** output, int rowBytes, int height, int depth)
        {
            int shift = this.IsInvers ? depth - (depth / 2) : depth / 2;
            byte[] slices = new byte[(long)rowBytes * height * depth];
            fixed (byte* temp = slices)
            {
                for (int z = 0; z < depth; z++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Buffer.MemoryCopy(input[z][y], temp + (((long)z * height) + y) * rowBytes, rowBytes, rowBytes);
                    }
                }

                for (int z = 0; z < depth; z++)
                {
                    int target = (z + shift) % depth;
                    for (int y = 0; y < height; y++)
                    {
                        Buffer.MemoryCopy(temp + (((long)z * height) + y) * rowBytes, output[target][y], rowBytes, rowBytes);
                    }
                }
            }
        }
    }
}
