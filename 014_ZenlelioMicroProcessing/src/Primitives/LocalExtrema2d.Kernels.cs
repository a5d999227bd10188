/*
 * The computing half of LocalExtrema2d (absent; written from ExecuteOnData, the FIR smoothing and
 * LocalExtrema's use of the points). A pixel is an extremum when it is a maximum (or, with
 * DetectMinima, a minimum) of its 3 x 3 neighbourhood (strictly against the neighbours scanned
 * before it, so a plateau gives one point) and its curvature, the difference between the pixel
 * and the mean of its neighbours (mean minus pixel for minima), reaches Curvature. The in-place
 * kernel keeps the value of every extremum and sets the rest to 0; the Gray8 kernel writes 255 at
 * every extremum. Points are (x, y, value) in the coordinates of the tile's bounding image; with
 * ExtremaInLocationArray off, every pixel whose curvature reaches Curvature is listed.
 * FIRGaussKernel is the standard discrete convolution of a line with a (centred) kernel.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalExtrema2d
    {
        /// <summary>
        /// Original copies of the rows already scanned, so the in-place kernel reads unmodified
        /// neighbours; keyed by row.
        /// </summary>
        private readonly Dictionary<int, float[]> originalRows = new Dictionary<int, float[]>();

        /// <summary>
        /// The largest smoothed value of the last scan with its position (x, y, value).
        /// </summary>
        private Vector discreteMaximum;

        private unsafe void LocalExtrema(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float[] result = ScanRow(ppInp, sizeX, kernelSizeX, kernelSizeY);
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = result[x];
            }
        }

        private unsafe void LocalExtrema(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float[] result = ScanRow(ppInp, sizeX, kernelSizeX, kernelSizeY);
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = result[x] != 0 ? (byte)255 : (byte)0;
            }
        }

        /// <summary>
        /// Returns the discrete maximum of the last scan (x, y, value).
        /// </summary>
        private Vector GetDMC(Image2dData data)
        {
            return discreteMaximum != null ? discreteMaximum.Clone() : new Vector(new[] { double.NaN, double.NaN, double.MinValue });
        }

        internal static unsafe void FIRGaussKernel(float* pInp, float* pOut, int size, int kernelSize, params object[] list)
        {
            var kernel = (float[])list[0];
            // Centres the kernel on the window when the two lengths differ.
            int shift = (kernelSize - kernel.Length) / 2;
            for (int i = 0; i < size; i++)
            {
                float sum = 0;
                for (int k = 0; k < kernel.Length; k++)
                {
                    int index = i + shift + k;
                    if (index >= 0 && index < size + kernelSize - 1)
                    {
                        sum += pInp[index] * kernel[k];
                    }
                }

                pOut[i] = sum;
            }
        }

        /// <summary>
        /// Scans one row; returns per pixel 0, or for an extremum its value (in place) or 1.
        /// </summary>
        private unsafe float[] ScanRow(float*[] ppInp, int sizeX, int kernelSizeX, int kernelSizeY)
        {
            int y = CurrentY;
            int top = currentBorder.top;
            int left = currentBorder.left;
            int rowLength = sizeX + kernelSizeX - 1;
            if (y == 0)
            {
                originalRows.Clear();
                discreteMaximum = null;
            }

            var rows = new float[3][];
            for (int d = -1; d <= 1; d++)
            {
                int j = top + d;
                float[] saved;
                if (j < 0 || j >= kernelSizeY)
                {
                    rows[d + 1] = null;
                }
                else if (d < 0 && originalRows.TryGetValue(y + d, out saved))
                {
                    rows[d + 1] = saved;
                }
                else
                {
                    var copy = new float[rowLength];
                    for (int i = 0; i < rowLength; i++)
                    {
                        copy[i] = ppInp[j][i];
                    }

                    rows[d + 1] = copy;
                }
            }

            originalRows[y] = rows[1];
            originalRows.Remove(y - 2);

            int offsetX = TileContext != null ? TileContext.InputRect.X - TileContext.InputBoundingRect.X : 0;
            int offsetY = TileContext != null ? TileContext.InputRect.Y - TileContext.InputBoundingRect.Y : 0;
            var result = new float[sizeX];
            for (int x = 0; x < sizeX; x++)
            {
                int c = left + x;
                float value = rows[1][c];
                float sign = DetectMinima ? -1 : 1;
                bool isExtremum = true;
                double neighbourSum = 0;
                int neighbours = 0;
                for (int d = -1; d <= 1; d++)
                {
                    float[] row = rows[d + 1];
                    if (row == null)
                    {
                        continue;
                    }

                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int i = c + dx;
                        if ((d == 0 && dx == 0) || i < 0 || i >= rowLength)
                        {
                            continue;
                        }

                        float difference = sign * (value - row[i]);
                        bool before = d < 0 || (d == 0 && dx < 0);
                        if (difference < 0 || (before && difference == 0))
                        {
                            isExtremum = false;
                        }

                        neighbourSum += row[i];
                        neighbours++;
                    }
                }

                double curvature = neighbours > 0 ? sign * (value - (neighbourSum / neighbours)) : 0;
                bool passes = curvature >= Curvature;
                isExtremum = isExtremum && passes;
                result[x] = isExtremum ? (hasNoOutput ? value : 1f) : 0;

                if (CreateLocationArray && (isExtremum || (!ExtremaInLocationArray && passes)))
                {
                    points.Add(new Vector(new double[] { offsetX + x, offsetY + y, value }));
                }

                if (discreteMaximum == null || value > discreteMaximum[2])
                {
                    discreteMaximum = new Vector(new double[] { offsetX + x, offsetY + y, value });
                }
            }

            return result;
        }
    }
}
