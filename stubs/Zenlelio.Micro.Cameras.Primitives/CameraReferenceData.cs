// Part of the stand-ins for the native camera image primitives (absent assembly): what the black and shading references share: cutting a full-sensor reference to a frame and binning, and keeping references as binary data.
using System;
using System.IO;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    internal static class CameraReferenceData
    {
        /// <summary>
        /// The part of a full-sensor reference under the given frame (sensor pixels), binned by averaging binX x binY pixels.
        /// </summary>
        public static double[] Cut(Image2d reference, Int32Rect frame, int binX, int binY, out int width, out int height)
        {
            binX = Math.Max(1, binX);
            binY = Math.Max(1, binY);
            width = frame.Width / binX;
            height = frame.Height / binY;
            int count = PixelHelper.GetComponentCount(reference.PixelType);
            double[] values = CameraPixels.Read(reference);
            double[] result = new double[width * height * count];
            int referenceWidth = reference.Width;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < count; c++)
                    {
                        double sum = 0;
                        for (int by = 0; by < binY; by++)
                        {
                            for (int bx = 0; bx < binX; bx++)
                            {
                                int sx = frame.X + x * binX + bx, sy = frame.Y + y * binY + by;
                                sum += values[(sy * referenceWidth + sx) * count + c];
                            }
                        }

                        result[(y * width + x) * count + c] = sum / (binX * binY);
                    }
                }
            }

            return result;
        }

        public static bool Inside(Image2d reference, Int32Rect frame)
        {
            return reference != null && reference.IsMemoryAllocated && frame.X >= 0 && frame.Y >= 0 && frame.Width > 0 && frame.Height > 0
                && frame.X + frame.Width <= reference.Width && frame.Y + frame.Height <= reference.Height;
        }

        public static void WriteImage(BinaryWriter writer, Image2d image)
        {
            bool present = image != null && image.IsMemoryAllocated;
            writer.Write(present);
            if (!present)
            {
                return;
            }

            writer.Write(image.Width);
            writer.Write(image.Height);
            writer.Write((int)image.PixelType);
            double[] values = CameraPixels.Read(image);
            writer.Write(values.Length);
            foreach (double value in values)
            {
                writer.Write(value);
            }
        }

        public static ExternalImage2d ReadImage(BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }

            int width = reader.ReadInt32(), height = reader.ReadInt32();
            PixelType pixelType = (PixelType)reader.ReadInt32();
            double[] values = new double[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = reader.ReadDouble();
            }

            ExternalImage2d image = new ExternalImage2d(width, height, pixelType);
            CameraPixels.Write(image, values);
            return image;
        }

        /// <summary>
        /// Copies size bytes of correction data into an image of the given pixel type and width (one line when the width is 0).
        /// </summary>
        public static Image2d FromMemory(IntPtr data, long size, PixelType pixelType, int width)
        {
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            int pixels = (int)(size / bytesPerPixel);
            if (width <= 0 || pixels % width != 0)
            {
                width = pixels;
            }

            Image2d image = new Image2d(width, pixels / Math.Max(1, width), pixelType);
            byte[] bytes = new byte[pixels * bytesPerPixel];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, bytes.Length);
            unsafe
            {
                image.BeginAccess();
                try
                {
                    byte** lines = (byte**)image.GetDataLines();
                    int lineBytes = image.Width * bytesPerPixel;
                    for (int y = 0; y < image.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(bytes, y * lineBytes, (IntPtr)lines[y], lineBytes);
                    }
                }
                finally
                {
                    image.EndAccess();
                }
            }

            return image;
        }
    }
}
