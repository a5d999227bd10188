/*
 * The computing half of the ortho view's maximum intensity projection (standard definition: the
 * largest value of each component along the projected axis). Each method merges the planes it is
 * given into the cut, component by component in the pixel type's component data type.
 */
namespace CyriTix.ViewModels
{
    using System;

    public partial class ImageOrthoViewModel
    {
        /// <summary>
        /// Merges one X-Y plane into the Z cut: each component keeps the larger of its value in
        /// the cut and in the plane.
        /// </summary>
        private void GetMaximumPixelsForZCut(ref byte[] cut, byte[] plane, PixelType pixelType)
        {
            MaximumOfComponents(cut, 0, plane, 0, Math.Min(cut.Length, plane.Length), pixelType);
        }

        /// <summary>
        /// Collapses the rows of the Y slab of one Z plane (slabRows rows, each as wide as the cut)
        /// into row zIndex of the X-Z cut, which has sizeZ rows.
        /// </summary>
        private void GetMaximumPixelsForYCut(ref byte[] cut, byte[] slab, PixelType pixelType, int zIndex, int sizeZ, int slabRows)
        {
            int rowBytes = cut.Length / sizeZ;
            int target = zIndex * rowBytes;
            Buffer.BlockCopy(slab, 0, cut, target, rowBytes);
            for (int row = 1; row < slabRows; row++)
            {
                MaximumOfComponents(cut, target, slab, row * rowBytes, rowBytes, pixelType);
            }
        }

        /// <summary>
        /// Collapses the columns of the X slab of one Z plane (slabColumns columns, as many rows as
        /// the cut) into one column of the Y-Z cut, which has sizeZ columns; the columns run from
        /// the last Z plane on the left to the first on the right.
        /// </summary>
        private void GetMaximumPixelsForXCut(ref byte[] cut, byte[] slab, PixelType pixelType, int zIndex, int sizeZ, int slabColumns)
        {
            int pixelBytes = PixelHelper.GetBytesPerPixel(pixelType);
            int slabStride = slabColumns * pixelBytes;
            int cutStride = sizeZ * pixelBytes;
            int rows = Math.Min(slab.Length / slabStride, cut.Length / cutStride);
            for (int y = 0; y < rows; y++)
            {
                int target = (y * cutStride) + ((sizeZ - 1 - zIndex) * pixelBytes);
                Buffer.BlockCopy(slab, y * slabStride, cut, target, pixelBytes);
                for (int column = 1; column < slabColumns; column++)
                {
                    MaximumOfComponents(cut, target, slab, (y * slabStride) + (column * pixelBytes), pixelBytes, pixelType);
                }
            }
        }

        /// <summary>
        /// For byteCount bytes from the two offsets, keeps in target the larger of each component.
        /// </summary>
        private static void MaximumOfComponents(byte[] target, int targetOffset, byte[] source, int sourceOffset, int byteCount, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    for (int i = 0; i + 2 <= byteCount; i += 2)
                    {
                        if (BitConverter.ToUInt16(source, sourceOffset + i) > BitConverter.ToUInt16(target, targetOffset + i))
                        {
                            Buffer.BlockCopy(source, sourceOffset + i, target, targetOffset + i, 2);
                        }
                    }

                    break;
                case PixelType.Gray32:
                    for (int i = 0; i + 4 <= byteCount; i += 4)
                    {
                        if (BitConverter.ToUInt32(source, sourceOffset + i) > BitConverter.ToUInt32(target, targetOffset + i))
                        {
                            Buffer.BlockCopy(source, sourceOffset + i, target, targetOffset + i, 4);
                        }
                    }

                    break;
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    for (int i = 0; i + 4 <= byteCount; i += 4)
                    {
                        if (BitConverter.ToSingle(source, sourceOffset + i) > BitConverter.ToSingle(target, targetOffset + i))
                        {
                            Buffer.BlockCopy(source, sourceOffset + i, target, targetOffset + i, 4);
                        }
                    }

                    break;
                default:
                    for (int i = 0; i < byteCount; i++)
                    {
                        if (source[sourceOffset + i] > target[targetOffset + i])
                        {
                            target[targetOffset + i] = source[sourceOffset + i];
                        }
                    }

                    break;
            }
        }
    }
}
