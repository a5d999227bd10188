/*
 * The pixel readers of ImageAnalyzer that its profile and histogram paths call: one pixel of an
 * in-memory image or of a copied buffer (grey: the value, colour: the mean of red, green and blue
 * as the sub-block reader gives it; colour values as red, green, blue), positions outside the
 * image read as 0; grey histograms (one bin per value of the pixel type) of the pixels inside the
 * regions; one component of a colour image as a grey image of its own.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    public partial class ImageAnalyzer
    {
        /// <summary>
        /// Returns the blue, green or red component of a colour image as a new grey image; a grey
        /// image, or the Gray/RGB component, gives the image itself.
        /// </summary>
        private static Image2d GetImageComponent(Image2d image2d, ImageComponent imageComponent)
        {
            if (image2d == null || !PixelHelper.GetIsColor(image2d.PixelType) || imageComponent > ImageComponent.Red)
            {
                return image2d;
            }

            Image2d[] components = Image2d.SplitComponents(image2d, (int)imageComponent);
            return components != null ? components[0] : null;
        }

        private static uint[] GetGrayByteHistogram(ImageAccessor imageAccessor, IList<Region2d> regions)
        {
            return GetGrayHistogramOfPlane(imageAccessor, regions);
        }

        private static uint[] GetGrayWordHistogram(ImageAccessor imageAccessor, IList<Region2d> regions)
        {
            return GetGrayHistogramOfPlane(imageAccessor, regions);
        }

        private static uint[] GetGrayByteHistogram(Image2d image2d, IList<Region2d> regions)
        {
            return CountRegions(image2d, regions);
        }

        private static uint[] GetGrayWordHistogram(Image2d image2d, IList<Region2d> regions)
        {
            return CountRegions(image2d, regions);
        }

        /// <summary>
        /// Copies the accessor's plane (regions are in its own coordinates) and counts it.
        /// </summary>
        private static uint[] GetGrayHistogramOfPlane(ImageAccessor imageAccessor, IList<Region2d> regions)
        {
            using (Image2d image2d = new Image2d())
            {
                image2d.InitializeFrom(imageAccessor, Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, imageAccessor.PixelType);
                return CountRegions(image2d, regions);
            }
        }

        /// <summary>
        /// One bin per value of the grey pixel type (Gray8: 256, Gray16: 65536); the chords of every
        /// region are counted, clipped to the image.
        /// </summary>
        private static unsafe uint[] CountRegions(Image2d image2d, IList<Region2d> regions)
        {
            uint[] histogram = new uint[PixelHelper.GetComponentValueCount(image2d.PixelType)];
            bool isWord = image2d.PixelType == PixelType.Gray16;
            image2d.BeginAccess();
            try
            {
                Image2dData data = image2d.Data;
                byte** lines = (byte**)data.dataLines;
                foreach (Region2d region in regions)
                {
                    if (region == null)
                    {
                        continue;
                    }

                    foreach (Chord chord in region.GetChords())
                    {
                        if (chord.Y < 0 || chord.Y >= data.height)
                        {
                            continue;
                        }

                        int start = Math.Max(chord.X, 0);
                        int end = Math.Min(chord.X + chord.Length, data.width);
                        byte* line = lines[chord.Y];
                        for (int x = start; x < end; x++)
                        {
                            histogram[isWord ? ((ushort*)line)[x] : line[x]]++;
                        }
                    }
                }
            }
            finally
            {
                image2d.EndAccess();
            }

            return histogram;
        }

        /// <summary>
        /// Reads one pixel of an image whose data is accessed (between BeginAccess and EndAccess).
        /// </summary>
        private static unsafe double ReadPixelGrayValue(Image2d image2d, int x, int y)
        {
            Image2dData data = image2d.Data;
            if (x < 0 || y < 0 || x >= data.width || y >= data.height)
            {
                return 0;
            }

            byte* line = ((byte**)data.dataLines)[y];
            return ReadGray(line + x * PixelHelper.GetBytesPerPixel(data.PixelType), data.PixelType);
        }

        private static unsafe double[] ReadPixelColorValue(Image2d image2d, int x, int y)
        {
            Image2dData data = image2d.Data;
            if (x < 0 || y < 0 || x >= data.width || y >= data.height)
            {
                return new double[3];
            }

            byte* line = ((byte**)data.dataLines)[y];
            return ReadColor(line + x * PixelHelper.GetBytesPerPixel(data.PixelType), data.PixelType);
        }

        /// <summary>
        /// Reads one pixel of a packed buffer (stride bytes a line) of the pixel type.
        /// </summary>
        private static unsafe double ReadPixelGrayValue(byte[] buffer, int x, int y, int stride, PixelType pixelType)
        {
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            int offset = y * stride + x * bytesPerPixel;
            if (x < 0 || y < 0 || x * bytesPerPixel >= stride || offset + bytesPerPixel > buffer.Length)
            {
                return 0;
            }

            fixed (byte* p = &buffer[offset])
            {
                return ReadGray(p, pixelType);
            }
        }

        private static unsafe double[] ReadPixelColorValue(byte[] buffer, int x, int y, int stride, PixelType pixelType)
        {
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            int offset = y * stride + x * bytesPerPixel;
            if (x < 0 || y < 0 || x * bytesPerPixel >= stride || offset + bytesPerPixel > buffer.Length)
            {
                return new double[3];
            }

            fixed (byte* p = &buffer[offset])
            {
                return ReadColor(p, pixelType);
            }
        }

        /// <summary>
        /// Grey value of a pixel: the value of a grey type, the mean of red, green and blue of a
        /// colour type (whole numbers for the integer types, as the sub-block reader gives it), 0 for
        /// other types.
        /// </summary>
        private static unsafe double ReadGray(byte* p, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return p[0];
                case PixelType.Gray16:
                    return *(ushort*)p;
                case PixelType.Gray32Float:
                    return *(float*)p;
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return (p[0] + p[1] + p[2]) / 3;
                case PixelType.Bgr48:
                    return (((ushort*)p)[0] + ((ushort*)p)[1] + ((ushort*)p)[2]) / 3;
                case PixelType.Bgr96Float:
                    return (((float*)p)[0] + ((float*)p)[1] + ((float*)p)[2]) / 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Red, green and blue of a colour pixel; three zeros for the other types.
        /// </summary>
        private static unsafe double[] ReadColor(byte* p, PixelType pixelType)
        {
            double[] value = new double[3];
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    value[0] = p[2];
                    value[1] = p[1];
                    value[2] = p[0];
                    break;
                case PixelType.Bgr48:
                    value[0] = ((ushort*)p)[2];
                    value[1] = ((ushort*)p)[1];
                    value[2] = ((ushort*)p)[0];
                    break;
                case PixelType.Bgr96Float:
                    value[0] = ((float*)p)[2];
                    value[1] = ((float*)p)[1];
                    value[2] = ((float*)p)[0];
                    break;
            }

            return value;
        }
    }
}
