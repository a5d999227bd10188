/*
 * The swap halves of BlockShift2d (the FFT quadrant shift, as fftshift / ifftshift): SwapX moves
 * every pixel of a row by half the width (cyclically), SwapY every row by half the height.
 * The forward shift moves by floor(n / 2), the inverse (IsInvers) by n - floor(n / 2), so the two
 * undo each other for odd sizes too. Source and target may be the same buffer.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;

    public partial class BlockShift2d
    {
        private unsafe void SwapX(byte** input, byte** output, int elementSize, int width, int height)
        {
            int rowBytes = width * elementSize;
            int shift = this.IsInvers ? width - (width / 2) : width / 2;
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                fixed (byte* temp = row)
                {
                    Buffer.MemoryCopy(input[y], temp, rowBytes, rowBytes);
                    for (int x = 0; x < width; x++)
                    {
                        int target = (x + shift) % width;
                        Buffer.MemoryCopy(temp + (x * elementSize), output[y] + (target * elementSize), elementSize, elementSize);
                    }
                }
            }
        }

        private unsafe void SwapY(byte** input, byte** output, int rowBytes, int height)
        {
            int shift = this.IsInvers ? height - (height / 2) : height / 2;
            byte[][] rows = new byte[height][];
            for (int y = 0; y < height; y++)
            {
                rows[y] = new byte[rowBytes];
                fixed (byte* temp = rows[y])
                {
                    Buffer.MemoryCopy(input[y], temp, rowBytes, rowBytes);
                }
            }

            for (int y = 0; y < height; y++)
            {
                fixed (byte* temp = rows[y])
                {
                    Buffer.MemoryCopy(temp, output[(y + shift) % height], rowBytes, rowBytes);
                }
            }
        }
    }
}
