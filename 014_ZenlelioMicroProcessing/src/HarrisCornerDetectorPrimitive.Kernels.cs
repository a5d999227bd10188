/*
 * The per-pixel halves of HarrisCornerDetectorPrimitive (absent; written from Execute and
 * HandleCorner with the standard definitions). CalculateHarrisMatrix takes central-difference
 * gradients of the smoothed image (colour as the mean of its components) into Ix^2, Iy^2 and Ix*Iy,
 * and copies the smoothed image into Output, which the orientation and descriptor steps read.
 * CalculateHarrisMap gives the Harris response det(M) - 0.04 trace(M)^2 of the averaged matrix.
 * OutputLocalMaximaPoints lists the strict 3 x 3 maxima of the response above Threshold as
 * HarrisCorners (position in image coordinates, EigenValue = the response). The orientation
 * histogram has 36 bins of gradient directions weighted by magnitude and a Gaussian window of the
 * descriptor's width; the descriptor is the SIFT-style 4 x 4 cells x 8 directions over a 16 x 16
 * window turned by the corner's angle, normalised, clipped at 0.2 and normalised again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    public partial class HarrisCornerDetectorPrimitive
    {
        /// <summary>
        /// The Harris constant k of det(M) - k trace(M)^2.
        /// </summary>
        private const float HarrisK = 0.04f;

        /// <summary>
        /// For each pixel of input, stores the squared x gradient, the squared y gradient and their
        /// product into mx, my and mxy, and copies the pixel into output; the loops run over the
        /// input's width and height, so all four targets are indexed with the input's coordinates.
        /// </summary>
        private unsafe void CalculateHarrisMatrix(Image2dData input, Image2dData mx, Image2dData my, Image2dData mxy, Image2dData output)
        {
            for (int y = 0; y < input.height; y++)
            {
                // The three gradient planes are read as float rows, so mx, my and mxy are expected
                // to be Gray32Float whatever the input's pixel type is.
                float* rowX = ((float**)mx.dataLines)[y];
                float* rowY = ((float**)my.dataLines)[y];
                float* rowXY = ((float**)mxy.dataLines)[y];
                for (int x = 0; x < input.width; x++)
                {
                    // Central differences with the indices clamped at the border: with I = 10, 20,
                    // 40 along a row, x = 1 gives (40 - 10) * 0.5 = 15, while x = 0 gives (20 -
                    // 10) * 0.5 = 5, half the one-sided difference.
                    float gx = (Read(input, Math.Min(x + 1, input.width - 1), y) - Read(input, Math.Max(x - 1, 0), y)) * 0.5f;
                    float gy = (Read(input, x, Math.Min(y + 1, input.height - 1)) - Read(input, x, Math.Max(y - 1, 0))) * 0.5f;
                    rowX[x] = gx * gx;
                    rowY[x] = gy * gy;
                    rowXY[x] = gx * gy;
                    // Write rounds and clamps for integer types and writes colour as a grey value
                    // in every component, so the copy keeps only what Read returned.
                    Write(output, x, y, Read(input, x, y));
                }
            }
        }

        /// <summary>
        /// Combines the three planes pixel by pixel over the map's size into the response det - k
        /// trace^2.
        /// </summary>
        private unsafe void CalculateHarrisMap(Image2dData mx, Image2dData my, Image2dData mxy, Image2dData map)
        {
            for (int y = 0; y < map.height; y++)
            {
                float* rowX = ((float**)mx.dataLines)[y];
                float* rowY = ((float**)my.dataLines)[y];
                float* rowXY = ((float**)mxy.dataLines)[y];
                float* rowMap = ((float**)map.dataLines)[y];
                for (int x = 0; x < map.width; x++)
                {
                    float trace = rowX[x] + rowY[x];
                    // Example: Ix^2 = 4, Iy^2 = 4, IxIy = 0 gives 16 - 0.04 * 64 = 13.44, a
                    // corner; Ix^2 = 4, Iy^2 = 0 gives 0 - 0.04 * 16 = -0.64, so an edge scores
                    // below zero.
                    rowMap[x] = (rowX[x] * rowY[x]) - (rowXY[x] * rowXY[x]) - (HarrisK * trace * trace);
                }
            }
        }

        private unsafe void OutputLocalMaximaPoints(Image2dData map, Image2dData output, Point offset)
        {
            // Each call replaces the list, so only the corners of the latest map are kept.
            HarrisCorners = new List<HarrisCorner>();
            for (int y = 0; y < map.height; y++)
            {
                for (int x = 0; x < map.width; x++)
                {
                    float value = ((float**)map.dataLines)[y][x];
                    // A response equal to Threshold is skipped as well, since only values strictly
                    // above it pass.
                    if (value <= Threshold)
                    {
                        continue;
                    }

                    bool isMaximum = true;
                    for (int dy = -1; dy <= 1 && isMaximum; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int nx = x + dx, ny = y + dy;
                            // Neighbours outside the map are ignored, so a border pixel is
                            // compared with the neighbours it has.
                            if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= map.width || ny >= map.height)
                            {
                                continue;
                            }

                            float neighbour = ((float**)map.dataLines)[ny][nx];
                            // Strict against the neighbours scanned before, so a plateau gives one corner.
                            if (neighbour > value || (neighbour == value && (dy < 0 || (dy == 0 && dx < 0))))
                            {
                                isMaximum = false;
                                break;
                            }
                        }
                    }

                    if (isMaximum)
                    {
                        // The offset turns map coordinates into image coordinates;
                        // TransformedPosition starts out equal to Position.
                        var position = new Point(x + offset.X, y + offset.Y);
                        HarrisCorners.Add(new HarrisCorner { EigenValue = value, Position = position, TransformedPosition = position });
                    }
                }
            }
        }

        /// <summary>
        /// Adds the weighted gradient magnitudes around (x, y) into hist; values already in hist
        /// are kept and added to, and pixels outside the data are skipped.
        /// </summary>
        private void GetOrientationHistogramAt(Image2dData data, int x, int y, ref float[] hist)
        {
            // Integer half width, so the square covers 2 * radius + 1 pixels per side.
            int radius = DESCRIPTOR_WIDTH / 2;
            double sigma = DESCRIPTOR_WIDTH / 2.0;
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    int px = x + dx, py = y + dy;
                    if (px < 0 || py < 0 || px >= data.width || py >= data.height)
                    {
                        continue;
                    }

                    Gradient(data, px, py, out float magnitude, out float direction);
                    double weight = Math.Exp(-((dx * dx) + (dy * dy)) / (2 * sigma * sigma));
                    // Direction lies in [0, 2 pi); the modulo folds a value that rounds up to the
                    // full circle back into bin 0.
                    int bin = (int)(direction / (2 * Math.PI) * ORIENTATION_BINS) % ORIENTATION_BINS;
                    hist[bin] += (float)(weight * magnitude);
                }
            }
        }

        /// <summary>
        /// Builds the corner's descriptor from gradients sampled on a grid rotated by angle, binned
        /// by direction relative to that angle, and stores it with the orientation on the corner.
        /// </summary>
        private void CreateDescriptors(Image2dData data, Point image2dOffset, HarrisCorner harrisCorner, float angle)
        {
            int cellWidth = DESCRIPTOR_WIDTH / DESCRIPTOR_SIZE;
            var descriptor = new double[DESCRIPTOR_SIZE * DESCRIPTOR_SIZE * DESCRIPTOR_ORIENTATION_BINS];
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            // Undoes the offset added in OutputLocalMaximaPoints, so the centre is in the data's
            // own coordinates.
            double cx = harrisCorner.Position.X - image2dOffset.X;
            double cy = harrisCorner.Position.Y - image2dOffset.Y;
            double sigma = DESCRIPTOR_WIDTH / 2.0;
            for (int j = 0; j < DESCRIPTOR_WIDTH; j++)
            {
                for (int i = 0; i < DESCRIPTOR_WIDTH; i++)
                {
                    // Sample (i, j) of the window, centred on the corner and turned by the angle.
                    double u = i - (DESCRIPTOR_WIDTH / 2.0) + 0.5;
                    double v = j - (DESCRIPTOR_WIDTH / 2.0) + 0.5;
                    // Rotates the sample (u, v) by the angle and takes the nearest pixel; samples
                    // that land outside the data are skipped, leaving cells near the border partly
                    // empty.
                    int px = (int)Math.Round(cx + (cos * u) - (sin * v));
                    int py = (int)Math.Round(cy + (sin * u) + (cos * v));
                    if (px < 0 || py < 0 || px >= data.width || py >= data.height)
                    {
                        continue;
                    }

                    Gradient(data, px, py, out float magnitude, out float direction);
                    double relative = direction - angle;
                    // Wraps the relative direction into [0, 2 pi): direction 0.5 with angle 1.0
                    // gives -0.5, Floor(-0.5 / 2 pi) = -1, so relative becomes about 5.78.
                    relative -= 2 * Math.PI * Math.Floor(relative / (2 * Math.PI));
                    int bin = (int)(relative / (2 * Math.PI) * DESCRIPTOR_ORIENTATION_BINS) % DESCRIPTOR_ORIENTATION_BINS;
                    // Row-major cell index: j picks the cell row and i the cell column of the grid
                    // of DESCRIPTOR_SIZE by DESCRIPTOR_SIZE cells.
                    int cell = ((j / cellWidth) * DESCRIPTOR_SIZE) + (i / cellWidth);
                    double weight = Math.Exp(-((u * u) + (v * v)) / (2 * sigma * sigma));
                    descriptor[(cell * DESCRIPTOR_ORIENTATION_BINS) + bin] += weight * magnitude;
                }
            }

            // After the first normalisation each entry is at most 1; clipping at 0.2 limits the
            // share of a few strong gradients, and the second normalisation brings the vector back
            // to unit length.
            Normalize(descriptor);
            for (int k = 0; k < descriptor.Length; k++)
            {
                descriptor[k] = Math.Min(descriptor[k], 0.2);
            }

            Normalize(descriptor);
            harrisCorner.Orientation = angle;
            // The descriptor's position vector is in image coordinates, taken from Position and
            // not from the shifted centre.
            harrisCorner.Descriptor = new PointDescriptor(new Vector(new[] { harrisCorner.Position.X, harrisCorner.Position.Y }), new Vector(descriptor));
        }

        /// <summary>
        /// Scales values in place to unit Euclidean length; an all-zero vector is left unchanged
        /// instead of being divided by zero.
        /// </summary>
        private static void Normalize(double[] values)
        {
            double sum = 0;
            foreach (double value in values)
            {
                sum += value * value;
            }

            double norm = Math.Sqrt(sum);
            if (norm > 0)
            {
                for (int k = 0; k < values.Length; k++)
                {
                    values[k] /= norm;
                }
            }
        }

        /// <summary>
        /// Central-difference gradient: magnitude and direction in [0, 2 pi).
        /// </summary>
        private static void Gradient(Image2dData data, int x, int y, out float magnitude, out float direction)
        {
            // The same clamped central differences as CalculateHarrisMatrix, so orientation and
            // descriptor see the gradients the response was built from.
            float gx = (Read(data, Math.Min(x + 1, data.width - 1), y) - Read(data, Math.Max(x - 1, 0), y)) * 0.5f;
            float gy = (Read(data, x, Math.Min(y + 1, data.height - 1)) - Read(data, x, Math.Max(y - 1, 0))) * 0.5f;
            magnitude = (float)Math.Sqrt((gx * gx) + (gy * gy));
            // Atan2 returns (-pi, pi]; negative angles are shifted by 2 pi to give the [0, 2 pi)
            // range the binning expects.
            double theta = Math.Atan2(gy, gx);
            direction = (float)(theta < 0 ? theta + (2 * Math.PI) : theta);
        }

        /// <summary>
        /// A pixel's value; colour as the mean of its components.
        /// </summary>
        private static unsafe float Read(Image2dData data, int x, int y)
        {
            // Rows are taken as byte pointers and recast per pixel type, so x counts pixels rather
            // than bytes; any other pixel type throws.
            byte* row = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    return row[x];
                case PixelType.Gray16:
                    return ((ushort*)row)[x];
                case PixelType.Gray32Float:
                    return ((float*)row)[x];
                case PixelType.Bgr24:
                    return (row[3 * x] + row[(3 * x) + 1] + row[(3 * x) + 2]) / 3f;
                case PixelType.Bgr48:
                    ushort* pixel = (ushort*)row + (3 * x);
                    return (pixel[0] + pixel[1] + pixel[2]) / 3f;
                default:
                    throw new NotSupportedException("Pixel type " + data.PixelType + " is not supported.");
            }
        }

        private static unsafe void Write(Image2dData data, int x, int y, float value)
        {
            byte* row = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    // Rounds, then clamps to [0, 255]: 300.6 gives 255, -3 gives 0, and 12.5 gives
                    // 12 because Math.Round rounds halves to even.
                    row[x] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray16:
                    ((ushort*)row)[x] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray32Float:
                    ((float*)row)[x] = value;
                    break;
                case PixelType.Bgr24:
                    // All three components get the same grey value, so a colour output holds the
                    // mean of the input's components.
                    row[3 * x] = row[(3 * x) + 1] = row[(3 * x) + 2] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Bgr48:
                    ushort* pixel = (ushort*)row + (3 * x);
                    pixel[0] = pixel[1] = pixel[2] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
                    break;
                default:
                    throw new NotSupportedException("Pixel type " + data.PixelType + " is not supported.");
            }
        }
    }
}
